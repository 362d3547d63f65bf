/*
 * Persists named transfer profiles as one JSON array in the local application data folder; Save
 * reads the current list through Load, replaces any entry with the same name, and rewrites the
 * whole file.
 */
using System.Text.Json;

namespace TordeRa.Services;

/// <summary>転送プロファイルを%LocalAppData%の単一JSONに保存する。</summary>
public static class ConversionProfileService
{
    private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", "conversion-profiles.json");

    public static IReadOnlyList<ConversionProfile> Load()
    {
        // A missing, unreadable or malformed file yields an empty list instead of an exception.
        try { return File.Exists(FilePath) ? JsonSerializer.Deserialize<List<ConversionProfile>>(File.ReadAllText(FilePath)) ?? new() : Array.Empty<ConversionProfile>(); }
        catch { return Array.Empty<ConversionProfile>(); }
    }

    public static void Save(ConversionProfile profile)
    {
        var list = Load().Where(x => !x.Name.Equals(profile.Name, StringComparison.OrdinalIgnoreCase)).ToList();
        list.Add(profile);
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(list.OrderBy(x => x.Name), new JsonSerializerOptions { WriteIndented = true }));
    }
}
