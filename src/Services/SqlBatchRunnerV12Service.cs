/*
 * Splits a script with SqlBatchService.SplitStatements, drops blank pieces and runs each statement
 * in order through the provider as a query. Each statement yields one BatchRunItem holding its
 * 1-based number, success flag, row count, elapsed milliseconds, message and result table.
 */
using System.Data;
using System.Diagnostics;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public static class SqlBatchRunnerV12Service
{
    public static async Task<IReadOnlyList<BatchRunItem>> RunAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, string script, bool stopOnError, IProgress<string>? progress=null, CancellationToken token=default)
    {
        var parts=SqlBatchService.SplitStatements(script).Where(x=>!string.IsNullOrWhiteSpace(x)).ToList();
        var output=new List<BatchRunItem>();
        for(var i=0;i<parts.Count;i++)
        {
            // Cancellation is checked before each statement and throws, so results gathered so far
            // are not returned.
            token.ThrowIfCancellationRequested(); var sql=parts[i]; progress?.Report($"Running {i+1}/{parts.Count}");
            var sw=Stopwatch.StartNew();
            try
            {
                var dt=await provider.ExecuteQueryAsync(connection,sql,token); sw.Stop();
                output.Add(new BatchRunItem(i+1,sql,true,dt.Rows.Count,sw.ElapsedMilliseconds,"OK",dt));
            }
            catch(Exception ex)
            {
                sw.Stop(); output.Add(new BatchRunItem(i+1,sql,false,0,sw.ElapsedMilliseconds,ex.Message,null));
                // A failure is recorded with zero rows, no table and the exception message;
                // stopOnError skips the remaining statements.
                if(stopOnError) break;
            }
        }
        return output;
    }
}
