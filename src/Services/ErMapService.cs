/*
 * Writes a plain-text map of every table: a bracketed name, one line per column marked PK where it
 * applies, one line per foreign key, then a blank line.
 */
using TordeRa.Core;
using System.Text;

namespace TordeRa.Services;

public static class ErMapService
{
    public static async Task<string> BuildTextMapAsync(IDatabaseProvider provider, Models.DatabaseConnectionInfo connection)
    {
        var sb = new StringBuilder();
        var objects = await provider.GetObjectsAsync(connection);
        // Only objects whose type is exactly "Table", ignoring case, are mapped, sorted by name,
        // with metadata fetched one table at a time.
        foreach (var table in objects.Where(x => x.Type.Equals("Table", StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.Name))
        {
            var meta = await provider.GetTableMetadataAsync(connection, table.Name);
            sb.AppendLine($"[{table.Name}]");
            foreach (var c in meta.Columns)
                sb.AppendLine($"  {(c.IsPrimaryKey ? "PK" : "  ")} {c.Name} : {c.DataType}");
            foreach (var fk in meta.ForeignKeys)
                sb.AppendLine($"  FK {fk.Column} -> {fk.ReferencedTable}({fk.ReferencedColumn})");
            sb.AppendLine();
        }
        return sb.ToString();
    }
}
