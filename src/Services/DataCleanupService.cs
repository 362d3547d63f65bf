/*
 * Scans every column of a DataTable for values that may need cleanup and returns one issue record
 * per problem kind found in each column, with its count and a suggested action. Deleted rows are
 * skipped, and string columns get two extra checks.
 */
using System.Data;
using TordeRa.Models;

namespace TordeRa.Services;

public static class DataCleanupService
{
    public static List<DataCleanupIssue> Analyze(DataTable table)
    {
        var issues = new List<DataCleanupIssue>();
        foreach (DataColumn c in table.Columns)
        {
            // Deleted rows are left out because reading a field of a deleted DataRow throws.
            var values = table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => r[c]).ToList();
            var nulls = values.Count(v => v == null || v == DBNull.Value);
            if (nulls > 0) issues.Add(new DataCleanupIssue { Column = c.ColumnName, Issue = "NULL values", Count = nulls, SuggestedAction = "Review whether NULL should be retained or replaced." });
            if (c.DataType == typeof(string))
            {
                // DBNull values are dropped here because they were already counted as NULLs, so
                // the same cell is not also counted as blank.
                var strings = values.Where(v => v != DBNull.Value).Select(v => Convert.ToString(v) ?? "").ToList();
                var blanks = strings.Count(string.IsNullOrWhiteSpace);
                if (blanks > 0) issues.Add(new DataCleanupIssue { Column = c.ColumnName, Issue = "Blank strings", Count = blanks, SuggestedAction = "Normalize blank/whitespace values if appropriate." });
                // A string counts as padded when trimming changes its length, e.g. " a" (length 2,
                // trimmed 1); whitespace-only strings count here as well as under blanks.
                var padded = strings.Count(s => s.Length != s.Trim().Length);
                if (padded > 0) issues.Add(new DataCleanupIssue { Column = c.ColumnName, Issue = "Leading/trailing spaces", Count = padded, SuggestedAction = "Consider TRIM after reviewing affected rows." });
            }
        }
        return issues;
    }
}
