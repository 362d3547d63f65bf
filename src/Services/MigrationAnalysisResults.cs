/*
 * Immutable records that carry migration analysis results between callers, such as table row
 * counts with column details, a table ordering with warnings, duplicate-key sample counts and an
 * execution preview.
 */
using System.Collections.Generic;
using System.Data.Common;
using MySqlConnector;

namespace TordeRa.Services
{
    public sealed record TableQuality(
        string Table,
        long Rows,
        IReadOnlyList<ColumnQuality> Columns);

    public sealed record MigrationDependencyPlan(
        IReadOnlyList<string> OrderedTables,
        IReadOnlyList<string> Warnings);

    /// <summary>
    /// HasRisk is stored as passed in and is not derived here from DuplicateRows or SampleRows.
    /// </summary>
    public sealed record DuplicateRisk(
        string Table,
        string KeyColumn,
        long SampleRows,
        long DuplicateRows,
        bool HasRisk);

    public sealed record MigrationExecutionPreview(
        string Source,
        string Target,
        int Tables,
        IReadOnlyList<string> Steps,
        IReadOnlyList<string> Warnings);
}
