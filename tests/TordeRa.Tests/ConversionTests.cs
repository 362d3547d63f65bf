/*
 * Converts small databases between SQLite, MariaDB and PostgreSQL test connections and checks both
 * the returned summary and the rows that reach the target. Each test builds a source, and where
 * needed a pre-filled target, through providers from the shared Factory. It runs
 * DatabaseConversionAdvancedRunner or DatabaseConversionService once per option set, then reads
 * the target back. The Sqlite helper runs its statements in order on a connection from
 * TestDatabases. Rows renders a whole table as one string sorted by its first column, so one
 * string equality checks every row and value.
 */
using System.Data;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Tests;

public class ConversionTests
{
    static readonly DatabaseProviderFactory Factory = new();
    /// <summary>
    /// Five bytes including the lowest and highest byte values, stored as a BLOB and compared byte
    /// for byte after conversion.
    /// </summary>
    static readonly byte[] Blob = [0, 1, 2, 254, 255];

    [Fact] public Task SqliteToMariaDb() => ConvertFromSqlite(TestDatabases.MySql());
    [Fact] public Task SqliteToPostgreSql() => ConvertFromSqlite(TestDatabases.Postgres());

    // As the converter window runs it: the form's default options through the advanced runner.
    static async Task ConvertFromSqlite(DatabaseConnectionInfo target)
    {
        var source = TestDatabases.Sqlite();
        var sp = Factory.Get(source.Kind);
        await sp.ExecuteAsync(source, "CREATE TABLE customers(id INTEGER PRIMARY KEY, name TEXT NOT NULL, note TEXT NULL)");
        await sp.ExecuteAsync(source, "CREATE TABLE orders(id INTEGER PRIMARY KEY, customer_id INTEGER NOT NULL REFERENCES customers(id), photo BLOB NULL)");
        // The first name mixes an accented letter, CJK characters and a symbol, and its note is
        // NULL while Bob's is 'vip', so both non-ASCII text and NULL against a real value are
        // checked on the target.
        await sp.ExecuteAsync(source, "INSERT INTO customers VALUES (1,'Zoë 日本 ✓',NULL),(2,'Bob','vip')");
        // The blob row goes in through a raw SqliteConnection with a bound $b parameter, so the
        // bytes are stored as given without a blob literal in the SQL.
        using (var db = new Microsoft.Data.Sqlite.SqliteConnection(source.ConnectionString))
        {
            db.Open();
            using var cmd = db.CreateCommand();
            cmd.CommandText = "INSERT INTO orders VALUES (10,1,$b),(11,2,NULL)";
            cmd.Parameters.AddWithValue("$b", Blob);
            cmd.ExecuteNonQuery();
        }

        var options = new DatabaseConversionOptions { CopyForeignKeys = true };
        var summary = await new DatabaseConversionAdvancedRunner(Factory).ConvertAsync(source, target, new[] { "orders", "customers" }, options);
        Assert.True(summary.Errors.Count == 0, string.Join("; ", summary.Errors));
        // Expected: 2 tables succeeded, 4 rows copied (2 customers plus 2 orders), 2 tables
        // verified, and 0 as the sum of row-count and sample-checksum mismatches, so either kind
        // fails the test.
        Assert.Equal((2, 4L, 2, 0), (summary.TablesSucceeded, summary.RowsCopied, summary.TablesVerified, summary.VerificationMismatches + summary.SampleChecksumMismatches));

        var tp = Factory.Get(target.Kind);
        var customers = await tp.ExecuteQueryAsync(target, "SELECT id, name, note FROM customers ORDER BY id");
        Assert.Equal("Zoë 日本 ✓", customers.Rows[0]["name"]);
        Assert.Equal(DBNull.Value, customers.Rows[0]["note"]);
        Assert.Equal("vip", customers.Rows[1]["note"]);
        var orders = await tp.ExecuteQueryAsync(target, "SELECT id, customer_id, photo FROM orders ORDER BY id");
        Assert.Equal(Blob, (byte[])orders.Rows[0]["photo"]);
        Assert.Equal(DBNull.Value, orders.Rows[1]["photo"]);
        Assert.Equal(2L, Convert.ToInt64(orders.Rows[1]["customer_id"]));
        Assert.Empty(summary.Warnings);
        // Customer 99 does not exist, so this insert is rejected only if the foreign key was
        // created on the target; any exception type passes.
        await Assert.ThrowsAnyAsync<Exception>(() => tp.ExecuteAsync(target, "INSERT INTO orders(id, customer_id) VALUES (12, 99)"));
    }

