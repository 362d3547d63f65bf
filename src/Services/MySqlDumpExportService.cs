/*
 * Writes a MySQL- or MariaDB-compatible .sql dump of the chosen tables from any source the
 * provider can read. ExportAsync makes three passes over the table list in the same order. The
 * first writes DROP and CREATE TABLE statements and caches each table's metadata. The second reads
 * rows and writes batched INSERT statements. The third adds secondary indexes and foreign keys
 * after the data. Session SET lines and an optional transaction are opened before the passes and
 * closed after them. Column types go through the type mapping service and defaults through
 * NormalizeDefault, every cell goes through NormalizeValue and then Literal, and every MySQL
 * identifier is quoted by Q.
 */
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Has no fields, so each call works only on its own arguments and locals.
/// </summary>
public sealed class MySqlDumpExportService
{
    /// <summary>
    /// Needs at least one table and a non-blank path. The file is created or truncated before any
    /// table is read, so an exception or cancellation partway leaves a partial dump behind.
    /// Cancellation is checked before each table in every pass and before each insert batch.
    /// </summary>
    public async Task ExportAsync(
        IDatabaseProvider sourceProvider,
        DatabaseConnectionInfo source,
        IReadOnlyList<string> tables,
        string outputFile,
        MySqlDumpOptions options,
        IProgress<string>? progress = null,
        CancellationToken ct = default)
    {
        if (tables.Count == 0)
            throw new InvalidOperationException("Select at least one source table.");
        if (string.IsNullOrWhiteSpace(outputFile))
            throw new ArgumentException("Output .sql file is required.", nameof(outputFile));

        // GetFullPath lets a bare name such as "dump.sql" resolve against the current directory,
        // so GetDirectoryName yields a real folder rather than an empty string.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        // FileMode.Create overwrites an existing file, and FileShare.Read lets other processes
        // read it while it is being written. The 64 KiB buffer is opened for asynchronous I/O.
        using var stream = new FileStream(outputFile, FileMode.Create, FileAccess.Write, FileShare.Read, 1 << 16, true);
        // UTF8Encoding(false) writes no byte order mark, so the file starts directly with the
        // comment text.
        using var writer = new StreamWriter(stream, new UTF8Encoding(false));

        await writer.WriteLineAsync("-- PRIRONOR MultiDB Manager 2026 v2.3 - MySQL compatible dump");
        if (options.IncludeHeaderMetadata)
        {
            await writer.WriteLineAsync($"-- Source: {source.Kind} / {source.Name}");
            // The "O" format gives a round-trippable ISO 8601 timestamp.
            await writer.WriteLineAsync($"-- Generated UTC: {DateTimeOffset.UtcNow:O}");
            await writer.WriteLineAsync($"-- Tables: {tables.Count}");
            await writer.WriteLineAsync($"-- Insert mode: {options.InsertMode}");
            await writer.WriteLineAsync("-- Target: MySQL / MariaDB");
        }
        await writer.WriteLineAsync();

        // NO_AUTO_VALUE_ON_ZERO makes MySQL store a literal 0 in an AUTO_INCREMENT column instead
        // of generating a new value, so such rows load with their own keys.
        if (options.IncludeSessionSqlMode)
            await writer.WriteLineAsync("SET SESSION sql_mode='NO_AUTO_VALUE_ON_ZERO';");
        if (options.IncludeTimeZoneUtc)
            await writer.WriteLineAsync("SET time_zone='+00:00';");
        if (options.UseUtf8Mb4)
        {
            await writer.WriteLineAsync("SET NAMES utf8mb4;");
            await writer.WriteLineAsync("SET CHARACTER SET utf8mb4;");
        }
        if (options.DisableForeignKeyChecks)
            await writer.WriteLineAsync("SET FOREIGN_KEY_CHECKS=0;");
        if (options.WrapInTransaction)
            await writer.WriteLineAsync("START TRANSACTION;");
        // If DatabaseName is blank, nothing is written even when IncludeCreateDatabase is on, and
        // the statements run against whatever database the client has selected.
        if (options.IncludeCreateDatabase && !string.IsNullOrWhiteSpace(options.DatabaseName))
        {
            var db = Q(options.DatabaseName.Trim());
            await writer.WriteLineAsync($"CREATE DATABASE IF NOT EXISTS {db} CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;");
            await writer.WriteLineAsync($"USE {db};");
        }
        await writer.WriteLineAsync();

        // Filled by the schema pass and read again by the data and index passes, so metadata is
        // fetched only once per table.
        var metadataByTable = new Dictionary<string, TableMetadata>(StringComparer.Ordinal);

        foreach (var table in tables)
        {
            ct.ThrowIfCancellationRequested();
            progress?.Report($"Schema: {table}");
            // Fetched even when IncludeCreateTable is off, because the later passes need the
            // primary keys, indexes and foreign keys.
            var metadata = await sourceProvider.GetTableMetadataAsync(source, table, ct);
            metadataByTable[table] = metadata;

            if (options.AddComments)
            {
                await writer.WriteLineAsync("-- ------------------------------------------------------------------");
                await writer.WriteLineAsync($"-- Table {Q(table)}");
            }
            if (options.IncludeDropTable)
                await writer.WriteLineAsync($"DROP TABLE IF EXISTS {Q(table)};");
            if (options.IncludeCreateTable)
                await writer.WriteLineAsync(BuildCreateTable(table, metadata, options));
            await writer.WriteLineAsync();
        }

        if (options.IncludeData)
        {
            foreach (var table in tables)
            {
                ct.ThrowIfCancellationRequested();
                progress?.Report($"Data: {table}");
                // The schema pass filled this dictionary for every table, so this lookup cannot
                // miss. The keys keep case, so two names differing only in case keep their own entry.
                var metadata = metadataByTable[table];
                // The whole result, capped at MaxRowsPerTable rows when that is above zero, is
                // loaded into memory before any INSERT is written.
                var sql = BuildSelect(sourceProvider, source.Kind, table, options.MaxRowsPerTable);
                var data = await sourceProvider.ExecuteQueryAsync(source, sql, ct);

                if (options.IncludeTableLocks)
                    await writer.WriteLineAsync($"LOCK TABLES {Q(table)} WRITE;");

                await WriteInsertBatchesAsync(writer, table, data, metadata, options, progress, ct);

                if (options.IncludeTableLocks)
                    await writer.WriteLineAsync("UNLOCK TABLES;");
                if (options.IncludeAnalyzeTable)
                    await writer.WriteLineAsync($"ANALYZE TABLE {Q(table)};");
                await writer.WriteLineAsync();
            }
        }

        // Runs after every table's data, so rows are inserted before these indexes and constraints
        // exist.
        if (options.IncludeIndexes || options.IncludeForeignKeys)
        {
            await writer.WriteLineAsync("-- Secondary indexes and foreign keys");
            foreach (var table in tables)
            {
                ct.ThrowIfCancellationRequested();
                var metadata = metadataByTable[table];
                if (options.IncludeIndexes)
                {
                    // Skips unnamed indexes and any whose name starts with "Primary" in any case,
                    // such as "PRIMARY" or "PrimaryKey", because the key is already declared
                    // inside CREATE TABLE.
                    foreach (var index in metadata.Indexes.Where(x => !string.IsNullOrWhiteSpace(x.Name) && !x.Name.StartsWith("Primary", StringComparison.OrdinalIgnoreCase)))
                    {
                        // Columns arrive as one comma-separated string, so "a, b," becomes ["a",
                        // "b"].
                        var columns = index.Columns.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                        if (columns.Length == 0) continue;
                        var unique = index.IsUnique ? "UNIQUE " : string.Empty;
                        var name = string.IsNullOrWhiteSpace(index.Name) ? "IX_" + table + "_" + string.Join("_", columns) : index.Name;
                        await writer.WriteLineAsync($"CREATE {unique}INDEX {Q(name)} ON {Q(table)} ({string.Join(", ", columns.Select(Q))});");
                    }
                }
                if (options.IncludeForeignKeys)
                {
                    foreach (var fk in metadata.ForeignKeys)
                    {
                        // A foreign key missing its column, its referenced table or its referenced
                        // column is skipped.
                        if (string.IsNullOrWhiteSpace(fk.Column) || string.IsNullOrWhiteSpace(fk.ReferencedTable) || string.IsNullOrWhiteSpace(fk.ReferencedColumn)) continue;
                        // A blank name gets a generated one, e.g. table orders, column customer_id
                        // and referenced table customers give FK_orders_customer_id_customers.
                        var fkName = string.IsNullOrWhiteSpace(fk.Name) ? $"FK_{table}_{fk.Column}_{fk.ReferencedTable}" : fk.Name;
                        await writer.WriteLineAsync($"ALTER TABLE {Q(table)} ADD CONSTRAINT {Q(fkName)} FOREIGN KEY ({Q(fk.Column)}) REFERENCES {Q(fk.ReferencedTable)} ({Q(fk.ReferencedColumn)});");
                    }
                }
            }
        }

        // Closes what the opening block started, in reverse order: the transaction first, then
        // foreign key checks.
        if (options.WrapInTransaction)
            await writer.WriteLineAsync("COMMIT;");
        if (options.DisableForeignKeyChecks)
            await writer.WriteLineAsync("SET FOREIGN_KEY_CHECKS=1;");

        // Flushes the buffered text to disk before completion is reported.
        await writer.FlushAsync(ct);
        progress?.Report($"MySQL dump complete: {outputFile}");
    }

