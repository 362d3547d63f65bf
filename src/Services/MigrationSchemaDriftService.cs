/*
 * Compares the column metadata of each listed table between the source and target databases. It
 * records columns missing from the target, extra columns in the target, data-type differences and
 * nullability differences as drift items.
 */
using TordeRa.Core; using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MigrationSchemaDriftService
{
 /// <summary>
 /// Column names are matched ignoring case, and ToDictionary throws if one table has two columns
 /// differing only by case. Type names are compared as plain text, so "int" against "integer"
 /// counts as drift. Cancellation is checked before each table, and the report's count is the
 /// number of tables requested, not the number with drift.
 /// </summary>
 public async Task<SchemaDriftReport> CompareAsync(DatabaseProviderFactory factory,DatabaseConnectionInfo source,DatabaseConnectionInfo target,IReadOnlyList<string> tables,CancellationToken ct=default)
 {var sp=factory.Get(source.Kind);var tp=factory.Get(target.Kind);var items=new List<SchemaDriftItem>();foreach(string table in tables){ct.ThrowIfCancellationRequested();var sm=await sp.GetTableMetadataAsync(source,table,ct);var tm=await tp.GetTableMetadataAsync(target,table,ct);var s=sm.Columns.ToDictionary(x=>x.Name,StringComparer.OrdinalIgnoreCase);var t=tm.Columns.ToDictionary(x=>x.Name,StringComparer.OrdinalIgnoreCase);foreach(string c in s.Keys.Where(x=>!t.ContainsKey(x)))items.Add(new(table,"MISSING_TARGET_COLUMN",c));foreach(string c in t.Keys.Where(x=>!s.ContainsKey(x)))items.Add(new(table,"EXTRA_TARGET_COLUMN",c));foreach(string c in s.Keys.Where(t.ContainsKey)){if(!string.Equals(s[c].DataType,t[c].DataType,StringComparison.OrdinalIgnoreCase))items.Add(new(table,"TYPE_DRIFT",$"{c}: {s[c].DataType} -> {t[c].DataType}"));if(s[c].IsNullable!=t[c].IsNullable)items.Add(new(table,"NULLABILITY_DRIFT",$"{c}: {s[c].IsNullable} -> {t[c].IsNullable}"));}}return new(tables.Count,items);}
}
