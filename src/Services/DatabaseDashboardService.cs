/*
 * Builds the dashboard metrics for one connection: object counts per type, schema totals and
 * connection facts. The object list is read once. Table metadata is then read one table at a time,
 * with one GetTableMetadataAsync call per table.
 */
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public static class DatabaseDashboardService
{
    public static async Task<List<DashboardMetric>> BuildAsync(IDatabaseProvider provider, DatabaseConnectionInfo c, CancellationToken token = default)
    {
        var list = new List<DashboardMetric>();
        IReadOnlyList<DatabaseObjectInfo> objs = await provider.GetObjectsAsync(c, token);
        // Types are grouped ignoring case and ordered by name, giving one metric per type.
        foreach (IGrouping<string, DatabaseObjectInfo> g in objs.GroupBy(x => x.Type, StringComparer.OrdinalIgnoreCase).OrderBy(x => x.Key)) list.Add(new("Objects", g.Key, g.Count().ToString(), "Database object count"));
        // Any type whose name contains "table", in any case, counts as a table here.
        List<DatabaseObjectInfo> tables = objs.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).ToList();
        int withPk = 0, fks = 0, indexes = 0;
        foreach (DatabaseObjectInfo t in tables)
        {
            TableMetadata m = await provider.GetTableMetadataAsync(c, t.Name, token);
            if (m.Columns.Any(x => x.IsPrimaryKey)) withPk++; fks += m.ForeignKeys.Count; indexes += m.Indexes.Count;
        }
        // Counts tables with at least one primary-key column, shown against the number of tables
        // scanned.
        list.Add(new("Schema", "Tables with PK", withPk.ToString(), $"of {tables.Count} tables"));
        list.Add(new("Schema", "Foreign keys", fks.ToString(), "Declared relationships"));
        list.Add(new("Schema", "Indexes", indexes.ToString(), "Metadata index count"));
        list.Add(new("Connection", "Provider", provider.DisplayName, c.Name));
        list.Add(new("Connection", "Read-only", c.ReadOnly ? "Yes" : "No", "Application safety lock"));
        return list;
    }
}
