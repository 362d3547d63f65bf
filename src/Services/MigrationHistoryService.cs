/*
 * Keeps a newest-first history of migration runs as a JSON array under the local application data
 * folder. Append reloads the file, inserts the entry at the front, keeps at most 500 and rewrites
 * the whole file; ExportCsv turns the same list into CSV.
 */
using System.Text.Json;
namespace TordeRa.Services; public sealed class MigrationHistoryService{private readonly string _file=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","migration-history.json"); public IReadOnlyList<MigrationHistoryEntry> Load(){try{return File.Exists(_file)?JsonSerializer.Deserialize<List<MigrationHistoryEntry>>(File.ReadAllText(_file))??new():Array.Empty<MigrationHistoryEntry>();}catch(FileNotFoundException){return Array.Empty<MigrationHistoryEntry>();}} public void Append(MigrationHistoryEntry entry){var items=Load().ToList();items.Insert(0,entry);if(items.Count>500)items=items.Take(500).ToList();Directory.CreateDirectory(Path.GetDirectoryName(_file)!);File.WriteAllText(_file,JsonSerializer.Serialize(items,new JsonSerializerOptions{WriteIndented=true}));} 
/// <summary>
/// Rows keep Load's newest-first order; timestamps use the round-trip "O" format, and a run with no
/// FinishedUtc gets an empty field.
/// </summary>
public string ExportCsv(string file){var lines=new List<string>{"StartedUtc,FinishedUtc,Source,SourceKind,Target,TargetKind,Tables,RowsCopied,Succeeded,Failed,Status,Notes"}; foreach(var x in Load())lines.Add(string.Join(",",Csv(x.StartedUtc.ToString("O")),Csv(x.FinishedUtc?.ToString("O")??""),Csv(x.SourceName),x.SourceKind,Csv(x.TargetName),x.TargetKind,x.TableCount,x.RowsCopied,x.TablesSucceeded,x.TablesFailed,Csv(x.Status),Csv(x.Notes))); File.WriteAllLines(file,lines);return file;} 
 /// <summary>
 /// Doubles inner quotes and wraps the value in quotes, so a"b,c becomes "a""b,c" and stays one
 /// field.
 /// </summary>
 private static string Csv(string s)=>"\""+s.Replace("\"","\"\"")+"\""; }