    /// <summary>
    /// Returns the same CREATE TABLE text the export writes, without touching a file, and throws on
    /// the same column-less table.
    /// </summary>
    public string PreviewCreateTable(string table, TableMetadata metadata, MySqlDumpOptions options)
        => BuildCreateTable(table, metadata, options);

    /// <summary>
    /// Emits columns in Ordinal order. A PRIMARY KEY clause collects the key columns in that same
    /// order, so a composite key on line_no (ordinal 2) and order_id (ordinal 1) becomes PRIMARY
    /// KEY (`order_id`, `line_no`). The engine is always InnoDB, and the utf8mb4 charset and
    /// collation are added only when UseUtf8Mb4 is set.
    /// </summary>
    private static string BuildCreateTable(string table, TableMetadata metadata, MySqlDumpOptions options)
    {
        if (metadata.Columns.Count == 0)
            throw new InvalidOperationException($"Table '{table}' has no readable columns.");

        var columns = new List<string>();
        foreach (var column in metadata.Columns.OrderBy(x => x.Ordinal))
        {
            var type = DatabaseTypeMappingService.MapPreservingShape(column.DataType, DatabaseKind.MySql, column.IsPrimaryKey);
            // MySQL refuses a primary key column declared NULL; SQLite reports INTEGER PRIMARY KEY as nullable.
            var nullSql = column.IsNullable && !column.IsPrimaryKey ? " NULL" : " NOT NULL";
            var def = NormalizeDefault(column.DefaultValue, type);
            columns.Add($"  {Q(column.Name)} {type}{nullSql}{def}");
        }

        var pk = metadata.Columns.Where(x => x.IsPrimaryKey).OrderBy(x => x.Ordinal).ToList();
        if (pk.Count > 0)
            columns.Add("  PRIMARY KEY (" + string.Join(", ", pk.Select(x => Q(x.Name))) + ")");

        var suffix = options.UseUtf8Mb4 ? " ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci" : " ENGINE=InnoDB";
        var create = options.AddIfNotExistsToCreateTable ? "CREATE TABLE IF NOT EXISTS" : "CREATE TABLE";
        return $"{create} {Q(table)} ({Environment.NewLine}{string.Join("," + Environment.NewLine, columns)}{Environment.NewLine}){suffix};";
    }

