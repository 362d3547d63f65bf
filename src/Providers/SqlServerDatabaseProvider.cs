/*
 * Implements the database provider contract for SQL Server through SqlClient. Each operation opens
 * its own connection from the connection string and disposes it when done, so no connection state
 * is shared between calls. Paged table reads and plain queries both go through ExecuteAsync.
 * ExecuteAsync also recognises a query wrapped in SHOWPLAN_TEXT toggles and runs those toggles as
 * separate batches. Metadata comes from the sys catalog views. Create scripts come from stored
 * definitions or, for tables, from that metadata. Saving edits is passed to a shared helper along
 * with this provider's identifier quoting.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Providers;

public sealed class SqlServerDatabaseProvider : IDatabaseProvider
{
    public DatabaseKind Kind => DatabaseKind.SqlServer;
    public string DisplayName => "SQL Server";
    public async Task TestConnectionAsync(DatabaseConnectionInfo c, CancellationToken ct = default)
    {
        using SqlConnection db = new(c.ConnectionString);
        // A successful open is the whole result; any failure comes back as the exception from
        // OpenAsync.
        await db.OpenAsync(ct);
    }
    public async Task<IReadOnlyList<DatabaseObjectInfo>> GetObjectsAsync(DatabaseConnectionInfo c, CancellationToken ct = default)
    {
        List<DatabaseObjectInfo> r = [];
        using SqlConnection db = new(c.ConnectionString);
        // The union tags each name with its kind, and ORDER BY 2,1 sorts by kind text and then by
        // name, so procedures come first, then tables, triggers and views.
        await db.OpenAsync(ct);
        using SqlCommand cmd = new("SELECT name,'table' FROM sys.tables UNION ALL SELECT name,'view' FROM sys.views UNION ALL SELECT name,'trigger' FROM sys.triggers UNION ALL SELECT name,'procedure' FROM sys.procedures ORDER BY 2,1", db);
        using SqlDataReader rd = await cmd.ExecuteReaderAsync(ct);
        while (await rd.ReadAsync(ct)) r.Add(new(rd.GetString(0), rd.GetString(1)));
        return r;
    }
    /// <summary>
    /// The offset is clamped to at least 0 and the limit to at least 1, so l=0 with o=-5 fetches
    /// one row from the start. ORDER BY (SELECT NULL) meets OFFSET's need for an ORDER BY without
    /// choosing a column order.
    /// </summary>
    public Task<DataTable> GetTableDataAsync(DatabaseConnectionInfo c, string t, int l = 500, int o = 0, CancellationToken ct = default)
        => ExecuteQueryAsync(c, $"SELECT * FROM {QuoteIdentifier(t)} ORDER BY (SELECT NULL) OFFSET {Math.Max(0, o)} ROWS FETCH NEXT {Math.Max(1, l)} ROWS ONLY;", ct);
    public async Task<QueryExecutionResult> ExecuteAsync(DatabaseConnectionInfo c, string sql, CancellationToken ct = default)
    {
        // The timing starts before the connection opens, so Elapsed also covers opening the
        // connection and any SHOWPLAN toggles.
        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        DataTable dt = new();
        using SqlConnection db = new(c.ConnectionString);
        await db.OpenAsync(ct);
        // A SHOWPLAN setting must be alone in its batch, so the toggles that SqlTextService.BuildExplain
        // puts around the query run as batches of their own on this connection.
        var plan = System.Text.RegularExpressions.Regex.Match(sql, @"^\s*SET SHOWPLAN_TEXT ON;\s+([\s\S]*?)\s+SET SHOWPLAN_TEXT OFF;\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // For "SET SHOWPLAN_TEXT ON; SELECT 1 SET SHOWPLAN_TEXT OFF;", ON runs alone and sql
        // becomes just "SELECT 1".
        if (plan.Success) { using SqlCommand on = new("SET SHOWPLAN_TEXT ON", db); await on.ExecuteNonQueryAsync(ct); sql = plan.Groups[1].Value; }
        using SqlCommand cmd = new(sql, db);
        using SqlDataReader rd = await cmd.ExecuteReaderAsync(ct);
        // A statement that returns no columns leaves the table empty, and Load also moves the
        // reader on to the next result set.
        if (rd.FieldCount > 0) dt.Load(rd);
        // The first result set holds only the statement's text; the plan's rows come after it.
        while (plan.Success && !rd.IsClosed) { dt = new(); dt.Load(rd); }
        int a = rd.RecordsAffected;
        // The reader is closed first, because without multiple active result sets the connection
        // cannot run another command while a reader is open.
        if (plan.Success) { rd.Close(); using SqlCommand off = new("SET SHOWPLAN_TEXT OFF", db); await off.ExecuteNonQueryAsync(ct); }
        sw.Stop();
        // SELECT statements report RecordsAffected as -1, so they get "N row(s) returned". An
        // UPDATE that touches 3 rows gives "3 row(s) affected".
        return new() { Table = dt, AffectedRows = a, Elapsed = sw.Elapsed, Message = a >= 0 ? $"{a} row(s) affected" : $"{dt.Rows.Count} row(s) returned" };
    }
    /// <summary>
    /// Only the table is kept; the row count, timing and message are dropped.
    /// </summary>
    public async Task<DataTable> ExecuteQueryAsync(DatabaseConnectionInfo c, string sql, CancellationToken ct = default) => (await ExecuteAsync(c, sql, ct)).Table;
    public async Task<TableMetadata> GetTableMetadataAsync(DatabaseConnectionInfo c, string t, CancellationToken ct = default)
    {
        TableMetadata m = new();
        using SqlConnection db = new(c.ConnectionString);
        await db.OpenAsync(ct);
        // Gives one row per column in column_id order: the primary key flag as 1 or 0, and the
        // default's text or NULL. An unknown name makes OBJECT_ID NULL, which leaves Columns
        // empty.
        using (SqlCommand cmd = new("SELECT c.name,ty.name,c.is_nullable,CASE WHEN pk.column_id IS NULL THEN 0 ELSE 1 END,c.column_id,OBJECT_DEFINITION(c.default_object_id) FROM sys.columns c JOIN sys.types ty ON c.user_type_id=ty.user_type_id LEFT JOIN (SELECT ic.object_id,ic.column_id FROM sys.indexes i JOIN sys.index_columns ic ON i.object_id=ic.object_id AND i.index_id=ic.index_id WHERE i.is_primary_key=1) pk ON pk.object_id=c.object_id AND pk.column_id=c.column_id WHERE c.object_id=OBJECT_ID(@t) ORDER BY c.column_id", db))
        {
            cmd.Parameters.AddWithValue("@t", t);
            using SqlDataReader rd = await cmd.ExecuteReaderAsync(ct);
            while (await rd.ReadAsync(ct)) m.Columns.Add(new(rd.GetString(0), rd.GetString(1), rd.GetBoolean(2), rd.GetInt32(3) == 1, rd.GetInt32(4), rd.IsDBNull(5) ? null : rd.GetString(5)));
        }
        // Entries with a NULL name are left out. Each index's columns are joined in key order, for
        // example "LastName, FirstName".
        using (SqlCommand cmd = new("SELECT i.name,i.is_unique,STRING_AGG(c.name, ', ') WITHIN GROUP (ORDER BY ic.key_ordinal) FROM sys.indexes i JOIN sys.index_columns ic ON i.object_id=ic.object_id AND i.index_id=ic.index_id JOIN sys.columns c ON c.object_id=ic.object_id AND c.column_id=ic.column_id WHERE i.object_id=OBJECT_ID(@t) AND i.name IS NOT NULL GROUP BY i.name,i.is_unique", db))
        {
            cmd.Parameters.AddWithValue("@t", t);
            using SqlDataReader rd = await cmd.ExecuteReaderAsync(ct);
            while (await rd.ReadAsync(ct)) m.Indexes.Add(new(rd.GetString(0), rd.GetBoolean(1), rd.GetString(2)));
        }
        return m;
    }
    public async Task<SaveChangesResult> ApplyChangesAsync(DatabaseConnectionInfo c, string t, DataTable d, TableMetadata m, CancellationToken ct = default)
    {
        using SqlConnection db = new(c.ConnectionString);
        // The connection is not opened here. The helper receives this provider's quoting and "@"
        // as the parameter prefix.
        return await ProviderChangeHelper.ApplyAsync(db, t, d, m, QuoteIdentifier, "@", ct);
    }
    /// <summary>
    /// type is matched as a substring. Trailing whitespace and all trailing semicolons are cut
    /// before one ';' is added, so "…SELECT 1;; " ends as "…SELECT 1;".
    /// </summary>
    public async Task<string> GetCreateScriptAsync(DatabaseConnectionInfo c, string n, string type, CancellationToken ct = default)
    {
        using SqlConnection db = new(c.ConnectionString);
        await db.OpenAsync(ct);
        // Only procedures, views and triggers have stored definitions. A table's script is built
        // from its metadata.
        if (type.Contains("procedure", StringComparison.OrdinalIgnoreCase) || type.Contains("view", StringComparison.OrdinalIgnoreCase) || type.Contains("trigger", StringComparison.OrdinalIgnoreCase))
        {
            using SqlCommand cmd = new("SELECT OBJECT_DEFINITION(OBJECT_ID(@n))", db); cmd.Parameters.AddWithValue("@n", n); return await cmd.ExecuteScalarAsync(ct) is string d ? d.TrimEnd().TrimEnd(';') + ";" : "-- Definition not available";
        }
        // Only name, type, nullability and the key flag reach the script, so defaults and ordinals
        // are dropped. GetTableMetadataAsync opens a second connection while db is still open.
        return TordeRa.Services.SchemaScriptBuilder.CreateTable(this, n, (await GetTableMetadataAsync(c, n, ct)).Columns.Select(x => (x.Name, x.DataType, x.IsNullable, x.IsPrimaryKey)));
    }
    /// <summary>
    /// Closing brackets are doubled, so "a]b" becomes "[a]]b]". A dotted name such as "dbo.T"
    /// becomes the single identifier "[dbo.T]".
    /// </summary>
    public string QuoteIdentifier(string i) => "[" + i.Replace("]", "]]") + "]";
}
