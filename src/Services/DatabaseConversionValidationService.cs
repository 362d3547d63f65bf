/*
 * Checks whether a source table can be converted into a target table by comparing their columns
 * and primary keys, each side read through the provider that matches its connection kind. Each
 * difference found is added as a readable message, and the result counts as valid only when there
 * are none.
 */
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
        // Target columns are keyed without regard to case, so "Id" matches "ID"; ToDictionary
        // throws if two target columns differ only in case.
        Dictionary<string, DatabaseColumnInfo> tcols = tm.Columns.ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);
        foreach (DatabaseColumnInfo c in sm.Columns)
        {
            // Only source columns are checked, so extra columns in the target are never reported.
            if (!tcols.TryGetValue(c.Name, out DatabaseColumnInfo? tc)) msgs.Add("Missing target column: " + c.Name);
            else if (!DatabaseTypeMappingService.AreLogicallyCompatible(c.DataType, tc.DataType)) msgs.Add($"Type differs: {c.Name}: {c.DataType} -> {tc.DataType}");
        }
        HashSet<string> spk = sm.Columns.Where(x => x.IsPrimaryKey).Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        HashSet<string> tpk = tm.Columns.Where(x => x.IsPrimaryKey).Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Key columns are compared as sets, so their order is ignored, and two tables with no key
        // columns count as matching.
        if (!spk.SetEquals(tpk)) msgs.Add("Primary key shape differs.");
        // The result reports the requested table name, not the target's own spelling.
        return new(table, msgs.Count == 0, msgs);
    }
}
