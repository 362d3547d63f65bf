/*
 * Compares requested source tables with a target database before a conversion, producing per-table
 * column differences, a repair script of ADD COLUMN statements, and a plain-text report. Each
 * async method resolves one provider per side from the injected factory, lists target objects once
 * to see which tables exist there, then reads each table's metadata from both sides. AnalyzeAsync
 * also counts rows through CountAsync, and its results feed the static BuildTextReport. Suggested
 * target types come from DatabaseTypeMappingService.
 */
using System.Data;
using System.Text;
using TordeRa.Models;
namespace TordeRa.Services;
public sealed class DatabaseConversionPreflightService
{
 private readonly Core.DatabaseProviderFactory _factory;
 public DatabaseConversionPreflightService(Core.DatabaseProviderFactory factory)=>_factory=factory;
 public async Task<IReadOnlyList<ConversionTablePreflight>> AnalyzeAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IEnumerable<string> tables,CancellationToken ct=default)
 {
  var sourceProvider=_factory.Get(source.Kind);var targetProvider=_factory.Get(target.Kind);
  // Any object whose type contains "table" counts, case-insensitively, and name matching ignores
  // case, so "Orders" and "orders" are treated as the same table; the target is then read under
  // its own spelling.
  var targetObjects=await targetProvider.GetObjectsAsync(target,ct);var targetTables=new HashSet<string>(targetObjects.Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name),StringComparer.OrdinalIgnoreCase);
  var result=new List<ConversionTablePreflight>();
  // TryGetValue returns the target's own spelling of the table name. Source rows are counted even
  // when the target table is absent.
  foreach(var table in tables){ct.ThrowIfCancellationRequested();var item=new ConversionTablePreflight{Table=table,TargetExists=targetTables.TryGetValue(table,out var targetName)};var sm=await sourceProvider.GetTableMetadataAsync(source,table,ct);item.SourceRows=await CountAsync(sourceProvider,source,table,ct);
   // With no target table, every source column is listed with its mapped type and no warnings are
   // added. TargetRows stays unset, so the report prints "?" for it.
   if(!item.TargetExists){foreach(var col in sm.Columns.OrderBy(x=>x.Ordinal))item.Columns.Add(new ConversionColumnDifference(col.Name,col.DataType,DatabaseTypeMappingService.MapPreservingShape(col.DataType,target.Kind,col.IsPrimaryKey),"TARGET-MISSING"));result.Add(item);continue;}
   // If target columns differ only in case, only the first of each group is kept for matching.
   var tm=await targetProvider.GetTableMetadataAsync(target,targetName!,ct);item.TargetRows=await CountAsync(targetProvider,target,targetName!,ct);var targetCols=tm.Columns.GroupBy(x=>x.Name,StringComparer.OrdinalIgnoreCase).ToDictionary(g=>g.Key,g=>g.First(),StringComparer.OrdinalIgnoreCase);
   // Status comes from logical compatibility, not equality with the suggested mapping. For
   // example, a mapped type that is spelled differently but is compatible still yields "OK"; the
   // expected type appears only in TYPE-DIFF warning text.
   foreach(var col in sm.Columns.OrderBy(x=>x.Ordinal)){if(!targetCols.TryGetValue(col.Name,out var tc)){item.Columns.Add(new ConversionColumnDifference(col.Name,col.DataType,"<missing>","MISSING"));item.Warnings.Add("Missing target column: "+col.Name);continue;}var expected=DatabaseTypeMappingService.MapPreservingShape(col.DataType,target.Kind,col.IsPrimaryKey);var status=DatabaseTypeMappingService.AreLogicallyCompatible(col.DataType,tc.DataType)?"OK":"TYPE-DIFF";item.Columns.Add(new ConversionColumnDifference(col.Name,col.DataType,tc.DataType,status));if(status!="OK")item.Warnings.Add($"Type difference {col.Name}: source {col.DataType}, target {tc.DataType}, suggested {expected}");}
   foreach(var extra in tm.Columns.Where(x=>sm.Columns.All(s=>!s.Name.Equals(x.Name,StringComparison.OrdinalIgnoreCase))))item.Columns.Add(new ConversionColumnDifference(extra.Name,"<none>",extra.DataType,"TARGET-EXTRA"));
   result.Add(item);}
  return result;
 }
 public async Task<string> BuildMissingColumnRepairScriptAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IEnumerable<string> tables,CancellationToken ct=default)
 {
  // Target tables are detected the same way as in AnalyzeAsync, so both methods agree on which
  // tables exist.
  var sp=_factory.Get(source.Kind);var tp=_factory.Get(target.Kind);var targetObjects=await tp.GetObjectsAsync(target,ct);var targetTables=new HashSet<string>(targetObjects.Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name),StringComparer.OrdinalIgnoreCase);var lines=new List<string>{"-- Conversion repair script: ADD missing columns only","-- Review before execution."};
  // Only source columns absent by case-insensitive name get a statement. A non-nullable source
  // column "Qty" yields "ALTER TABLE <quoted table> ADD COLUMN <quoted Qty> <mapped type> NOT
  // NULL;".
  foreach(var table in tables){ct.ThrowIfCancellationRequested();if(!targetTables.TryGetValue(table,out var targetName)){lines.Add($"-- {table}: target table missing; use Create Missing Tables in Converter.");continue;}var sm=await sp.GetTableMetadataAsync(source,table,ct);var tm=await tp.GetTableMetadataAsync(target,targetName,ct);var targetCols=new HashSet<string>(tm.Columns.Select(x=>x.Name),StringComparer.OrdinalIgnoreCase);foreach(var col in sm.Columns.OrderBy(x=>x.Ordinal).Where(x=>!targetCols.Contains(x.Name))){var type=DatabaseTypeMappingService.MapPreservingShape(col.DataType,target.Kind,col.IsPrimaryKey);var nullable=col.IsNullable?string.Empty:" NOT NULL";lines.Add($"ALTER TABLE {tp.QuoteIdentifier(targetName)} ADD COLUMN {tp.QuoteIdentifier(col.Name)} {type}{nullable};");}}
  // The script is only returned as text; this method does not execute it.
  return string.Join(Environment.NewLine,lines);
 }
 /// <summary>
 /// Counts are formatted with N0 in the current culture, and status and column names are padded to
 /// fixed widths so the rows line up.
 /// </summary>
 public static string BuildTextReport(IEnumerable<ConversionTablePreflight> items)
 {var sb=new StringBuilder();foreach(var t in items){sb.AppendLine($"[{t.Table}] Target={(t.TargetExists?"EXISTS":"MISSING")} SourceRows={t.SourceRows?.ToString("N0")??"?"} TargetRows={t.TargetRows?.ToString("N0")??"?"}");foreach(var c in t.Columns)sb.AppendLine($"  {c.Status,-14} {c.Column,-28} {c.SourceType} -> {c.TargetType}");foreach(var w in t.Warnings)sb.AppendLine("  WARNING: "+w);sb.AppendLine();}return sb.ToString();}
 /// <summary>
 /// An empty result gives 0. Convert.ToInt64 accepts whichever numeric type the provider returns
 /// for COUNT(*).
 /// </summary>
 private static async Task<long> CountAsync(Core.IDatabaseProvider provider,DatabaseConnectionInfo c,string table,CancellationToken ct){var dt=await provider.ExecuteQueryAsync(c,"SELECT COUNT(*) FROM "+provider.QuoteIdentifier(table)+";",ct);return dt.Rows.Count==0?0:Convert.ToInt64(dt.Rows[0][0]);}
}
