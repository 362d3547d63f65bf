/*
 * Exports binary column values to files with a SHA-256 manifest, builds review-first DELETE,
 * UPDATE and template SQL, profiles a sample of table columns, checks connections, stores
 * connection presets as JSON and masks passwords in connection strings. Database work goes through
 * an IDatabaseProvider, which supplies metadata, queries, connection tests and identifier quoting.
 * Script text is never executed here; it is returned to the caller. The classes share no in-memory
 * state; the two preset stores keep the same record type in separate files under local application
 * data.
 */
using System.Data; using System.Text.Json; using TordeRa.Core; using TordeRa.Models; using System.Security.Cryptography;
namespace TordeRa.Services;
/// <summary>
/// The folder is created before anything else, so it exists even when no blob column is found; in
/// that case an empty list returns without querying rows or writing a manifest. Rows are keyed by
/// primary-key values joined with "_" in ordinal order, or else by a 1-based row number. For
/// example, table "Order Items", column "img" and key (1, 7) give "Order_Items_img_1_7.bin". Null,
/// empty and, when maxBytes is above 0, oversized values are skipped. The manifest is written only
/// after every row, so cancelling midway leaves files without one.
/// </summary>
public sealed class BlobExportV18Service{public async Task<List<BlobExportManifestItem>> ExportAsync(IDatabaseProvider provider,DatabaseConnectionInfo c,string table,string folder,int maxBytes=0,CancellationToken ct=default){Directory.CreateDirectory(folder);var meta=await provider.GetTableMetadataAsync(c,table,ct);var blobCols=meta.Columns.Where(x=>DatabaseTypeMappingService.LogicalType(x.DataType)=="blob").ToList();if(blobCols.Count==0)return new();var dt=await provider.ExecuteQueryAsync(c,"SELECT * FROM "+provider.QuoteIdentifier(table)+";",ct);var pk=meta.Columns.Where(x=>x.IsPrimaryKey).OrderBy(x=>x.Ordinal).Select(x=>x.Name).ToArray();var manifest=new List<BlobExportManifestItem>();int rowNo=0;foreach(DataRow row in dt.Rows){ct.ThrowIfCancellationRequested();rowNo++;string key=pk.Length==0?rowNo.ToString():string.Join("_",pk.Select(k=>Safe(Convert.ToString(row[k])??"null")));foreach(var col in blobCols){if(row[col.Name] is not byte[] bytes||bytes.Length==0)continue;if(maxBytes>0&&bytes.Length>maxBytes)continue;string file=$"{Safe(table)}_{Safe(col.Name)}_{key}.bin";string path=Path.Combine(folder,file);await File.WriteAllBytesAsync(path,bytes,ct);string hash=Convert.ToHexString(SHA256.HashData(bytes));manifest.Add(new(table,col.Name,file,bytes.LongLength,hash,key));}}await File.WriteAllTextAsync(Path.Combine(folder,Safe(table)+"_blob_manifest.json"),JsonSerializer.Serialize(manifest,new JsonSerializerOptions{WriteIndented=true}),ct);return manifest;}
/// <summary>
/// Each invalid file-name or whitespace character becomes "_" one for one, so length is kept, for
/// example "a b" to "a_b".
/// </summary>
private static string Safe(string s)=>new(s.Select(ch=>Path.GetInvalidFileNameChars().Contains(ch)||char.IsWhiteSpace(ch)?'_':ch).ToArray());}
/// <summary>
/// Emits one DELETE per row, each limited by the primary-key predicate that RowSafetyV12Service
/// builds with the provider's quoting. No rows gives only the warning header.
/// </summary>
public static class BulkRowScriptV13Service{public static string BuildDelete(IDatabaseProvider p,string table,TableMetadata m,IEnumerable<DataRow> rows){var b=new System.Text.StringBuilder("-- REVIEW BEFORE EXECUTION\r\n");foreach(var r in rows)b.Append("DELETE FROM ").Append(p.QuoteIdentifier(table)).Append(" WHERE ").Append(RowSafetyV12Service.BuildPkPredicate(r,m,p.QuoteIdentifier)).AppendLine(";");return b.ToString();}
/// <summary>
/// The output is a template, not runnable SQL: the literal &lt;NEW_VALUE&gt; placeholder stays in
/// every statement until the user replaces it.
/// </summary>
public static string BuildUpdateTemplate(IDatabaseProvider p,string table,TableMetadata m,IEnumerable<DataRow> rows,string column){var b=new System.Text.StringBuilder("-- Replace <NEW_VALUE>, then review every WHERE predicate\r\n");foreach(var r in rows)b.Append("UPDATE ").Append(p.QuoteIdentifier(table)).Append(" SET ").Append(p.QuoteIdentifier(column)).Append(" = <NEW_VALUE> WHERE ").Append(RowSafetyV12Service.BuildPkPredicate(r,m,p.QuoteIdentifier)).AppendLine(";");return b.ToString();}}
public static class BulkSqlBuilder{public static string BuildTemplates(IDatabaseProvider p,string table,TableMetadata? meta){Func<string,string> q=p.QuoteIdentifier;string t=q(table);var cols=(meta?.Columns??new()).Take(8).Select(c=>c.Name).ToList();if(cols.Count==0)return $"-- Bulk templates for {t}\nSELECT * FROM {t};";var set=string.Join(", ",cols.Take(3).Select(c=>q(c)+" = @"+c));var pk=meta?.Columns.FirstOrDefault(c=>c.IsPrimaryKey)?.Name??cols[0];return $"-- REVIEW BEFORE EXECUTION\n-- Bulk UPDATE template\nUPDATE {t}\nSET {set}\nWHERE {q(pk)} = @key;\n\n-- Bulk DELETE template\nDELETE FROM {t}\nWHERE {q(pk)} = @key;\n\n-- Bulk INSERT template\nINSERT INTO {t} ({string.Join(", ",cols.Select(q))})\nVALUES ({string.Join(", ",cols.Select(c=>"@"+c))});";}}
/// <summary>
/// Profiles at most limit rows, so counts describe that sample rather than the whole table.
/// Distinct and average length work on the ordinal string form of each value; min and max compare
/// numbers (also a SQLite column mixing INTEGER and REAL values) and dates as values, for example
/// 9 before 10, and text in ordinal order. An all-null column gets null min and max and an average
/// of 0.
/// </summary>
public static class ColumnProfilerService{public static async Task<List<ColumnProfileInfo>> ProfileAsync(IDatabaseProvider provider,DatabaseConnectionInfo c,string table,int limit=5000,CancellationToken token=default){var dt=await provider.GetTableDataAsync(c,table,limit,0,token);var list=new List<ColumnProfileInfo>();foreach(DataColumn col in dt.Columns){var values=dt.Rows.Cast<DataRow>().Select(r=>r[col]).Where(v=>v is not DBNull&&v is not null).ToList();int nulls=dt.Rows.Count-values.Count;int distinct=values.Select(v=>Convert.ToString(v)??"").Distinct(StringComparer.Ordinal).Count();string? min=null,max=null;if(values.Count>0){var ss=(col.DataType==typeof(object)&&values.All(v=>v is long or double)?values.OrderBy(v=>Convert.ToDouble(v)):col.DataType!=typeof(string)&&typeof(IComparable).IsAssignableFrom(col.DataType)?values.OrderBy(v=>v):values.OrderBy(v=>Convert.ToString(v)??"",StringComparer.Ordinal)).Select(v=>Convert.ToString(v)??"").ToList();min=ss.First();max=ss.Last();}double avg=values.Count==0?0:values.Average(v=>(Convert.ToString(v)??"").Length);string sample=string.Join(" | ",values.Take(3).Select(v=>Convert.ToString(v)));list.Add(new(col.ColumnName,col.DataType.Name,dt.Rows.Count,nulls,distinct,min,max,Math.Round(avg,2),sample));}return list;}}
/// <summary>
/// A failed connection test returns just that one item, since later checks would fail too. A
/// schema-listing failure is recorded and the run continues, so success yields four items:
/// connection with latency, object count, read-only flag and provider name.
/// </summary>
public static class ConnectionDiagnosticsV12Service{public static async Task<IReadOnlyList<ConnectionDiagnosticItem>> RunAsync(IDatabaseProvider provider,DatabaseConnectionInfo connection,CancellationToken token=default){var r=new List<ConnectionDiagnosticItem>();var sw=System.Diagnostics.Stopwatch.StartNew();try{await provider.TestConnectionAsync(connection,token);sw.Stop();r.Add(new("Connection","OK",$"{sw.ElapsedMilliseconds} ms"));}catch(Exception ex){r.Add(new("Connection","ERROR",ex.Message));return r;}try{var objects=await provider.GetObjectsAsync(connection,token);r.Add(new("Schema objects","OK",$"{objects.Count} object(s)"));}catch(Exception ex){r.Add(new("Schema objects","ERROR",ex.Message));}r.Add(new("Read-only lock",connection.ReadOnly?"ON":"OFF",connection.ReadOnly?"Writes are blocked by application lock.":"Writes are allowed by application lock."));r.Add(new("Provider","INFO",provider.DisplayName));return r;}}
/// <summary>
/// Provider lookup sits inside the try, so a lookup error is reported as Failed like a connection
/// error. Latency is recorded either way, on failure as the time until the exception.
/// </summary>
public static class ConnectionHealthService{public static async Task<ConnectionHealthResult> CheckAsync(DatabaseProviderFactory factory,DatabaseConnectionInfo c,CancellationToken token=default){var sw=System.Diagnostics.Stopwatch.StartNew();try{await factory.Get(c.Kind).TestConnectionAsync(c,token);sw.Stop();return new(){Name=c.Name,Kind=c.Kind,Status="Healthy",LatencyMs=sw.ElapsedMilliseconds,Message="Connection OK"};}catch(Exception ex){sw.Stop();return new(){Name=c.Name,Kind=c.Kind,Status="Failed",LatencyMs=sw.ElapsedMilliseconds,Message=ex.Message};}}}
/// <summary>
/// Load gives an empty list when the file is missing, unreadable, invalid or holds JSON null. Save
/// overwrites the whole list. ToConnection drops the tags that FromConnection stores.
/// </summary>
public static class ConnectionPresetV13Service{private static string PathFile=>Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","connection-presets-v13.json");public static List<ConnectionPresetV13> Load(){try{return File.Exists(PathFile)?JsonSerializer.Deserialize<List<ConnectionPresetV13>>(File.ReadAllText(PathFile))??new():new();}catch{return new();}}public static void Save(IEnumerable<ConnectionPresetV13> x){Directory.CreateDirectory(Path.GetDirectoryName(PathFile)!);File.WriteAllText(PathFile,JsonSerializer.Serialize(x,new JsonSerializerOptions{WriteIndented=true}));}public static ConnectionPresetV13 FromConnection(DatabaseConnectionInfo c,string tags="")=>new(c.Name,c.Kind,c.ConnectionString,c.FilePath,c.ReadOnly,tags);public static DatabaseConnectionInfo ToConnection(ConnectionPresetV13 p)=>new(){Name=p.Name,Kind=p.Kind,ConnectionString=p.ConnectionString,FilePath=p.FilePath,ReadOnly=p.ReadOnly};}
/// <summary>
/// Keeps the same preset type as ConnectionPresetV13Service, but in profiles.json. The path is
/// fixed when the instance is built, and Load falls back to an empty list on any error.
/// </summary>
public sealed class ConnectionProfileService{private readonly string _path=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","profiles.json");public List<ConnectionPresetV13> Load(){try{if(!File.Exists(_path))return new();return System.Text.Json.JsonSerializer.Deserialize<List<ConnectionPresetV13>>(File.ReadAllText(_path))??new();}catch{return new();}}public void Save(IEnumerable<ConnectionPresetV13> profiles){Directory.CreateDirectory(Path.GetDirectoryName(_path)!);File.WriteAllText(_path,System.Text.Json.JsonSerializer.Serialize(profiles,new System.Text.Json.JsonSerializerOptions{WriteIndented=true}));}}
/// <summary>
/// Matching ignores case and replaces everything up to the next semicolon, keeping the key as
/// written but dropping the spaces around "=". For example, "PWD = abc;User=x" becomes
/// "PWD=********;User=x".
/// </summary>
public static class ConnectionStringMaskService{public static string Mask(string value)=>System.Text.RegularExpressions.Regex.Replace(value,@"(?i)(Password|Pwd)\s*=\s*([^;]*)","$1=********");}
