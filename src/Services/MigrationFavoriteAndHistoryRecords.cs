/*
 * Immutable records that carry data only: a named source/target pairing with a chosen table list,
 * and one run's endpoints, timings, counts and free-text status.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Record equality compares Tables by reference, not by its items.
/// </summary>
public sealed record MigrationFavorite(
    string Name,
    Guid SourceId,
    Guid TargetId,
    IReadOnlyList<string> Tables,
    DateTimeOffset UpdatedUtc);

/// <summary>
/// FinishedUtc is nullable, so an entry can exist without an end time.
/// </summary>
public sealed record MigrationHistoryEntry(
    Guid Id,
    DateTimeOffset StartedUtc,
    DateTimeOffset? FinishedUtc,
    string SourceName,
    DatabaseKind SourceKind,
    string TargetName,
    DatabaseKind TargetKind,
    int TableCount,
    long RowsCopied,
    int TablesSucceeded,
    int TablesFailed,
    string Status,
    string Notes);
