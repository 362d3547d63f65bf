namespace TordeRa.Services;

using TordeRa.Core;
using TordeRa.Models;

public sealed class DatabaseConversionValidationService
{
    private readonly DatabaseProviderFactory _factory;
    public DatabaseConversionValidationService(DatabaseProviderFactory factory) => _factory = factory;

    public async Task<ConversionValidationResult> ValidateAsync(DatabaseConnectionInfo source, DatabaseConnectionInfo target, string table, CancellationToken ct = default)
    {
        IDatabaseProvider sp = _factory.Get(source.Kind), tp = _factory.Get(target.Kind);
        var msgs = new List<string>();
        TableMetadata sm = await sp.GetTableMetadataAsync(source, table, ct);
        // A target table named in other letter case is read under its own spelling.
        string targetTable = (await tp.GetObjectsAsync(target, ct)).Select(x => x.Name).FirstOrDefault(x => x.Equals(table, StringComparison.OrdinalIgnoreCase)) ?? table;
        TableMetadata tm = await tp.GetTableMetadataAsync(target, targetTable, ct);
        // Target columns are matched to source columns by name ignoring case, so "Id" and "ID"
        // count as the same column. Duplicate names differing only in case make ToDictionary
        // throw.
        Dictionary<string, DatabaseColumnInfo> tcols = tm.Columns.ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);
        foreach (DatabaseColumnInfo c in sm.Columns)
        {
            // Only source columns are checked; extra columns in the target produce no message.
            if (!tcols.TryGetValue(c.Name, out DatabaseColumnInfo? tc)) msgs.Add("Missing target column: " + c.Name);
            else if (!DatabaseTypeMappingService.AreLogicallyCompatible(c.DataType, tc.DataType)) msgs.Add($"Type differs: {c.Name}: {c.DataType} -> {tc.DataType}");
        }
        HashSet<string> spk = sm.Columns.Where(x => x.IsPrimaryKey).Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        HashSet<string> tpk = tm.Columns.Where(x => x.IsPrimaryKey).Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Compares primary key membership only, ignoring column order, so (A,B) and (B,A) are
        // equal. Two tables without any key also match.
        if (!spk.SetEquals(tpk)) msgs.Add("Primary key shape differs.");
        // The table passes only when no messages were collected.
        return new(table, msgs.Count == 0, msgs);
    }
}

public static class DatabaseDashboardService
{
    public static async Task<List<DashboardMetric>> BuildAsync(IDatabaseProvider provider, DatabaseConnectionInfo c, CancellationToken token = default)
    {
        var list = new List<DashboardMetric>();
        IReadOnlyList<DatabaseObjectInfo> objs = await provider.GetObjectsAsync(c, token);
        // Object types are grouped ignoring case, so "TABLE" and "table" give one metric row.
        foreach (IGrouping<string, DatabaseObjectInfo> g in objs.GroupBy(x => x.Type, StringComparer.OrdinalIgnoreCase).OrderBy(x => x.Key)) list.Add(new("Objects", g.Key, g.Count().ToString(), "Database object count"));
        // Any type containing "table" counts, so a type name such as "system table" is included
        // too.
        List<DatabaseObjectInfo> tables = objs.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).ToList();
        int withPk = 0, fks = 0, indexes = 0;
        foreach (DatabaseObjectInfo t in tables)
        {
            TableMetadata m = await provider.GetTableMetadataAsync(c, t.Name, token);
            // Each table costs one metadata call, so this grows linearly with the table count.
            if (m.Columns.Any(x => x.IsPrimaryKey)) withPk++; fks += m.ForeignKeys.Count; indexes += m.Indexes.Count;
        }
        list.Add(new("Schema", "Tables with PK", withPk.ToString(), $"of {tables.Count} tables"));
        list.Add(new("Schema", "Foreign keys", fks.ToString(), "Declared relationships"));
        list.Add(new("Schema", "Indexes", indexes.ToString(), "Metadata index count"));
        list.Add(new("Connection", "Provider", provider.DisplayName, c.Name));
        list.Add(new("Connection", "Read-only", c.ReadOnly ? "Yes" : "No", "Application safety lock"));
        return list;
    }
}
