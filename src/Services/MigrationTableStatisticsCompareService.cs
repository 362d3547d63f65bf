/*
 * Compares one table between a source and a target connection, using the provider chosen by each
 * connection's kind to read the table's metadata and row count. It returns both row counts, both
 * column counts and two equality flags. The calls run one after another: source metadata, target
 * metadata, source count, then target count.
 */
using System.Data.Common;
using TordeRa.Core;
using TordeRa.Models;
using Microsoft.Data.SqlClient;
using Npgsql;
using MySqlConnector;
using Microsoft.Data.Sqlite;
using System.Data.OleDb;

namespace TordeRa.Services;

public sealed class MigrationTableStatisticsCompareService
{
    public async Task<MigrationTableStatistics> CompareAsync(DatabaseProviderFactory factory, DatabaseConnectionInfo source, DatabaseConnectionInfo target, string table, CancellationToken ct = default)
    {
        var sp = factory.Get(source.Kind); var tp = factory.Get(target.Kind);
        var sm = await sp.GetTableMetadataAsync(source, table, ct);
        var tm = await tp.GetTableMetadataAsync(target, table, ct);
        long sr = await CountAsync(sp, source, table, ct);
        long tr = await CountAsync(tp, target, table, ct);
        return new MigrationTableStatistics(table, sr, tr, sm.Columns.Count, tm.Columns.Count, sr == tr, sm.Columns.Count == tm.Columns.Count);
    }

    private static async Task<long> CountAsync(IDatabaseProvider p, DatabaseConnectionInfo c, string table, CancellationToken ct)
    {
        var dt = await p.ExecuteQueryAsync(c, $"SELECT COUNT(*) FROM {p.QuoteIdentifier(table)}", ct);
        // An empty result gives a count of 0 rather than throwing.
        return dt.Rows.Count == 0 ? 0 : Convert.ToInt64(dt.Rows[0][0]);
    }
}