    /// <summary>
    /// Turns a source default expression into a " DEFAULT ..." suffix, or returns an empty string
    /// to drop it. Checks run in order: wrapping parentheses, sequences, current-time spellings,
    /// other function calls, booleans, null, bit literals, numbers, and then quoted text. For
    /// example "('abc')" loses its parentheses, then its quotes, and comes out as " DEFAULT 'abc'".
    /// </summary>
    private static string NormalizeDefault(string? defaultValue, string mysqlType)
    {
        if (string.IsNullOrWhiteSpace(defaultValue)) return string.Empty;
        var value = defaultValue.Trim();
        // Strips nested pairs repeatedly, so "((0))" becomes "0".
        while (value.Length >= 2 && value.StartsWith('(') && value.EndsWith(')'))
            value = value[1..^1].Trim();
        // A sequence default (PostgreSQL SERIAL's nextval('t_id_seq'::regclass)) is not carried over.
        if (value.StartsWith("nextval(", StringComparison.OrdinalIgnoreCase)) return string.Empty;
        // Maps the listed current-time spellings, whatever their case, to MySQL's
        // CURRENT_TIMESTAMP.
        if (value.Equals("now()", StringComparison.OrdinalIgnoreCase) || value.Equals("getdate()", StringComparison.OrdinalIgnoreCase) || value.Equals("current_timestamp", StringComparison.OrdinalIgnoreCase) || value.Equals("current_timestamp()", StringComparison.OrdinalIgnoreCase))
            return " DEFAULT CURRENT_TIMESTAMP";
        // Nor is any other function call, such as gen_random_uuid(), newid() or uuid().
        if (System.Text.RegularExpressions.Regex.IsMatch(value, @"^\w+\s*\(.*\)$", System.Text.RegularExpressions.RegexOptions.Singleline)) return string.Empty;
        if (value.Equals("true", StringComparison.OrdinalIgnoreCase)) return " DEFAULT 1";
        if (value.Equals("false", StringComparison.OrdinalIgnoreCase)) return " DEFAULT 0";
        if (value.Equals("null", StringComparison.OrdinalIgnoreCase)) return " DEFAULT NULL";
        // A bit literal such as b'1' passes through as it is.
        if (System.Text.RegularExpressions.Regex.IsMatch(value, "^b'[01]+'$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) return " DEFAULT " + value;
        // Numeric text passes through unchanged, e.g. "-1.5" becomes " DEFAULT -1.5".
        if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out _)) return " DEFAULT " + value;
        // PostgreSQL reports a literal with its cast, such as '-1'::integer; the literal is kept.
        value = System.Text.RegularExpressions.Regex.Replace(value, "^('.*')::[^']+$", "$1", System.Text.RegularExpressions.RegexOptions.Singleline);
        if ((value.StartsWith("'") && value.EndsWith("'")) || (value.StartsWith("\"") && value.EndsWith("\"")))
            value = value[1..^1].Replace(new string(value[0], 2), value[0].ToString()); // 'O''Brien' is O'Brien
        if (mysqlType.Contains("BLOB", StringComparison.OrdinalIgnoreCase) || mysqlType.Contains("TEXT", StringComparison.OrdinalIgnoreCase))
            return string.Empty; // MySQL does not support normal literal defaults for TEXT/BLOB in most versions.
        // What remains is bare text. Literal, called with default options, quotes and escapes it,
        // so O'Brien becomes 'O\'Brien'.
        return " DEFAULT " + Literal(value, new MySqlDumpOptions());
    }

