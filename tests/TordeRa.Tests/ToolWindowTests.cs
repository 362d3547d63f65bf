/*
 * Exercises each tool window's service against small SQLite databases, plus one PostgreSQL
 * database for date profiling. Most tests start from Shop, which builds a fixed three-table schema
 * whose rows are chosen to hit case, null, blank and padding edge cases. Expected counts below
 * trace back to those rows. Tests that touch the user's own settings files read the prior contents
 * first, then restore them or delete the test file in a finally block.
 */
using System.Data;
using System.IO.Compression;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Tests;

/// <summary>
/// The tool windows' jobs, each through the service call its window makes, on SQLite databases
/// built here.
/// </summary>
public class ToolWindowTests
{
    static readonly DatabaseProviderFactory Factory = new();

    /// <summary>
    /// In customers, ids 1 and 2 differ only in letter case, 3 has no city, and 4 and 5 are NULL
    /// apart from id. In orders, the notes are padded, blank and NULL, and CustomerId references
    /// customers without an index. The log table has no key and no rows.
    /// </summary>
    static async Task<(IDatabaseProvider p, DatabaseConnectionInfo c)> Shop()
    {
        var c = TestDatabases.Sqlite(); var p = Factory.Get(c.Kind);
        await p.ExecuteAsync(c, "CREATE TABLE customers(id INTEGER PRIMARY KEY, name TEXT, city TEXT)");
        await p.ExecuteAsync(c, "CREATE TABLE orders(id INTEGER PRIMARY KEY, CustomerId INTEGER REFERENCES customers(id), OrderDate TEXT, note TEXT)");
        await p.ExecuteAsync(c, "CREATE INDEX ix_orders_date ON orders(OrderDate)");
        await p.ExecuteAsync(c, "CREATE TABLE log(msg TEXT)");
        await p.ExecuteAsync(c, "INSERT INTO customers VALUES (1,'Ann','Oslo'),(2,'ann','oslo'),(3,'Bob',NULL),(4,NULL,NULL),(5,NULL,NULL)");
        await p.ExecuteAsync(c, "INSERT INTO orders VALUES (10,1,'2024-01-01',' late '),(11,3,'2024-02-01',''),(12,1,'2024-03-01',NULL)");
        return (p, c);
    }

    [Fact]
    public async Task BackupOfSqliteVerifies_DamagedCopyDoesNot()
    {
        var (_, c) = await Shop();
        var good = BackupVerificationService.Verify(c.FilePath!);
        Assert.True(good.Exists && good.CanOpen, good.Message);
        Assert.Equal((new FileInfo(c.FilePath!).Length, ".db"), (good.SizeBytes, good.Extension));
        // The three tables are customers, orders and log.
        Assert.Contains("3 table(s)", good.Message);

        var damaged = Path.ChangeExtension(c.FilePath!, ".sqlite");
        var bytes = File.ReadAllBytes(c.FilePath!);
        // Zeroing the first 16 bytes wipes out the SQLite file header, so the damaged copy, saved
        // with a .sqlite extension, exists but must not open.
        for (int i = 0; i < 16; i++) bytes[i] = 0;
        File.WriteAllBytes(damaged, bytes);
        var bad = BackupVerificationService.Verify(damaged);
        Assert.True(bad.Exists); Assert.False(bad.CanOpen); Assert.StartsWith("Verification failed", bad.Message);
    }

