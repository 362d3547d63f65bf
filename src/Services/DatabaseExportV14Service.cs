/*
 * Exports a chosen set of tables from one connection into a folder, in a format picked by a
 * case-insensitive name. ExportAsync sends "PACKAGE ZIP" and "MYSQL SQL DUMP" to whole-set
 * exporters and returns. For every other format it loops over the tables: it reads metadata, reads
 * up to rowLimit rows through ReadRowsAsync (except for "SCHEMA SQL"), and writes one file per
 * table named after the sanitized table name. The private helpers turn a DataTable into delimited
 * text, JSON-ready dictionaries, an HTML page or a portable CREATE TABLE. A format name that
 * matches no branch falls through to CSV.
 */
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public sealed class DatabaseExportV14Service
{
    public async Task ExportAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, IEnumerable<string> tables, string folder, string format, int rowLimit, IProgress<string>? progress = null, CancellationToken ct = default)
    {
        // The tables are materialized once, so the caller's sequence is enumerated only a single
        // time even though several branches use it.
        Directory.CreateDirectory(folder);
        var tableList = tables.ToList();
        if (format.Equals("PACKAGE ZIP", StringComparison.OrdinalIgnoreCase)) { await ExportPackageAsync(provider, connection, tableList, folder, rowLimit, progress, ct); return; }
        if (format.Equals("MYSQL SQL DUMP", StringComparison.OrdinalIgnoreCase))
        {
            // The dump is a single file named after the connection rather than a table, because
            // the dump service receives the whole table list in one call.
            var output = Path.Combine(folder, Sanitize(connection.Name) + "_mysql_dump.sql");
            // The caller's rowLimit becomes MaxRowsPerTable, and inserts are batched 250 rows per
            // statement.
            await new MySqlDumpExportService().ExportAsync(provider, connection, tableList, output, new MySqlDumpOptions
            {
                IncludeDropTable = true, IncludeCreateTable = true, IncludeData = true, IncludeIndexes = true, IncludeForeignKeys = true,
                DisableForeignKeyChecks = true, WrapInTransaction = true, UseUtf8Mb4 = true, InsertBatchRows = 250, MaxRowsPerTable = rowLimit
            }, progress, ct);
            return;
        }

        foreach (var table in tableList)
        {
            // Cancellation is only checked between tables, so files already written for earlier
            // tables stay in the folder.
            ct.ThrowIfCancellationRequested();
            progress?.Report("Exporting " + table);
            var safe = Sanitize(table);
            // Metadata is fetched for every format, though only the schema, metadata and
            // data+schema branches use it.
            var metadata = await provider.GetTableMetadataAsync(connection, table, ct);
            if (format.Equals("SCHEMA SQL", StringComparison.OrdinalIgnoreCase))
            {
                // Schema-only output skips reading rows and moves straight to the next table.
                await File.WriteAllTextAsync(Path.Combine(folder, safe + ".schema.sql"), BuildPortableCreate(provider, connection.Kind, table, metadata), Encoding.UTF8, ct);
                continue;
            }
            var dt = await ReadRowsAsync(provider, connection, table, rowLimit, ct);
            if (format.Equals("TSV", StringComparison.OrdinalIgnoreCase)) await File.WriteAllTextAsync(Path.Combine(folder, safe + ".tsv"), BuildDelimited(dt, '\t'), Encoding.UTF8, ct);
            else if (format.Equals("NDJSON", StringComparison.OrdinalIgnoreCase))
            {
                // Each row becomes one compact JSON object per line. The lines are joined with
                // Environment.NewLine, so the file has no trailing newline.
                var lines = ToRows(dt).Select(x => JsonSerializer.Serialize(x));
                await File.WriteAllTextAsync(Path.Combine(folder, safe + ".ndjson"), string.Join(Environment.NewLine, lines), Encoding.UTF8, ct);
            }
            else if (format.Equals("HTML", StringComparison.OrdinalIgnoreCase)) await File.WriteAllTextAsync(Path.Combine(folder, safe + ".html"), BuildHtmlTable(table, dt), Encoding.UTF8, ct);
            else if (format.Equals("METADATA JSON", StringComparison.OrdinalIgnoreCase))
            {
                // The anonymous object's property names come from the expressions, so the JSON
                // keys are table, engine, Columns, Indexes and ForeignKeys.
                var info = new { table, engine = connection.Kind.ToString(), metadata.Columns, metadata.Indexes, metadata.ForeignKeys };
                await File.WriteAllTextAsync(Path.Combine(folder, safe + ".metadata.json"), JsonSerializer.Serialize(info, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8, ct);
            }else if (format.Equals("JSON", StringComparison.OrdinalIgnoreCase))
            {
                var rows = ToRows(dt);
                await File.WriteAllTextAsync(Path.Combine(folder, safe + ".json"), JsonSerializer.Serialize(rows, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8, ct);
            }
            else if (format.Equals("SQL DATA+SCHEMA", StringComparison.OrdinalIgnoreCase))
            {
                // This branch has to come before the StartsWith("SQL") test below, because that
                // test would also match "SQL DATA+SCHEMA" and drop the CREATE statement.
                var sql = BuildPortableCreate(provider, connection.Kind, table, metadata) + Environment.NewLine + Environment.NewLine + DataTransferScriptService.BuildInsertScript(provider, table, dt, rowLimit);
                await File.WriteAllTextAsync(Path.Combine(folder, safe + ".sql"), sql, Encoding.UTF8, ct);
            }
            else if (format.StartsWith("SQL", StringComparison.OrdinalIgnoreCase))
            {
                // Any other format beginning with SQL gets INSERT statements only, with no schema.
                var sql = DataTransferScriptService.BuildInsertScript(provider, table, dt, rowLimit);
                await File.WriteAllTextAsync(Path.Combine(folder, safe + ".sql"), sql, Encoding.UTF8, ct);
            }
            else CsvExportService.Export(dt, Path.Combine(folder, safe + ".csv"));
        }
    }

    /// <summary>
    /// Each table's JSON goes into a fresh GUID-named temp folder, along with schema.sql and
    /// manifest.json, and the folder is then zipped into the target folder. The finally block
    /// deletes the temp folder even after failure or cancellation, and it ignores any error from
    /// that delete.
    /// </summary>
    private static async Task ExportPackageAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, IReadOnlyList<string> tables, string folder, int rowLimit, IProgress<string>? progress, CancellationToken ct)
    {
        var temp = Path.Combine(Path.GetTempPath(), "MTMultiDB_Export_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(temp);
        try
        {
            var schema = new StringBuilder();
            var manifest = new List<object>();
            foreach (var table in tables)
            {
                ct.ThrowIfCancellationRequested();
                progress?.Report("Packaging " + table);
                var metadata = await provider.GetTableMetadataAsync(connection, table, ct);
                // Each CREATE statement is preceded by a "-- table" comment line and followed by a
                // blank line, all gathered into one schema.sql.
                schema.AppendLine("-- " + table).AppendLine(BuildPortableCreate(provider, connection.Kind, table, metadata)).AppendLine();
                var dt = await ReadRowsAsync(provider, connection, table, rowLimit, ct);
                await File.WriteAllTextAsync(Path.Combine(temp, Sanitize(table) + ".json"), JsonSerializer.Serialize(ToRows(dt), new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8, ct);
                var dataPath = Path.Combine(temp, Sanitize(table) + ".json");
                // The hash is taken over the bytes read back from disk, so it matches the file
                // exactly as stored in the zip.
                var hash = Convert.ToHexString(SHA256.HashData(await File.ReadAllBytesAsync(dataPath, ct)));
                // The rows count is the number of rows actually read, so it never exceeds
                // rowLimit.
                manifest.Add(new { table, rows = dt.Rows.Count, columns = metadata.Columns.Count, indexes = metadata.Indexes.Count, foreignKeys = metadata.ForeignKeys.Count, sha256 = hash });
            }
            await File.WriteAllTextAsync(Path.Combine(temp, "schema.sql"), schema.ToString(), Encoding.UTF8, ct);
            // The createdAt value is local time with its offset, and Kind is serialized with the
            // serializer's default enum handling.
            await File.WriteAllTextAsync(Path.Combine(temp, "manifest.json"), JsonSerializer.Serialize(new { package = connection.Name, connection.Kind, createdAt = DateTimeOffset.Now, manifest }, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8, ct);
            var zip = Path.Combine(folder, Sanitize(connection.Name) + "_export_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip");
            // Passing false for includeBaseDirectory puts the entries at the root of the zip
            // rather than under the temp folder's name.
            ZipFile.CreateFromDirectory(temp, zip, CompressionLevel.Optimal, false);
            progress?.Report("Package created: " + zip);
        }
        finally { try { Directory.Delete(temp, true); } catch { } }
    }

    private static async Task<DataTable> ReadRowsAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, string table, int rowLimit, CancellationToken ct)
    {
        var q = provider.QuoteIdentifier(table);
        // SQL Server and Access use TOP, and every other kind uses LIMIT. For example, with
        // rowLimit 100 this gives "SELECT TOP 100 * FROM q;" versus "SELECT * FROM q LIMIT 100;",
        // where q is the provider's quoted name.
        var sql = connection.Kind is DatabaseKind.SqlServer or DatabaseKind.Access ? $"SELECT TOP {rowLimit} * FROM {q};" : $"SELECT * FROM {q} LIMIT {rowLimit};";
        return await provider.ExecuteQueryAsync(connection, sql, ct);
    }

    private static string BuildPortableCreate(IDatabaseProvider provider, DatabaseKind kind, string table, TableMetadata metadata)
    {
        var lines = new List<string>();
        // Columns are emitted in ordinal order as "name type", with " NOT NULL" appended for
        // non-nullable columns.
        foreach (var c in metadata.Columns.OrderBy(x => x.Ordinal))
        {
            // The primary-key flag is passed to the type mapping along with the source type and
            // target kind.
            var type = DatabaseTypeMappingService.Map(c.DataType, kind, c.IsPrimaryKey);
            lines.Add($"{provider.QuoteIdentifier(c.Name)} {type}{(c.IsNullable ? string.Empty : " NOT NULL")}");
        }
        // Key columns keep their ordinal order, so a composite key (a, b) becomes PRIMARY KEY (a,
        // b). No key line is added when no column is flagged.
        var pks = metadata.Columns.Where(x => x.IsPrimaryKey).OrderBy(x => x.Ordinal).Select(x => provider.QuoteIdentifier(x.Name)).ToList();
        if (pks.Count > 0) lines.Add("PRIMARY KEY (" + string.Join(", ", pks) + ")");
        // Definitions are joined with a comma, a newline and a two-space indent, giving CREATE
        // TABLE t (, then one indented definition per line, then a closing );.
        return $"CREATE TABLE {provider.QuoteIdentifier(table)} ({Environment.NewLine}  {string.Join("," + Environment.NewLine + "  ", lines)}{Environment.NewLine});";
    }

    /// <summary>
    /// DBNull is converted to null so the JSON serializer writes null. Each row becomes a
    /// dictionary keyed by column name.
    /// </summary>
    private static List<Dictionary<string, object?>> ToRows(DataTable dt) => dt.Rows.Cast<DataRow>().Select(r => dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? null : r[c])).ToList();

    private static string BuildDelimited(DataTable dt, char delimiter)
    {
        // The header row is escaped the same way as the data, so a column name containing the
        // delimiter is quoted too.
        var lines = new List<string> { string.Join(delimiter, dt.Columns.Cast<DataColumn>().Select(c => EscapeDelimited(c.ColumnName, delimiter))) };
        lines.AddRange(dt.Rows.Cast<DataRow>().Select(r => string.Join(delimiter, dt.Columns.Cast<DataColumn>().Select(c => EscapeDelimited(r[c], delimiter)))));
        return string.Join(Environment.NewLine, lines);
    }
    /// <summary>
    /// A value is quoted only when it contains the delimiter, a double quote, CR or LF, and inner
    /// quotes are doubled. For example, a"b becomes "a""b". Invariant culture keeps 1.5 as "1.5"
    /// whatever the machine's locale is.
    /// </summary>
    internal static string EscapeDelimited(object? value, char delimiter)
    {
        var s = value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        return s.Contains(delimiter) || s.Contains('"') || s.Contains('\r') || s.Contains('\n') ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
    }
    /// <summary>
    /// The value goes through the same DBNull and invariant-culture conversion as the delimited
    /// output, then it is HTML-encoded.
    /// </summary>
    internal static string EncodeHtml(object? value)
    {
        var s = value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        return WebUtility.HtmlEncode(s);
    }
    private static string BuildHtmlTable(string table, DataTable dt)
    {
        var sb = new StringBuilder();
        // The table name is HTML-encoded in both the title and the heading, just as the headers
        // and cells are.
        sb.Append("<!doctype html><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(table)).Append("</title><style>body{font-family:Segoe UI,Arial}table{border-collapse:collapse}th,td{border:1px solid #bbb;padding:5px 8px}th{background:#eee}</style>");
        sb.Append("<h1>").Append(WebUtility.HtmlEncode(table)).Append("</h1><table><thead><tr>");
        foreach (DataColumn c in dt.Columns) sb.Append("<th>").Append(WebUtility.HtmlEncode(c.ColumnName)).Append("</th>");
        sb.Append("</tr></thead><tbody>");
        foreach (DataRow r in dt.Rows) { sb.Append("<tr>"); foreach (DataColumn c in dt.Columns) sb.Append("<td>").Append(EncodeHtml(r[c])).Append("</td>"); sb.Append("</tr>"); }
        return sb.Append("</tbody></table>").ToString();
    }
    /// <summary>
    /// Each character that is invalid in a file name becomes '_'. For example, "a/b" becomes "a_b".
    /// </summary>
    private static string Sanitize(string s) => string.Concat(s.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch));
}
