/*
 * Compares each requested table between a source and a target database and produces one validation
 * row per table: whether the target table exists, which source columns are missing or have
 * incompatible types, whether the primary-key column sets match, and whether row counts agree. The
 * rows feed a percentage score and a pass flag. AnalyzeAsync gets metadata and counts through the
 * providers that the factory returns for each connection's kind. The resulting list can then be
 * written as indented JSON or as an HTML table.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using TordeRa.Core;
using TordeRa.Models;
namespace TordeRa.Services;
public sealed class ConversionValidationReportV18Service{private readonly DatabaseProviderFactory _factory;public ConversionValidationReportV18Service(DatabaseProviderFactory factory)=>_factory=factory;
/// <summary>
/// Scoring has one point per source column found in the target, one for identical primary-key sets
/// and one for equal row counts, divided by columns plus two. For example, 8 columns with 7 found,
/// a matching key and differing counts gives 8/10, which is 80.0. A type mismatch costs no point,
/// but its message clears the pass flag. HashSet.TryGetValue yields the target's own spelling of
/// the table name, and that spelling is used for the target queries. A missing target table scores
/// 0, with its target rows set to 0.
/// </summary>
public async Task<List<ConversionTableValidationV18>> AnalyzeAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IEnumerable<string> tables,CancellationToken ct=default){var sp=_factory.Get(source.Kind);var tp=_factory.Get(target.Kind);var result=new List<ConversionTableValidationV18>();var targetObjects=await tp.GetObjectsAsync(target,ct);var names=targetObjects.Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);foreach(var table in tables){ct.ThrowIfCancellationRequested();var msgs=new List<string>();var sm=await sp.GetTableMetadataAsync(source,table,ct);if(!names.TryGetValue(table,out var targetTable)){result.Add(new ConversionTableValidationV18(table,false,await CountAsync(sp,source,table,ct),0,0,new(){"Target table missing."}));continue;}var tm=await tp.GetTableMetadataAsync(target,targetTable,ct);var tdict=tm.Columns.ToDictionary(x=>x.Name,StringComparer.OrdinalIgnoreCase);double points=0,total=Math.Max(1,sm.Columns.Count+2);foreach(var c in sm.Columns){if(!tdict.TryGetValue(c.Name,out var tc)){msgs.Add("Missing column: "+c.Name);continue;}points++;if(!DatabaseTypeMappingService.AreLogicallyCompatible(c.DataType,tc.DataType))msgs.Add($"Type mismatch {c.Name}: {c.DataType} -> {tc.DataType}");}var spk=sm.Columns.Where(x=>x.IsPrimaryKey).Select(x=>x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);var tpk=tm.Columns.Where(x=>x.IsPrimaryKey).Select(x=>x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);if(spk.SetEquals(tpk))points++;else msgs.Add("Primary key differs.");var srows=await CountAsync(sp,source,table,ct);var trows=await CountAsync(tp,target,targetTable,ct);if(srows==trows)points++;else msgs.Add($"Row count differs: {srows:N0} -> {trows:N0}");result.Add(new ConversionTableValidationV18(table,msgs.Count==0,srows,trows,Math.Round(points/total*100,1),msgs));}return result;}
public async Task SaveJsonAsync(string path,IReadOnlyList<ConversionTableValidationV18> rows,CancellationToken ct=default)=>await File.WriteAllTextAsync(path,JsonSerializer.Serialize(rows,new JsonSerializerOptions{WriteIndented=true}),ct);
/// <summary>
/// Table names and the joined messages are HTML-encoded, while numbers and the PASS/CHECK label are
/// written as they are.
/// </summary>
public async Task SaveHtmlAsync(string path,IReadOnlyList<ConversionTableValidationV18> rows,CancellationToken ct=default){var sb=new StringBuilder("<!doctype html><meta charset=\"utf-8\"><title>Conversion Validation</title><style>body{font-family:Segoe UI}table{border-collapse:collapse}th,td{border:1px solid #bbb;padding:6px}th{background:#eee}</style><h1>Conversion Validation Report</h1><table><tr><th>Table</th><th>Pass</th><th>Score</th><th>Source Rows</th><th>Target Rows</th><th>Messages</th></tr>");foreach(var r in rows)sb.Append("<tr><td>").Append(H(r.Table)).Append("</td><td>").Append(r.SchemaCompatible?"PASS":"CHECK").Append("</td><td>").Append(r.CompatibilityScore).Append("%</td><td>").Append(r.SourceRows).Append("</td><td>").Append(r.TargetRows).Append("</td><td>").Append(H(string.Join(" | ",r.Messages))).Append("</td></tr>");sb.Append("</table>");await File.WriteAllTextAsync(path,sb.ToString(),ct);}
/// <summary>
/// Takes the first column of the first result row, and returns 0 when the query yields no rows.
/// </summary>
private static async Task<long>CountAsync(IDatabaseProvider p,DatabaseConnectionInfo c,string table,CancellationToken ct){var dt=await p.ExecuteQueryAsync(c,"SELECT COUNT(*) AS C FROM "+p.QuoteIdentifier(table)+";",ct);return dt.Rows.Count==0?0:Convert.ToInt64(dt.Rows[0][0]);}
/// <summary>
/// Null becomes an empty string before encoding, so callers can pass optional text directly.
/// </summary>
internal static string H(string? s)=>WebUtility.HtmlEncode(s??"");}
