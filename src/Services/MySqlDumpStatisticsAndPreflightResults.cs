/*
 * Two immutable records: one counts bytes, lines and statement kinds, the other gives a readiness
 * flag with textual findings.
 */
using System.Collections.Generic;

namespace TordeRa.Services;

public sealed record MySqlDumpStatistics(long Bytes, long Lines, long CreateTables, long Inserts, long Alters, long Drops, long Commits);

/// <summary>
/// Record equality compares Findings by reference, so two results with equal lists still differ.
/// </summary>
public sealed record SqlDumpPreflightResult(bool Ready, long Bytes, bool HasCreate, bool HasInsert, bool HasTransactionMarkers, IReadOnlyList<string> Findings);
