/*
 * Exercises the MDB migration services between a SQLite source and a MySQL or PostgreSQL target,
 * with each test building fresh databases through Pair or by hand. Pair gives both sides an items
 * table that differs in a known way and a keyless notes table on the source only. Plans, previews,
 * verification, syncs and repair scripts can then be checked against exact counts. Rows reads a
 * table back, ordered by its first column, as pipe-joined text. WindowOptions reproduces the
 * option set the newer windows pass, and SyncProgress collects progress reports.
 */
using System.Data;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Tests;

// The source/target jobs of the MDB Migration Centers, run between SQLite and the servers.
public class MdbSyncTests
{
    /// <summary>
    /// A single shared factory hands out the provider for each connection's kind.
    /// </summary>
    static readonly DatabaseProviderFactory Factory = new();

    // Source: items 1..3 and a table without a key. Target: items with 1 changed and an extra 4.
    static async Task<(DatabaseConnectionInfo s, DatabaseConnectionInfo t)> Pair(DatabaseConnectionInfo target)
    {
        var source = TestDatabases.Sqlite();
        foreach (var sql in new[] { "CREATE TABLE items(id INTEGER PRIMARY KEY, name VARCHAR(40) NULL, qty INTEGER NULL)", "INSERT INTO items VALUES (1,'ann',5),(2,'bob',NULL),(3,'cy',7)", "CREATE TABLE notes(txt VARCHAR(40) NULL)", "INSERT INTO notes VALUES ('x')" })
            await Factory.Get(source.Kind).ExecuteAsync(source, sql);
        // Against the source, key 1 differs in name, keys 2 and 3 are missing on the target, key 4
        // exists only on the target, and notes is absent on the target.
        foreach (var sql in new[] { "CREATE TABLE items(id INT PRIMARY KEY, name VARCHAR(40) NULL, qty INT NULL)", "INSERT INTO items VALUES (1,'old',5),(4,'dee',1)" })
            await Factory.Get(target.Kind).ExecuteAsync(target, sql);
        return (source, target);
    }

