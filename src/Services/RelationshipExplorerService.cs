using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public static class RelationshipExplorerService
{
    /// <summary>
    /// Every foreign key of every table, read from the table metadata one table at a time, ordered
    /// by table and key name.
    /// </summary>
    public static async Task<List<RelationshipInfo>> LoadAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection)
    {
        var rows = new List<RelationshipInfo>();
        var objects = await provider.GetObjectsAsync(connection);
        foreach (var table in objects.Where(x => x.Type.Equals("Table", StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase))
        {
            var meta = await provider.GetTableMetadataAsync(connection, table.Name);
            rows.AddRange(meta.ForeignKeys.OrderBy(fk => fk.Name, StringComparer.OrdinalIgnoreCase).Select(fk => new RelationshipInfo(fk.Name, table.Name, fk.Column, fk.ReferencedTable, fk.ReferencedColumn)));
        }
        return rows;
    }
}