    /// <summary>
    /// Writes one multi-row statement per batch of InsertBatchRows rows, clamped to 1..5000. For
    /// example, 12,001 rows with a batch of 5000 give statements of 5000, 5000 and 2001 rows. The
    /// column list comes from the result set, not from the metadata. An empty result writes
    /// nothing.
    /// </summary>
    private static async Task WriteInsertBatchesAsync(StreamWriter writer, string table, DataTable data, TableMetadata metadata, MySqlDumpOptions options, IProgress<string>? progress, CancellationToken ct)
    {
        if (data.Rows.Count == 0) return;
        var cols = data.Columns.Cast<DataColumn>().ToArray();
        var batch = Math.Clamp(options.InsertBatchRows, 1, 5000);
        var processed = 0;
        for (var offset = 0; offset < data.Rows.Count; offset += batch)
        {
            ct.ThrowIfCancellationRequested();
            var rows = data.Rows.Cast<DataRow>().Skip(offset).Take(batch).ToArray();
            var sb = new StringBuilder();
            var verb = options.InsertMode switch
            {
                MySqlDumpInsertMode.InsertIgnore => "INSERT IGNORE INTO ",
                MySqlDumpInsertMode.Replace => "REPLACE INTO ",
                _ => "INSERT INTO "
            };
            sb.Append(verb).Append(Q(table)).Append(" (").Append(string.Join(", ", cols.Select(c => Q(c.ColumnName)))).AppendLine(") VALUES");

            for (var r = 0; r < rows.Length; r++)
            {
                sb.Append("  (");
                for (var c = 0; c < cols.Length; c++)
                {
                    if (c > 0) sb.Append(", ");
                    var value = NormalizeValue(rows[r][cols[c]], options);
                    sb.Append(Literal(value, options));
                }
                // The last tuple has no trailing comma, so the ON DUPLICATE KEY clause or the
                // semicolon can follow it.
                sb.Append(r == rows.Length - 1 ? ")" : "),").AppendLine();
            }

            // Updates every non-key column with the incoming value, matching key names without
            // regard to case. If every column is a key, no clause is added and the statement stays
            // a plain INSERT.
            if (options.InsertMode == MySqlDumpInsertMode.Upsert)
            {
                var pkNames = new HashSet<string>(metadata.Columns.Where(x => x.IsPrimaryKey).Select(x => x.Name), StringComparer.OrdinalIgnoreCase);
                var updateColumns = cols.Where(c => !pkNames.Contains(c.ColumnName)).ToArray();
                if (updateColumns.Length > 0)
                {
                    sb.Append("ON DUPLICATE KEY UPDATE ");
                    sb.Append(string.Join(", ", updateColumns.Select(c => Q(c.ColumnName) + "=VALUES(" + Q(c.ColumnName) + ")")));
                }
            }
            sb.AppendLine(";");
            await writer.WriteAsync(sb.ToString());
            processed += rows.Length;
            // N0 groups digits in the current culture, e.g. "5,000/12,001".
            progress?.Report($"Data: {table} {processed:N0}/{data.Rows.Count:N0}");
        }
    }

