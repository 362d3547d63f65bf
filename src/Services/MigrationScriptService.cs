/*
 * Builds a SQL text snapshot of one database's tables and views. It writes a header, then each
 * object's create script from the provider; for MySQL, foreign key checks are switched off before
 * the scripts and back on after them.
 */
using System.Text; using TordeRa.Core; using TordeRa.Models;
namespace TordeRa.Services;
/// <summary>
/// Tables and views are ordered by type and then name. If one object fails to script, it becomes a
/// single comment line, with line breaks in the message replaced by spaces, and the snapshot goes
/// on. SQL Server scripts each get a GO line.
/// </summary>
public static class MigrationScriptService{public static async Task<string> BuildSnapshotAsync(IDatabaseProvider provider,DatabaseConnectionInfo connection,CancellationToken token=default){var sb=new StringBuilder();sb.AppendLine("-- MT MultiDB Manager 2026 schema migration snapshot");sb.AppendLine($"-- Source: {connection.Name} ({connection.Kind})");sb.AppendLine($"-- Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");if(connection.Kind==DatabaseKind.MySql)sb.AppendLine("SET FOREIGN_KEY_CHECKS=0;");var objects=await provider.GetObjectsAsync(connection,token);foreach(var o in objects.Where(x=>x.Type.ToLowerInvariant() is"table" or "view").OrderBy(x=>x.Type).ThenBy(x=>x.Name)){try{sb.AppendLine();sb.AppendLine(await provider.GetCreateScriptAsync(connection,o.Name,o.Type,token));if(connection.Kind==DatabaseKind.SqlServer)sb.AppendLine("GO");}catch(Exception ex){sb.AppendLine($"-- Could not script {o.Type} {o.Name}: {ex.Message.Replace("\r"," ").Replace("\n"," ")}" );}}if(connection.Kind==DatabaseKind.MySql)sb.AppendLine("SET FOREIGN_KEY_CHECKS=1;");return sb.ToString();}}
