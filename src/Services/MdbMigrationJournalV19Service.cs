/*
 * Keeps a per-user migration journal as JSON Lines under local application data. AppendAsync
 * creates the folder and adds one serialized entry per line. Read returns the last lines up to
 * max, using at least one, and skips lines that fail to parse or hold null. Clear deletes the
 * file.
 */
using System.Text.Json;
using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MdbMigrationJournalV19Service
{
    public static string DefaultPath{get=>Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","mdb-migration-v19-journal.jsonl");}
    public async Task AppendAsync(MdbMigrationJournalEntry entry,CancellationToken ct=default){var dir=Path.GetDirectoryName(DefaultPath)!;Directory.CreateDirectory(dir);await File.AppendAllTextAsync(DefaultPath,JsonSerializer.Serialize(entry)+Environment.NewLine,ct);}
    public List<MdbMigrationJournalEntry> Read(int max=500)=>!File.Exists(DefaultPath)?new():File.ReadLines(DefaultPath).TakeLast(Math.Max(1,max)).Select(x=>{try{return JsonSerializer.Deserialize<MdbMigrationJournalEntry>(x);}catch{return null;}}).Where(x=>x!=null).Cast<MdbMigrationJournalEntry>().ToList();
    public void Clear(){if(File.Exists(DefaultPath))File.Delete(DefaultPath);}
}
