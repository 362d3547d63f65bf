/*
 * Plans and runs a primary-key-based sync of tables from one database to another. BuildPlanAsync
 * reads target table names once, then for each requested table reads source keys and row counts to
 * pick a strategy and note. SyncAsync passes the actual copy to DatabaseConversionAdvancedRunner
 * with options fixed for upserts.
 */
using TordeRa.Core;
using TordeRa.Models;
using System.Threading;
namespace TordeRa.Services;
public sealed class IncrementalSyncV18Service
{
    private readonly DatabaseProviderFactory _factory;
    public IncrementalSyncV18Service(DatabaseProviderFactory factory)=>_factory=factory;
    public async Task<List<IncrementalSyncPlanItem>> BuildPlanAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IEnumerable<string> tables,CancellationToken ct=default)
    { var sp=_factory.Get(source.Kind);var tp=_factory.Get(target.Kind);var targetNames=(await tp.GetObjectsAsync(target,ct)).Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);var list=new List<IncrementalSyncPlanItem>();
      // Key columns are ordered by ordinal. A missing target table counts as 0 rows. The "no PK"
      // note takes precedence, so a keyless table gets Append even when the target lacks it.
      // Orders with key OrderId and no target table gets UpdateExistingByPrimaryKey and the
      // "create table first" note.
      foreach(var t in tables){var m=await sp.GetTableMetadataAsync(source,t,ct);var pk=m.Columns.Where(x=>x.IsPrimaryKey).OrderBy(x=>x.Ordinal).Select(x=>x.Name).ToArray();var sr=await Count(sp,source,t,ct);var tr=targetNames.Contains(t)?await Count(tp,target,t,ct):0;var note=pk.Length==0?"No PK: incremental sync disabled; use append/replace.":targetNames.Contains(t)?"Ready for PK upsert.":"Target missing; create table first.";list.Add(new IncrementalSyncPlanItem(t,pk,sr,tr,pk.Length>0?"UpdateExistingByPrimaryKey":"Append",note));}
      return list;}
    public Task<DatabaseConversionSummary> SyncAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IReadOnlyList<string> tables,DatabaseConversionOptions baseOptions,IProgress<DatabaseConversionProgress>? progress=null,CancellationToken ct=default)
    { var options=new DatabaseConversionOptions{CreateMissingTables=baseOptions.CreateMissingTables,CopyData=true,CopyIndexes=baseOptions.CopyIndexes,CopyForeignKeys=baseOptions.CopyForeignKeys,PreservePrimaryKey=true,PreserveNullability=baseOptions.PreserveNullability,PreserveDefaults=baseOptions.PreserveDefaults,VerifyRowCounts=false,VerifySampleChecksum=baseOptions.VerifySampleChecksum,ChecksumSampleRows=baseOptions.ChecksumSampleRows,ContinueOnError=baseOptions.ContinueOnError,BatchSize=baseOptions.BatchSize,RetryCount=baseOptions.RetryCount,OrderTablesByForeignKeys=true,EnableResumeCheckpoint=baseOptions.EnableResumeCheckpoint,NormalizeUnicodeText=baseOptions.NormalizeUnicodeText,TrimTextValues=baseOptions.TrimTextValues,EmptyStringToNull=baseOptions.EmptyStringToNull,ColumnRule=baseOptions.ColumnRule,MaxBlobBytes=baseOptions.MaxBlobBytes,ValidateSchemaAfterCopy=true,ConflictMode=DatabaseConversionConflictMode.UpdateExistingByPrimaryKey}; return new DatabaseConversionAdvancedRunner(_factory).ConvertAsync(source,target,tables,options,progress,ct); }
    /// <summary>
    /// The first cell of the result is read, and Convert.ToInt64 accepts whatever integer or
    /// decimal type the provider returns for COUNT(*).
    /// </summary>
    private static async Task<long> Count(IDatabaseProvider p,DatabaseConnectionInfo c,string t,CancellationToken ct){var dt=await p.ExecuteQueryAsync(c,"SELECT COUNT(*) FROM "+p.QuoteIdentifier(t)+";",ct);return Convert.ToInt64(dt.Rows[0][0]);}
}
