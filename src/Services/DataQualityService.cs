/*
 * Builds a per-column profile of a table, one result row per source column, with row, null, blank
 * and distinct counts and the null share as a percentage.
 */
using System.Data;

namespace TordeRa.Services;

public static class DataQualityService
{
    public static DataTable Analyze(DataTable source)
    {
        var result = new DataTable("DataQuality");
        result.Columns.Add("Column"); result.Columns.Add("Type"); result.Columns.Add("Rows", typeof(int));
        result.Columns.Add("Nulls", typeof(int)); result.Columns.Add("Empty", typeof(int)); result.Columns.Add("Distinct", typeof(int)); result.Columns.Add("NullPercent", typeof(double));
        foreach (DataColumn col in source.Columns)
        {
            var values = source.Rows.Cast<DataRow>().Select(r => r[col]).ToList();
            int nulls = values.Count(v => v == DBNull.Value || v == null);
            // DBNull is excluded here, so a cell counts as either null or empty, never both.
            int empty = values.Count(v => v != DBNull.Value && string.IsNullOrWhiteSpace(Convert.ToString(v)));
            // Distinct compares string forms and skips nulls.
            int distinct = values.Where(v => v != DBNull.Value).Select(v => Convert.ToString(v)).Distinct().Count();
            // For example, 3 nulls in 8 rows gives 37.5; a table with no rows reports 0 instead of
            // dividing by zero.
            result.Rows.Add(col.ColumnName, col.DataType.Name, source.Rows.Count, nulls, empty, distinct, source.Rows.Count == 0 ? 0 : Math.Round(nulls * 100.0 / source.Rows.Count, 2));
        }
        return result;
    }
}
