/*
 * Runs Tools-menu jobs both through their services and through the main window. Window tests reach
 * private members of MainForm and its forms by reflection: Get reads a named private field, Menu
 * clicks a menu item, and AddConnection and Editor call private methods. Where a menu opens a
 * form, a WinForms Timer started before the click polls Application.OpenForms every 250 ms. It
 * drives that form's controls one step per tick, then stops and closes it. The local RunWindow
 * passes a callback that does nothing, so those forms are left to the timers.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Forms;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Tests;

/// <summary>
/// Jobs of the main window's Tools menu that work on a table's data and structure: sample data,
/// the data transfer script builder, the ER map, CREATE TABLE scripts and CSV dialect detection;
/// booleans of Export SQL into PostgreSQL, and the query tools Uppercase SQL Keywords, SQL
/// Bookmarks and SQL Batch Runner clicked in their menus.
/// </summary>
[Collection("Main window")]
public class DataJobsTests
{
    static readonly DatabaseProviderFactory Factory = new();

    [Fact]
    public async Task SampleDataFitsTheColumnsOfAServerTable()
    {
        var c = TestDatabases.Postgres(); var p = Factory.Get(c.Kind);
        await p.ExecuteAsync(c, "CREATE TABLE customers(id SERIAL PRIMARY KEY, name VARCHAR(10), active BOOLEAN, joined DATE); INSERT INTO customers(name) VALUES ('ann')");
        // The table tab's data, loaded the way the tab loads it.
        var data = await p.GetTableDataAsync(c, "customers", 500, 0);
        // Twelve rows generated from the loaded table's columns; every name must fit VARCHAR(10),
        // all twelve must differ, and the twelfth ends in _12, so numbering starts at 1.
        var generated = DataGeneratorService.Generate(data, 12);
        Assert.Equal(12, generated.Rows.Count);
        var names = generated.Rows.Cast<DataRow>().Select(r => (string)r["name"]).ToList();
        Assert.All(names, n => Assert.True(n.Length <= 10, n));
        Assert.Equal(12, names.Distinct().Count());
        Assert.EndsWith("_12", names[11]);
    }

    [Fact]
    public async Task DataTransferBuilderLoadsThePreviewAndScriptsIt()
    {
        var c = TestDatabases.Sqlite(); var c2 = TestDatabases.Sqlite(); var p = Factory.Get(c.Kind);
        // 'O''Neil' stores O'Neil, whose apostrophe the built script has to double again.
        await p.ExecuteAsync(c, "CREATE TABLE customers(id INTEGER PRIMARY KEY, name TEXT); INSERT INTO customers VALUES (1,'ann'),(2,'O''Neil')");
        await p.ExecuteAsync(c2, "CREATE TABLE customers(id INTEGER PRIMARY KEY, name TEXT)");
        int rows = -1; string sql = "";
        RunWindow(async form =>
        {
            await AddConnection(form, c); await AddConnection(form, c2);
            // A timer, not awaits: Mono posts await continuations only to the first UI thread of
            // the test process. SQLite's async calls complete at once, so each click finishes here.
            var timer = new System.Windows.Forms.Timer { Interval = 250 }; var ticks = 0;
            timer.Tick += (_, _) =>
            {
                var f = Application.OpenForms.OfType<DataTransferForm>().FirstOrDefault();
                // Waits up to 40 ticks, about 10 seconds, for the transfer form to appear.
                if (f == null && ++ticks < 40) return;
                timer.Stop();
                try
                {
                    Get<Button>(f!, "btnLoad").PerformClick();
                    rows = Get<DataGridView>(f!, "grid").Rows.Count;
                    Get<Button>(f!, "btnBuild").PerformClick();
                    sql = Get<TextBox>(f!, "txtSql").Text;
                }
                finally { f?.Close(); }
            };
            timer.Start();
            // The timer starts first, so it is already polling when the menu opens the transfer
            // form.
            typeof(MainForm).GetMethod("menuDataTransfer_Click", Private)!.Invoke(form, new object?[] { form, EventArgs.Empty });
        });
        Assert.Equal(2, rows);
        // Identifiers are double-quoted and the apostrophe is doubled in the second row's literal.
        Assert.Contains("INSERT INTO \"customers\" (\"id\", \"name\") VALUES (2, 'O''Neil');", sql);
    }

    [Fact]
    public async Task ErMapListsEachTableWithKeysAndForeignKeys()
    {
        var c = TestDatabases.Sqlite(); var p = Factory.Get(c.Kind);
        // orders is created before the customers table it references, and a view is added as well.
        await p.ExecuteAsync(c, "CREATE TABLE orders(id INTEGER PRIMARY KEY, customer_id INTEGER REFERENCES customers(id)); CREATE TABLE customers(id INTEGER PRIMARY KEY, name TEXT); CREATE VIEW v AS SELECT * FROM orders");
        var map = await ErMapService.BuildTextMapAsync(p, c);
        var nl = Environment.NewLine;
        // Expected: tables sorted by name, the view left out, the key column marked PK, other
        // columns indented by five spaces, the foreign key written as column -> table(column), and
        // a blank line after each table.
        Assert.Equal($"[customers]{nl}  PK id : INTEGER{nl}     name : TEXT{nl}{nl}[orders]{nl}  PK id : INTEGER{nl}     customer_id : INTEGER{nl}  FK customer_id -> customers(id){nl}{nl}", map);
    }

    [Fact]
    public async Task CreateTableScriptFromMetadataRebuildsTheTable()
    {
        var c = TestDatabases.Postgres(); var copy = TestDatabases.Postgres(); var p = Factory.Get(c.Kind);
        // A quoted name with a space and capitals, a SERIAL key, a NOT NULL column and sized
        // types.
        await p.ExecuteAsync(c, "CREATE TABLE \"Order Lines\"(id SERIAL PRIMARY KEY, sku VARCHAR(20) NOT NULL, qty INT, price NUMERIC(8,2))");
        var meta = await p.GetTableMetadataAsync(c, "Order Lines");
        var sql = SchemaScriptBuilder.CreateTable(p, "Order Lines", meta.Columns.Select(x => (x.Name, x.DataType, x.IsNullable, x.IsPrimaryKey)));
        await p.ExecuteAsync(copy, sql);
        var rebuilt = await p.GetTableMetadataAsync(copy, "Order Lines");
        // Name, type, nullability and key of each rebuilt column must equal the original's, in the
        // same order.
        Assert.Equal(meta.Columns.Select(x => (x.Name, x.DataType, x.IsNullable, x.IsPrimaryKey)), rebuilt.Columns.Select(x => (x.Name, x.DataType, x.IsNullable, x.IsPrimaryKey)));
    }

    /// <summary>
    /// Expected values: ';' with a header; tab, not a header, with a repeated name; comma, not a
    /// header, with a number and an empty field; and '|' chosen when three pipes meet one comma.
    /// </summary>
    [Theory]
    [InlineData("id;name;city", ';', true)]
    [InlineData("id\tname\tname", '\t', false)]
    [InlineData("1,ann,,Oslo", ',', false)]
    [InlineData("a|b|c,d", '|', true)]
    public void CsvDialectFromTheFirstLine(string line, char delimiter, bool header)
    {
        Assert.Equal(delimiter, CsvDialectDetector.DetectDelimiter(line));
        Assert.Equal(header, CsvDialectDetector.LooksLikeHeader(line, delimiter));
    }

    [Fact]
    public void BooleansAndBytesOfExportSqlAndTheTransferScriptLoadIntoPostgreSql()
    {
        var c = TestDatabases.Postgres(); var p = Factory.Get(c.Kind);
        // The C# string '\\xcafe' reaches PostgreSQL as the bytea hex literal \xcafe, which
        // encode(data, 'hex') later reads back as cafe.
        p.ExecuteAsync(c, "CREATE TABLE flags(id INT PRIMARY KEY, active BOOLEAN, data BYTEA); INSERT INTO flags VALUES (1, TRUE, '\\xcafe'), (2, FALSE, NULL)").GetAwaiter().GetResult();
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sql");
        DataTable? data = null;
        MainWindowTests.RunWindow(async form =>
        {
            await AddConnection(form, c);
            await (Task)typeof(MainForm).GetMethod("OpenTableTab", Private)!.Invoke(form, new object[] { c, "flags" })!;
            var page = MainWindowTests.Field<TabControl>(form, "tabWorkspace").SelectedTab!;
            data = (DataTable)page.Controls[0].Controls.OfType<DataGridView>().Single().DataSource!;
            page.Controls[0].Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Export SQL").PerformClick();
        }, d => { if (d.GetType().Name == "DialogForm") MainWindowTests.PickFile(d, file); else d.Close(); });
        // The tab's Export SQL file, then the transfer builder's script, each into the emptied table.
        foreach (var sql in new[] { File.ReadAllText(file), DataTransferScriptService.BuildInsertScript(p, "flags", data!) })
        {
            // Emptied before each script, so ids 1 and 2 can be inserted again.
            p.ExecuteAsync(c, "DELETE FROM flags").GetAwaiter().GetResult();
            p.ExecuteAsync(c, sql).GetAwaiter().GetResult();
            // A NULL bytea concatenates as an empty string, giving 2:False: for the second row.
            Assert.Equal(new[] { "1:True:cafe", "2:False:" }, p.ExecuteQueryAsync(c, "SELECT id, active, encode(data, 'hex') FROM flags ORDER BY id").GetAwaiter().GetResult().Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1] + ":" + r[2]));
        }
    }

    [Fact]
    public void UppercaseSqlKeywordsLeavesQuotedTextAndComments()
    {
        var c = TestDatabases.Sqlite(); var text = "";
        RunWindow(async form =>
        {
            await AddConnection(form, c);
            Menu(form, "menuNewQuery");
            var editor = Editor(form);
            editor.Text = "select * from t where s = 'on hold' and \"order\" = 1 -- or not\n/* from */ order by `on`";
            Menu(form, "menuUppercaseSql");
            text = editor.Text;
        });
        // Keywords outside quotes and comments become upper case; 'on hold', "order", `on` and
        // both comments keep their text.
        Assert.Equal("SELECT * FROM t WHERE s = 'on hold' AND \"order\" = 1 -- or not\n/* from */ ORDER BY `on`", text);
    }

    [Fact]
    public void SqlBatchRunnerOnSqliteEndsWithItsSummary()
    {
        var c = TestDatabases.Sqlite(); var status = "";
        RunWindow(async form =>
        {
            await AddConnection(form, c);
            Menu(form, "menuNewQuery");
            // Five statements, the last on a missing table, so four succeed and one fails.
            Editor(form).Text = "CREATE TABLE t(a INT); INSERT INTO t VALUES (1); INSERT INTO t VALUES (2); SELECT * FROM t; SELECT * FROM nope;";
            var timer = new System.Windows.Forms.Timer { Interval = 250 }; var step = 0;
            timer.Tick += (_, _) =>
            {
                if (Application.OpenForms.OfType<SqlBatchRunnerV12Form>().FirstOrDefault() is not { } f) return;
                // The first tick clicks Run; the next reads the status 250 ms later and closes the
                // form.
                if (step++ == 0) Get<Button>(f, "btnRun").PerformClick(); else { status = Get<Label>(f, "lblStatus").Text; timer.Stop(); f.Close(); }
            };
            timer.Start();
            Menu(form, "menuBatchRunner");
        });
        Assert.Equal("4 succeeded, 1 failed", status);
    }

    [Fact]
    public void SqlBookmarksSaveAddsANewOneAndDeletingTheLastKeepsTheList()
    {
        // The bookmarks file under LocalApplicationData; its contents are kept here and restored
        // in the finally block, or the file is deleted when there was none.
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", "bookmarks.json");
        var before = File.Exists(path) ? File.ReadAllText(path) : null;
        var names = new List<string>();
        try
        {
            // Starts from two bookmarks, a and b.
            new SqlBookmarkService().Save(new[] { new SqlBookmark { Name = "a", Sql = "SELECT 1" }, new SqlBookmark { Name = "b", Sql = "SELECT 2" } });
            RunWindow(form =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 250 }; var step = 0;
                timer.Tick += (_, _) =>
                {
                    if (Application.OpenForms.OfType<BookmarkManagerForm>().FirstOrDefault() is not { } f) return;
                    var lst = Get<ListBox>(f, "lst");
                    // The first tick saves c and records the list; later ticks each delete the
                    // last bookmark until the list is empty, then close the form.
                    if (step++ == 0) { Get<TextBox>(f, "txtName").Text = "c"; Get<TextBox>(f, "txtSql").Text = "SELECT 3"; Get<Button>(f, "btnSave").PerformClick(); names.AddRange(lst.Items.Cast<SqlBookmark>().Select(b => b.Name)); }
                    else if (lst.Items.Count > 0) { lst.SelectedIndex = lst.Items.Count - 1; Get<Button>(f, "btnDelete").PerformClick(); }
                    else { timer.Stop(); f.Close(); }
                };
                timer.Start();
                Menu(form, "menuSqlBookmarks");
                return Task.CompletedTask;
            });
            Assert.Equal(new[] { "a", "b", "c" }, names);
            // After all three deletions the stored list is empty.
            Assert.Empty(new SqlBookmarkService().Load());
        }
        finally { if (before != null) File.WriteAllText(path, before); else File.Delete(path); }
    }

    /// <summary>
    /// Profile Current Query on SQL with a syntax error and Object Dependencies on a MariaDB database
    /// that is gone each show the error in a message box, and the status line says the scan failed.
    /// </summary>
    [Fact]
    public void ProfilerAndDependenciesReportTheirErrors()
    {
        var s = TestDatabases.Sqlite(); var m = TestDatabases.MySql(); var seen = new List<string>(); var status = "";
        MainWindowTests.RunWindow(async form =>
        {
            await AddConnection(form, s);
            Menu(form, "menuNewQuery");
            // A syntax error for the profiler.
            Editor(form).Text = "SELEC 1";
            Menu(form, "menuProfileQuery");
            await AddConnection(form, m);
            // The connection's own database is dropped after it was added, so the dependency scan
            // meets a database that no longer exists.
            await Factory.Get(m.Kind).ExecuteAsync(m, $"DROP DATABASE `{m.Name}`");
            Menu(form, "menuDependencies");
            // Waits up to 5 seconds for both message boxes, which the callback records and closes.
            for (int i = 0; i < 50 && seen.Count < 2; i++) await Task.Delay(100);
            status = MainWindowTests.Field<ToolStripStatusLabel>(form, "lblStatus").Text;
        }, f => { seen.Add(f.Text); f.Close(); });
        Assert.Equal(new[] { "Query Profiler", "Object Dependencies" }, seen);
        Assert.Equal("Dependency scan failed", status);
    }

    /// <summary>
    /// Running a batch again in the Multi-Result Query Runner disposes the previous run's result tabs.
    /// </summary>
    [Fact]
    public void MultiResultRunnerDisposesTheLastRunsTabs()
    {
        var c = TestDatabases.Sqlite(); TabPage? first = null; var disposed = false;
        RunWindow(async form =>
        {
            await AddConnection(form, c);
            var timer = new System.Windows.Forms.Timer { Interval = 250 }; var step = 0;
            timer.Tick += (_, _) =>
            {
                if (Application.OpenForms.OfType<MultiResultRunnerForm>().FirstOrDefault() is not { } f) return;
                // Tick steps: run two SELECTs; once two tabs show, keep the first and run again;
                // once two tabs show and the first is another page, check whether the kept page
                // was disposed.
                var tabs = Get<TabControl>(f, "tabs");
                if (step++ == 0) { Get<RichTextBox>(f, "txtSql").Text = "SELECT 1; SELECT 2"; Get<ToolStripButton>(f, "btnRun").PerformClick(); }
                else if (first == null && tabs.TabCount == 2) { first = tabs.TabPages[0]; Get<ToolStripButton>(f, "btnRun").PerformClick(); }
                else if (first != null && tabs.TabCount == 2 && tabs.TabPages[0] != first) { disposed = first.IsDisposed; timer.Stop(); f.Close(); }
            };
            timer.Start();
            Menu(form, "menuMultiResult");
        });
        Assert.True(disposed, "the first run's result tab was not disposed");
    }

    /// <summary>
    /// Instance, non-public members, for reading private fields and calling private methods.
    /// </summary>
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
    /// <summary>
    /// Reads a form's private field by name; with a wrong name GetField returns null and the call
    /// throws.
    /// </summary>
    internal static T Get<T>(Form f, string field) => (T)f.GetType().GetField(field, Private)!.GetValue(f)!;
    // The selected query tab's editor, as the menu handlers find it.
    static RichTextBox Editor(MainForm form) => (RichTextBox)typeof(MainForm).GetMethod("FindEditor", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new object?[] { MainWindowTests.Field<TabControl>(form, "tabWorkspace").SelectedTab })!;
    /// <summary>
    /// Clicks a menu item found by its private field name on the main window.
    /// </summary>
    static void Menu(MainForm form, string item) => MainWindowTests.Field<ToolStripMenuItem>(form, item).PerformClick();
    /// <summary>
    /// Returns the private method's Task, so the caller can await the connection being added.
    /// </summary>
    static Task AddConnection(MainForm form, DatabaseConnectionInfo c) => (Task)typeof(MainForm).GetMethod("AddConnectionAsync", Private)!.Invoke(form, new object[] { c })!;

    // The test's own timer drives the transfer window, so no other window is closed for it.
    static void RunWindow(Func<MainForm, Task> body) => MainWindowTests.RunWindow(body, _ => { });
}
