using System.Data;
using System.Text.Json;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// The local audit log: one JSON entry per line in audit-log.jsonl beside the settings file, so a
/// write only appends and never rewrites the log.
/// </summary>
public sealed class AuditLogService
{
    private readonly string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", "audit-log.jsonl");

    /// <summary>
    /// Writing is best effort: the main window writes from its own error handlers, so a log that
    /// cannot be written must not raise a second error there.
    /// </summary>
    public void Write(AuditLogEntry entry)
    {
        try { Directory.CreateDirectory(Path.GetDirectoryName(_path)!); File.AppendAllText(_path, JsonSerializer.Serialize(entry) + Environment.NewLine); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// The newest entries first, at most maxEntries of them; a missing log gives an empty table and
    /// lines that do not parse are skipped.
    /// </summary>
    public DataTable Load(int maxEntries)
    {
        var table = new DataTable("AuditLog");
        table.Columns.Add("TimeUtc", typeof(DateTime)); table.Columns.Add("Action"); table.Columns.Add("Connection"); table.Columns.Add("Kind");
        table.Columns.Add("Success", typeof(bool)); table.Columns.Add("DurationMs", typeof(long)); table.Columns.Add("Details");
        if (!File.Exists(_path)) return table;
        foreach (var line in File.ReadAllLines(_path).Reverse())
        {
            if (table.Rows.Count >= maxEntries) break;
            AuditLogEntry? e;
            try { e = JsonSerializer.Deserialize<AuditLogEntry>(line); } catch (JsonException) { continue; }
            if (e is null) continue;
            table.Rows.Add(e.TimeUtc, e.Action, e.Connection, e.Kind.ToString(), e.Success, e.DurationMs, e.Details);
        }
        return table;
    }

    public void Clear() { if (File.Exists(_path)) File.Delete(_path); }
}
