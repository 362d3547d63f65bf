/*
 * Tools around MySQL dumps: a check of one table's metadata against MySQL limits, a catalog of
 * dump files with hashes, an HTML audit page and Windows and sh import scripts. None of the
 * services keeps state between calls; each method builds its result or file from its arguments and
 * returns it. The audit page awaits five separate scans of the same file path in turn, and only
 * then writes the page.
 */
using System.Security.Cryptography;
using System.Text;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Checks one table's metadata against what the MySQL dump writes for it. Each Error takes 25
/// points off 100, each Warning 10 and each Info 2; the score never drops below 0.
/// </summary>
public sealed class MySqlCompatibilityAnalyzerService
{
    /// <summary>
    /// MySQL's identifier length limit, applied to table, column, index and foreign key names.
    /// </summary>
    private const int MaxIdentifier = 64;

    public MySqlCompatibilityReport Analyze(string table, TableMetadata metadata)
    {
        var issues = new List<MySqlCompatibilityIssue>();
        void Add(string severity, string name, string message) => issues.Add(new(severity, name, message));
        if (table.Length > MaxIdentifier) Add("Error", table, $"Table name is longer than {MaxIdentifier} characters.");
        // A table with no columns skips the primary-key check, since it already has an Error.
        if (metadata.Columns.Count == 0) Add("Error", table, "No readable columns; the dump stops on this table.");
        else if (!metadata.Columns.Any(x => x.IsPrimaryKey)) Add("Warning", table, "No primary key: INSERT IGNORE, REPLACE and upsert cannot match existing rows.");
        // Index columns come as comma-separated strings; "a, b" adds a and b to a set that ignores
        // case.
        var indexed = new HashSet<string>(metadata.Indexes.SelectMany(x => x.Columns.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)), StringComparer.OrdinalIgnoreCase);
        long rowBytes = 0;
        foreach (var column in metadata.Columns)
        {
            var name = table + "." + column.Name;
            // The checks below test the MySQL type the column becomes, not the source type.
            var type = DatabaseTypeMappingService.MapPreservingShape(column.DataType, DatabaseKind.MySql, column.IsPrimaryKey);
            var textOrBlob = type.Contains("TEXT") || type.Contains("BLOB");
            if (column.Name.Length > MaxIdentifier) Add("Error", name, $"Column name is longer than {MaxIdentifier} characters.");
            // TEXT or BLOB is flagged when the column is the primary key or appears by name in any
            // index.
            if (textOrBlob && (column.IsPrimaryKey || indexed.Contains(column.Name))) Add("Error", name, $"{column.DataType} becomes {type}, which MySQL cannot use in a key without a prefix length.");
            if (type == "VARCHAR(255)" && DatabaseTypeMappingService.LogicalType(column.DataType) == "text") Add("Warning", name, $"{column.DataType} becomes VARCHAR(255); longer values fail or are cut on import.");
            if (textOrBlob && !string.IsNullOrWhiteSpace(column.DefaultValue)) Add("Info", name, $"Default {column.DefaultValue} is dropped: TEXT/BLOB columns take no literal default.");
            // VARCHAR(n) takes up to 4 bytes a character in utf8mb4, against MySQL's 65,535-byte row.
            if (type.StartsWith("VARCHAR(") && int.TryParse(type[8..^1], out var length)) rowBytes += length * 4L;
        }
        // Example: 65 VARCHAR(255) columns need 66,300 bytes and exceed the limit; other column
        // types are not counted.
        if (rowBytes > 65535) Add("Error", table, $"VARCHAR columns need up to {rowBytes:N0} bytes a row; MySQL allows 65,535.");
        foreach (var index in metadata.Indexes.Where(x => x.Name.Length > MaxIdentifier)) Add("Error", index.Name, $"Index name is longer than {MaxIdentifier} characters.");
        foreach (var fk in metadata.ForeignKeys)
        {
            // An incomplete foreign key gets only this Warning; its name length is checked only
            // when all its parts are present.
            if (string.IsNullOrWhiteSpace(fk.Column) || string.IsNullOrWhiteSpace(fk.ReferencedTable) || string.IsNullOrWhiteSpace(fk.ReferencedColumn)) Add("Warning", fk.Name, "Incomplete foreign key; the dump leaves it out.");
            else if (fk.Name.Length > MaxIdentifier) Add("Error", fk.Name, $"Foreign key name is longer than {MaxIdentifier} characters.");
        }
        // Any severity other than Error or Warning costs 2. For example, one Error and two
        // Warnings give 55, and five Errors clamp to 0.
        var score = 100 - issues.Sum(x => x.Severity switch { "Error" => 25, "Warning" => 10, _ => 2 });
        return new MySqlCompatibilityReport(table, Math.Max(0, score), issues);
    }
}

