/*
 * Compares two DataTables by matching rows on the string form of a shared key column. It returns a
 * three-column table listing keys found on only one side and keys whose shared columns differ,
 * visiting keys in sorted order. Rows that are identical produce no output.
 */
using System.Data;

namespace TordeRa.Services;

public static class DataDiffService
{
    public static DataTable Compare(DataTable left, DataTable right, string keyColumn)
    {
        if (!left.Columns.Contains(keyColumn) || !right.Columns.Contains(keyColumn)) throw new ArgumentException("Key column must exist in both tables.");
        var result = new DataTable("Diff");
        result.Columns.Add("Status"); result.Columns.Add("Key"); result.Columns.Add("Details");
        // Keys are compared as strings, so a DBNull key becomes ""; ToDictionary throws if two
        // rows in the same table share a key.
        var l = left.Rows.Cast<DataRow>().ToDictionary(x => Convert.ToString(x[keyColumn]) ?? "");
        var r = right.Rows.Cast<DataRow>().ToDictionary(x => Convert.ToString(x[keyColumn]) ?? "");
        foreach (var key in l.Keys.Union(r.Keys).OrderBy(x => x))
        {
            if (!l.ContainsKey(key)) result.Rows.Add("Only Right", key, "");
            else if (!r.ContainsKey(key)) result.Rows.Add("Only Left", key, "");
            else
            {
                var changes = new List<string>();
                // Only columns present in both tables, matched by name, are compared, using the
                // ordinal string form of each value. An int 1 and a string "1" therefore count as
                // equal, and Name "Ann" against "Anne" adds "Name: Ann -> Anne".
                foreach (DataColumn col in left.Columns)
                {
                    if (!right.Columns.Contains(col.ColumnName)) continue;
                    var lv = Convert.ToString(l[key][col]);
                    var rv = Convert.ToString(r[key][col.ColumnName]);
                    if (!string.Equals(lv, rv, StringComparison.Ordinal)) changes.Add($"{col.ColumnName}: {lv} -> {rv}");
                }
                if (changes.Count > 0) result.Rows.Add("Changed", key, string.Join(" | ", changes));
            }
        }
        return result;
    }
}