    /// <summary>
    /// Applies the text options in order: NFC, then trim, then empty-to-null, then truncation.
    /// Because trimming comes first, "  " becomes NULL when both trimming and empty-to-null are on.
    /// Truncation counts UTF-16 characters. Byte arrays are cut to MaxBlobBytes, and a limit of
    /// zero or less means no cap.
    /// </summary>
    private static object? NormalizeValue(object? value, MySqlDumpOptions options)
    {
        if (value is null || value == DBNull.Value) return null;
        if (value is string s)
        {
            if (options.NormalizeUnicodeNfc) s = s.Normalize(NormalizationForm.FormC);
            if (options.TrimTextValues) s = s.Trim();
            if (options.EmptyStringToNull && s.Length == 0) return null;
            if (options.MaxTextLength > 0 && s.Length > options.MaxTextLength) s = s[..options.MaxTextLength];
            return s;
        }
        if (value is byte[] b && options.MaxBlobBytes > 0 && b.Length > options.MaxBlobBytes)
            return b.Take(options.MaxBlobBytes).ToArray();
        return value;
    }

    /// <summary>
    /// Turns a value into a MySQL literal. Bytes become a hex X'..' literal, bools become 1 or 0,
    /// and dates become text with microsecond precision, a date with an offset as its UTC time.
    /// </summary>
    private static string Literal(object? value, MySqlDumpOptions options)
    {
        if (value is null || value == DBNull.Value) return "NULL";
        // Numbers are written unquoted in the invariant culture, so 1.5 never becomes 1,5. Any
        // other type, such as TimeSpan, falls through to escaped quoted text.
        return value switch
        {
            byte[] bytes => "X'" + Convert.ToHexString(bytes) + "'",
            bool b => b ? "1" : "0",
            DateTime dt => "'" + dt.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'",
            DateTimeOffset dto => "'" + dto.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'",
            Guid g => "'" + g.ToString("D") + "'",
            // "R" writes every digit a double or float needs to read back the same value.
            double or float => ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture),
            sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "NULL",
            _ => "'" + EscapeMySql(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty) + "'"
        };
    }

    /// <summary>
    /// Backslashes are doubled first; otherwise the backslashes added by the later replacements
    /// would be doubled as well. This relies on MySQL's default of treating backslash as an escape
    /// character.
    /// </summary>
    private static string EscapeMySql(string value)
        => value.Replace("\\", "\\\\", StringComparison.Ordinal)
                .Replace("\0", "\\0", StringComparison.Ordinal)
                .Replace("'", "\\'", StringComparison.Ordinal)
                .Replace("\r", "\\r", StringComparison.Ordinal)
                .Replace("\n", "\\n", StringComparison.Ordinal)
                .Replace("\t", "\\t", StringComparison.Ordinal)
                .Replace("\u001A", "\\Z", StringComparison.Ordinal);

    /// <summary>
    /// Wraps the name in backticks and doubles any backtick inside it, so my`t becomes `my``t`. A
    /// null name becomes ``.
    /// </summary>
    private static string Q(string identifier)
        => "`" + (identifier ?? string.Empty).Replace("`", "``", StringComparison.Ordinal) + "`";

    /// <summary>
    /// Quotes the table with the source provider's own rules, because this query runs on the
    /// source. It uses TOP for SQL Server and Access and LIMIT for the others, and a maxRows of
    /// zero or less reads every row.
    /// </summary>
    private static string BuildSelect(IDatabaseProvider provider, DatabaseKind kind, string table, int maxRows)
    {
        var quoted = provider.QuoteIdentifier(table);
        if (maxRows <= 0) return $"SELECT * FROM {quoted};";
        return kind switch
        {
            DatabaseKind.SqlServer or DatabaseKind.Access => $"SELECT TOP {maxRows} * FROM {quoted};",
            _ => $"SELECT * FROM {quoted} LIMIT {maxRows};"
        };
    }
}
