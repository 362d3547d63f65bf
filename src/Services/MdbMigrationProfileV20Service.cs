/*
 * Stores each migration profile as an indented JSON file, one file per profile name, in a per-user
 * local application data folder. Save stamps UpdatedAt before serializing. Names, Save, Load and
 * Delete all map a name to its file through Safe, so a profile is found again under the name it
 * was saved with.
 */
namespace TordeRa.Services;
using System.Text.Json;
using TordeRa.Models;
/// <summary>Persists migration profiles as local JSON files.</summary>
public sealed class MdbMigrationProfileV20Service
{
    /// <summary>
    /// Resolved once per instance. Names and Save create the folder on demand; Load and Delete only
    /// test whether the file exists.
    /// </summary>
    private readonly string _folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),"TordeRa","mdb-v20-profiles");
    public IReadOnlyList<string> Names()
    {
        System.IO.Directory.CreateDirectory(_folder);
        // Names come from file names, so they are the sanitized forms: a profile saved as "My
        // Plan" is listed as "My_Plan", and Load("My_Plan") finds it.
        return System.IO.Directory.GetFiles(_folder,"*.json").Select(System.IO.Path.GetFileNameWithoutExtension).OrderBy(x=>x).ToList();
    }
    public void Save(MdbV20MigrationProfile p)
    {
        System.IO.Directory.CreateDirectory(_folder); p.UpdatedAt=System.DateTimeOffset.Now;
        var json=JsonSerializer.Serialize(p,new JsonSerializerOptions{WriteIndented=true}); System.IO.File.WriteAllText(System.IO.Path.Combine(_folder,Safe(p.Name)+".json"),json);
    }
    public MdbV20MigrationProfile? Load(string name)
    {
        var path=System.IO.Path.Combine(_folder,Safe(name)+".json"); return System.IO.File.Exists(path)?JsonSerializer.Deserialize<MdbV20MigrationProfile>(System.IO.File.ReadAllText(path)):null;
    }
    /// <summary>
    /// Safe keeps letters, digits, '-' and '_' and turns every other character into '_'; a null
    /// name becomes "profile". Distinct names such as "a.b" and "a b" therefore map to the same
    /// file.
    /// </summary>
    public void Delete(string name){var path=System.IO.Path.Combine(_folder,Safe(name)+".json"); if(System.IO.File.Exists(path))System.IO.File.Delete(path);}    private static string Safe(string? s)=>string.Concat((s??"profile").Select(ch=>char.IsLetterOrDigit(ch)||ch=='-'||ch=='_'?ch:'_'));
}