    [Fact]
    public void BackupVerificationByKindOfFile()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")); Directory.CreateDirectory(dir);
        // Writes the bytes to a file in the fresh folder and returns its path.
        string F(string name, byte[] data) { var p = Path.Combine(dir, name); File.WriteAllBytes(p, data); return p; }
        var zip = Path.Combine(dir, "b.zip");
        // One a.sql entry of 5000 characters makes a valid archive, which is used both whole and
        // truncated.
        using (var z = ZipFile.Open(zip, ZipArchiveMode.Create)) using (var w = new StreamWriter(z.CreateEntry("a.sql").Open())) w.Write(new string('x', 5000));
        // The first 60 bytes keep the start of the archive but lose the central directory at its
        // end, so the cut zip must not open.
        var cut = F("cut.zip", File.ReadAllBytes(zip).Take(60).ToArray());
        // A 4-byte prefix, the Jet signature text and 100 zero bytes make 119 bytes that pass as
        // Access; b.mdb is 200 zero bytes with no signature and must fail.
        var mdb = F("a.mdb", new byte[] { 0, 1, 0, 0 }.Concat(System.Text.Encoding.ASCII.GetBytes("Standard Jet DB")).Concat(new byte[100]).ToArray());
        var fakeMdb = F("b.mdb", new byte[200]);
        var sql = F("a.sql", System.Text.Encoding.UTF8.GetBytes("CREATE TABLE t(a INT); INSERT INTO t VALUES (1);"));
        // Whitespace only, so there is no statement and the file counts as not openable.
        var comments = F("b.sql", System.Text.Encoding.UTF8.GetBytes("  \r\n "));
        var empty = F("e.db", new byte[0]);

