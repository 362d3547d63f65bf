/*
 * Immutable result records: one compares row counts and hashes for a table's sample, and the
 * others collect per-table schema drift findings into a report.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using MySqlConnector;
using Npgsql;

namespace TordeRa.Services;

public sealed record RowSampleCompareResult(
    string Table,
    int SourceRows,
    int TargetRows,
    string SourceHash,
    string TargetHash,
    bool Match);

public sealed record SchemaDriftItem(
    string Table,
    string Kind,
    string Detail);

public sealed record SchemaDriftReport(
    int TablesChecked,
    IReadOnlyList<SchemaDriftItem> Items)
{
    /// <summary>
    /// Drift is reported whenever at least one item exists, whatever TablesChecked holds.
    /// </summary>
    public bool HasDrift => Items.Count > 0;
}
