/*
 * Collects the foreign-key links around one table: its own outgoing keys, tagged "OUT", and
 * incoming keys from every other table that references it, tagged "IN". The result is sorted by
 * direction and then by table name.
 */
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public static class DataLineageService
{
    public static async Task<List<LineageItem>> BuildAsync(IDatabaseProvider p, DatabaseConnectionInfo c, string table, CancellationToken ct = default)
    {
        var list = new List<LineageItem>();
        var objects = await p.GetObjectsAsync(c, ct);
        var own = await p.GetTableMetadataAsync(c, table, ct);
        foreach (var f in own.ForeignKeys) list.Add(new LineageItem("OUT", table, f.Column, f.ReferencedTable, f.ReferencedColumn, f.Name));
        // Table names are matched case-insensitively. A table whose metadata fails to load is
        // skipped, so one failure does not stop the scan.
        foreach (var o in objects.Where(x => x.Type.Equals("Table", StringComparison.OrdinalIgnoreCase) && !x.Name.Equals(table, StringComparison.OrdinalIgnoreCase)))
        {
            try
            {
                var m = await p.GetTableMetadataAsync(c, o.Name, ct);
                foreach (var f in m.ForeignKeys.Where(x => x.ReferencedTable.Equals(table, StringComparison.OrdinalIgnoreCase))) list.Add(new LineageItem("IN", o.Name, f.Column, table, f.ReferencedColumn, f.Name));
            }
            catch { }
        }
        // "IN" sorts before "OUT", so incoming links come first.
        return list.OrderBy(x => x.Direction).ThenBy(x => x.Table).ToList();
    }
}
