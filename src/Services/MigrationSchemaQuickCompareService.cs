/*
 * Compares the column names of the same tables in two databases and reports, per table, how many
 * names are missing or extra. Each side is read through the provider that the factory returns for
 * that connection's kind.
 */
using TordeRa.Core; using TordeRa.Models;
namespace TordeRa.Services;
/// <summary>
/// Names are compared as case-insensitive sets, so duplicates collapse. For example, source {Id,
/// Name} against target {id, Email} gives one missing, one extra and a false match flag. Tables are
/// read one at a time, source first and then target.
/// </summary>
public sealed class MigrationSchemaQuickCompareService{public async Task<IReadOnlyList<MigrationSchemaQuickResult>> CompareAsync(DatabaseProviderFactory factory,DatabaseConnectionInfo source,DatabaseConnectionInfo target,IEnumerable<string> tables,CancellationToken ct=default){var sp=factory.Get(source.Kind);var tp=factory.Get(target.Kind);var list=new List<MigrationSchemaQuickResult>();foreach(var table in tables){ct.ThrowIfCancellationRequested();var sm=await sp.GetTableMetadataAsync(source,table,ct);var tm=await tp.GetTableMetadataAsync(target,table,ct);var s=sm.Columns.Select(x=>x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);var t=tm.Columns.Select(x=>x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);var missing=s.Count(x=>!t.Contains(x));var extra=t.Count(x=>!s.Contains(x));list.Add(new(table,s.Count,t.Count,missing,extra,missing==0&&extra==0));}return list;}}
