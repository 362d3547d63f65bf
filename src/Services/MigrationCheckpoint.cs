/*
 * Immutable record of a save timestamp, completed and pending table names, and free-text notes.
 */
using System.Text.Json;

namespace TordeRa.Services;

public sealed record MigrationCheckpoint(
    DateTimeOffset SavedUtc,
    IReadOnlyList<string> CompletedTables,
    IReadOnlyList<string> PendingTables,
    string Notes);
