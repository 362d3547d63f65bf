/*
 * Takes up to limit rows (at least 1) of a table from both source and target and reduces each
 * sample to a SHA-256 hex digest. It reports both row counts, both digests and whether the digests
 * match ordinally.
 */
using System.Data; using System.Security.Cryptography; using System.Text; using TordeRa.Core; using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MigrationRowSampleCompareService
{
 public async Task<RowSampleCompareResult> CompareAsync(DatabaseProviderFactory factory,DatabaseConnectionInfo source,DatabaseConnectionInfo target,string table,int limit=100,CancellationToken ct=default)
 {int take=Math.Max(1,limit);var s=await factory.Get(source.Kind).GetTableDataAsync(source,table,take,0,ct);var t=await factory.Get(target.Kind).GetTableDataAsync(target,table,take,0,ct);string sh=Hash(s),th=Hash(t);return new(table,s.Rows.Count,t.Rows.Count,sh,th,string.Equals(sh,th,StringComparison.Ordinal));}
 /// <summary>
 /// The text being hashed holds the column names in order, then every cell separated by U+001F.
 /// Reordered or renamed columns therefore change the hash even when the data is the same, while
 /// null and DBNull hash the same way.
 /// </summary>
 static string Hash(DataTable table){var sb=new StringBuilder();foreach(DataColumn c in table.Columns)sb.Append(c.ColumnName).Append('|');sb.AppendLine();foreach(DataRow r in table.Rows){foreach(object? i in r.ItemArray)sb.Append(i is null or DBNull?"<NULL>":Convert.ToString(i)).Append('\u001F');sb.AppendLine();}return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString())));}
}
