namespace TordeRa.Models;

/// <summary>
/// Settings of one conversion run. The defaults are the ones the Database Converter window shows.
/// </summary>
public sealed class DatabaseConversionOptions
{
    public bool CreateMissingTables { get; set; } = true;
    public bool DropAndRecreate { get; set; }
    public bool ClearTargetBeforeCopy { get; set; }
    public bool CopyData { get; set; } = true;
    public bool CopyIndexes { get; set; } = true;
    public bool CopyForeignKeys { get; set; }
    public bool PreservePrimaryKey { get; set; } = true;
    public bool PreserveNullability { get; set; } = true;
    public bool PreserveDefaults { get; set; } = true;
    public bool VerifyRowCounts { get; set; } = true;
    public bool VerifySampleChecksum { get; set; } = true;
    public int ChecksumSampleRows { get; set; } = 200;
    public DatabaseConversionConflictMode ConflictMode { get; set; } = DatabaseConversionConflictMode.Append;
    public bool ContinueOnError { get; set; } = true;
    public int BatchSize { get; set; } = 250;
    public int RetryCount { get; set; } = 2;
    public bool OrderTablesByForeignKeys { get; set; } = true;
    public bool EnableResumeCheckpoint { get; set; } = true;
    /// <summary>Null means the default checkpoint file for the source/target pair.</summary>
    public string? CheckpointPath { get; set; }
    public bool NormalizeUnicodeText { get; set; } = true;
    public bool TrimTextValues { get; set; }
    public bool EmptyStringToNull { get; set; }
    /// <summary>A v2.1 migration rule whose Transform is applied to the text values of its Column; null means none.</summary>
    public MdbV21MigrationRule? ColumnRule { get; set; }
    /// <summary>0 or less means no limit.</summary>
    public long MaxBlobBytes { get; set; }
    public bool ValidateSchemaAfterCopy { get; set; } = true;
    public bool StopOnValidationMismatch { get; set; }
}

/// <summary>
/// Counters and messages of a conversion run; the runner adds the counts of each table's run.
/// </summary>
public sealed class DatabaseConversionSummary
{
    public int TablesSucceeded { get; set; }
    public int TablesFailed { get; set; }
    public int TablesVerified { get; set; }
    public int TablesRetried { get; set; }
    public int TablesSkippedByCheckpoint { get; set; }
    public int VerificationMismatches { get; set; }
    public int SampleChecksumVerified { get; set; }
    public int SampleChecksumMismatches { get; set; }
    public int SchemaValidationWarnings { get; set; }
    public long RowsCopied { get; set; }
    public long RowsSkipped { get; set; }
    public long RowsUpdated { get; set; }
    public List<string> Errors { get; } = [];
    public List<string> Warnings { get; } = [];
}

/// <summary>
/// One progress report: Current is the number of the table being worked on out of Total;
/// IsWarning marks mismatch and error reports.
/// </summary>
public sealed record DatabaseConversionProgress(string Table, string Stage, int Current, int Total, string Message, bool IsWarning = false);
