/*
 * Keeps AppSettings as indented JSON in settings.json under the user's local application data
 * folder.
 */
using System.IO;
using System.Text.Json;
using TordeRa.Models;

namespace TordeRa.Services;

public sealed class SettingsService
{
    private readonly string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", "settings.json");
    /// <summary>
    /// A missing file, a null result or any read or parse exception all give a fresh default
    /// AppSettings.
    /// </summary>
    public AppSettings Load() { try { return !File.Exists(_path)?new(): JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_path))??new(); } catch { return new(); } }
    public void Save(AppSettings settings) { Directory.CreateDirectory(Path.GetDirectoryName(_path)!); File.WriteAllText(_path, JsonSerializer.Serialize(settings,new JsonSerializerOptions{WriteIndented=true})); }
}
