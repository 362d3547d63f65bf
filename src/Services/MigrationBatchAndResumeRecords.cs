/*
 * Immutable records carry a numbered group of table names, and resume counts with table names and
 * warnings.
 */
using System.Collections.Generic;

namespace TordeRa.Services;

public sealed record MigrationBatch(int Number, IReadOnlyList<string> Tables);

/// <summary>
/// Record equality compares the two list fields by reference, not by their contents.
/// </summary>
public sealed record MigrationResumeAnalysis(
    int Completed,
    int Pending,
    int MissingFromCurrent,
    int NewlySelected,
    IReadOnlyList<string> ResumeTables,
    IReadOnlyList<string> Warnings);
