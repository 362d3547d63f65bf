namespace TordeRa.Services;

/// <summary>Represents the result from the dump validation pass.</summary>
public sealed record MySqlDumpValidationResult(
    bool IsValid,
    long FileBytes,
    int CreateTableCount,
    int InsertCount,
    int AlterTableCount,
    int WarningCount,
    IReadOnlyList<string> Warnings,
    string Sha256);

/// <summary>Represents the result of splitting a SQL file into parts.</summary>
public sealed record MySqlDumpSplitResult(
    IReadOnlyList<string> Files,
    string ManifestFile,
    long OriginalBytes,
    long OutputBytes);
