/*
 * Copies rows into a new all-string table by renaming columns through a source-to-target mapping.
 */
using System.Data;

namespace TordeRa.Services;

public static class ImportMappingService
{
    public static DataTable Map(DataTable source, IReadOnlyDictionary<string, string> mapping, IEnumerable<string> targetColumns)
    {
        var result = new DataTable();
        foreach (var target in targetColumns) result.Columns.Add(target, typeof(string));
        foreach (DataRow row in source.Rows)
        {
            var dr = result.NewRow();
            // Mapping pairs whose source or target column does not exist are skipped silently.
            // Unmapped target cells stay DBNull, and a DBNull source value becomes an empty
            // string.
            foreach (var pair in mapping)
                if (source.Columns.Contains(pair.Key) && result.Columns.Contains(pair.Value))
                    dr[pair.Value] = row[pair.Key]?.ToString() ?? string.Empty;
            result.Rows.Add(dr);
        }
        return result;
    }
}
