using System.Text.Json;
using TordeRa.Core;
using TordeRa.Models;
namespace TordeRa.Services;
public sealed class SchemaHistoryService{
 private static string Dir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","schema-history");
 /// <summary>
 /// Invalid filename characters become '_', and the file name carries a timestamp to the second.
 /// Two captures in the same second overwrite each other.
 /// </summary>
 public async Task<SchemaSnapshot> CaptureAsync(IDatabaseProvider provider,DatabaseConnectionInfo connection,CancellationToken ct=default){var objects=await provider.GetObjectsAsync(connection,ct);var snap=new SchemaSnapshot{ConnectionName=connection.Name,CapturedAt=DateTime.Now,Objects=objects.Select(x=>x.Type+"|"+x.Name).OrderBy(x=>x).ToList()};Directory.CreateDirectory(Dir);var safe=string.Concat(connection.Name.Select(ch=>Path.GetInvalidFileNameChars().Contains(ch)?'_':ch));var path=Path.Combine(Dir,$"{safe}_{DateTime.Now:yyyyMMdd_HHmmss}.json");await File.WriteAllTextAsync(path,JsonSerializer.Serialize(snap,new JsonSerializerOptions{WriteIndented=true}),ct);return snap;}
 /// <summary>
 /// The connection name must be sanitized exactly as in CaptureAsync so that the search pattern
 /// finds the same files; only the name followed by CaptureAsync's timestamp counts, so another
 /// connection named with this one's name, an underscore and more keeps its own files. Newest files
 /// come first, sorted by write time. Names that sanitize to the same string share one set of files.
 /// </summary>
 public IReadOnlyList<string> ListFiles(string connectionName){if(!Directory.Exists(Dir))return Array.Empty<string>();var safe=string.Concat(connectionName.Select(ch=>Path.GetInvalidFileNameChars().Contains(ch)?'_':ch));return Directory.GetFiles(Dir,safe+"_*.json").Where(f=>System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(f),"^"+System.Text.RegularExpressions.Regex.Escape(safe)+@"_\d{8}_\d{6}\.json$")).OrderByDescending(File.GetLastWriteTime).ToList();}
 /// <summary>
 /// A missing or corrupt file returns null instead of throwing.
 /// </summary>
 public SchemaSnapshot? Load(string path){try{return JsonSerializer.Deserialize<SchemaSnapshot>(File.ReadAllText(path));}catch{return null;}}
 /// <summary>
 /// Entries are "Type|Name" and are compared without regard to case, so a change only in letter
 /// case is reported as neither added nor removed.
 /// </summary>
 public static string Diff(SchemaSnapshot older,SchemaSnapshot newer){var a=older.Objects.ToHashSet(StringComparer.OrdinalIgnoreCase);var b=newer.Objects.ToHashSet(StringComparer.OrdinalIgnoreCase);var added=b.Except(a,StringComparer.OrdinalIgnoreCase).OrderBy(x=>x);var removed=a.Except(b,StringComparer.OrdinalIgnoreCase).OrderBy(x=>x);return $"Schema history diff\r\nOlder: {older.CapturedAt:g}\r\nNewer: {newer.CapturedAt:g}\r\n\r\nADDED\r\n{string.Join("\r\n",added)}\r\n\r\nREMOVED\r\n{string.Join("\r\n",removed)}";}
}