    // PostgreSQL SERIAL keys (nextval defaults) under a foreign key, converted into each target once
    // and then again with the modes that drop or clear the target first.
    [Fact]
    public async Task PostgreSqlSerialTablesConvertAgainWithDropOrClear()
    {
        var source = TestDatabases.Postgres();
        // SERIAL gives both id columns nextval defaults; parent gets ids 1 and 2, and the child
        // rows 1, 2 and 3 point at parents 1, 2 and 2.
        await Factory.Get(source.Kind).ExecuteAsync(source, "CREATE TABLE parent(id SERIAL PRIMARY KEY, name TEXT, price NUMERIC(10,2)); CREATE TABLE child(id SERIAL PRIMARY KEY, parent_id INT NOT NULL REFERENCES parent(id)); INSERT INTO parent(name, price) VALUES ('a', 5),('b', 12.75); INSERT INTO child(parent_id) VALUES (1),(2),(2)");
        // For each target the four option sets run in order against the same connection: the
        // default run fills it first, then drop-and-recreate, clear-before-copy and ClearAndAppend
        // each meet the tables and rows the previous run left.
        foreach (var target in new[] { TestDatabases.Sqlite(), TestDatabases.MySql(), TestDatabases.Postgres() })
            foreach (var options in new[] { new DatabaseConversionOptions(), new() { DropAndRecreate = true }, new() { ClearTargetBeforeCopy = true }, new() { ConflictMode = DatabaseConversionConflictMode.ClearAndAppend } })
            {
                options.CopyForeignKeys = true;
                var summary = await new DatabaseConversionAdvancedRunner(Factory).ConvertAsync(source, target, new[] { "child", "parent" }, options);
                Assert.True(summary.Errors.Count == 0 && summary.SampleChecksumMismatches == 0, target.Kind + ": " + string.Join("; ", summary.Errors));
                // Child rows as id:parent_id; after every run the target holds exactly the
                // source's three rows with their source ids, not a second copy.
                Assert.Equal("[1]:[1],[2]:[2],[3]:[2]", await Rows(target, "child"));
            }
    }