/// <summary>
/// Lists the dumps (*.sql, *.sql.gz, ...) in the top level of a folder by name, with size, last
/// write time (UTC) and SHA-256. A folder that does not exist gives an empty list.
/// </summary>
public sealed class MySqlDumpCatalogService
{
    public async Task<IReadOnlyList<MySqlDumpCatalogItem>> ScanAsync(string folder, CancellationToken ct = default)
    {
        var items = new List<MySqlDumpCatalogItem>();
        if (!Directory.Exists(folder)) return items;
        // The *.sql* pattern also takes names such as .sql.gz; the files are ordered by path,
        // ignoring case.
        foreach (var file in Directory.GetFiles(folder, "*.sql*").OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
        {
            ct.ThrowIfCancellationRequested();
            var info = new FileInfo(file);
            // Each file gets its own hash object and stream, and both are disposed at the end of
            // that iteration.
            using var sha = SHA256.Create();
            using var stream = File.OpenRead(file);
            // The hash is uppercase hex of the whole file, and the read also observes
            // cancellation.
            items.Add(new MySqlDumpCatalogItem(info.FullName, info.Length, info.LastWriteTimeUtc, Convert.ToHexString(await sha.ComputeHashAsync(stream, ct))));
        }
        return items;
    }
}

/// <summary>
/// One HTML page on a dump: validation, statement counts, objects, dangerous statements and
/// character sets.
/// </summary>
public sealed class MySqlDumpAuditReportService
{
    public async Task<string> CreateHtmlAsync(string sqlFile, string htmlFile, CancellationToken ct = default)
    {
        // An exception from any scan stops the report before anything is written.
        var validation = await new MySqlDumpPostProcessorService().ValidateAsync(sqlFile, ct);
        var stats = await new MySqlDumpStatisticsService().AnalyzeAsync(sqlFile, ct);
        var inventory = await new MySqlDumpObjectInventoryService().ScanAsync(sqlFile, ct);
        var danger = await new MySqlDumpDangerScanService().ScanAsync(sqlFile, ct);
        var charset = await new MySqlDumpCharsetScanService().ScanAsync(sqlFile, ct);
        string H(string value) => MySqlDumpIndexHtmlService.H(value);
        var b = new StringBuilder();
        b.Append("<!doctype html><html><head><meta charset=\"utf-8\"><title>MySQL Dump Audit</title><style>body{font-family:Segoe UI,Arial;max-width:1200px;margin:30px auto}table{border-collapse:collapse}td,th{border:1px solid #bbb;padding:6px;text-align:left}code{font-size:11px}</style></head><body>");
        b.Append("<h1>MySQL Dump Audit</h1><p>File: ").Append(H(sqlFile)).Append(" | Generated UTC: ").Append(DateTimeOffset.UtcNow.ToString("O")).Append("</p><table>");
        // Each Row adds one name/value line to the summary table opened above, with both cells
        // passed through H.
        void Row(string name, string value) => b.Append("<tr><th>").Append(H(name)).Append("</th><td>").Append(H(value)).Append("</td></tr>");
        Row("Valid", validation.IsValid.ToString()); Row("Bytes", validation.FileBytes.ToString("N0")); Row("SHA-256", validation.Sha256); Row("Lines", stats.Lines.ToString("N0"));
        Row("CREATE TABLE", stats.CreateTables.ToString("N0")); Row("INSERT / REPLACE", stats.Inserts.ToString("N0")); Row("ALTER TABLE", stats.Alters.ToString("N0")); Row("DROP TABLE", stats.Drops.ToString("N0")); Row("COMMIT", stats.Commits.ToString("N0"));
        Row("Views / procedures / functions / triggers / events", $"{inventory.Views} / {inventory.Procedures} / {inventory.Functions} / {inventory.Triggers} / {inventory.Events}");
        Row("SET NAMES lines", charset.SetNamesLines.ToString("N0"));
        // Pairs are shown as name (count), comma-joined, in the order the scan returns them.
        Row("Charsets", string.Join(", ", charset.Charsets.Select(x => $"{x.Key} ({x.Value})"))); Row("Collations", string.Join(", ", charset.Collations.Select(x => $"{x.Key} ({x.Value})")));
        b.Append("</table><h2>Warnings</h2><ul>");
        foreach (var warning in validation.Warnings) b.Append("<li>").Append(H(warning)).Append("</li>");
        b.Append("</ul><h2>Objects</h2><ul>");
        foreach (var name in inventory.Names) b.Append("<li><code>").Append(H(name)).Append("</code></li>");
        b.Append("</ul><h2>Destructive statements (").Append(danger.Findings.Count).Append(")</h2><table><tr><th>Line</th><th>Rule</th><th>Statement</th></tr>");
        foreach (var x in danger.Findings) b.Append("<tr><td>").Append(x.Line).Append("</td><td>").Append(H(x.Rule)).Append("</td><td><code>").Append(H(x.Text)).Append("</code></td></tr>");
        b.Append("</table></body></html>");
        // The file is UTF-8 without a byte-order mark and replaces any existing file; the method
        // returns the path it was given.
        await File.WriteAllTextAsync(htmlFile, b.ToString(), new UTF8Encoding(false), ct);
        return htmlFile;
    }
}

/// <summary>
/// Import scripts that sit beside the dump and load it by its file name with the mysql client as
/// utf8mb4. The user comes from MYSQL_USER (root when unset) and the client asks for the password.
/// A blank database name leaves the database to the dump's own USE.
/// </summary>
public sealed class MySqlDumpBatchScriptService
{
    public async Task<string> CreateWindowsImportBatAsync(string sqlFile, string output, string? database, CancellationToken ct = default)
    {
        // The name is trimmed and quoted, with a trailing space so it sits just before the
        // redirect.
        var db = string.IsNullOrWhiteSpace(database) ? "" : "\"" + database!.Trim() + "\" ";
        // chcp 65001 sets the console to UTF-8. %~dp0 is the script's own folder, so the dump is
        // found from any working directory.
        var lines = new[]
        {
            "@echo off", "chcp 65001 >nul", "if not defined MYSQL_USER set MYSQL_USER=root",
            $"mysql --default-character-set=utf8mb4 -u %MYSQL_USER% -p {db}< \"%~dp0{Path.GetFileName(sqlFile)}\"",
            "if errorlevel 1 (echo Import failed. & pause & exit /b 1)", "echo Import complete.", "pause"
        };
        // Lines end in CRLF with no byte-order mark, so "@echo off" is the first bytes of the
        // file.
        await File.WriteAllTextAsync(output, string.Join("\r\n", lines) + "\r\n", new UTF8Encoding(false), ct);
        return output;
    }

    public async Task<string> CreateLinuxImportShAsync(string sqlFile, string output, string? database, CancellationToken ct = default)
    {
        // Single-quotes a value for sh; an embedded ' becomes '\'' (close, escaped quote, reopen),
        // so it's gives 'it'\''s'.
        static string Quote(string value) => "'" + value.Replace("'", "'\\''") + "'";
        var db = string.IsNullOrWhiteSpace(database) ? "" : Quote(database!.Trim()) + " ";
        // set -e exits when mysql fails, so the message prints only after a successful import; cd
        // lets the bare dump name resolve beside the script.
        var lines = new[]
        {
            "#!/bin/sh", "set -e", "cd \"$(dirname \"$0\")\"",
            $"mysql --default-character-set=utf8mb4 -u \"${{MYSQL_USER:-root}}\" -p {db}< {Quote(Path.GetFileName(sqlFile))}",
            "echo \"Import complete.\""
        };
        // Lines end in LF with no byte-order mark, so #!/bin/sh stays the first bytes of the file.
        await File.WriteAllTextAsync(output, string.Join("\n", lines) + "\n", new UTF8Encoding(false), ct);
        return output;
    }
}