        // Results keep the input order: whole zip, cut zip, mdb, fake mdb, sql, blank sql, empty
        // file, missing path. Only the last of these reports that it does not exist.
        var r = new[] { zip, cut, mdb, fakeMdb, sql, comments, empty, Path.Combine(dir, "none.db") }.Select(BackupVerificationService.Verify).ToList();
        Assert.Equal(new[] { true, false, true, false, true, false, false, false }, r.Select(x => x.CanOpen));
        Assert.Equal(new[] { true, true, true, true, true, true, true, false }, r.Select(x => x.Exists));
        // The prefix "1 entr" accepts either "entry" or "entries"; the two semicolon-ended
        // statements in a.sql give 2.
        Assert.Contains("1 entr", r[0].Message); Assert.Contains("2 statement(s)", r[4].Message);
        Assert.Equal(("The file is empty.", "File not found."), (r[6].Message, r[7].Message));
    }

    [Fact]
    public async Task BatchExportWritesOneFilePerTable()
    {
        var (p, c) = await Shop();
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // false selects CSV and true selects JSON, as the file names checked below show; the
        // return value is the number of tables written.
        Assert.Equal(2, await BatchExportService.ExportTablesAsync(p, c, new List<string> { "customers", "orders" }, dir, false, 2, default));
        // Only 3 lines for five customers means a header and two rows, so the 2 passed above caps
        // the rows written per table.
        Assert.Equal(3, File.ReadAllLines(Path.Combine(dir, "customers.csv")).Length);
        Assert.Equal(1, await BatchExportService.ExportTablesAsync(p, c, new List<string> { "orders" }, dir, true, 10, default));
        // JSON keeps the column name with its original capitals.
        Assert.Contains("\"CustomerId\"", File.ReadAllText(Path.Combine(dir, "orders.json")));
        // The token is cancelled before the call, so the export must throw and leave no log.csv
        // behind.
        using var cts = new CancellationTokenSource(); cts.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => BatchExportService.ExportTablesAsync(p, c, new List<string> { "log" }, dir, false, 10, cts.Token));
        Assert.False(File.Exists(Path.Combine(dir, "log.csv")));
    }

    [Theory]
    [InlineData("SELECT id FROM t WHERE id = 1", "OK: No common issue found.")]
    [InlineData("", "INFO: No SQL statement to analyze.")]
    [InlineData("DELETE FROM t -- WHERE id = 1", "WARN: Statement 1: UPDATE/DELETE without WHERE")]
    [InlineData("SELECT id FROM t; SELECT * FROM u WHERE a = 1", "INFO: Statement 2: SELECT * reads every column")]
    [InlineData("SELECT id FROM t WHERE name LIKE '%ann'", "WARN: Statement 1: LIKE with a leading wildcard")]
    [InlineData("SELECT id FROM t WHERE id NOT IN (SELECT tid FROM u)", "WARN: Statement 1: NOT IN (SELECT")]
    [InlineData("SELECT a.id FROM t a, u b", "WARN: Statement 1: tables listed with commas")]
    [InlineData("SELECT id FROM t ORDER BY id", "INFO: Statement 1: ORDER BY without LIMIT")]
    [InlineData("SELECT id FROM t ORDER BY id LIMIT 5", "OK: No common issue found.")]
    public void QueryDiagnosticsFindings(string sql, string finding)
    {
        var found = QueryDiagnosticsService.Analyze(sql);
        // The expected text is a prefix of the full finding, and an OK verdict must be the only
        // finding. In the DELETE case the WHERE sits inside a line comment, so it does not count.
        Assert.Contains(found, x => x.StartsWith(finding));
        if (finding.StartsWith("OK")) Assert.Single(found);
    }

    [Fact]
    public async Task ResultSetsCompareByKeyAndByWholeRow()
    {
        var (p, c) = await Shop();
        var left = await p.ExecuteQueryAsync(c, "SELECT id, name FROM customers WHERE id <= 3");
        // left has ids 1 to 3; right has ids 1, 2 and 4, with id 2's name forced to Ann and id 4's
        // name NULL.
        var right = await p.ExecuteQueryAsync(c, "SELECT id, CASE id WHEN 2 THEN 'Ann' ELSE name END AS name FROM customers WHERE id >= 1 AND id <> 3 AND id <= 4");
        // Keyed by id, 1 matches, 2 is changed (ann vs Ann), 3 is only on the left and 4 only on
        // the right. Matching is therefore 1 and excludes the changed row.
        var (sum, diff) = ResultSetCompareService.Compare(left, right, "id");
        Assert.Equal((3, 3, 1, 1, 1, "id"), (sum.LeftRows, sum.RightRows, sum.OnlyLeft, sum.OnlyRight, sum.Matching, sum.KeyDescription));
        Assert.Equal(new[] { "Changed:2", "Only Left:3", "Only Right:4" }, diff.Rows.Cast<DataRow>().Select(r => r["Status"] + ":" + r["Key"]));
        // Row values are joined with " | ", and NULL shows as <NULL>.
        Assert.Equal("4 | <NULL>", diff.Rows[2]["Right"]);

        var a = await p.ExecuteQueryAsync(c, "SELECT city FROM customers");
        var b = await p.ExecuteQueryAsync(c, "SELECT city FROM customers WHERE id <> 4 UNION ALL SELECT 'Rome'");
        // Without a key, whole rows are matched as a multiset. a holds Oslo, oslo and three NULLs;
        // b holds the same with two NULLs plus Rome. That gives 4 matches, one NULL only on the
        // left and Rome only on the right.
        var (whole, rows) = ResultSetCompareService.Compare(a, b, null);
        Assert.Equal((4, 1, 1, "whole row"), (whole.Matching, whole.OnlyLeft, whole.OnlyRight, whole.KeyDescription));
        // The Left column is empty for a row that exists only on the right.
        Assert.Equal(new[] { "Only Left:<NULL>", "Only Right:" }, rows.Rows.Cast<DataRow>().Select(r => r["Status"] + ":" + r["Left"]));
        // The key column must exist on both sides, and a has no id.
        Assert.Throws<ArgumentException>(() => ResultSetCompareService.Compare(left, a, "id"));
    }

    [Fact]
    public async Task IndexAdvisorAdvisesUnindexedForeignKeyColumn()
    {
        var (p, c) = await Shop();
        var advice = IndexAdvisorService.Analyze(p, "orders", await p.GetTableMetadataAsync(c, "orders"));
        // Of the four columns in orders, only CustomerId is flagged.
        var a = Assert.Single(advice);
        Assert.Equal(("CustomerId", "Likely relationship/filter key", "CREATE INDEX \"IX_orders_CustomerId\" ON \"orders\" (\"CustomerId\");"), (a.Column, a.Reason, a.SuggestedSql));
        // An index that lists CustomerId second is still enough to clear the advice.
        await p.ExecuteAsync(c, "CREATE INDEX ix2 ON orders(note, CustomerId)");
        Assert.Empty(IndexAdvisorService.Analyze(p, "orders", await p.GetTableMetadataAsync(c, "orders")));
    }

    [Fact]
    public async Task IntegrityCheckReportsEachCheck()
    {
        var (p, c) = await Shop();
        var rows = await IntegrityCheckService.RunAsync(p, c);
        // log is the one table with no primary key, hence the WARN.
        Assert.Equal(new[] { "Connection:OK", "Schema enumeration:OK", "Primary keys:WARN", "Metadata:OK", "SQLite PRAGMA integrity_check:OK" }, rows.Select(x => x.Check + ":" + x.Status));
        Assert.Equal("1 table(s) without detected primary key", rows[2].Details);
        // The folder in this path does not exist, so opening fails and no check after Connection
        // is reported.
        var missing = new DatabaseConnectionInfo { Kind = DatabaseKind.SQLite, ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), "no_dir_" + Guid.NewGuid().ToString("N"), "x.db") };
        Assert.Equal("Connection:FAIL", (await IntegrityCheckService.RunAsync(p, missing)).Select(x => x.Check + ":" + x.Status).Single());
    }

    [Fact]
    public async Task DuplicateFinderGroupsRowsByChosenColumns()
    {
        var (p, c) = await Shop();
        var t = await p.GetTableDataAsync(c, "customers");
        // name and city match regardless of case, so Ann/Oslo and ann/oslo form one group, keyed
        // and sampled from the first row. Rows 4 and 5, both all NULL, are skipped by default.
        var g = Assert.Single(DuplicateFinderService.Find(t, new[] { "name", "city" }));
        Assert.Equal(("Ann | Oslo", 2, "name=Ann; city=Oslo"), (g.Key, g.Count, g.Sample));
        // Counting nulls adds the NULL/NULL pair as a second group, while Bob, who has no city,
        // stays single.
        Assert.Equal(2, DuplicateFinderService.Find(t, new[] { "name", "city" }, ignoreNulls: false).Count);
        // Choosing no columns means no groups.
        Assert.Empty(DuplicateFinderService.Find(t, Array.Empty<string>()));
    }

    [Fact]
    public async Task SchemaSyncScriptsObjectsMissingInTarget()
    {
        var (_, source) = await Shop();
        var target = TestDatabases.Sqlite();
        // Customers differs from customers only by case and must count as already present.
        await Factory.Get(target.Kind).ExecuteAsync(target, "CREATE TABLE Customers(id INTEGER)");
        var items = await SchemaSyncPlanService.BuildAsync(Factory, source, target);
        // Tables come in name order before the index, and an object that already exists gets an
        // empty script.
        Assert.Equal(new[] { "table:customers:Exists", "table:log:Missing", "table:orders:Missing", "index:ix_orders_date:Missing" }, items.Select(x => $"{x.Type}:{x.Name}:{x.Status}"));
        Assert.Equal("", items[0].Script);
        var script = SchemaSyncPlanService.CombineMissingScripts(items);
        Assert.Contains("CREATE TABLE log(msg TEXT)", script); Assert.DoesNotContain("CREATE TABLE customers", script);
        // Running the combined script on the target shows that it executes there without error.
        await Factory.Get(target.Kind).ExecuteAsync(target, script);
    }

    [Fact]
    public async Task DataCleanupCountsNullBlankAndPaddedValues()
    {
        var (p, c) = await Shop();
        var data = await p.GetTableDataAsync(c, "orders");
        // orders.note holds ' late ' in row 10, '' in row 11 and NULL in row 12, one of each
        // issue; the other columns have none.
        Assert.Equal(new[] { "note:NULL values:1", "note:Blank strings:1", "note:Leading/trailing spaces:1" }, DataCleanupService.Analyze(data).Select(x => $"{x.Column}:{x.Issue}:{x.Count}"));
        // A row deleted in the table tab and not yet saved is left out, here and in Export CSV.
        data.Rows[0].Delete();
        Assert.Equal(new[] { "note:NULL values:1", "note:Blank strings:1" }, DataCleanupService.Analyze(data).Select(x => $"{x.Column}:{x.Issue}:{x.Count}"));
        CsvExportService.Export(data, c.FilePath + ".csv");
        // Every field is quoted, and the NULL note is written as an empty field, like the blank
        // one.
        Assert.Equal(new[] { "\"id\",\"CustomerId\",\"OrderDate\",\"note\"", "\"11\",\"3\",\"2024-02-01\",\"\"", "\"12\",\"1\",\"2024-03-01\",\"\"" }, File.ReadAllLines(c.FilePath + ".csv"));
    }

    [Fact]
    public void BookmarksSaveAndLoad()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", "bookmarks.json");
        // The real bookmarks file is read first so the finally block can restore it, or delete the
        // test's file if there was none.
        var before = File.Exists(path) ? File.ReadAllText(path) : null;
        try
        {
            var s = new SqlBookmarkService();
            var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            s.Save(new[] { new SqlBookmark { Name = "Top", Sql = "SELECT 1", UpdatedUtc = when } });
            var b = Assert.Single(s.Load());
            // ToUniversalTime makes the comparison hold whatever DateTimeKind Load gives back.
            Assert.Equal(("Top", "SELECT 1", when), (b.Name, b.Sql, b.UpdatedUtc.ToUniversalTime()));
            File.WriteAllText(path, "{broken");
            // Malformed JSON loads as an empty list rather than throwing.
            Assert.Empty(s.Load());
        }
        finally { if (before != null) File.WriteAllText(path, before); else File.Delete(path); }
    }

    [Fact]
    public async Task ObjectFinderMatchesNameOrType()
    {
        var (p, c) = await Shop();
        // The term is trimmed and matched without case against both names and type words. " ORDER"
        // hits the index and orders, "Table" hits the three tables, and an empty term lists all
        // four objects.
        Assert.Equal(new[] { "index: ix_orders_date", "table: orders" }, (await DatabaseObjectFinderService.SearchAsync(p, c, " ORDER")).Select(x => x.Detail));
        Assert.Equal(3, (await DatabaseObjectFinderService.SearchAsync(p, c, "Table")).Count);
        Assert.Equal(4, (await DatabaseObjectFinderService.SearchAsync(p, c, "")).Count);
    }

    [Fact]
    public async Task SearchHitNamesTableColumnAndRow()
    {
        var (p, c) = await Shop();
        await p.ExecuteAsync(c, "INSERT INTO log VALUES ('" + new string('z', 200) + "')");
        var svc = new DatabaseSearchService();
        // Matching ignores case, and RowNumber counts from 1 within the table, so Oslo is row 1
        // and oslo is row 2.
        var hits = await svc.SearchAsync(p, c, "OSLO");
        Assert.Equal(new[] { "customers.city#1=Oslo", "customers.city#2=oslo" }, hits.Select(h => $"{h.Table}.{h.Column}#{h.RowNumber}={h.Value}"));
        // The 200-character value comes back shortened to 181 characters.
        Assert.Equal(181, Assert.Single(await svc.SearchAsync(p, c, "zzz")).Value.Length);
        // A whitespace-only term and maxTables: 0 both give no hits.
        Assert.Empty(await svc.SearchAsync(p, c, "  "));
        Assert.Empty(await svc.SearchAsync(p, c, "Oslo", maxTables: 0));
    }

    [Fact]
    public async Task ForeignKeyImpactListsIncomingAndOutgoing()
    {
        var (p, c) = await Shop();
        await p.ExecuteAsync(c, "CREATE TABLE lines(id INTEGER PRIMARY KEY, order_id INTEGER REFERENCES orders(id))");
        // The table name is matched without case. Incoming covers lines pointing at orders,
        // outgoing covers orders pointing at customers, and the list is sorted for a fixed order.
        Assert.Equal(new[] { "Incoming:lines.order_id->orders.id", "Outgoing:orders.CustomerId->customers.id" },
            (await ForeignKeyImpactService.AnalyzeAsync(p, c, "ORDERS")).Select(x => $"{x.Direction}:{x.Table}.{x.Column}->{x.ReferencedTable}.{x.ReferencedColumn}").OrderBy(x => x));
    }

    [Fact]
    public async Task TableMaintenanceDiagnosesEachTable()
    {
        var (p, c) = await Shop();
        var d = await TableMaintenanceService.DiagnoseAsync(p, c);
        // The fields are table, rows, columns, indexes, foreign keys and health. orders has 3
        // rows, 4 columns, ix_orders_date and its reference to customers. The INTEGER PRIMARY KEY
        // columns add no index count.
        Assert.Equal(new[] { "customers:5:3:0:0:OK", "log:0:1:0:0:OK", "orders:3:4:1:1:OK" }, d.Select(x => $"{x.Table}:{x.RowCount}:{x.ColumnCount}:{x.IndexCount}:{x.ForeignKeyCount}:{x.Health}"));
        Assert.Equal("ANALYZE \"orders\";\nPRAGMA optimize;", TableMaintenanceService.BuildMaintenanceScript(c.Kind, p, "orders"));
        Assert.StartsWith("--", TableMaintenanceService.BuildMaintenanceScript(DatabaseKind.Access, p, "orders"));
    }

    [Fact]
    public async Task SchemaHistoryCapturesListsLoadsAndDiffs()
    {
        var (p, c) = await Shop();
        var svc = new SchemaHistoryService();
        var older = await svc.CaptureAsync(p, c);
        // A connection whose name starts with this one's and an underscore keeps its own history.
        var other = new DatabaseConnectionInfo { Name = c.Name + "_b", Kind = c.Kind, ConnectionString = c.ConnectionString };
        await svc.CaptureAsync(p, other);
        try
        {
            // Objects are stored as type|name strings in sorted order, with the index before the
            // tables.
            Assert.Equal(new[] { "index|ix_orders_date", "table|customers", "table|log", "table|orders" }, older.Objects);
            var loaded = svc.Load(Assert.Single(svc.ListFiles(c.Name)))!;
            Assert.Equal((c.Name, older.Objects.Count), (loaded.ConnectionName, loaded.Objects.Count));
            await p.ExecuteAsync(c, "DROP TABLE log"); await p.ExecuteAsync(c, "CREATE VIEW v AS SELECT 1");
            // Dropping log and adding view v makes the diff end with an ADDED section and then a
            // REMOVED section, with lines joined by CRLF.
            var diff = SchemaHistoryService.Diff(older, await svc.CaptureAsync(p, c));
            Assert.EndsWith("ADDED\r\nview|v\r\n\r\nREMOVED\r\ntable|log", diff);
            // A file that does not exist loads as null.
            Assert.Null(svc.Load(Path.Combine(Path.GetTempPath(), "none.json")));
        }
        finally { foreach (var f in svc.ListFiles(c.Name).Concat(svc.ListFiles(other.Name))) File.Delete(f); }
    }

    [Fact]
    public void ParameterRunnerDetectsAndFillsParameters()
    {
        var sql = "SELECT @@ROWCOUNT, * FROM t WHERE id = @id AND ID2 = @Id AND n = :name AND k = :idx";
        // @@ROWCOUNT is not taken as a parameter. @id and @Id are one parameter, kept under its
        // first spelling, and names come in order of first use.
        Assert.Equal(new[] { "@id", ":name", ":idx" }, SqlParameterService.Detect(sql));
        var filled = SqlParameterService.ApplyLiteralPreview(sql, new Dictionary<string, string> { ["@id"] = "7", [":name"] = "O'Neil", [":idx"] = "null" });
        // Numbers go in bare, text is quoted with its apostrophe doubled, and the word null
        // becomes NULL. Both spellings of @id receive 7.
        Assert.Equal("SELECT @@ROWCOUNT, * FROM t WHERE id = 7 AND ID2 = 7 AND n = 'O''Neil' AND k = NULL", filled);
    }

    [Fact]
    public async Task ColumnProfilerProfilesSampledRows()
    {
        var (p, c) = await Shop();
        var city = (await ColumnProfilerService.ProfileAsync(p, c, "customers", 5000)).Single(x => x.Column == "city");
        // For city: 5 rows, 3 NULLs, and Oslo and oslo as 2 distinct values, with Oslo sorting
        // below oslo. Both are 4 characters long.
        Assert.Equal((5, 3, 2, "Oslo", "oslo", 4.0), (city.Rows, city.Nulls, city.Distinct, city.Min, city.Max, city.AverageTextLength));
        // A sample size of 2 profiles only 2 rows.
        Assert.Equal(2, (await ColumnProfilerService.ProfileAsync(p, c, "customers", 2))[0].Rows);
        // Numbers (SQLite's DECIMAL holds 100 and 0 as INTEGER, the rest as REAL) and dates compare as values.
        await p.ExecuteAsync(c, "CREATE TABLE m(v DECIMAL(10,2)); INSERT INTO m VALUES (12.5),(7.25),(100),(0),(9.5)");
        var v = Assert.Single(await ColumnProfilerService.ProfileAsync(p, c, "m", 5000));
        var pg = TestDatabases.Postgres(); var pp = Factory.Get(pg.Kind);
        await pp.ExecuteAsync(pg, "CREATE TABLE d(day DATE); INSERT INTO d VALUES ('2024-12-01'),('2025-02-01')");
        var d = Assert.Single(await ColumnProfilerService.ProfileAsync(pp, pg, "d", 5000));
        // Compared as text, 9.5 would be the largest; numeric comparison makes 0 and 100 the
        // bounds. Dates are expected in the current culture's DateTime text.
        Assert.Equal(("0", "100", Convert.ToString(new DateTime(2024, 12, 1)), Convert.ToString(new DateTime(2025, 2, 1))), (v.Min, v.Max, d.Min, d.Max));
    }

    [Fact]
    public async Task DataCompareListsDifferencesByKeyAndExportsThem()
    {
        var (p, c) = await Shop();
        var left = await p.GetTableDataAsync(c, "customers");
        // right changes id 1's name, drops id 5 and adds id 6.
        var right = left.Copy(); right.Rows[0]["name"] = "Anna"; right.Rows.RemoveAt(4); right.Rows.Add(6, "Eve", "Rome");
        var diff = DataDiffService.Compare(left, right, "id");
        // A changed row lists each differing column as old -> new, and one-sided rows have empty
        // details.
        Assert.Equal(new[] { "Changed:1:name: Ann -> Anna", "Only Left:5:", "Only Right:6:" }, diff.Rows.Cast<DataRow>().Select(r => $"{r[0]}:{r[1]}:{r[2]}"));
        var csv = Path.GetTempFileName(); CsvExportService.Export(diff, csv);
        // The diff table exports like any other, header first.
        Assert.Equal(new[] { "\"Status\",\"Key\",\"Details\"", "\"Changed\",\"1\",\"name: Ann -> Anna\"" }, File.ReadLines(csv).Take(2));
        // An unknown key column is rejected.
        Assert.Throws<ArgumentException>(() => DataDiffService.Compare(left, right, "nope"));
    }

    [Fact]
    public async Task SchemaCompareListsObjectsOfBothSides()
    {
        var (_, left) = await Shop();
        var right = TestDatabases.Sqlite();
        await Factory.Get(right.Kind).ExecuteAsync(right, "CREATE TABLE ORDERS(id INT)");
        await Factory.Get(right.Kind).ExecuteAsync(right, "CREATE TABLE extra(id INT)");
        // ORDERS on the right matches orders on the left without case and is shown under the left
        // name.
        var t = await SchemaCompareService.CompareAsync(Factory, left, right);
        // Rows come with the index before the tables, then the tables by name.
        Assert.Equal(new[] { "Only Left:ix_orders_date", "Only Left:customers", "Only Right:extra", "Only Left:log", "Both:orders" }, t.Rows.Cast<DataRow>().Select(r => $"{r["Status"]}:{r["Object"]}"));
    }

    [Fact]
    public void ConnectionPresetSavesLoadsAndReopens()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", "connection-presets-v13.json");
        var before = File.Exists(path) ? File.ReadAllText(path) : null;
        try
        {
            // with replaces the name on a copy of the record, leaving kind, connection string and
            // ReadOnly as FromConnection set them.
            var preset = ConnectionPresetV13Service.FromConnection(new DatabaseConnectionInfo { Name = "db", Kind = DatabaseKind.MySql, ConnectionString = "Server=x", ReadOnly = true }, "") with { Name = "Prod" };
            ConnectionPresetV13Service.Save(new[] { preset });
            var back = Assert.Single(ConnectionPresetV13Service.Load());
            // Record equality compares every property, so the round trip through the file must
            // lose nothing.
            Assert.Equal(preset, back);
            var c = ConnectionPresetV13Service.ToConnection(back);
            // ToConnection brings back the name, kind, connection string and ReadOnly flag.
            Assert.Equal(("Prod", DatabaseKind.MySql, "Server=x", true), (c.Name, c.Kind, c.ConnectionString, c.ReadOnly));
        }
        finally { if (before != null) File.WriteAllText(path, before); else File.Delete(path); }
    }
}
