/*
 * Describes one database action: its UTC time, connection, details, outcome and duration,
 * defaulting to the current time and success.
 */
namespace TordeRa.Models;

public sealed class AuditLogEntry
{
    public DateTime TimeUtc { get; set; } = DateTime.UtcNow;
    public DatabaseKind Kind { get; set; }
    public string Action { get; set; } = string.Empty;
    public string Connection { get; set; } = string.Empty;
    public string Details { get; set; } = string.Empty;
    public bool Success { get; set; } = true;
    public long DurationMs { get; set; }
}
