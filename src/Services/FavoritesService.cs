/*
 * Keeps a list of favourite strings as indented JSON in a per-user application data folder.
 */
using System.Text.Json;

namespace TordeRa.Services;

public sealed class FavoritesService
{
    private readonly string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", "favorites.json");
    public List<string> Load()
    {
        // A missing file, unreadable content or a JSON null all give an empty list.
        try { return File.Exists(_path) ? JsonSerializer.Deserialize<List<string>>(File.ReadAllText(_path)) ?? new List<string>() : new List<string>(); }
        catch { return new List<string>(); }
    }
    public void Save(IEnumerable<string> values)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        // The folder is created first; duplicates that differ only by case are removed before the
        // values are sorted and written.
        File.WriteAllText(_path, JsonSerializer.Serialize(values.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(x => x), new JsonSerializerOptions { WriteIndented = true }));
    }
}
