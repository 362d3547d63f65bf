using System.Text.Json;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Profiles of queries with their plans, newest first, in query-plan-history.json beside the
/// settings file; at most 200 are kept.
/// </summary>
public sealed class QueryPlanHistoryService
{
    private readonly string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", "query-plan-history.json");

    /// <summary>
    /// A missing or unreadable file yields an empty list.
    /// </summary>
    public List<QueryProfile> Load() { try { return File.Exists(_path) ? JsonSerializer.Deserialize<List<QueryProfile>>(File.ReadAllText(_path)) ?? new() : new(); } catch { return new(); } }

    public void Add(QueryProfile profile)
    {
        var items = Load();
        items.Insert(0, profile);
        if (items.Count > 200) items.RemoveRange(200, items.Count - 200);
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(items, new JsonSerializerOptions { WriteIndented = true }));
    }

    public void Clear() { if (File.Exists(_path)) File.Delete(_path); }
}
