/*
 * Immutable records describing a per-table incremental sync plan, a planned column change with its
 * SQL, and a schema snapshot's columns, indexes and foreign keys; being records, they compare by
 * value.
 */
namespace TordeRa.Models;

/// <summary>
/// PrimaryKeys holds several names, so the plan can describe composite keys.
/// </summary>
public sealed record IncrementalSyncPlanItem(
    string Table,
    string[] PrimaryKeys,
    long SourceRows,
    long TargetRows,
    string Mode,
    string Notes);

public sealed record MdbColumnTransformPlan(
    string Table,
    string Operation,
    string Column,
    string Sql,
    string Risk,
    string Notes);

public sealed record MdbSnapshotColumn(
    string Name,
    string DataType,
    bool Nullable,
    bool PrimaryKey,
    int Ordinal,
    string DefaultValue);

/// <summary>
/// Columns is one string, not an array, even when the index covers several columns.
/// </summary>
public sealed record MdbSnapshotIndex(
    string Name,
    string Columns,
    bool Unique,
    bool Primary);

public sealed record MdbSnapshotForeignKey(
    string Name,
    string Column,
    string ReferencedTable,
    string ReferencedColumn);
