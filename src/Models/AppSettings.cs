/*
 * Holds application preferences with their defaults, plus lists of recent connections and past
 * query text that both start empty.
 */
namespace TordeRa.Models;

public sealed class AppSettings
{
    public int DefaultRowLimit { get; set; } = 500;
    public bool ConfirmDestructiveQueries { get; set; } = true;
    public int CommandTimeoutSeconds { get; set; } = 60;
    public bool AutoFitColumns { get; set; } = true;
    public List<DatabaseConnectionInfo> RecentConnections { get; set; } = [];
    public List<string> QueryHistory { get; set; } = [];
}
