namespace TordeRa.Models;

/// <summary>
/// One open or recent connection; AppSettings.RecentConnections saves it as JSON, so every member
/// has a public setter.
/// </summary>
public sealed class DatabaseConnectionInfo
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public DatabaseKind Kind { get; set; }
    public string ConnectionString { get; set; } = string.Empty;
    public string? FilePath { get; set; }
    public bool ReadOnly { get; set; }

    public override string ToString() => $"{Name} ({Kind})";
}
