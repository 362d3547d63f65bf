/*
 * Immutable positional records carry migration data: journal entries, schema steps holding SQL
 * text and a risk label, and per-table row counts with mismatch tallies.
 */
namespace TordeRa.Models;

public sealed record MdbMigrationJournalEntry(
    DateTimeOffset Time,
    string Operation,
    string Source,
    string Target,
    string Table,
    string Status,
    string Message);

public sealed record MdbV20SchemaStep(string Table, string Operation, string Sql, string Risk, string Notes);

public sealed record MdbV20KeyDiff(string Table, long SourceRows, long TargetRows, int MissingOnTarget, int TargetOnly, int Different, string Status);

/// <summary>
/// Same fields as MdbV20KeyDiff, but a separate record type, so one cannot be passed where the
/// other is expected.
/// </summary>
public sealed record MdbV21VerificationRow(string Table, long SourceRows, long TargetRows, int MissingOnTarget, int TargetOnly, int Different, string Status);
