using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Preflight of one table; row counts stay null when they were not read (TargetRows for a missing
/// target table). The table is ready when no warning was raised.
/// </summary>
public sealed class ConversionTablePreflight
{
    public string Table { get; set; } = string.Empty;
    public bool TargetExists { get; set; }
    public long? SourceRows { get; set; }
    public long? TargetRows { get; set; }
    public List<ConversionColumnDifference> Columns { get; } = [];
    public List<string> Warnings { get; } = [];
    public bool Compatible => Warnings.Count == 0;
}

public sealed record ConversionColumnDifference(string Column, string SourceType, string TargetType, string Status);

/// <summary>
/// CompatibilityScore is a percentage rounded to one decimal.
/// </summary>
public sealed record ConversionTableValidationV18(string Table, bool SchemaCompatible, long SourceRows, long TargetRows, double CompatibilityScore, List<string> Messages);

/// <summary>
/// Saved as JSON (*.migration.json) and loaded back, so the members are the file format.
/// </summary>
public sealed record MigrationPlan(string Name, DatabaseKind SourceKind, DatabaseKind TargetKind, DateTimeOffset CreatedUtc, IReadOnlyList<MigrationPlanTable> Tables);

public sealed record MigrationPlanTable(string SourceTable, string TargetTable, bool CreateTable, bool CopyData, string Notes);

/// <summary>
/// Saved as JSON and read back by MigrationManifestVerifierService; the fingerprint covers kinds,
/// names and tables.
/// </summary>
public sealed record MigrationManifest(string Version, DateTimeOffset CreatedUtc, DatabaseKind SourceKind, string SourceName, DatabaseKind TargetKind, string TargetName, IReadOnlyList<string> Tables, string Fingerprint);

/// <summary>
/// Expected is the fingerprint stored in the file, Actual the one computed again from its content.
/// </summary>
public sealed record ManifestVerification(bool Valid, string ExpectedFingerprint, string ActualFingerprint, int TableCount);

public sealed record MigrationRetryPlan(DateTimeOffset CreatedUtc, IReadOnlyList<string> Tables, string Reason);

public sealed record MigrationReadinessScore(int Score, string Grade, IReadOnlyList<string> Findings);

/// <summary>
/// Difference is target rows minus source rows.
/// </summary>
public sealed record MigrationRowCountResult(string Table, long SourceRows, long TargetRows, long Difference, bool Match);

public sealed record MigrationTableStatistics(string Table, long SourceRows, long TargetRows, int SourceColumns, int TargetColumns, bool RowMatch, bool ColumnCountMatch);

public sealed record RowDiffHint(string Table, int ComparedRows, int DifferingCells, IReadOnlyList<string> Hints);

public sealed record TypeCompatibilityReport(int CheckedColumns, IReadOnlyList<TypeCompatibilityItem> Items);

public sealed record TypeCompatibilityItem(string Table, string Column, string SourceType, string TargetType, string Level, string Note);

public sealed record NameSanitization(string Original, string Suggested, bool Changed);

public sealed record MigrationValidationSummary(int Tables, int RowCountMatches, int RowCountMismatches, IReadOnlyList<string> Messages);

/// <summary>
/// Checks a finished migration: row counts on both sides and the schema of every table.
/// </summary>
public sealed class MigrationValidationSummaryService
{
    public async Task<MigrationValidationSummary> ValidateAsync(DatabaseProviderFactory factory, DatabaseConnectionInfo source, DatabaseConnectionInfo target, IReadOnlyList<string> tables, CancellationToken ct = default)
    {
        var counts = await new MigrationRowCountVerifierService().VerifyAsync(factory.Get(source.Kind), source, factory.Get(target.Kind), target, tables, ct);
        var messages = counts.Where(x => !x.Match).Select(x => $"{x.Table}: source rows={x.SourceRows:N0}, target rows={x.TargetRows:N0}").ToList();
        var schema = new DatabaseConversionValidationService(factory);
        foreach (var table in tables)
            messages.AddRange((await schema.ValidateAsync(source, target, table, ct)).Messages.Select(m => table + ": " + m));
        return new(counts.Count, counts.Count(x => x.Match), counts.Count(x => !x.Match), messages);
    }
}
