/*
 * Looks for a case-insensitive substring in the data of up to maxTables tables. It reports each
 * match as the table, column, a shortened value and a 1-based row number. Each table is read once
 * and capped at maxRowsPerTable rows, and the whole search stops at 500 hits.
 */
using System.Data;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public sealed class DatabaseSearchService
{
    public async Task<IReadOnlyList<DatabaseSearchHit>> SearchAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, string text, int maxTables = 50, int maxRowsPerTable = 1000, CancellationToken ct = default)
    {
        var hits = new List<DatabaseSearchHit>();
        if (string.IsNullOrWhiteSpace(text)) return hits;
        // Any object whose type contains "table" is included, and the tables are taken in the
        // order the provider lists them.
        var tables = (await provider.GetObjectsAsync(connection, ct)).Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).Take(maxTables);
        foreach (var table in tables)
        {
            ct.ThrowIfCancellationRequested();
            DataTable dt;
            // A table whose data fails to load is skipped and the search moves on.
            try { dt = await provider.GetTableDataAsync(connection, table.Name, maxRowsPerTable, 0, ct); }
            catch { continue; }
            // The row number counts from 1 within the rows returned and is not a key from the
            // table.
            long rn = 0;
            foreach (DataRow row in dt.Rows)
            {
                rn++;
                foreach (DataColumn col in dt.Columns)
                {
                    var value = Convert.ToString(row[col]);
                    if (!string.IsNullOrEmpty(value) && value.Contains(text, StringComparison.OrdinalIgnoreCase))
                    {
                        // Values longer than 180 characters are cut to the first 180 and an
                        // ellipsis is added.
                        hits.Add(new DatabaseSearchHit(table.Name, col.ColumnName, value.Length > 180 ? value[..180] + "…" : value, rn));
                        if (hits.Count >= 500) return hits;
                    }
                }
            }
        }
        return hits;
    }
}
