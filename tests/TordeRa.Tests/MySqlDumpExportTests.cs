/*
 * Exports SQLite, PostgreSQL and MariaDB tables to MySQL dump files and proves each dump by
 * loading it into a fresh MariaDB database, then comparing rows and information_schema. Other
 * tests pin down the dump options (insert modes, batch size, row limit, presets), the
 * compatibility analyzer, splitting into size-capped parts with a hash manifest, and the danger,
 * charset and HTML audit scans. Export writes each dump to a unique temp file. Load sends a whole
 * file as one multi-statement command on a new connection, so every dump or part runs in its own
 * session. A second class opens the main window's export menus by reflection and records which
 * message boxes appear.
 */
using System.Data;
using System.IO.Compression;
using MySqlConnector;
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Forms;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Tests;

public class MySqlDumpExportTests
{
    static readonly DatabaseProviderFactory Factory = new();

    /// <summary>
    /// Creates a fresh SQLite test database and runs the given statements on it in order.
    /// </summary>
    static async Task<DatabaseConnectionInfo> Sqlite(params string[] sql)
    {
        var c = TestDatabases.Sqlite();
        foreach (var s in sql) await Factory.Get(c.Kind).ExecuteAsync(c, s);
        return c;
    }

    // As the dump window calls it: the checked tables, a file, the options and a progress reporter.
    static async Task<string> Export(DatabaseConnectionInfo c, MySqlDumpOptions options, params string[] tables)
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sql");
        await new MySqlDumpExportService().ExportAsync(Factory.Get(c.Kind), c, tables, file, options, new Progress<string>(_ => { }));
        return file;
    }

    static void Load(DatabaseConnectionInfo target, string file)
    {
        // AllowUserVariables makes the connector leave @-variables in the dump text to the server
        // instead of treating them as command parameters; because the whole file is one command,
        // any failing statement surfaces as a MySqlException.
        using var db = new MySqlConnection(new MySqlConnectionStringBuilder(target.ConnectionString) { AllowUserVariables = true }.ConnectionString);
        db.Open();
        using var cmd = new MySqlCommand(File.ReadAllText(file), db);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Flattens a result into one string per row, with columns joined by "|", bytes as BitConverter
    /// hex (00 FF becomes "00-FF") and DBNull as "NULL", so rows from different engines compare as
    /// plain text.
    /// </summary>
    static async Task<string[]> Rows(DatabaseConnectionInfo c, string sql)
        => (await Factory.Get(c.Kind).ExecuteQueryAsync(c, sql)).Rows.Cast<DataRow>()
            .Select(r => string.Join("|", r.ItemArray.Select(v => v is byte[] b ? BitConverter.ToString(b) : v is DBNull ? "NULL" : Convert.ToString(v)))).ToArray();

    [Fact]
    public async Task SqliteDumpLoadsIntoMariaDb()
    {
        // The data covers an embedded quote and backslash, NULLs, 1/3 as a double, non-BMP
        // characters, a BLOB, a newline inside text, and an empty string that must stay distinct
        // from NULL.
        var source = await Sqlite(
            "CREATE TABLE parent(id INTEGER PRIMARY KEY, name TEXT, code VARCHAR(20), ratio REAL)",
            "CREATE INDEX ix_parent_code ON parent(code)",
            "CREATE TABLE child(id INTEGER PRIMARY KEY, parent_id INTEGER REFERENCES parent(id), data BLOB, note TEXT)",
            "INSERT INTO parent VALUES (1, 'O''Brien \\ back', 'a', 1.0 / 3), (2, NULL, 'b', NULL), (3, 'Grüße ☃ 😀 é', NULL, 2.5)",
            "INSERT INTO child VALUES (10, 1, X'00FF275C0A', 'line1' || char(10) || 'line2'), (11, 3, NULL, '')");
        var file = await Export(source, new MySqlDumpOptions(), "parent", "child");
        // SQLite's INTEGER PRIMARY KEY is written as a BIGINT NOT NULL column.
        Assert.Contains("  `id` BIGINT NOT NULL,", File.ReadAllLines(file));
        var target = TestDatabases.MySql();
        Load(target, file);
        foreach (var table in new[] { "parent", "child" })
            Assert.Equal(await Rows(source, $"SELECT * FROM {table} ORDER BY id"), await Rows(target, $"SELECT * FROM {table} ORDER BY id"));
        // The REFERENCES clause has no name in SQLite, so the dump gives it the generated name
        // FK_child_0.
        Assert.Contains(await Rows(target, "SELECT CONSTRAINT_NAME FROM information_schema.REFERENTIAL_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE()"), x => x == "FK_child_0");
        // The value is compared as a double, so the dump must carry 1/3 without losing precision.
        Assert.Equal(1.0 / 3, (await Factory.Get(target.Kind).ExecuteQueryAsync(target, "SELECT ratio FROM parent WHERE id = 1")).Rows[0][0]);
    }

    [Fact]
    public async Task CompatibilityFlagsWhatMariaDbRefuses()
    {
        var source = await Sqlite("CREATE TABLE k(code TEXT PRIMARY KEY, n VARCHAR(8000))", "CREATE TABLE ok(id INTEGER PRIMARY KEY, name VARCHAR(20))");
        var analyzer = new MySqlCompatibilityAnalyzerService();
        var k = analyzer.Analyze("k", await Factory.Get(source.Kind).GetTableMetadataAsync(source, "k"));
        // The TEXT primary key is flagged as an Error and the VARCHAR(8000) column as a Warning;
        // with both issues the score is 65, and a table with no issues scores 100.
        Assert.Equal(new[] { "Error k.code", "Warning k.n" }, k.Issues.Select(x => x.Severity + " " + x.ObjectName));
        Assert.Equal(65, k.Score);
        Assert.Equal(100, analyzer.Analyze("ok", await Factory.Get(source.Kind).GetTableMetadataAsync(source, "ok")).Score);
        var file = await Export(source, new MySqlDumpOptions(), "k");
        // The flagged table's dump is exported anyway and fails to load, which matches the
        // analyzer's Error.
        Assert.Throws<MySqlException>(() => Load(TestDatabases.MySql(), file));
    }

    [Theory]
    [InlineData(MySqlDumpInsertMode.Insert, null)]
    [InlineData(MySqlDumpInsertMode.InsertIgnore, "1|old,2|two")]
    [InlineData(MySqlDumpInsertMode.Replace, "1|new,2|two")]
    [InlineData(MySqlDumpInsertMode.Upsert, "1|new,2|two")]
    public async Task InsertModesMeetAnExistingRow(MySqlDumpInsertMode mode, string? expected)
    {
        var source = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY, name VARCHAR(20))", "INSERT INTO t VALUES (1, 'new'), (2, 'two')");
        // With no DROP TABLE and with IF NOT EXISTS, the target's existing table and its row 1
        // 'old' survive, so each mode meets a real key conflict.
        var file = await Export(source, new MySqlDumpOptions { IncludeDropTable = false, AddIfNotExistsToCreateTable = true, InsertMode = mode }, "t");
        var target = TestDatabases.MySql();
        await Factory.Get(target.Kind).ExecuteAsync(target, "CREATE TABLE t(id BIGINT PRIMARY KEY, name VARCHAR(20)); INSERT INTO t VALUES (1, 'old')");
        // A null expectation marks plain INSERT, which must fail on the duplicate key for row 1.
        if (expected is null) { Assert.Contains("Duplicate", Assert.Throws<MySqlException>(() => Load(target, file)).Message); return; }
        Load(target, file);
        // INSERT IGNORE keeps 'old', while REPLACE and upsert take 'new'; row 2 is added in every
        // mode.
        Assert.Equal(expected, string.Join(",", await Rows(target, "SELECT id, name FROM t ORDER BY id")));
    }

    [Theory]
    [InlineData(2, 0, 3, 5)]
    [InlineData(0, 0, 5, 5)]
    [InlineData(9999, 0, 1, 5)]
    [InlineData(2, 3, 2, 3)]
    public async Task BatchSizeAndRowLimitShapeTheInserts(int batch, int maxRows, int statements, int rows)
    {
        // Five rows give the arithmetic: batch 2 yields 2+2+1, three statements; batch 0 yields
        // one statement per row; batch 9999 yields a single statement; and a row limit of 3 with
        // batch 2 yields 2+1, two statements holding three rows. A limit of 0 keeps all five rows.
        var source = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY)", "INSERT INTO t VALUES (1), (2), (3), (4), (5)");
        var lines = File.ReadAllLines(await Export(source, new MySqlDumpOptions { InsertBatchRows = batch, MaxRowsPerTable = maxRows }, "t"));
        Assert.Equal(statements, lines.Count(x => x.StartsWith("INSERT INTO `t`")));
        // Each row's value list sits on its own line beginning with two spaces and "(", so
        // counting those lines counts the rows written.
        Assert.Equal(rows, lines.Count(x => x.StartsWith("  (")));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task SplitPartsRejoinAndVerify(bool gzip)
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var file = Path.Combine(dir, "dump.sql");
        // 2600 lines of roughly 1030 characters each is about 2.7 MB, which splits into three
        // parts at a 1 MiB cap.
        var original = Enumerable.Range(0, 2600).Select(i => $"INSERT INTO t VALUES ({i}, '{new string('x', 1000)}');").ToArray();
        File.WriteAllLines(file, original);
        var service = new MySqlDumpPostProcessorService();
        // A cap one byte below 1 MiB is refused with ArgumentOutOfRangeException.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => service.SplitAsync(file, dir, 1_048_575, gzip));

        var result = await service.SplitAsync(file, Path.Combine(dir, "parts"), 1_048_576, gzip);
        Assert.Equal(3, result.Files.Count);
        var parts = result.Files.Select(f =>
        {
            using var input = gzip ? (Stream)new GZipStream(File.OpenRead(f), CompressionMode.Decompress) : File.OpenRead(f);
            using var reader = new StreamReader(input);
            return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }).ToArray();
        Assert.All(parts, p => Assert.StartsWith("-- MT MultiDB Manager split part", p[0]));
        // Each part's first line is a header comment; every other line counts its length plus one
        // newline, and the total must stay within the cap.
        Assert.All(parts, p => Assert.True(p.Skip(1).Sum(l => l.Length + 1) <= 1_048_576));
        // The parts without their headers join back into the original lines in order, so no line
        // is cut across a part boundary.
        Assert.Equal(original, parts.SelectMany(p => p.Skip(1)));

        var verifier = new MySqlDumpPartVerifierService();
        Assert.All(await verifier.VerifyManifestAsync(result.ManifestFile), x => Assert.True(x.Exists && x.HashMatches));
        // Appending to the middle part changes only its hash, so only the second result fails.
        File.AppendAllText(result.Files[1], "x");
        Assert.Equal(new[] { true, false, true }, (await verifier.VerifyManifestAsync(result.ManifestFile)).Select(x => x.HashMatches));
    }

    // A PostgreSQL table with a SERIAL key loads into MariaDB (schema only); the data-only and merge
    // presets then load into that database, which has the table and its index, each split into parts
    // loaded one by one, each in its own session.
    [Fact]
    public async Task PostgreSqlDumpAndMergePresetPartsLoadIntoTheExistingDatabase()
    {
        var source = TestDatabases.Postgres();
        await Factory.Get(source.Kind).ExecuteAsync(source, "CREATE TABLE t(id SERIAL PRIMARY KEY, code VARCHAR(20), name TEXT); CREATE INDEX ix_t_code ON t(code); INSERT INTO t(code, name) SELECT 'c' || i, repeat('x', 1000) FROM generate_series(1, 1200) i");
        var target = TestDatabases.MySql();
        var presets = MySqlDumpPresetService.BuiltIns();
        // The schema-only preset creates the table and its index in the empty target; the three
        // presets below then load data into that existing table.
        Load(target, await Export(source, presets.Single(x => x.Name == "Schema only").Options, "t"));
        foreach (var preset in presets.Where(x => x.Name is "Data only" or "Safe merge" or "Upsert by PK"))
        {
            var file = await Export(source, preset.Options, "t");
            var split = await new MySqlDumpPostProcessorService().SplitAsync(file, file + ".parts", 1_048_576, false);
            // About 1.2 MB of row data splits into two parts at the 1 MiB cap for each preset.
            Assert.Equal(2, split.Files.Count);
            foreach (var part in split.Files) Load(target, part);
            // The count stays at 1200, with ids 1 to 1200, after all three presets, so the merge
            // and upsert loads neither duplicate rows nor fail on existing keys; the index list
            // shows that only ix_t_code exists beside the primary key.
            Assert.Equal(new[] { "1200|1|1200|ix_t_code" }, await Rows(target, "SELECT COUNT(*), MIN(id), MAX(id), (SELECT GROUP_CONCAT(INDEX_NAME) FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND INDEX_NAME <> 'PRIMARY') FROM t"));
        }
    }

    // Function-call defaults (MariaDB's current_timestamp() and uuid(), PostgreSQL's
    // gen_random_uuid()), PostgreSQL's cast literals ('-1'::integer), quoted text and bit
    // defaults, and a time with an offset.
    [Fact]
    public async Task ServerDefaultsAndOffsetsLoadIntoMariaDb()
    {
        var pg = TestDatabases.Postgres(); var maria = TestDatabases.MySql();
        await Factory.Get(pg.Kind).ExecuteAsync(pg, "CREATE TABLE u(id INT PRIMARY KEY, tag UUID DEFAULT gen_random_uuid(), n INT DEFAULT -1, s VARCHAR(9) DEFAULT 'O''Brien', at TIMETZ); INSERT INTO u(id, at) VALUES (1, '10:00+02')");
        await Factory.Get(maria.Kind).ExecuteAsync(maria, "CREATE TABLE m(id INT PRIMARY KEY, made DATETIME DEFAULT CURRENT_TIMESTAMP, code CHAR(36) DEFAULT uuid(), flag BIT(1) DEFAULT b'1')");
        var target = TestDatabases.MySql();
        // IncludeTimeZoneUtc turns the TIMETZ value 10:00+02 into 08:00 UTC, which the loaded
        // column shows as the time part of a datetime.
        Load(target, await Export(pg, new MySqlDumpOptions { IncludeTimeZoneUtc = true }, "u"));
        Load(target, await Export(maria, new MySqlDumpOptions(), "m"));
        // Only defaults that do not read as NULL are listed; tag and code are missing from the
        // list, so neither UUID-function default reaches the loaded schema, while -1, the quoted
        // text, the bit and current_timestamp() do.
        Assert.Equal(new[] { "m|flag|1", "m|made|current_timestamp()", "u|n|-1", "u|s|'O''Brien'" }, await Rows(target, "SELECT TABLE_NAME, COLUMN_NAME, COLUMN_DEFAULT FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND COLUMN_DEFAULT <> 'NULL' ORDER BY 1, 2"));
        Assert.Equal(new[] { "-1|O'Brien|0001-01-02 08:00:00" }, await Rows(target, "SELECT n, s, CAST(at AS CHAR) FROM u"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task DangerAndCharsetScansFindOnlyWhatTheDumpHolds(bool present)
    {
        var source = await Sqlite("CREATE TABLE a(id INTEGER PRIMARY KEY)", "CREATE TABLE b(id INTEGER PRIMARY KEY)");
        var file = await Export(source, new MySqlDumpOptions { IncludeDropTable = present, UseUtf8Mb4 = present }, "a", "b");
        var danger = await new MySqlDumpDangerScanService().ScanAsync(file);
        // Both options follow the same flag: two DROP TABLE findings, one per table, appear only
        // when drops are exported.
        Assert.Equal(present ? new[] { "DROP_TABLE", "DROP_TABLE" } : new string[0], danger.Findings.Select(x => x.Rule));
        // The danger scan reads every line of the file, so its line count equals the file's.
        Assert.Equal(File.ReadAllLines(file).Length, danger.Lines);
        var charset = await new MySqlDumpCharsetScanService().ScanAsync(file);
        // With utf8mb4 on, there is one SET NAMES line, three charset mentions and two collation
        // mentions; with it off, all three are empty.
        Assert.Equal(present ? 1 : 0, charset.SetNamesLines);
        Assert.Equal(present ? "utf8mb4=3" : "", string.Join(",", charset.Charsets.Select(x => $"{x.Key}={x.Value}")));
        Assert.Equal(present ? "utf8mb4_unicode_ci=2" : "", string.Join(",", charset.Collations.Select(x => $"{x.Key}={x.Value}")));
    }

    [Fact]
    public async Task AuditHtmlSummarisesTheDump()
    {
        // The angle brackets in the table name test the report's HTML escaping.
        var source = await Sqlite("CREATE TABLE [a<b>](id INTEGER PRIMARY KEY)", "INSERT INTO [a<b>] VALUES (1)");
        var file = await Export(source, new MySqlDumpOptions(), "a<b>");
        var html = File.ReadAllText(await new MySqlDumpAuditReportService().CreateHtmlAsync(file, file + ".audit.html"));
        Assert.Contains("<th>Valid</th><td>True</td>", html);
        Assert.Contains("<th>INSERT / REPLACE</th><td>1</td>", html);
        // The DROP line is shown inside code with < and > escaped as entities.
        Assert.Contains("<td>DROP_TABLE</td><td><code>DROP TABLE IF EXISTS `a&lt;b&gt;`;</code>", html);
        Assert.Contains("utf8mb4 (2)", html);
    }

    [Theory]
    [InlineData("  DROP DATABASE shop;", "DROP_DATABASE")]
    [InlineData("truncate table t;", "TRUNCATE")]
    [InlineData("DELETE FROM t;", "DELETE_WITHOUT_WHERE")]
    [InlineData("DELETE FROM t WHERE id = 1;", null)]
    [InlineData("-- DROP TABLE t;", null)]
    public async Task DangerScanRules(string line, string? rule)
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sql");
        File.WriteAllLines(file, new[] { "SELECT 1;", line });
        var result = await new MySqlDumpDangerScanService().ScanAsync(file);
        // Leading spaces and lower case still match their rule, a DELETE with WHERE is not
        // flagged, and a line that is only a comment yields no finding.
        Assert.Equal(rule is null ? new string[0] : new[] { "2:" + rule }, result.Findings.Select(x => $"{x.Line}:{x.Rule}"));
    }
}

/// <summary>
/// The export windows, opened from the main window's menus.
/// </summary>
[Collection("Main window")]
public class ExportWindowTests
{
    // Batch Export, Export Database Tables and the MySQL dump window opened on a database that
    // cannot be listed, and the dump window's two import scripts written where a folder of that
    // name stands: each shows its error in a message box.
    [Fact]
    public void ExportWindowsShowWhatFails()
    {
        var missing = new DatabaseConnectionInfo { Name = "gone", Kind = DatabaseKind.SQLite, ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), "no_dir_" + Guid.NewGuid().ToString("N"), "x.db") };
        var dump = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sql");
        File.WriteAllText(dump, "SELECT 1;");
        // Folders named like the two scripts the dump window writes beside the dump file make both
        // writes fail.
        foreach (var script in new[] { ".import.bat", ".import.sh" }) Directory.CreateDirectory(Path.ChangeExtension(dump, script));
        var shown = new List<string>(); var clicked = false;
        MainWindowTests.RunWindow(form =>
        {
            // Setting the private active connection directly, with no connect step, makes each
            // menu open against the database that cannot be listed.
            typeof(MainForm).GetField("_activeConnection", MainWindowTests.Private)!.SetValue(form, missing);
            foreach (var menu in new[] { "menuBatchExport_Click", "menuDatabaseExport_Click", "menuMySqlDump_Click" })
                typeof(MainForm).GetMethod(menu, MainWindowTests.Private)!.Invoke(form, new object?[] { form, EventArgs.Empty });
            return Task.CompletedTask;
        }, f =>
        {
            // The clicked flag keeps this branch to the dump window's first showing; BeginInvoke
            // queues both script clicks to run after this show handler returns.
            if (f is MySqlDumpExportForm && !clicked)
            {
                clicked = true;
                ((TextBox)f.GetType().GetField("txtOutput", MainWindowTests.Private)!.GetValue(f)!).Text = dump;
                foreach (var button in new[] { "btnImportBat_Click", "btnImportSh_Click" })
                    f.BeginInvoke(new Action(() => f.GetType().GetMethod(button, MainWindowTests.Private)!.Invoke(f, new object?[] { f, EventArgs.Empty })));
                return;
            }
            // Every other window is closed once it appears, and message-box captions are recorded.
            if (f.GetType().Name == "MessageBoxForm") shown.Add(f.Text);
            f.Close();
        });
        // Distinct collapses repeated captions, so the test checks which windows reported errors
        // rather than how many times.
        Assert.Equal(new[] { "Batch Export", "Export", "Linux Import Script", "MySQL Dump", "Windows Import Script" }, shown.Distinct().OrderBy(x => x));
    }
}
