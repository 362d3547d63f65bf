using System.Data; using System.Security.Cryptography; using System.Text;using TordeRa.Core; using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MdbTwoWaySyncV20Service
{
 private readonly DatabaseProviderFactory _f; public MdbTwoWaySyncV20Service(DatabaseProviderFactory f)=>_f=f;
 public async Task<List<MdbV20KeyDiff>> PreviewAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IEnumerable<string> tables,int sample,CancellationToken ct=default)
 {var sp=_f.Get(source.Kind);var tp=_f.Get(target.Kind);var res=new List<MdbV20KeyDiff>();
 foreach(var table in tables){ct.ThrowIfCancellationRequested();var sm=await sp.GetTableMetadataAsync(source,table,ct);
 // With no primary key, rows cannot be matched, so only the row counts are reported, with the
 // status NO_PK. A target table that cannot be read, for example because it does not exist yet, is
 // reported as MISSING_TARGET and the preview goes on with the next table.
 var pk=sm.Columns.Where(x=>x.IsPrimaryKey).OrderBy(x=>x.Ordinal).Select(x=>x.Name).ToArray();if(pk.Length==0){res.Add(new(table,await Count(sp,source,table,ct),await SafeCount(tp,target,table,ct),0,0,0,"NO_PK"));continue;}
 var st=await ReadSample(sp,source,table,pk,sample,ct);DataTable tt;try{tt=await ReadSample(tp,target,table,pk,sample,ct);}catch(Exception ex) when(ex is not OperationCanceledException){res.Add(new(table,await Count(sp,source,table,ct),0,0,0,0,"MISSING_TARGET"));continue;}var s=Index(st,pk);var t=Index(tt,pk);
 // Counts cover only the sampled rows, not the whole table. A key in both samples counts as
 // different when its row hashes differ, and the hash covers every column in ItemArray order, so
 // the two sides need the same column order.
 int missing=s.Keys.Count(k=>!t.ContainsKey(k));int targetOnly=t.Keys.Count(k=>!s.ContainsKey(k));int diff=s.Keys.Where(t.ContainsKey).Count(k=>s[k]!=t[k]);
 res.Add(new(table,await Count(sp,source,table,ct),await SafeCount(tp,target,table,ct),missing,targetOnly,diff,missing+targetOnly+diff==0?"MATCH":"DIFF"));}
 return res;
}
 public Task<DatabaseConversionSummary> SyncSourceToTargetAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IReadOnlyList<string> tables,DatabaseConversionOptions options,IProgress<DatabaseConversionProgress> progress,CancellationToken ct)=>new IncrementalSyncV18Service(_f).SyncAsync(source,target,tables,options,progress,ct);
 /// <summary>
 /// The same one-way sync runs with source and target swapped, so data flows from target into
 /// source.
 /// </summary>
 public Task<DatabaseConversionSummary> SyncTargetToSourceAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IReadOnlyList<string> tables,DatabaseConversionOptions options,IProgress<DatabaseConversionProgress> progress,CancellationToken ct)=>new IncrementalSyncV18Service(_f).SyncAsync(target,source,tables,options,progress,ct);
 /// <summary>
 /// Each side samples at most 5000 rows, and at most 500 DELETE statements are drafted. When the
 /// authoritative sample is full, only other-side keys up to the last key both samples share count
 /// (Index keeps each sample's key order), since keys beyond the authoritative window may exist
 /// there. A table the other side cannot read gets a note instead. The text is only returned, never
 /// executed.
 /// </summary>
 public async Task<string> BuildDeletePreviewSqlAsync(DatabaseConnectionInfo authoritative,DatabaseConnectionInfo other,string table,CancellationToken ct=default)
 {var ap=_f.Get(authoritative.Kind);var op=_f.Get(other.Kind);var meta=await ap.GetTableMetadataAsync(authoritative,table,ct);var pk=meta.Columns.Where(x=>x.IsPrimaryKey).OrderBy(x=>x.Ordinal).Select(x=>x.Name).ToArray();if(pk.Length==0)return "-- Delete detection unavailable: table has no Primary Key.";var ad=await ReadSample(ap,authoritative,table,pk,5000,ct);DataTable od;try{od=await ReadSample(op,other,table,pk,5000,ct);}catch(Exception ex) when(ex is not OperationCanceledException){return "-- Delete detection unavailable: table cannot be read on target/other side: "+ex.Message;}var a=Index(ad,pk);var o=Index(od,pk);var keys=o.Keys.ToList();if(ad.Rows.Count>=5000)keys=keys.Take(keys.FindLastIndex(a.ContainsKey)+1).ToList();var extra=keys.Where(k=>!a.ContainsKey(k)).Take(500).ToList();var lines=new List<string>{$"-- DELETE PREVIEW ONLY: {extra.Count} key(s) exist only on target/other side.","-- Review every statement before execution."};
// This splits the key at U+001F to recover the PK values in the same order as pk. A key value that
// itself contains U+001F would split into too many parts. Every value is written as a quoted
// string literal, whatever its column type.
foreach(var key in extra){var vals=key.Split('\u001F');lines.Add($"DELETE FROM {op.QuoteIdentifier(table)} WHERE {string.Join(" AND ",pk.Select((c,i)=>op.QuoteIdentifier(c)+" = "+SqlLiteral(vals[i])))};");}return string.Join(Environment.NewLine,lines);
}
 private static Dictionary<string,string> Index(DataTable dt,string[] pk){var d=new Dictionary<string,string>(StringComparer.Ordinal);foreach(DataRow r in dt.Rows){var key=string.Join("\u001F",pk.Select(c=>Canon(r[c])));d[key]=HashRow(r);}return d;}
 private static string HashRow(DataRow r){using var sha=SHA256.Create();var text=string.Join("\u001E",r.ItemArray.Select(Canon));return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));}
 /// <summary>
 /// Null and DBNull both map to "&lt;NULL&gt;", so a null never equals an empty string. Blobs are
 /// reduced to their SHA-256 hex, DateTime values are converted to UTC round-trip text and
 /// fractional numbers to their decimal value without trailing zeros (42.5 and 42.50 alike), so
 /// both sides compare by the same text whatever the server's culture or column type.
 /// </summary>
 private static string Canon(object? v)=>v is null||v is DBNull?"<NULL>":v is byte[] b?"BLOB:"+Convert.ToHexString(SHA256.HashData(b)):v is DateTime d?d.ToUniversalTime().ToString("O",System.Globalization.CultureInfo.InvariantCulture):v is double or float or decimal?MdbReconcileV19Service.Number(v):Convert.ToString(v,System.Globalization.CultureInfo.InvariantCulture)??"";
 /// <summary>
 /// The query tries LIMIT syntax first and falls back to TOP on any failure. ORDER BY on the PK
 /// makes both sides read the same leading key range, and n is raised to at least 1.
 /// </summary>
 private static async Task<DataTable> ReadSample(IDatabaseProvider p,DatabaseConnectionInfo c,string table,string[] pk,int n,CancellationToken ct){try{return await p.ExecuteQueryAsync(c,$"SELECT * FROM {p.QuoteIdentifier(table)} ORDER BY {string.Join(",",pk.Select(p.QuoteIdentifier))} LIMIT {Math.Max(1,n)};",ct);}catch{return await p.ExecuteQueryAsync(c,$"SELECT TOP {Math.Max(1,n)} * FROM {p.QuoteIdentifier(table)} ORDER BY {string.Join(",",pk.Select(p.QuoteIdentifier))};",ct);}}
 private static async Task<long> Count(IDatabaseProvider p,DatabaseConnectionInfo c,string t,CancellationToken ct){var dt=await p.ExecuteQueryAsync(c,"SELECT COUNT(*) FROM "+p.QuoteIdentifier(t)+";",ct);return Convert.ToInt64(dt.Rows[0][0]);}
 /// <summary>
 /// If the target count fails, for example because the table is missing there, this returns 0
 /// instead of throwing.
 /// </summary>
 private static async Task<long> SafeCount(IDatabaseProvider p,DatabaseConnectionInfo c,string t,CancellationToken ct){try{return await Count(p,c,t,ct);}catch{return 0;}}
 private static string SqlLiteral(string s)=>"'"+s.Replace("'","''")+"'";
}
public sealed class MdbVerificationV21Service
{
 private readonly DatabaseProviderFactory _f; public MdbVerificationV21Service(DatabaseProviderFactory f)=>_f=f;
 /// <summary>
 /// The sample size is clamped to 1..5000 before the shared preview runs.
 /// </summary>
 public async Task<List<MdbV21VerificationRow>> VerifyAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IReadOnlyList<string> tables,int sample,CancellationToken ct=default)
 {var rows=await new MdbTwoWaySyncV20Service(_f).PreviewAsync(source,target,tables,Math.Clamp(sample,1,5000),ct);return rows.Select(x=>new MdbV21VerificationRow(x.Table,x.SourceRows,x.TargetRows,x.MissingOnTarget,x.TargetOnly,x.Different,x.Status)).ToList();}
 public async Task<string> BuildDeletePreviewAsync(DatabaseConnectionInfo authoritative,DatabaseConnectionInfo other,IReadOnlyList<string> tables,CancellationToken ct=default){var svc=new MdbTwoWaySyncV20Service(_f);var blocks=new List<string>();foreach(var t in tables){ct.ThrowIfCancellationRequested();blocks.Add("-- ===== "+t+" =====");blocks.Add(await svc.BuildDeletePreviewSqlAsync(authoritative,other,t,ct));}return string.Join(Environment.NewLine+Environment.NewLine,blocks);}
}
public sealed class MigrationAuditPackageService
{
 public async Task<string> BuildAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IReadOnlyList<string> tables,DatabaseConversionOptions options,string zipFile,CancellationToken ct=default)
 {var temp=Path.Combine(Path.GetTempPath(),"TordeRa","audit-"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(temp);
 try{var manifest=new MigrationManifestService().Create(source,target,tables);await File.WriteAllTextAsync(System.IO.Path.Combine(temp,"manifest.json"),System.Text.Json.JsonSerializer.Serialize(manifest,new System.Text.Json.JsonSerializerOptions{WriteIndented=true}),ct);
 await new MigrationRunbookService().BuildHtmlAsync(source,target,tables,options,System.IO.Path.Combine(temp,"runbook.html"),ct);var preview=new MigrationExecutionPreviewService().Build(source,target,tables,options);await File.WriteAllTextAsync(System.IO.Path.Combine(temp,"execution-preview.txt"),string.Join(Environment.NewLine,preview.Steps.Concat(preview.Warnings.Select(x=>"WARNING: "+x))),new UTF8Encoding(false),ct);
 // An existing archive is replaced, and the temp folder is removed in finally, even on failure,
 // with any error during cleanup ignored.
 if(File.Exists(zipFile))File.Delete(zipFile);System.IO.Compression.ZipFile.CreateFromDirectory(temp,zipFile,System.IO.Compression.CompressionLevel.Optimal,false);return zipFile;}finally{try{Directory.Delete(temp,true);}catch{}}
}
}
public sealed class MigrationBatchPlannerService
{
 /// <summary>
 /// Duplicate table names, ignoring case, are dropped, keeping the first. A batch size below 1
 /// becomes 1, and batches are numbered from 1. For example, 5 tables with size 2 give batches of
 /// 2, 2 and 1.
 /// </summary>
 public IReadOnlyList<MigrationBatch> Build(IEnumerable<string> tables,int tablesPerBatch){int size=Math.Max(1,tablesPerBatch);var list=tables.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();return list.Chunk(size).Select((x,i)=>new MigrationBatch(i+1,x)).ToArray();}
 public string BuildText(IEnumerable<MigrationBatch> batches)=>string.Join(Environment.NewLine,batches.SelectMany(b=>new[]{$"Batch {b.Number} ({b.Tables.Count} table(s)):"}.Concat(b.Tables.Select(x=>"  - "+x))));
}
