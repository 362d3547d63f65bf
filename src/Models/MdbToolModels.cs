namespace TordeRa.Models;

/// <summary>
/// A saved v2.0 migration setup; MdbMigrationProfileV20Service writes it as JSON.
/// </summary>
public sealed class MdbV20MigrationProfile
{
    public string Name { get; set; } = string.Empty;
    public Guid SourceConnectionId { get; set; }
    public Guid TargetConnectionId { get; set; }
    public List<string> Tables { get; set; } = new();
    public bool NormalizeUnicode { get; set; }
    public bool TrimText { get; set; }
    public bool EmptyToNull { get; set; }
    public int MaxBlobMb { get; set; }
    public bool EnableResume { get; set; }
    public bool ContinueOnError { get; set; }
    public int BatchSize { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>
/// A saved v2.1 migration rule; MdbMigrationRulesV21Service writes it as JSON.
/// </summary>
public sealed class MdbV21MigrationRule
{
    public string Name { get; set; } = string.Empty;
    public Guid SourceConnectionId { get; set; }
    public Guid TargetConnectionId { get; set; }
    public List<string> Tables { get; set; } = new();
    public string? Column { get; set; }
    public string Transform { get; set; } = string.Empty;
    public string? Find { get; set; }
    public string? Replace { get; set; }
    public bool NormalizeUnicode { get; set; }
    public bool TrimText { get; set; }
    public bool EmptyToNull { get; set; }
    public int BatchSize { get; set; }
    public int MaxBlobMb { get; set; }
    public bool ContinueOnError { get; set; }
    public bool EnableResume { get; set; }
    public bool DetectDeletes { get; set; }
}

/// <summary>
/// One finding of the MDB schema audit; Column is null for table-level findings.
/// </summary>
public sealed record MdbSchemaAuditItem(string Table, string Severity, string Category, string Message, string? Column);

/// <summary>
/// One table of a bulk ADD COLUMN plan; Runnable is false when the column exists and existing columns are skipped.
/// </summary>
public sealed record MdbBulkColumnPlanItem(string Table, string Column, string Sql, bool Exists, bool Runnable);

/// <summary>
/// One exported blob file with its size and SHA-256; Key is the row's primary key text (or row number).
/// </summary>
public sealed record BlobExportManifestItem(string Table, string Column, string FileName, long Bytes, string Sha256, string Key);

/// <summary>
/// One row of the Connection Health page.
/// </summary>
public sealed class ConnectionHealthResult
{
    public string Name { get; set; } = string.Empty;
    public DatabaseKind Kind { get; set; }
    public string Status { get; set; } = string.Empty;
    public long LatencyMs { get; set; }
    public string Message { get; set; } = string.Empty;
}
