/*
 * Writes Markdown documentation for a connection: one section per table, sorted by name, holding a
 * column table plus any indexes and foreign keys.
 */
using System.Text;
using TordeRa.Core;using TordeRa.Models;
namespace TordeRa.Services;
public static class SchemaDocumentationService{
public static async Task<string> GenerateMarkdownAsync(IDatabaseProvider provider,DatabaseConnectionInfo connection,CancellationToken token=default){var sb=new StringBuilder();sb.AppendLine($"# Database Schema — {connection.Name}").AppendLine().AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}").AppendLine();
 // Only objects whose type equals Table, ignoring case, are documented; views and other types are
 // skipped.
 var objs=await provider.GetObjectsAsync(connection,token);var tables=objs.Where(o=>string.Equals(o.Type,"Table",StringComparison.OrdinalIgnoreCase)).OrderBy(o=>o.Name).ToList();
 // Cancellation is checked before each table. If the metadata for one table fails, its error goes
 // under that table's heading and the rest still run.
 foreach(var t in tables){token.ThrowIfCancellationRequested();sb.AppendLine($"## {t.Name}").AppendLine();try{var m=await provider.GetTableMetadataAsync(connection,t.Name,token);sb.AppendLine("| Column | Type | Nullable | PK | Default |").AppendLine("|---|---|---:|---:|---|");foreach(var c in m.Columns)sb.AppendLine($"| {Esc(c.Name)} | {Esc(c.DataType)} | {(c.IsNullable?"Yes":"No")} | {(c.IsPrimaryKey?"Yes":"No")} | {Esc(c.DefaultValue??"")} |");sb.AppendLine();if(m.Indexes.Count>0){sb.AppendLine("**Indexes:** "+string.Join(", ",m.Indexes.Select(i=>i.Name)));sb.AppendLine();}if(m.ForeignKeys.Count>0){sb.AppendLine("**Foreign keys:**");foreach(var f in m.ForeignKeys)sb.AppendLine($"- {f.Name}: {f.Column} → {f.ReferencedTable}.{f.ReferencedColumn}");sb.AppendLine();}}catch(Exception ex){sb.AppendLine($"> Metadata error: {Esc(ex.Message)}").AppendLine();}}
 return sb.ToString();}
/// <summary>
/// Escapes pipes and turns line breaks into spaces so a value stays inside one Markdown table cell.
/// </summary>
private static string Esc(string s)=>s.Replace("|","\\|").Replace("\r"," ").Replace("\n"," ");
}
