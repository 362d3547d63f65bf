/*
 * Copies a list of tables from a source to a target one table at a time, with optional foreign-key
 * ordering, retries, schema validation after each copy, and a resume checkpoint. Tables that are
 * not yet completed are dropped or cleared first. Each table is then converted by its own
 * DatabaseConversionService call, and that call's summary is merged into the overall one. Each
 * finished table is saved to a JSON checkpoint file keyed by the source and target ids, so a rerun
 * skips it. The file is deleted once a run ends with no failed tables.
 */
using System.Text.Json;
using TordeRa.Core;
using TordeRa.Models;
namespace TordeRa.Services;
public sealed class DatabaseConversionAdvancedRunner
{
 private readonly DatabaseProviderFactory _factory; public DatabaseConversionAdvancedRunner(DatabaseProviderFactory factory)=>_factory=factory;
 public async Task<DatabaseConversionSummary>ConvertAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IReadOnlyList<string>tables,DatabaseConversionOptions options,IProgress<DatabaseConversionProgress>?progress=null,CancellationToken ct=default)
 {
   // Without foreign-key ordering, tables are processed in the order given.
   var summary=new DatabaseConversionSummary(); var ordered=tables; if(options.OrderTablesByForeignKeys)ordered=await new DatabaseDependencyOrderService(_factory).OrderAsync(source,tables,ct);
   // With resume disabled, a fresh state with no completed tables is used, so nothing is skipped.
   var checkpointSvc=new DatabaseConversionCheckpointService(); var checkpointPath=options.CheckpointPath??DatabaseConversionCheckpointService.DefaultPath(source,target); var state=options.EnableResumeCheckpoint?checkpointSvc.Load(checkpointPath,source,target):new DatabaseConversionCheckpointService.State{SourceId=source.Id,TargetId=target.Id}; var validation=new DatabaseConversionValidationService(_factory); int current=0;
   // The tables still to copy are dropped or cleared before the first is copied, children before parents, so their
   // foreign keys do not stop it.
   var tp=_factory.Get(target.Kind); await DatabaseConversionService.DropOrClearTargetAsync(tp,target,ordered.Where(t=>!options.EnableResumeCheckpoint||!state.CompletedTables.Contains(t)).ToList(),new HashSet<string>((await tp.GetObjectsAsync(target,ct)).Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name),StringComparer.OrdinalIgnoreCase),options,progress,ct);
   // The counter also advances for skipped tables, so progress positions match each table's place
   // in the ordered list.
   foreach(var table in ordered){ct.ThrowIfCancellationRequested();current++;
     if(options.EnableResumeCheckpoint&&state.CompletedTables.Contains(table)){summary.TablesSkippedByCheckpoint++;progress?.Report(new(table,"Resume",current,ordered.Count,"Skipped: already completed in checkpoint",false));continue;}
     Exception? last=null;DatabaseConversionSummary? one=null;
     // Attempts run from 0 to RetryCount, with a growing delay of 350 ms, then 700 ms and so on
     // before each retry. Cancellation is not caught and ends the whole run.
     for(int attempt=0;attempt<=Math.Max(0,options.RetryCount);attempt++){try{if(attempt>0){summary.TablesRetried++;progress?.Report(new(table,"Retry",current,ordered.Count,$"Retry {attempt}/{options.RetryCount}",false));await Task.Delay(TimeSpan.FromMilliseconds(350*attempt),ct);}
        one=await new DatabaseConversionService(_factory).ConvertAsync(source,target,new[]{table},options,progress,ct);
        // A failure reported in the summary, rather than thrown, keeps the loop going until the
        // attempts run out.
        if(one.TablesFailed==0)break; last=new InvalidOperationException(one.Errors.FirstOrDefault()??"Table conversion failed.");
     }catch(Exception ex) when(ex is not OperationCanceledException){last=ex;if(attempt>=options.RetryCount)break;}}
     // Only the summary of the last attempt that returned one is merged. A table counts as failed
     // when no attempt succeeded, and it is counted here only if every attempt threw. With
     // ContinueOnError the table gets no validation and no checkpoint entry.
     if(one!=null)Merge(summary,one); if(last!=null&&(one==null||one.TablesFailed>0)){if(one==null){summary.TablesFailed++;summary.Errors.Add(table+": "+last.Message);}if(options.ContinueOnError)continue;throw last;}
     // Warnings are recorded before any stop, so the thrown error leaves them in the summary and
     // the table out of the checkpoint.
     if(options.ValidateSchemaAfterCopy){var vr=await validation.ValidateAsync(source,target,table,ct);if(!vr.Passed){summary.SchemaValidationWarnings+=vr.Messages.Count;foreach(var m in vr.Messages)summary.Warnings.Add(table+": "+m);if(options.StopOnValidationMismatch)throw new InvalidOperationException("Schema validation failed for "+table+".");}}
     // Saving after every table means an interrupted run resumes after the last finished table.
     if(options.EnableResumeCheckpoint){state.CompletedTables.Add(table);checkpointSvc.Save(checkpointPath,state);}
   }
   // After failures the file is kept, so the next run skips the tables that did succeed.
   if(options.EnableResumeCheckpoint&&summary.TablesFailed==0)checkpointSvc.Delete(checkpointPath); return summary;
 }
 /// <summary>
 /// Adds counters and appends messages. Skip, retry and schema-warning counts are kept only by the
 /// runner and are not merged.
 /// </summary>
 private static void Merge(DatabaseConversionSummary a,DatabaseConversionSummary b){a.TablesSucceeded+=b.TablesSucceeded;a.TablesFailed+=b.TablesFailed;a.TablesVerified+=b.TablesVerified;a.VerificationMismatches+=b.VerificationMismatches;a.SampleChecksumVerified+=b.SampleChecksumVerified;a.SampleChecksumMismatches+=b.SampleChecksumMismatches;a.RowsCopied+=b.RowsCopied;a.RowsSkipped+=b.RowsSkipped;a.RowsUpdated+=b.RowsUpdated;a.Errors.AddRange(b.Errors);a.Warnings.AddRange(b.Warnings);}
}
public sealed class DatabaseConversionCheckpointService
{
 /// <summary>
 /// Populate makes deserialization fill the existing case-insensitive set instead of replacing it,
 /// so lookups stay case-insensitive after loading.
 /// </summary>
 public sealed class State{public Guid SourceId{get;set;}public Guid TargetId{get;set;}[System.Text.Json.Serialization.JsonObjectCreationHandling(System.Text.Json.Serialization.JsonObjectCreationHandling.Populate)]public HashSet<string>CompletedTables{get;set;}=new(StringComparer.OrdinalIgnoreCase);public DateTime UpdatedUtc{get;set;}=DateTime.UtcNow;}
 /// <summary>
 /// Names are sanitized, so "Sales DB" to "Archive" becomes Sales_DB_to_Archive.json. Different
 /// names can share a file, and Load's id check rejects a stale state.
 /// </summary>
 public static string DefaultPath(DatabaseConnectionInfo source,DatabaseConnectionInfo target){var root=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","conversion-checkpoints");Directory.CreateDirectory(root);return Path.Combine(root,Safe(source.Name)+"_to_"+Safe(target.Name)+".json");}
 /// <summary>
 /// An unreadable file, bad JSON, or ids that do not match all give a fresh, empty state instead of
 /// an error.
 /// </summary>
 public State Load(string path,DatabaseConnectionInfo source,DatabaseConnectionInfo target){try{if(File.Exists(path)){var st=JsonSerializer.Deserialize<State>(File.ReadAllText(path));if(st!=null&&st.SourceId==source.Id&&st.TargetId==target.Id)return st;}}catch{}return new State{SourceId=source.Id,TargetId=target.Id};}
 /// <summary>
 /// Creates the folder, so custom checkpoint paths work too.
 /// </summary>
 public void Save(string path,State state){state.UpdatedUtc=DateTime.UtcNow;Directory.CreateDirectory(Path.GetDirectoryName(path)!);File.WriteAllText(path,JsonSerializer.Serialize(state,new JsonSerializerOptions{WriteIndented=true}));}
 public void Delete(string path){if(File.Exists(path))File.Delete(path);}
 /// <summary>
 /// Null becomes "db", and every character other than a letter, digit, '_' or '-' becomes '_'.
 /// </summary>
 private static string Safe(string s)=>new string((s??"db").Select(c=>char.IsLetterOrDigit(c)||c=='_'||c=='-'?c:'_').ToArray());
}
