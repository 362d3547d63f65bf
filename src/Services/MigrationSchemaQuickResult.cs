/*
 * Immutable per-table summary comparing source and target column counts, with mismatch tallies.
 */
namespace TordeRa.Services;

public sealed record MigrationSchemaQuickResult(
    string Table,
    int SourceColumns,
    int TargetColumns,
    int MissingInTarget,
    int ExtraInTarget,
    bool Match);
