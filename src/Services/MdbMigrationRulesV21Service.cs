/*
 * Stores migration rules as indented JSON files, one per rule name, in a per-user local
 * application data folder that the constructor creates up front. Save, Load and Delete map a name
 * to its file through Safe, so Load and Delete find what Save wrote.
 */
using System.Text.Json;using System.Linq;using System.IO;using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MdbMigrationRulesV21Service
{
    private readonly string _dir;
    /// <summary>
    /// The folder is created only here; Names reads it without creating it again.
    /// </summary>
    public MdbMigrationRulesV21Service(){_dir=Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),"TordeRa","mdb-v21-rules");Directory.CreateDirectory(_dir);}    public IReadOnlyList<string> Names()=>Directory.GetFiles(_dir,"*.json").Select(Path.GetFileNameWithoutExtension).Where(x=>x is not null).Select(x=>x!).OrderBy(x=>x).ToList();
    /// <summary>
    /// A null, empty or whitespace name is rejected before anything is written. A rule whose
    /// sanitized name matches an existing file overwrites that file.
    /// </summary>
    public void Save(MdbV21MigrationRule rule){if(string.IsNullOrWhiteSpace(rule.Name))throw new ArgumentException("Rule name is required.");File.WriteAllText(Path.Combine(_dir,Safe(rule.Name)+".json"),JsonSerializer.Serialize(rule,new JsonSerializerOptions{WriteIndented=true}));}
    public MdbV21MigrationRule? Load(string name){var p=Path.Combine(_dir,Safe(name)+".json");return File.Exists(p)? JsonSerializer.Deserialize<MdbV21MigrationRule>(File.ReadAllText(p)):null;}
    public void Delete(string name){var p=Path.Combine(_dir,Safe(name)+".json");if(File.Exists(p))File.Delete(p);}
    /// <summary>
    /// Only characters the platform forbids in file names become '_'. Spaces and dots are kept,
    /// unlike the profile mapping, which keeps only letters, digits, '-' and '_'.
    /// </summary>
    private static string Safe(string s)=>string.Concat(s.Select(ch=>Path.GetInvalidFileNameChars().Contains(ch)?'_':ch));
}
