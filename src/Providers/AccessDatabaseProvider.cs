/*
 * Implements the database provider contract for Access files over OLE DB. Each operation opens and
 * disposes its own connection, so no state is shared between calls. Blocking OleDb work is wrapped
 * in Task.Run, and the token only stops work that has not started yet or is checked explicitly.
 * Reads go through ExecuteAsync, which ExecuteQueryAsync and the paging in GetTableDataAsync build
 * on. GetTableMetadataAsync gathers columns, keys, indexes and foreign keys, which then feed the
 * create script and the shared change helper.
 */
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Providers;

public sealed class AccessDatabaseProvider : IDatabaseProvider
{
    public DatabaseKind Kind => DatabaseKind.Access;

    public string DisplayName => "Microsoft Access";

    /// <summary>
    /// Success means the connection opened. Any failure surfaces as the exception of the returned
    /// task, and the connection is closed again right away.
    /// </summary>
    public Task TestConnectionAsync(DatabaseConnectionInfo c, CancellationToken ct = default) => Task.Run(() =>
    {
        ct.ThrowIfCancellationRequested();
        using var cn = new OleDbConnection(c.ConnectionString);
        cn.Open();
    }, ct);

    public Task<IReadOnlyList<DatabaseObjectInfo>> GetObjectsAsync(DatabaseConnectionInfo c, CancellationToken ct = default) => Task.Run(() =>
    {
        var result = new List<DatabaseObjectInfo>();
        using var cn = new OleDbConnection(c.ConnectionString);
        cn.Open();
        var tables = cn.GetSchema("Tables");
        foreach (DataRow row in tables.Rows)
        {
            // A null TABLE_TYPE or TABLE_NAME becomes an empty string, so such rows are dropped by
            // the type test below.
            var type = Convert.ToString(row["TABLE_TYPE"]) ?? string.Empty;
            var name = Convert.ToString(row["TABLE_NAME"]) ?? string.Empty;
            // Names starting with MSys, in any letter case, are skipped before the type is even
            // looked at.
            if (name.StartsWith("MSys", StringComparison.OrdinalIgnoreCase))
                continue;
            if (type.Equals("TABLE", StringComparison.OrdinalIgnoreCase) || type.Equals("VIEW", StringComparison.OrdinalIgnoreCase))
                result.Add(new DatabaseObjectInfo(name, type.ToLowerInvariant()));
        }
        // Sorting by the lowercased type lists tables before views, each group ordered by name.
        // The cast lets Task.Run infer the interface type that the method returns.
        return (IReadOnlyList<DatabaseObjectInfo>)result.OrderBy(x => x.Type).ThenBy(x => x.Name).ToList();
    }, ct);

    public async Task<DataTable> GetTableDataAsync(DatabaseConnectionInfo c, string table, int limit = 500, int offset = 0, CancellationToken ct = default)
    {
        // Access SQL has no OFFSET, so the page is the last rows of TOP offset + limit.
        var data = await ExecuteQueryAsync(c, $"SELECT TOP {Math.Max(0, offset) + Math.Max(1, limit)} * FROM {QuoteIdentifier(table)};", ct);
        // Example: offset 1000 and limit 500 fetch TOP 1500 and remove the first 1000 rows,
        // leaving up to 500. A limit of 0 still fetches one row. If fewer rows exist than the
        // offset, every row is removed and the table comes back empty.
        for (var i = Math.Min(Math.Max(0, offset), data.Rows.Count); i > 0; i--) data.Rows.RemoveAt(0);
        return data;
    }

