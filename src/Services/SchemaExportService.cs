/*
 * Joins the provider's create scripts into one SQL text for every object whose type contains table
 * or view, ignoring case.
 */
using System.Text;
using TordeRa.Core;
using TordeRa.Models;
namespace TordeRa.Services;
/// <summary>
/// For MySQL, foreign key checks are turned off around the script so tables can be created in any
/// order. SQL Server gets a GO after each object. An object that fails to script leaves a comment
/// and the export goes on.
/// </summary>
public static class SchemaExportService{public static async Task<string> BuildAsync(IDatabaseProvider provider,DatabaseConnectionInfo c,CancellationToken ct=default){var sb=new StringBuilder();sb.AppendLine($"-- Schema export: {c.Name}").AppendLine($"-- Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}").AppendLine();if(c.Kind==DatabaseKind.MySql)sb.AppendLine("SET FOREIGN_KEY_CHECKS=0;");var objs=await provider.GetObjectsAsync(c,ct);foreach(var o in objs.Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)||x.Type.Contains("view",StringComparison.OrdinalIgnoreCase))){try{sb.AppendLine(await provider.GetCreateScriptAsync(c,o.Name,o.Type,ct)).AppendLine(c.Kind==DatabaseKind.SqlServer?"GO":"").AppendLine("-- ------------------------------------------------------------");}catch(Exception ex){sb.AppendLine($"-- Could not script {o.Name}: {ex.Message}");}}if(c.Kind==DatabaseKind.MySql)sb.AppendLine("SET FOREIGN_KEY_CHECKS=1;");return sb.ToString();}}