    // Drop + recreate with Create Missing Tables off, as the converter window runs it: the dropped
    // table is created again and filled.
    [Fact]
    public async Task DropAndRecreateRecreatesTheTableWithoutCreateMissing()
    {
        var source = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT)", "INSERT INTO t VALUES (1,'a'),(2,'b')");
        var target = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT)", "INSERT INTO t VALUES (3,'z')");
        // The target's row 3 is absent from the expected rows, so the existing table was dropped
        // and rebuilt rather than appended to, even with CreateMissingTables off.
        var summary = await new DatabaseConversionAdvancedRunner(Factory).ConvertAsync(source, target, new[] { "t" }, new DatabaseConversionOptions { DropAndRecreate = true, CreateMissingTables = false, EnableResumeCheckpoint = false });
        Assert.True(summary.Errors.Count == 0, string.Join("; ", summary.Errors));
        Assert.Equal("[1]:[a],[2]:[b]", await Rows(target, "t"));
    }

    // A LONG VARCHAR column becomes text and a UNIQUEIDENTIFIER one a uuid column in PostgreSQL.
    [Fact]
    public async Task LongVarcharAndUniqueIdentifierColumnsConvertToPostgreSql()
    {
        // SQLite accepts any declared type name, so the source keeps LONG VARCHAR and
        // UNIQUEIDENTIFIER as written and the converter has to map them for PostgreSQL; the
        // INTEGER key is expected as bigint.
        var source = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY, body LONG VARCHAR, gid UNIQUEIDENTIFIER)", "INSERT INTO t VALUES (1,'long text','6f9619ff-8b86-d011-b42d-00c04fc964ff')");
        var target = TestDatabases.Postgres();
        var summary = await new DatabaseConversionService(Factory).ConvertAsync(source, target, new[] { "t" }, new DatabaseConversionOptions());
        Assert.True(summary.Errors.Count == 0, string.Join("; ", summary.Errors));
        var types = await Factory.Get(target.Kind).ExecuteQueryAsync(target, "SELECT column_name || ':' || data_type FROM information_schema.columns WHERE table_name='t' ORDER BY ordinal_position");
        Assert.Equal(new[] { "id:bigint", "body:text", "gid:uuid" }, types.Rows.Cast<DataRow>().Select(r => (string)r[0]));
    }

    // Preflight, its repair script and the conversion against a PostgreSQL table named in other
    // letter case.
    [Fact]
    public async Task PreflightUsesTheTargetTableSpelling()
    {
        var source = await Sqlite("CREATE TABLE Orders(id INTEGER PRIMARY KEY, note TEXT)", "INSERT INTO Orders VALUES (1,'a'),(2,'b')");
        var target = TestDatabases.Postgres();
        // Unquoted, PostgreSQL folds the name to lower case, so the target table is orders while
        // the source's is Orders; the target has only id and one row.
        await Factory.Get(target.Kind).ExecuteAsync(target, "CREATE TABLE orders(id BIGINT PRIMARY KEY); INSERT INTO orders VALUES (1)");
        var preflight = new DatabaseConversionPreflightService(Factory);
        var item = Assert.Single(await preflight.AnalyzeAsync(source, target, new[] { "Orders" }));
        Assert.Equal((true, 2L, 1L), (item.TargetExists, item.SourceRows, item.TargetRows));
        Assert.Equal(new[] { "id:OK", "note:MISSING" }, item.Columns.Select(c => c.Column + ":" + c.Status));
        var script = await preflight.BuildMissingColumnRepairScriptAsync(source, target, new[] { "Orders" });
        // Only the script's last line is checked: the missing column is added to the target's
        // lower-case name, double-quoted.
        Assert.Equal("ALTER TABLE \"orders\" ADD COLUMN \"note\" TEXT;", script.Split('\n').Last().Trim());
        // The repaired table is then cleared and filled under its own spelling.
        await Factory.Get(target.Kind).ExecuteAsync(target, script);
        // ClearAndAppend removes the target's row 1 before inserting, so source id 1 does not
        // collide with it; warnings are counted with errors below.
        var summary = await new DatabaseConversionAdvancedRunner(Factory).ConvertAsync(source, target, new[] { "Orders" }, new DatabaseConversionOptions { ConflictMode = DatabaseConversionConflictMode.ClearAndAppend, EnableResumeCheckpoint = false });
        Assert.True(summary.Errors.Count + summary.Warnings.Count == 0, string.Join("; ", summary.Errors.Concat(summary.Warnings)));
        Assert.Equal("[1]:[a],[2]:[b]", await Rows(target, "orders"));
    }

    // The converter's Data Quality check counts different blob values apart.
    [Fact]
    public async Task DataQualityCountsDistinctBlobs()
    {
        // Two equal blobs, one other and one NULL; Columns[1] is photo, expected with 1 null and 2
        // distinct values, so the two x'0102' values count once.
        var source = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY, photo BLOB)", "INSERT INTO t VALUES (1,x'0102'),(2,x'0304'),(3,x'0102'),(4,NULL)");
        var q = await new MigrationDataQualityService().AnalyzeAsync(Factory.Get(source.Kind), source, "t", 2000);
        Assert.Equal((1L, 2L), (q.Columns[1].Nulls, q.Columns[1].DistinctValues));
    }

    static async Task<DatabaseConnectionInfo> Sqlite(params string[] sql)
    {
        var c = TestDatabases.Sqlite();
        foreach (var s in sql) await Factory.Get(c.Kind).ExecuteAsync(c, s);
        return c;
    }

    /// <summary>
    /// The table name goes into the SQL unquoted and ORDER BY 1 sorts by the first column; each
    /// value is bracketed and NULL written bare, so a row (2, NULL) reads [2]:NULL and differs from
    /// an empty string's [2]:[].
    /// </summary>
    static async Task<string> Rows(DatabaseConnectionInfo c, string table)
    {
        var dt = await Factory.Get(c.Kind).ExecuteQueryAsync(c, $"SELECT * FROM {table} ORDER BY 1");
        return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray.Select(v => v == DBNull.Value ? "NULL" : $"[{v}]"))));
    }

    /// <summary>
    /// Source holds (1,'a'),(2,'b') and target (1,'old'),(3,'z'), so id 1 collides. Append hits it,
    /// fails the table and copies 0. ClearAndAppend empties the target and inserts 2.
    /// SkipExistingByPrimaryKey skips id 1 and inserts id 2. UpdateExistingByPrimaryKey updates id
    /// 1 to 'a' and inserts id 2.
    /// </summary>
    [Theory]
    [InlineData(DatabaseConversionConflictMode.Append, "[1]:[old],[3]:[z]", 0, 0, 0, 1)]
    [InlineData(DatabaseConversionConflictMode.ClearAndAppend, "[1]:[a],[2]:[b]", 2, 0, 0, 0)]
    [InlineData(DatabaseConversionConflictMode.SkipExistingByPrimaryKey, "[1]:[old],[2]:[b],[3]:[z]", 1, 0, 1, 0)]
    [InlineData(DatabaseConversionConflictMode.UpdateExistingByPrimaryKey, "[1]:[a],[2]:[b],[3]:[z]", 1, 1, 0, 0)]
    public async Task ConflictModes(DatabaseConversionConflictMode mode, string expected, long inserted, long updated, long skipped, int failed)
    {
        var source = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT)", "INSERT INTO t VALUES (1,'a'),(2,'b')");
        var target = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT)", "INSERT INTO t VALUES (1,'old'),(3,'z')");
        var summary = await new DatabaseConversionService(Factory).ConvertAsync(source, target, new[] { "t" }, new DatabaseConversionOptions { ConflictMode = mode });
        // A failed table is rolled back whole; the key modes are not row-count mismatches.
        Assert.Equal(expected, await Rows(target, "t"));
        // The skip and update modes end with 3 target rows against 2 source rows, yet
        // VerificationMismatches is expected to be 0.
        Assert.Equal((inserted, updated, skipped, failed, 0), (summary.RowsCopied, summary.RowsUpdated, summary.RowsSkipped, summary.TablesFailed, summary.VerificationMismatches));
    }

    /// <summary>
    /// Source values are '  x  ', '', three spaces, and e followed by a combining acute accent.
    /// Three spaces turn to NULL only with both options, so trimming comes before the empty check,
    /// and EmptyStringToNull alone leaves them as they are.
    /// </summary>
    [Theory]
    [InlineData(false, false, "[1]:[  x  ],[2]:[],[3]:[   ],[4]:[\u00e9]")]
    [InlineData(true, false, "[1]:[x],[2]:[],[3]:[],[4]:[\u00e9]")]
    [InlineData(false, true, "[1]:[  x  ],[2]:NULL,[3]:[   ],[4]:[\u00e9]")]
    [InlineData(true, true, "[1]:[x],[2]:NULL,[3]:NULL,[4]:[\u00e9]")]
    public async Task TrimAndEmptyStringToNull(bool trim, bool emptyToNull, string expected)
    {
        var source = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY, v TEXT)", "INSERT INTO t VALUES (1,'  x  '),(2,''),(3,'   '),(4,'e\u0301')");
        var target = TestDatabases.Sqlite();
        await new DatabaseConversionService(Factory).ConvertAsync(source, target, new[] { "t" }, new DatabaseConversionOptions { TrimTextValues = trim, EmptyStringToNull = emptyToNull });
        // In all four cases the fourth value is expected as the single precomposed é, though the
        // source holds two code points.
        Assert.Equal(expected, await Rows(target, "t"));
    }

    [Fact]
    public async Task RowCountVerificationCatchesMismatch()
    {
        var source = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT)", "INSERT INTO t VALUES (1,'a'),(2,'b')");
        var target = await Sqlite("CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT)", "INSERT INTO t VALUES (3,'z')");
        // Default options append: the target ends with its 1 row plus 2 copied, 3 against the
        // source's 2, giving 1 verified table, 1 mismatch and this exact warning text.
        var summary = await new DatabaseConversionService(Factory).ConvertAsync(source, target, new[] { "t" }, new DatabaseConversionOptions());
        Assert.Equal((1, 1), (summary.TablesVerified, summary.VerificationMismatches));
        Assert.Contains("t: source rows=2, target rows=3.", summary.Warnings);
    }

    [Fact]
    public async Task ResumeSkipsTablesOfTheCheckpoint()
    {
        var source = await Sqlite("CREATE TABLE a(id INTEGER PRIMARY KEY)", "CREATE TABLE b(id INTEGER PRIMARY KEY)", "INSERT INTO a VALUES (1)", "INSERT INTO b VALUES (1),(2)");
        var target = TestDatabases.Sqlite();
        var options = new DatabaseConversionOptions { CheckpointPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"), RetryCount = 0 };
        var runner = new DatabaseConversionAdvancedRunner(Factory);

        // A failed table keeps the checkpoint, holding the tables that completed.
        var first = await runner.ConvertAsync(source, target, new[] { "a", "b", "missing" }, options);
        // a and b succeed with 1 plus 2 rows copied, and the nonexistent table fails.
        Assert.Equal((2, 1, 3L), (first.TablesSucceeded, first.TablesFailed, first.RowsCopied));
        Assert.True(File.Exists(options.CheckpointPath));

        // The second run lists only a and b, both already in the checkpoint: both are skipped,
        // nothing is copied, and the checkpoint file is gone after this run without failures.
        var second = await runner.ConvertAsync(source, target, new[] { "a", "b" }, options);
        Assert.Equal((2, 0, 0L), (second.TablesSkippedByCheckpoint, second.TablesSucceeded, second.RowsCopied));
        Assert.False(File.Exists(options.CheckpointPath));
        Assert.Equal("[1],[2]", await Rows(target, "b"));
    }
}
