namespace TordeRa.Models;

/// <summary>
/// Options of one MySQL dump. The defaults are what the dump window shows on opening; presets
/// (saved as JSON) set only some of them, so every member has a public setter. Limits of 0 mean
/// no limit.
/// </summary>
public sealed class MySqlDumpOptions
{
    public bool AddComments { get; set; } = true;
    public bool IncludeHeaderMetadata { get; set; } = true;
    public bool IncludeDropTable { get; set; } = true;
    public bool IncludeCreateTable { get; set; } = true;
    public bool AddIfNotExistsToCreateTable { get; set; }
    public bool IncludeData { get; set; } = true;
    public bool IncludeIndexes { get; set; } = true;
    public bool IncludeForeignKeys { get; set; } = true;
    public bool DisableForeignKeyChecks { get; set; } = true;
    public bool WrapInTransaction { get; set; } = true;
    public bool UseUtf8Mb4 { get; set; } = true;
    public bool IncludeCreateDatabase { get; set; }
    public string DatabaseName { get; set; } = string.Empty;
    public bool IncludeSessionSqlMode { get; set; } = true;
    public bool IncludeTimeZoneUtc { get; set; }
    public bool IncludeTableLocks { get; set; }
    public bool IncludeAnalyzeTable { get; set; }
    public MySqlDumpInsertMode InsertMode { get; set; } = MySqlDumpInsertMode.Insert;
    public int InsertBatchRows { get; set; } = 250;
    public int MaxRowsPerTable { get; set; }
    public bool NormalizeUnicodeNfc { get; set; } = true;
    public bool TrimTextValues { get; set; }
    public bool EmptyStringToNull { get; set; }
    public int MaxTextLength { get; set; }
    public int MaxBlobBytes { get; set; }
}
