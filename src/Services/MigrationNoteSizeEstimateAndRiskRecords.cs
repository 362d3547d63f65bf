/*
 * Three positional records holding migration session notes, per-table size estimates and per-table
 * risk scores.
 */
using System;
using System.Collections.Generic;

namespace TordeRa.Services;

public sealed record MigrationSessionNote(DateTimeOffset CreatedUtc, string Title, string Text);

public sealed record MigrationTableSizeEstimate(string Table, long SampleRows, long EstimatedRows, long SampleBytes, long EstimatedBytes);

/// <summary>
/// Record equality compares Reasons by list reference, not by contents.
/// </summary>
public sealed record MigrationTableRisk(string Table, int Score, string Level, IReadOnlyList<string> Reasons);
