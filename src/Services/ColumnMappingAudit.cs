/*
 * Immutable record carrying one table's source and target column counts, match tallies and warning
 * messages.
 */
using System.Data.Common;

namespace TordeRa.Services;

public sealed record ColumnMappingAudit(
    string Table,
    int SourceColumns,
    int TargetColumns,
    int ExactMatches,
    int MissingInTarget,
    int ExtraInTarget,
    IReadOnlyList<string> Warnings);
