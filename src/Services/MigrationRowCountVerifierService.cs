/*
 * Compares per-table row counts between source and target, querying each provider with COUNT(*)
 * one table at a time, source first.
 */
using TordeRa.Core;using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MigrationRowCountVerifierService
{
    public async Task<IReadOnlyList<MigrationRowCountResult>> VerifyAsync(IDatabaseProvider sourceProvider,DatabaseConnectionInfo source,IDatabaseProvider targetProvider,DatabaseConnectionInfo target,IEnumerable<string> tables,CancellationToken ct=default)
    {
        var results=new List<MigrationRowCountResult>();
        foreach(var table in tables)
        {
            ct.ThrowIfCancellationRequested();
            long s=await CountAsync(sourceProvider,source,table,ct);
            long t=await CountAsync(targetProvider,target,table,ct);
            // The difference is target minus source, so 90 target rows against 100 source rows
            // gives -10.
            results.Add(new(table,s,t,t-s,s==t));
        }
        return results;
    }
    /// <summary>
    /// An empty result set counts as zero rows; otherwise the first cell is converted to long.
    /// </summary>
    private static async Task<long> CountAsync(IDatabaseProvider provider,DatabaseConnectionInfo c,string table,CancellationToken ct){var dt=await provider.ExecuteQueryAsync(c,$"SELECT COUNT(*) AS RowCount FROM {provider.QuoteIdentifier(table)}",ct);return dt.Rows.Count==0?0:Convert.ToInt64(dt.Rows[0][0]);}
}
