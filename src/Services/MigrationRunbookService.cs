/*
 * Writes a standalone HTML runbook for a migration to the given path and returns that same path.
 * The source, target, table count, steps and warnings come from
 * MigrationExecutionPreviewService.Build. The "Selected tables" list comes straight from the
 * caller's tables argument.
 */
using System.Net; using System.Text; using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MigrationRunbookService
{
 public async Task<string> BuildHtmlAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IReadOnlyList<string> tables,DatabaseConversionOptions options,string file,CancellationToken ct=default)
 {var steps=new MigrationExecutionPreviewService().Build(source,target,tables,options);var b=new StringBuilder();b.Append("<!doctype html><html><head><meta charset=\"utf-8\"><title>Migration Runbook</title><style>body{font-family:Segoe UI;max-width:1000px;margin:30px auto}li{margin:8px 0}.warn{padding:12px;border:1px solid #b77}</style></head><body>");
 // An empty warning list prints "None". The timestamp uses the round-trip "O" format in UTC. The
 // file is written as UTF-8 without a byte-order mark, replacing any existing file.
 b.Append("<h1>Migration Runbook</h1><p><b>Source:</b> ").Append(H(steps.Source)).Append("<br><b>Target:</b> ").Append(H(steps.Target)).Append("<br><b>Tables:</b> ").Append(steps.Tables).Append("</p>");b.Append("<h2>Execution steps</h2><ol>");foreach(string x in steps.Steps)b.Append("<li>").Append(H(x)).Append("</li>");b.Append("</ol><h2>Selected tables</h2><ul>");foreach(string x in tables)b.Append("<li>").Append(H(x)).Append("</li>");b.Append("</ul><h2>Warnings</h2><div class=\"warn\">");if(steps.Warnings.Count==0)b.Append("None");else foreach(string x in steps.Warnings)b.Append(H(x)).Append("<br>");b.Append("</div><p>Generated UTC: ").Append(DateTimeOffset.UtcNow.ToString("O")).Append("</p></body></html>");await File.WriteAllTextAsync(file,b.ToString(),new UTF8Encoding(false),ct);return file;}
 /// <summary>
 /// Null becomes an empty string before HTML encoding, so a value such as a&lt;b is written as
 /// a&amp;lt;b.
 /// </summary>
 internal static string H(string value)=>WebUtility.HtmlEncode(value??string.Empty);
}
