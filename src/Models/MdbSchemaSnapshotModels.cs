/*
 * Positional records that carry a versioned, timestamped snapshot of tables with their columns,
 * indexes and foreign keys, plus per-table difference entries and per-table row-count
 * reconciliation results.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.Json;

namespace TordeRa.Models;

#pragma warning disable CS1591
public sealed record MdbSnapshotTable(string Name, List<MdbSnapshotColumn> Columns, List<MdbSnapshotIndex> Indexes, List<MdbSnapshotForeignKey> ForeignKeys);
public sealed record MdbSchemaSnapshotV19(string Version, DateTimeOffset CreatedAt, string Connection, List<MdbSnapshotTable> Tables);
/// <summary>
/// RepairSql and RollbackSql default to null, so a difference entry can be built without either
/// script.
/// </summary>
public sealed record MdbSchemaDiffItem(
    string Table,
    string Category,
    string State,
    string Detail,
    string? RepairSql = null,
    string? RollbackSql = null);
/// <summary>
/// Row totals are long, while the missing and differing counts are int.
/// </summary>
public sealed record MdbReconcileItem(
    string Table,
    long SourceRows,
    long TargetRows,
    int MissingOnTarget,
    int MissingOnSource,
    int DifferentSampleRows,
    string Status,
    List<string> Messages);
#pragma warning restore CS1591
