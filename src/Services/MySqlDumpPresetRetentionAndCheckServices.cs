/*
 * Stores MySQL dump presets and inspects dump files on disk. Presets are read from and written to
 * a JSON file under the local application data folder. The built-in set is used when that file is
 * missing, cannot be parsed, or holds null. Separate services list old dump files for cleanup,
 * count statement lines across a whole dump, and scan the start of a dump for a quick preflight
 * check. The classes share no state, and each method opens its own files.
 */
using System;using System.Collections.Generic;using System.Threading;using System.Threading.Tasks;
using System.IO;using System.Linq;using System.Text;using System.Text.Json;
using TordeRa.Models;
namespace TordeRa.Services;
/// <summary>
/// The path is fixed when the service is created, and Load and Save both use it.
/// </summary>
public sealed class MySqlDumpPresetService{private readonly string _file=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","mysql-dump-presets.json");
/// <summary>
/// Any read or parse failure returns the built-in presets instead of throwing. An empty JSON array
/// still comes back as an empty list, not the built-ins.
/// </summary>
public IReadOnlyList<MySqlDumpPreset> Load(){try{if(!File.Exists(_file))return BuiltIns();return JsonSerializer.Deserialize<List<MySqlDumpPreset>>(File.ReadAllText(_file))??BuiltIns();}catch{return BuiltIns();}}
/// <summary>
/// The folder is created first because WriteAllText does not create missing directories. The file
/// is overwritten in full, and write errors reach the caller.
/// </summary>
public void Save(IEnumerable<MySqlDumpPreset> presets){Directory.CreateDirectory(Path.GetDirectoryName(_file)!);File.WriteAllText(_file,JsonSerializer.Serialize(presets,new JsonSerializerOptions{WriteIndented=true}));}
/// <summary>
/// A new list is built on every call, so callers may change it without affecting later calls. The
/// merge presets load into a database that already has the tables, so they leave out the indexes
/// and foreign keys it already has too.
/// </summary>
public static List<MySqlDumpPreset> BuiltIns()=>new(){new("Full migration",new MySqlDumpOptions{IncludeDropTable=true,IncludeCreateTable=true,IncludeData=true,IncludeIndexes=true,IncludeForeignKeys=true}),new("Schema only",new MySqlDumpOptions{IncludeDropTable=false,IncludeCreateTable=true,IncludeData=false,IncludeIndexes=true,IncludeForeignKeys=true}),new("Data only",new MySqlDumpOptions{IncludeDropTable=false,IncludeCreateTable=false,IncludeData=true,IncludeIndexes=false,IncludeForeignKeys=false}),new("Safe merge",new MySqlDumpOptions{IncludeDropTable=false,IncludeCreateTable=true,AddIfNotExistsToCreateTable=true,IncludeData=true,IncludeIndexes=false,IncludeForeignKeys=false,InsertMode=MySqlDumpInsertMode.InsertIgnore}),new("Upsert by PK",new MySqlDumpOptions{IncludeDropTable=false,IncludeCreateTable=true,AddIfNotExistsToCreateTable=true,IncludeData=true,IncludeIndexes=false,IncludeForeignKeys=false,InsertMode=MySqlDumpInsertMode.Upsert})};
}
/// <summary>
/// The pattern also matches compressed names such as .sql.gz. A negative day count is clamped to
/// zero, so every file qualifies. For example, a file written 10.6 days ago passes days=10 and
/// reports AgeDays 10, because the cast truncates. Results are ordered oldest first, and a missing
/// folder gives an empty list.
/// </summary>
public sealed class MySqlDumpRetentionService{public IReadOnlyList<DumpRetentionCandidate> FindOlderThan(string folder,int days){if(!Directory.Exists(folder))return Array.Empty<DumpRetentionCandidate>();var now=DateTime.UtcNow;return Directory.EnumerateFiles(folder,"*.sql*").Select(x=>new FileInfo(x)).Where(x=>(now-x.LastWriteTimeUtc).TotalDays>=Math.Max(0,days)).Select(x=>new DumpRetentionCandidate(x.FullName,x.Length,x.LastWriteTimeUtc,(int)(now-x.LastWriteTimeUtc).TotalDays)).OrderByDescending(x=>x.AgeDays).ToArray();}
/// <summary>
/// An empty sequence sums to zero.
/// </summary>
public long TotalBytes(IEnumerable<DumpRetentionCandidate> items)=>items.Sum(x=>x.Bytes);
}
/// <summary>
/// The whole file is read, with cancellation checked once per line. A line counts only when the
/// keyword starts it after leading whitespace, so a statement wrapped over several lines counts
/// once.
/// </summary>
public sealed class MySqlDumpStatisticsService{public async Task<MySqlDumpStatistics> AnalyzeAsync(string file,CancellationToken ct=default){if(!File.Exists(file))throw new FileNotFoundException("SQL dump not found.",file);long lines=0,create=0,insert=0,alter=0,drop=0,commit=0;using var r=new StreamReader(file,Encoding.UTF8,true,65536);while(!r.EndOfStream){ct.ThrowIfCancellationRequested();var line=await r.ReadLineAsync()??"";lines++;var s=line.TrimStart();if(s.StartsWith("CREATE TABLE",StringComparison.OrdinalIgnoreCase))create++;if(s.StartsWith("INSERT INTO",StringComparison.OrdinalIgnoreCase)||s.StartsWith("INSERT IGNORE INTO",StringComparison.OrdinalIgnoreCase)||s.StartsWith("REPLACE INTO",StringComparison.OrdinalIgnoreCase))insert++;if(s.StartsWith("ALTER TABLE",StringComparison.OrdinalIgnoreCase))alter++;if(s.StartsWith("DROP TABLE",StringComparison.OrdinalIgnoreCase))drop++;if(s.StartsWith("COMMIT",StringComparison.OrdinalIgnoreCase))commit++;}return new MySqlDumpStatistics(new FileInfo(file).Length,lines,create,insert,alter,drop,commit);}
}
/// <summary>
/// Only the first 4000 lines are read. Keywords count anywhere in a line, and a bare COMMIT counts
/// as a transaction marker. The check passes when the file is non-empty and CREATE TABLE or INSERT
/// INTO was seen. A missing transaction marker adds a finding but does not fail the check.
/// </summary>
public sealed class MySqlSqlDumpPreflightService{public async Task<SqlDumpPreflightResult> CheckAsync(string file,CancellationToken ct=default){if(!File.Exists(file))throw new FileNotFoundException("SQL dump not found.",file);var fi=new FileInfo(file);var findings=new List<string>();bool create=false,insert=false,tx=false;using var r=new StreamReader(file,Encoding.UTF8,true,65536);for(int i=0;i<4000&&!r.EndOfStream;i++){ct.ThrowIfCancellationRequested();var line=await r.ReadLineAsync()??"";create|=line.Contains("CREATE TABLE",StringComparison.OrdinalIgnoreCase);insert|=line.Contains("INSERT INTO",StringComparison.OrdinalIgnoreCase);tx|=line.Contains("START TRANSACTION",StringComparison.OrdinalIgnoreCase)||line.Contains("COMMIT",StringComparison.OrdinalIgnoreCase);}if(fi.Length==0)findings.Add("Dump file is empty.");if(!create)findings.Add("CREATE TABLE was not detected in the scanned prefix.");if(!insert)findings.Add("INSERT INTO was not detected in the scanned prefix.");if(!tx)findings.Add("Transaction markers were not detected in the scanned prefix.");return new SqlDumpPreflightResult(fi.Length>0&&(create||insert),fi.Length,create,insert,tx,findings);}
}