    public Task<QueryExecutionResult> ExecuteAsync(DatabaseConnectionInfo c, string sql, CancellationToken ct = default) => Task.Run(() =>
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var table = new DataTable();
        // -1 marks that no affected count is known, and it decides the wording of the message
        // below.
        var affectedRows = -1;
        using var cn = new OleDbConnection(c.ConnectionString);
        cn.Open();
        using var command = cn.CreateCommand();
        command.CommandText = sql;

        try
        {
            // Statements that return no columns still go through the reader, whose RecordsAffected
            // then carries the count. For row-returning statements it reports -1, so the message
            // counts returned rows instead.
            using var reader = command.ExecuteReader();
            if (reader is not null && reader.FieldCount > 0)
                table.Load(reader);
            if (reader is not null)
                affectedRows = reader.RecordsAffected;
        }
        catch (OleDbException)
        {
            // When reading fails with an OLE DB error, the same command is executed again as a
            // non-query and its count becomes the result. Any error from that second run
            // propagates to the caller.
            affectedRows = command.ExecuteNonQuery();
        }

        sw.Stop();
        return new QueryExecutionResult
        {
            Table = table,
            AffectedRows = affectedRows,
            Elapsed = sw.Elapsed,
            Message = affectedRows >= 0
                ? $"{affectedRows} row(s) affected"
                : $"{table.Rows.Count} row(s) returned"
        };
    }, ct);

    public async Task<DataTable> ExecuteQueryAsync(DatabaseConnectionInfo c, string sql, CancellationToken ct = default)
        => (await ExecuteAsync(c, sql, ct)).Table;

    public Task<TableMetadata> GetTableMetadataAsync(DatabaseConnectionInfo c, string table, CancellationToken ct = default) => Task.Run(() =>
    {
        var metadata = new TableMetadata();
        using var cn = new OleDbConnection(c.ConnectionString);
        cn.Open();

        var primaryKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            // A failure here is swallowed and leaves the set empty, so no column is marked as
            // primary key instead of the whole lookup failing.
            var pkSchema = cn.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object?[] { null, null, table });
            if (pkSchema is not null)
            {
                foreach (DataRow row in pkSchema.Rows)
                    primaryKeys.Add(Convert.ToString(row["COLUMN_NAME"]) ?? string.Empty);
            }
        }
        catch
        {
        }

        var columns = cn.GetSchema("Columns", new[] { null, null, table, null });
        foreach (DataRow row in columns.Rows)
        {
            var name = Convert.ToString(row["COLUMN_NAME"]) ?? string.Empty;
            var type = DescribeColumnType(row);
            // A null IS_NULLABLE counts as nullable.
            var isNullable = row["IS_NULLABLE"] == DBNull.Value || Convert.ToBoolean(row["IS_NULLABLE"]);
            var ordinal = Convert.ToInt32(row["ORDINAL_POSITION"]);
            var defaultValue = row["COLUMN_DEFAULT"] == DBNull.Value ? null : Convert.ToString(row["COLUMN_DEFAULT"]);
            metadata.Columns.Add(new DatabaseColumnInfo(name, type, isNullable, primaryKeys.Contains(name), ordinal, defaultValue));
        }

        try
        {
            var indexes = cn.GetSchema("Indexes", new[] { null, null, null, null, table });
            // The schema returns one row per index column. Rows without an index name are dropped
            // and the rest are grouped by name case-insensitively, so each group becomes one
            // index.
            var grouped = indexes.Rows
                .Cast<DataRow>()
                .Where(r => !string.IsNullOrWhiteSpace(Convert.ToString(r["INDEX_NAME"])))
                .GroupBy(r => Convert.ToString(r["INDEX_NAME"]) ?? string.Empty, StringComparer.OrdinalIgnoreCase);
            foreach (var group in grouped)
            {
                // Column names keep the order in which the schema rows arrive and are joined by a
                // bare comma, e.g. "LastName,FirstName". Empty names are left out.
                var columnNames = group.Select(r => Convert.ToString(r["COLUMN_NAME"]) ?? string.Empty).Where(x => x.Length > 0);
                var first = group.First();
                // Uniqueness is read from the group's first row, from the OLE DB UNIQUE column
                // (true for unique and primary-key indexes). A missing or null UNIQUE counts as
                // not unique.
                var unique = first.Table.Columns.Contains("UNIQUE") && first["UNIQUE"] != DBNull.Value && Convert.ToBoolean(first["UNIQUE"]);
                metadata.Indexes.Add(new DatabaseIndexInfo(group.Key, unique, string.Join(",", columnNames)));
            }
        }
        catch
        {
        }

        try
        {
            // The table goes in the last restriction slot, which limits the result to keys
            // declared on this table as the referencing side.
            var foreignKeys = cn.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, new object?[] { null, null, null, null, null, table });
            if (foreignKeys is not null)
            {
                foreach (DataRow row in foreignKeys.Rows)
                {
                    // Read tries each column name in turn, so either schema layout fills these
                    // values.
                    var fkName = Read(row, "FK_NAME", "CONSTRAINT_NAME");
                    var column = Read(row, "FK_COLUMN_NAME", "COLUMN_NAME");
                    var targetTable = Read(row, "PK_TABLE_NAME", "REFERENCED_TABLE_NAME");
                    var targetColumn = Read(row, "PK_COLUMN_NAME", "REFERENCED_COLUMN_NAME");
                    // Rows missing the local column or the target table are skipped, while the key
                    // name and target column may still be empty.
                    if (!string.IsNullOrWhiteSpace(column) && !string.IsNullOrWhiteSpace(targetTable))
                        metadata.ForeignKeys.Add(new DatabaseForeignKeyInfo(fkName, column, targetTable, targetColumn));
                }
            }
        }
        catch
        {
        }

        return metadata;
    }, ct);

    public async Task<SaveChangesResult> ApplyChangesAsync(DatabaseConnectionInfo c, string table, DataTable data, TableMetadata metadata, CancellationToken ct = default)
    {
        // The connection is created here and handed to the shared helper, and the using disposes
        // it only after the awaited helper finishes.
        using var cn = new OleDbConnection(c.ConnectionString);
        return await ProviderChangeHelper.ApplyAsync(cn, table, data, metadata, QuoteIdentifier, "@", ct);
    }

    /// <summary>
    /// For tables the script is built from freshly read column metadata. Every other type gets a
    /// two-line SQL comment naming the object instead of DDL.
    /// </summary>
    public async Task<string> GetCreateScriptAsync(DatabaseConnectionInfo c, string name, string type, CancellationToken ct = default)
        => type.Equals("table", StringComparison.OrdinalIgnoreCase) ? TordeRa.Services.SchemaScriptBuilder.CreateTable(this, name, (await GetTableMetadataAsync(c, name, ct)).Columns.Select(x => (x.Name, x.DataType, x.IsNullable, x.IsPrimaryKey))) : $"-- Access does not expose a fully reliable CREATE script through OleDb.{Environment.NewLine}-- Object: {name} ({type})";

    /// <summary>
    /// Closing brackets inside the name are doubled, so a]b becomes [a]]b].
    /// </summary>
    public string QuoteIdentifier(string identifier) => "[" + identifier.Replace("]", "]]") + "]";

    private static string DescribeColumnType(DataRow row)
    {
        // Missing or null schema fields fall back to -1 for the type code and 0 for length,
        // precision and scale. An absent code therefore reaches the switch's fallback branch.
        var dataType = row.Table.Columns.Contains("DATA_TYPE") && row["DATA_TYPE"] != DBNull.Value ? Convert.ToInt32(row["DATA_TYPE"]) : -1;
        var charLen = row.Table.Columns.Contains("CHARACTER_MAXIMUM_LENGTH") && row["CHARACTER_MAXIMUM_LENGTH"] != DBNull.Value ? Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]) : 0;
        var precision = row.Table.Columns.Contains("NUMERIC_PRECISION") && row["NUMERIC_PRECISION"] != DBNull.Value ? Convert.ToInt32(row["NUMERIC_PRECISION"]) : 0;
        var scale = row.Table.Columns.Contains("NUMERIC_SCALE") && row["NUMERIC_SCALE"] != DBNull.Value ? Convert.ToInt32(row["NUMERIC_SCALE"]) : 0;

        // Example: code 130 with length 0 gives TEXT(255), with length 50 gives TEXT(50), and with
        // length 300 gives MEMO. Code 131 with precision 0 and scale 2 gives DECIMAL(18,2).
        // Unmatched codes use TYPE_NAME when present, otherwise the code as text.
        return dataType switch
        {
            2 => "SHORT",
            3 => "LONG",
            4 => "SINGLE",
            5 => "DOUBLE",
            6 => "CURRENCY",
            7 or 133 or 134 or 135 => "DATETIME",
            11 => "YESNO",
            17 => "BYTE",
            72 => "GUID",
            128 or 204 or 205 => "LONGBINARY",
            130 or 202 => charLen > 255 ? "MEMO" : $"TEXT({Math.Max(1, charLen == 0 ? 255 : charLen)})",
            201 or 203 => "MEMO",
            14 or 131 => $"DECIMAL({Math.Max(1, precision == 0 ? 18 : precision)},{Math.Max(0, scale)})",
            _ => row.Table.Columns.Contains("TYPE_NAME") && row["TYPE_NAME"] != DBNull.Value ? Convert.ToString(row["TYPE_NAME"]) ?? dataType.ToString() : dataType.ToString()
        };
    }

    /// <summary>
    /// Returns the first of the given columns that exists and is non-null, converted to text, or an
    /// empty string when none qualify.
    /// </summary>
    private static string Read(DataRow row, params string[] names)
    {
        foreach (var name in names)
        {
            if (row.Table.Columns.Contains(name) && row[name] != DBNull.Value)
                return Convert.ToString(row[name]) ?? string.Empty;
        }
        return string.Empty;
    }
}
