/*
 * Masks sensitive text in a copy of a table and leaves the source unchanged. CreateMaskedCopy
 * takes its columns from the caller or, when none are given, from DetectSensitiveColumns' keyword
 * match, then passes each non-null string cell in them through Mask.
 */
using System.Data;

namespace TordeRa.Services;

public static class DataMaskingService
{
    public static DataTable CreateMaskedCopy(DataTable source, IEnumerable<string>? columns = null)
    {
        var copy = source.Copy();
        // A null list means auto-detect, while an empty list selects nothing, so the copy comes
        // back unmasked.
        var selected = columns == null ? DetectSensitiveColumns(copy) : new HashSet<string>(columns, StringComparer.OrdinalIgnoreCase);
        foreach (DataRow row in copy.Rows)
            foreach (DataColumn column in copy.Columns)
                if (column.DataType == typeof(string) && selected.Contains(column.ColumnName) && row[column] is not DBNull)
                    row[column] = Mask(Convert.ToString(row[column]) ?? string.Empty);
        return copy;
    }

    public static HashSet<string> DetectSensitiveColumns(DataTable table)
    {
        string[] keywords = { "password", "pwd", "secret", "token", "email", "phone", "mobile", "address", "ssn", "credit", "card" };
        // Keywords match anywhere in the name, ignoring case, so a column named CustomerPhone is
        // selected.
        return new HashSet<string>(table.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(string) && keywords.Any(k => c.ColumnName.Contains(k, StringComparison.OrdinalIgnoreCase))).Select(c => c.ColumnName), StringComparer.OrdinalIgnoreCase);
    }

    private static string Mask(string value)
    {
        if (value.Length <= 2) return new string('*', value.Length);
        if (value.Contains('@'))
        {
            var parts = value.Split('@', 2);
            return parts[0].Substring(0, Math.Min(1, parts[0].Length)) + "***@" + parts[1];
        }
        return value.Substring(0, Math.Min(2, value.Length)) + new string('*', Math.Max(3, value.Length - 2));
    }
}
