using System.Text.Json;

namespace TordeRa.Services;

/// <summary>
/// Query recovery snapshots, newest first, in query-recovery-v13.json beside the settings file; at
/// most 200 are kept.
/// </summary>
public static class QueryRecoveryV13Service
{
    private static string PathFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", "query-recovery-v13.json");

    /// <summary>
    /// A missing or unreadable file yields an empty list.
    /// </summary>
    public static List<QueryRecoveryItem> Load() { try { return File.Exists(PathFile) ? JsonSerializer.Deserialize<List<QueryRecoveryItem>>(File.ReadAllText(PathFile)) ?? new() : new(); } catch { return new(); } }

    /// <summary>
    /// Each snapshot gets a new Id, so saving the same query twice keeps two snapshots.
    /// </summary>
    public static void Save(string title, string connectionName, string sql)
    {
        var item = new QueryRecoveryItem(Guid.NewGuid().ToString("N"), title, connectionName, sql, DateTime.UtcNow);
        var items = Load();
        items.Insert(0, item);
        Write(items.Take(200));
    }

    public static void Delete(string id) => Write(Load().Where(x => x.Id != id));

    public static void Clear() => Write(Enumerable.Empty<QueryRecoveryItem>());

    private static void Write(IEnumerable<QueryRecoveryItem> items) { Directory.CreateDirectory(Path.GetDirectoryName(PathFile)!); File.WriteAllText(PathFile, JsonSerializer.Serialize(items, new JsonSerializerOptions { WriteIndented = true })); }
}