    static async Task<string[]> Rows(DatabaseConnectionInfo c, string table = "items")
    {
        var dt = await Factory.Get(c.Kind).ExecuteQueryAsync(c, $"SELECT * FROM {table} ORDER BY 1");
        // A NULL converts to an empty string, so bob's missing qty reads as '2|bob|'.
        return dt.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(v => Convert.ToString(v)))).ToArray();
    }

    // The options the v2.0 / v2.1 windows build from their controls.
    static DatabaseConversionOptions WindowOptions() => new() { CreateMissingTables = true, CopyData = true, CopyIndexes = true, CopyForeignKeys = true, PreservePrimaryKey = true, PreserveNullability = true, PreserveDefaults = true, VerifySampleChecksum = true, ChecksumSampleRows = 300, ContinueOnError = true, BatchSize = 500, RetryCount = 2, OrderTablesByForeignKeys = true, EnableResumeCheckpoint = true, NormalizeUnicodeText = true, ValidateSchemaAfterCopy = true };

    [Fact]
    public async Task V18IncrementalPlanAndSyncToPostgreSql()
    {
        var (s, t) = await Pair(TestDatabases.Postgres());
        var svc = new IncrementalSyncV18Service(Factory);
        var plan = await svc.BuildPlanAsync(s, t, ["items", "notes"]);
        // 3 source rows against 2 target rows; the table with key id is planned as an upsert by
        // primary key.
        Assert.Equal(("items", "id", 3L, 2L, "UpdateExistingByPrimaryKey", "Ready for PK upsert."), (plan[0].Table, string.Join(",", plan[0].PrimaryKeys), plan[0].SourceRows, plan[0].TargetRows, plan[0].Mode, plan[0].Notes));
        // notes does not exist on the target, so it reports 0 target rows and falls back to
        // appending.
        Assert.Equal((0L, "Append"), (plan[1].TargetRows, plan[1].Mode));
        Assert.StartsWith("No PK", plan[1].Notes);

        // The v1.8 window's options.
        var o = new DatabaseConversionOptions { CreateMissingTables = true, CopyIndexes = false, CopyForeignKeys = false, PreservePrimaryKey = true, PreserveNullability = true, PreserveDefaults = true, VerifySampleChecksum = true, ContinueOnError = true, BatchSize = 250, RetryCount = 2, EnableResumeCheckpoint = true, NormalizeUnicodeText = true, ValidateSchemaAfterCopy = true };
        var sum = await svc.SyncAsync(s, t, ["items"], o);
        Assert.True(sum.Errors.Count == 0, string.Join("; ", sum.Errors));
        // Keys 2 and 3 are inserted and key 1 is updated; key 4 stays on the target, so this sync
        // deletes nothing.
        Assert.Equal((2L, 1L, 0), (sum.RowsCopied, sum.RowsUpdated, sum.TablesFailed));
        Assert.Equal(new[] { "1|ann|5", "2|bob|", "3|cy|7", "4|dee|1" }, await Rows(t));
    }

    [Fact]
    public async Task V20PreviewThenTwoWaySyncWithMariaDb()
    {
        var (s, t) = await Pair(TestDatabases.MySql());
        var svc = new MdbTwoWaySyncV20Service(Factory);
        var before = await svc.PreviewAsync(s, t, ["items", "notes"], 500);
        // The counts match the data: 3 and 2 rows, keys 2 and 3 missing on the target, key 4 only
        // on the target, and key 1 different.
        Assert.Equal(new MdbV20KeyDiff("items", 3, 2, 2, 1, 1, "DIFF"), before[0]);
        Assert.Equal(new MdbV20KeyDiff("notes", 1, 0, 0, 0, 0, "NO_PK"), before[1]);

        var progress = new List<DatabaseConversionProgress>();
        // Both tables are passed so that the keyless one shows how a failure is counted without
        // stopping the run.
        var forward = await svc.SyncSourceToTargetAsync(s, t, ["items", "notes"], WindowOptions(), new SyncProgress(progress), default);
        // A table without a primary key cannot be synced by key; the run goes on past it.
        Assert.Equal((1, 1), (forward.TablesFailed, forward.Errors.Count));
        Assert.Contains("no readable primary key", forward.Errors[0]);
        Assert.NotEmpty(progress);
        // Back from target to source brings over the target-only row.
        await svc.SyncTargetToSourceAsync(s, t, ["items"], WindowOptions(), new SyncProgress(progress), default);
        // The source keeps its own value for key 1, because the forward sync already overwrote the
        // target's 'old', and it gains key 4.
        Assert.Equal(new[] { "1|ann|5", "2|bob|", "3|cy|7", "4|dee|1" }, await Rows(s));
        // After syncing both ways the sides agree, so a fresh preview reports MATCH.
        Assert.Equal("MATCH", (await svc.PreviewAsync(s, t, ["items"], 500))[0].Status);
    }

    [Fact]
    public async Task V21VerifyAndTombstonePreview()
    {
        var (s, t) = await Pair(TestDatabases.MySql());
        var svc = new MdbVerificationV21Service(Factory);
        var rows = await svc.VerifyAsync(s, t, ["items"], 300);
        Assert.Equal(new MdbV21VerificationRow("items", 3, 2, 2, 1, 1, "DIFF"), rows[0]);
        // The sample is clamped to at least one row: only key 1 is read on each side.
        Assert.Equal((0, 0, 1), ((await svc.VerifyAsync(s, t, ["items"], 0))[0] is var one ? (one.MissingOnTarget, one.TargetOnly, one.Different) : default));

        var sql = await svc.BuildDeletePreviewAsync(s, t, ["items", "notes"]);
        Assert.Contains("-- ===== items =====", sql);
        Assert.Contains("1 key(s) exist only on target/other side", sql);
        // The MySQL script quotes names with backticks and writes the key value as a string
        // literal.
        Assert.Contains("DELETE FROM `items` WHERE `id` = '4';", sql);
        Assert.Contains("Delete detection unavailable: table has no Primary Key.", sql);
        // Exactly one DELETE is drafted, for key 4; notes only gets its notice.
        Assert.Single(sql.Split('\n'), x => x.StartsWith("DELETE"));
    }

    [Fact]
    public async Task V19ReconcileAndV18RepairPlanAndValidation()
    {
        var (s, t) = await Pair(TestDatabases.Postgres());
        // The target's notes has a different column, so the schema comparison and repair plan have
        // something to add.
        await Factory.Get(t.Kind).ExecuteAsync(t, "CREATE TABLE notes(other INT NULL)");
        await Factory.Get(s.Kind).ExecuteAsync(s, "CREATE INDEX ix_items_name ON items(name)");

        var rec = await new MdbReconcileV19Service(Factory).CompareAsync(s, t, ["items", "notes"], 500);
        // CHECK, with keys 2 and 3 missing on the target, key 4 missing on the source, and key 1
        // differing in the sample.
        Assert.Equal(("CHECK", 2, 1, 1), (rec[0].Status, rec[0].MissingOnTarget, rec[0].MissingOnSource, rec[0].DifferentSampleRows));
        Assert.Contains("Row count differs: 3->2", rec[0].Messages);
        // notes has 1 source row and none on the target.
        Assert.Equal("COUNT_MISMATCH", rec[1].Status);

        var plan = await new SchemaRepairPlannerV18Service(Factory).BuildPlanAsync(s, t, ["items", "notes"], true, true);
        // The missing source column is added to the target's notes in PostgreSQL's double-quoted
        // form.
        Assert.Contains("ALTER TABLE \"notes\" ADD COLUMN \"txt\" VARCHAR(40);", plan);
        // The source-only index is planned under its name with a _migrated suffix.
        Assert.Contains("CREATE INDEX \"ix_items_name_migrated\" ON \"items\" (\"name\");", plan);

        var svc = new ConversionValidationReportV18Service(Factory);
        var v = await svc.AnalyzeAsync(s, t, ["items", "notes"]);
        Assert.Equal((80.0, 3L, 2L, "Row count differs: 3 -> 2"), (v[0].CompatibilityScore, v[0].SourceRows, v[0].TargetRows, string.Join(";", v[0].Messages)));
        // notes is marked schema-incompatible because its target columns differ from the source.
        Assert.False(v[1].SchemaCompatible);
        var dir = Path.Combine(Path.GetTempPath(), "v18" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        await svc.SaveHtmlAsync(Path.Combine(dir, "v.html"), v);
        await svc.SaveJsonAsync(Path.Combine(dir, "v.json"), v);
        Assert.Contains("<td>notes</td>", File.ReadAllText(Path.Combine(dir, "v.html")));
        // The JSON round-trips to one result per table, two in all.
        Assert.Equal(2, System.Text.Json.JsonSerializer.Deserialize<List<ConversionTableValidationV18>>(File.ReadAllText(Path.Combine(dir, "v.json")))!.Count);
    }

    // The other side lacks keys 1-3 and has 0: past the 5000-row windows only 0 is drafted for
    // deletion; a table not yet on the target is reported by the preview, which goes on.
    [Fact]
    public async Task V20DeletePreviewKeepsToTheSampleWindowAndPreviewReportsAMissingTable()
    {
        var a = TestDatabases.Sqlite(); var o = TestDatabases.Sqlite();
        // {0} sets the first id and the recursion stops at 5005, so a holds 1 to 5005 and o holds
        // 4 to 5005 plus the extra 0.
        const string rows = "CREATE TABLE big(id INTEGER PRIMARY KEY); WITH RECURSIVE n(i) AS (SELECT {0} UNION ALL SELECT i+1 FROM n WHERE i<5005) INSERT INTO big SELECT i FROM n";
        await Factory.Get(a.Kind).ExecuteAsync(a, string.Format(rows, 1) + "; CREATE TABLE fresh(id INTEGER PRIMARY KEY)");
        await Factory.Get(o.Kind).ExecuteAsync(o, string.Format(rows, 4) + "; INSERT INTO big VALUES (0)");
        var svc = new MdbTwoWaySyncV20Service(Factory);
        var sql = await svc.BuildDeletePreviewSqlAsync(a, o, "big");
        // Lines are trimmed before matching, so indentation in the script does not matter.
        Assert.Equal(new[] { "DELETE FROM \"big\" WHERE \"id\" = '0';" }, sql.Split('\n').Select(x => x.Trim()).Where(x => x.StartsWith("DELETE")));
        var preview = await svc.PreviewAsync(a, o, ["fresh", "big"], 10);
        // fresh has no table on o and is reported as missing there; the preview goes on to big,
        // and the results keep the order the tables were given in.
        Assert.Equal(new[] { "fresh MISSING_TARGET", "big DIFF" }, preview.Select(x => x.Table + " " + x.Status));
    }

    // SQLite REAL 42.5 and 7 land in a DECIMAL(10,2) column as 42.50 and 7.00: right after the sync
    // verify and reconcile see equal numbers; a v2.1 rule "city -> Upper" upper-cases the target.
    [Theory]
    [InlineData(DatabaseKind.MySql)]
    [InlineData(DatabaseKind.PostgreSql)]
    public async Task V21SyncAppliesRuleAndChecksCompareNumbersByValue(DatabaseKind kind)
    {
        var s = TestDatabases.Sqlite();
        var t = kind == DatabaseKind.MySql ? TestDatabases.MySql() : TestDatabases.Postgres();
        await Factory.Get(s.Kind).ExecuteAsync(s, "CREATE TABLE shop(id INTEGER PRIMARY KEY, city VARCHAR(40) NULL, price REAL NULL); INSERT INTO shop VALUES (1,'oslo',42.5),(2,'rome',7)");
        await Factory.Get(t.Kind).ExecuteAsync(t, "CREATE TABLE shop(id INT PRIMARY KEY, city VARCHAR(40) NULL, price DECIMAL(10,2) NULL)");
        var svc = new MdbTwoWaySyncV20Service(Factory);
        await svc.SyncSourceToTargetAsync(s, t, ["shop"], WindowOptions(), new SyncProgress([]), default);
        // Right after the sync, verification must count 42.5 and 42.50 as equal.
        Assert.Equal("MATCH", (await new MdbVerificationV21Service(Factory).VerifyAsync(s, t, ["shop"], 300))[0].Status);
        // The reconcile check, run with its default sample, also passes.
        Assert.Equal("PASS", (await new MdbReconcileV19Service(Factory).CompareAsync(s, t, ["shop"]))[0].Status);

        var o = WindowOptions();
        // Only the city column is transformed; id and price go through unchanged.
        o.ColumnRule = new MdbV21MigrationRule { Column = "city", Transform = "Upper" };
        await svc.SyncSourceToTargetAsync(s, t, ["shop"], o, new SyncProgress([]), default);
        Assert.Equal(new[] { "1|OSLO|42.50", "2|ROME|7.00" }, await Rows(t, "shop"));
    }

    /// <summary>
    /// Adds each report under a lock on the list, so reports arriving concurrently do not
    /// interleave their writes.
    /// </summary>
    sealed class SyncProgress(List<DatabaseConversionProgress> list) : IProgress<DatabaseConversionProgress>
    {
        public void Report(DatabaseConversionProgress value) { lock (list) list.Add(value); }
    }
}
