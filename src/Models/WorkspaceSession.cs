namespace TordeRa.Models;

/// <summary>
/// What Save Workspace writes and Restore Last Workspace reads back: the open connections and the
/// table and query tabs on them.
/// </summary>
public sealed class WorkspaceSession
{
    public List<DatabaseConnectionInfo> Connections { get; set; } = [];
    public List<WorkspaceTabSnapshot> Tabs { get; set; } = [];
}

/// <summary>
/// Type is "Table" (TableName set) or "Query" (Sql set); the tab finds its connection again by
/// ConnectionName and Kind.
/// </summary>
public sealed class WorkspaceTabSnapshot
{
    public string ConnectionName { get; set; } = string.Empty;
    public DatabaseKind Kind { get; set; }
    public string Type { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? TableName { get; set; }
    public string? Sql { get; set; }
}
