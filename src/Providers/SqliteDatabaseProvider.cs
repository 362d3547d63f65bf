/*
 * Implements the SQLite side of the provider contract with Microsoft.Data.Sqlite. Each method
 * opens its own connection from the connection string and disposes it before returning.
 * ExecuteAsync is the one path for arbitrary SQL, and GetTableDataAsync and ExecuteQueryAsync both
 * reuse it. Table and index names placed into SQL text go through QuoteIdentifier, while the
 * script lookup binds its name as a parameter. Saving edits is handed to ProviderChangeHelper with
 * this quoting and an @ parameter prefix.
 */
using System.Data;
using Microsoft.Data.Sqlite;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Providers;

public sealed class SqliteDatabaseProvider : IDatabaseProvider
{
    public DatabaseKind Kind => DatabaseKind.SQLite;
    public string DisplayName => "SQLite";
    /// <summary>
    /// Succeeds when the connection opens and throws whatever OpenAsync throws; disposal closes the
    /// connection again.
    /// </summary>
    public async Task TestConnectionAsync(DatabaseConnectionInfo c, CancellationToken ct = default) { using var db = new SqliteConnection(c.ConnectionString); await db.OpenAsync(ct); }
    public async Task<IReadOnlyList<DatabaseObjectInfo>> GetObjectsAsync(DatabaseConnectionInfo c, CancellationToken ct = default)
    {
        var r = new List<DatabaseObjectInfo>(); using var db = new SqliteConnection(c.ConnectionString); await db.OpenAsync(ct); using var cmd = db.CreateCommand();
        // Internal sqlite_ objects are filtered out, and the results are sorted by type and then
        // by name.
        cmd.CommandText = "SELECT name,type FROM sqlite_master WHERE type IN ('table','view','trigger','index') AND name NOT LIKE 'sqlite_%' ORDER BY type,name"; using var rd = await cmd.ExecuteReaderAsync(ct);
        while (await rd.ReadAsync(ct)) r.Add(new(rd.GetString(0), rd.GetString(1))); return r;
    }
    /// <summary>
    /// Paging values are clamped, so limit 0 becomes LIMIT 1 and offset -5 becomes OFFSET 0.
    /// </summary>
    public Task<DataTable> GetTableDataAsync(DatabaseConnectionInfo c, string t, int limit = 500, int offset = 0, CancellationToken ct = default) => ExecuteQueryAsync(c, $"SELECT * FROM {QuoteIdentifier(t)} LIMIT {Math.Max(1, limit)} OFFSET {Math.Max(0, offset)};", ct);
    public async Task<QueryExecutionResult> ExecuteAsync(DatabaseConnectionInfo c, string sql, CancellationToken ct = default)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew(); var table = new DataTable(); using var db = new SqliteConnection(c.ConnectionString); await db.OpenAsync(ct); using var cmd = db.CreateCommand(); cmd.CommandText = sql;
        using var rd = await cmd.ExecuteReaderAsync(ct);
        // DataTable.Load types a column by the driver's most frequent storage class, so 5, 7 and 12.75 in a DECIMAL column
        // came as Int64 with 12.75 rounded to 13. The rows are read as stored: a column takes its values' type when they share
        // one, object when they mix, and the driver's type when it holds none.
        if (rd.FieldCount > 0)
        {
            // Every row is buffered first so that each column's type can be chosen from all of its
            // values before the DataTable is built.
            var types = Enumerable.Range(0, rd.FieldCount).Select(rd.GetFieldType).ToArray(); var rows = new List<object[]>();
            while (await rd.ReadAsync(ct)) { var v = new object[rd.FieldCount]; rd.GetValues(v); rows.Add(v); }
            // Repeated result names get a counter appended: a second id becomes id1, and a third
            // becomes id2.
            for (var i = 0; i < types.Length; i++) { var held = rows.Select(v => v[i]).Where(x => x is not DBNull).Select(x => x.GetType()).Distinct().ToList(); var name = rd.GetName(i); for (var n = 1; table.Columns.Contains(name); n++) name = rd.GetName(i) + n; table.Columns.Add(name, held.Count == 1 ? held[0] : held.Count == 0 ? types[i] : typeof(object)); }
            // Only the first result set fills the table. The reader is advanced once before
            // RecordsAffected is read.
            foreach (var v in rows) table.Rows.Add(v); table.AcceptChanges(); await rd.NextResultAsync(ct);
        }
        // A non-negative affected count produces a changed-rows message; otherwise the message
        // reports how many rows the table holds.
        var affected = rd.RecordsAffected; sw.Stop(); return new() { Table = table, AffectedRows = affected, Elapsed = sw.Elapsed, Message = affected >= 0 ? $"{affected} row(s) affected" : $"{table.Rows.Count} row(s) returned" };
    }
    public async Task<DataTable> ExecuteQueryAsync(DatabaseConnectionInfo c, string sql, CancellationToken ct = default) => (await ExecuteAsync(c, sql, ct)).Table;
    public async Task<TableMetadata> GetTableMetadataAsync(DatabaseConnectionInfo c, string t, CancellationToken ct = default)
    {
        var m = new TableMetadata(); using var db = new SqliteConnection(c.ConnectionString); await db.OpenAsync(ct);
        // table_info columns are read by position: cid, name, type, notnull, default value and pk.
        // A column is nullable when notnull is 0 and is a key column when pk is above 0.
        using (var cmd = db.CreateCommand()) { cmd.CommandText = "PRAGMA table_info(" + QuoteIdentifier(t) + ");"; using var rd = await cmd.ExecuteReaderAsync(ct); while (await rd.ReadAsync(ct)) m.Columns.Add(new(rd.GetString(1), rd.GetString(2), rd.GetInt64(3) == 0, rd.GetInt64(5) > 0, rd.GetInt32(0), rd.IsDBNull(4) ? null : Convert.ToString(rd.GetValue(4)))); }
        // For each index in index_list, a second command on the same open connection reads
        // index_info. Its column names are joined with ", ".
        using (var cmd = db.CreateCommand()) { cmd.CommandText = "PRAGMA index_list(" + QuoteIdentifier(t) + ");"; using var rd = await cmd.ExecuteReaderAsync(ct); while (await rd.ReadAsync(ct)) { var n = rd.GetString(1); var u = rd.GetInt64(2) == 1; var cols = new List<string>(); using var c2 = db.CreateCommand(); c2.CommandText = "PRAGMA index_info(" + QuoteIdentifier(n) + ");"; using var r2 = await c2.ExecuteReaderAsync(ct); while (await r2.ReadAsync(ct)) cols.Add(r2.GetString(2)); m.Indexes.Add(new(n, u, string.Join(", ", cols))); } }
        using (var cmd = db.CreateCommand()) { cmd.CommandText = "PRAGMA foreign_key_list(" + QuoteIdentifier(t) + ");"; using var rd = await cmd.ExecuteReaderAsync(ct); while (await rd.ReadAsync(ct)) m.ForeignKeys.Add(new($"FK_{t}_{rd.GetInt64(0)}", rd.GetString(3), rd.GetString(2), rd.GetString(4))); }
        return m;
    }
    /// <summary>
    /// The connection is created here but not opened, and it is disposed after the helper finishes.
    /// </summary>
    public async Task<SaveChangesResult> ApplyChangesAsync(DatabaseConnectionInfo c, string t, DataTable changes, TableMetadata m, CancellationToken ct = default) { using var db = new SqliteConnection(c.ConnectionString); return await ProviderChangeHelper.ApplyAsync(db, t, changes, m, QuoteIdentifier, "@", ct); }
    /// <summary>
    /// The lookup uses the name alone. A missing row or a null sql value returns the placeholder
    /// comment.
    /// </summary>
    public async Task<string> GetCreateScriptAsync(DatabaseConnectionInfo c, string n, string type, CancellationToken ct = default) { using var db = new SqliteConnection(c.ConnectionString); await db.OpenAsync(ct); using var cmd = db.CreateCommand(); cmd.CommandText = "SELECT sql FROM sqlite_master WHERE name=@n LIMIT 1"; cmd.Parameters.AddWithValue("@n", n); return await cmd.ExecuteScalarAsync(ct) is string sql ? sql + ";" : "-- Definition not available"; }
    /// <summary>
    /// Embedded double quotes are doubled, so a"b becomes "a""b".
    /// </summary>
    public string QuoteIdentifier(string i) => "\"" + i.Replace("\"", "\"\"") + "\"";
}
