/*
 * Drives the main window and its tool windows through reflection on private fields and handlers,
 * since the tests call click handlers directly rather than through the UI. Tests either record the
 * type of each window opened or count message boxes by caption, closing each window as soon as it
 * shows. Asynchronous work inside a window is awaited with fixed Task.Delay pauses or short
 * polling loops, so later checks depend on those waits. Saved profile and rule names use GUIDs and
 * are deleted in finally blocks.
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
/// Jobs of the row-script and migration menus: a bulk script from the rows of a cell selection,
/// the v2.0 / v2.1 migration centers opening, their errors and saved profiles, the Access schema
/// editor's errors, a SQLite conversion into PostgreSQL with dates and
/// flags, and foreign keys and indexes read from MariaDB and PostgreSQL for lineage and the dump.
/// </summary>
[Collection("Main window")]
public class RowScriptAndMigrationJobTests
{
    /// <summary>
    /// Binding flags for the private instance members reached by reflection.
    /// </summary>
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
    static readonly DatabaseProviderFactory Factory = new();

    // The main window with every other window closed as soon as it shows; returns their types.
    static List<string> RunWindow(Func<MainForm, Task> body)
    {
        var shown = new List<string>();
        // Every window other than the main one is recorded by type name and closed as soon as it
        // shows.
        MainWindowTests.RunWindow(body, f => { shown.Add(f.GetType().Name); f.Close(); });
        return shown;
    }

    /// <summary>
    /// Invokes the private AddConnectionAsync and returns its Task so the caller can await the
    /// connection.
    /// </summary>
    static Task Connect(MainForm form, DatabaseConnectionInfo c) => (Task)typeof(MainForm).GetMethod("AddConnectionAsync", Private)!.Invoke(form, new object[] { c })!;
    /// <summary>
    /// Calls a private handler with the form as sender and empty event args, as a real click would.
    /// </summary>
    static void Click(Form form, string handler) => form.GetType().GetMethod(handler, Private)!.Invoke(form, new object[] { form, EventArgs.Empty });
    static TabControl Tabs(MainForm form) => (TabControl)typeof(MainForm).GetField("tabWorkspace", Private)!.GetValue(form)!;

    [Fact]
    public void BulkDeleteScriptTakesEveryRowWithASelectedCell()
    {
        var c = TestDatabases.Sqlite();
        Factory.Get(c.Kind).ExecuteAsync(c, "CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT); INSERT INTO t VALUES (1,'a'),(2,'b'),(3,'c');").GetAwaiter().GetResult();
        RunWindow(async form =>
        {
            await Connect(form, c);
            await (Task)typeof(MainForm).GetMethod("OpenTableTab", Private)!.Invoke(form, new object[] { c, "t" })!;
            var grid = Tabs(form).SelectedTab!.Controls[0].Controls.OfType<DataGridView>().Single();
            // Row 1 holds the current cell and a cell in row 3 is also selected, so the script
            // must cover ids 1 and 3 but not 2.
            grid.CurrentCell = grid.Rows[0].Cells[1];
            grid.Rows[2].Cells[1].Selected = true;
            Click(form, "menuBulkDeleteScript_Click");
            // Polls up to 50 times at 100 ms, about five seconds, until the selected tab is tagged
            // with a connection, meaning the script editor tab has opened.
            for (int i = 0; i < 50 && Tabs(form).SelectedTab!.Tag is not DatabaseConnectionInfo; i++) await Task.Delay(100);
            var script = ((RichTextBox)typeof(MainForm).GetMethod("FindEditor", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new object[] { Tabs(form).SelectedTab! })!).Text;
            // Sorting the DELETE lines makes the check independent of row order.
            Assert.Equal(new[] { "DELETE FROM \"t\" WHERE \"id\" = 1;", "DELETE FROM \"t\" WHERE \"id\" = 3;" }, script.Split('\n').Select(x => x.Trim()).Where(x => x.StartsWith("DELETE")).OrderBy(x => x));
        });
    }

    [Fact]
    public void MigrationCentersV20AndV21Open()
    {
        var c = TestDatabases.Sqlite();
        Factory.Get(c.Kind).ExecuteAsync(c, "CREATE TABLE t(id INTEGER PRIMARY KEY)").GetAwaiter().GetResult();
        var shown = RunWindow(async form =>
        {
            await Connect(form, c);
            Click(form, "menuMdbMigrationV20_Click");
            Click(form, "menuMdbMigrationV21_Click");
        });
        // Each menu opens exactly its own window, in click order.
        Assert.Equal(new[] { nameof(MdbMigrationCenterV20Form), nameof(MdbMigrationCenterV21Form) }, shown);
    }

    // The converter window's Save Retry Plan into a folder that takes no new file (/proc): the
    // failed write is shown in the window's own message box.
    [Fact]
    public void ConverterRetryPlanReportsAFailedWrite()
    {
        var c = TestDatabases.Sqlite();
        Factory.Get(c.Kind).ExecuteAsync(c, "CREATE TABLE t(id INTEGER PRIMARY KEY)").GetAwaiter().GetResult();
        var shown = new List<string>(); var clicked = false;
        MainWindowTests.RunWindow(async form => { await Connect(form, c); Click(form, "menuDatabaseConvert_Click"); }, f =>
        {
            if (f is DatabaseConversionForm conv)
            {
                // On the converter's later showings, the window is closed once a message box has
                // been recorded.
                if (clicked) { if (shown.Count > 0) conv.Close(); return; }
                clicked = true;
                ((List<string>)typeof(DatabaseConversionForm).GetField("_lastConversionErrors", Private)!.GetValue(conv)!).Add("t: failed");
                conv.BeginInvoke(new Action(() => typeof(DatabaseConversionForm).GetMethod("btnRetryPlan_Click", Private)!.Invoke(conv, new object?[] { conv, EventArgs.Empty })));
            }
            else if (f.GetType().Name == "DialogForm") MainWindowTests.PickFile(f, "/proc/tordera.retry.json");
            else { shown.Add(f.Text); f.Close(); }
        });
        // The failed write shows only the Save Retry Plan box.
        Assert.Equal(new[] { "Save Retry Plan" }, shown);
    }

    // Shows a tool window over the main window; message boxes are closed and counted by caption.
    static void RunTool(Func<MainForm, Task> body, List<string> boxes) => MainWindowTests.RunWindow(body, f => { if (f.GetType().Name != "MessageBoxForm") return; boxes.Add(f.Text); f.Close(); });

    // With no table listed (Access cannot open here), the Access schema editor's table buttons
    // report "Select a table." as its other errors are reported.
    [Fact]
    public void AccessSchemaEditorReportsNoSelectedTable()
    {
        var c = new DatabaseConnectionInfo { Name = "a.mdb", Kind = DatabaseKind.Access, FilePath = "/tmp/a.mdb", ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=/tmp/a.mdb" };
        var boxes = new List<string>();
        RunTool(async form =>
        {
            using var editor = new AccessSchemaEditorForm(Factory.Get(c.Kind), c);
            editor.Show(form);
            await Task.Delay(500);
            foreach (var handler in new[] { "btnEmptyTable_Click", "btnDropTable_Click", "btnRenameTablePreview_Click", "btnExportTemplate_Click" })
            {
                // The status is cleared before each click so the check reads only that button's
                // message.
                DataJobsTests.Get<Label>(editor, "lblStatus").Text = "";
                Click(editor, handler);
                await Task.Delay(300);
                Assert.Equal(handler + " ERROR: Select a table.", handler + " " + DataJobsTests.Get<Label>(editor, "lblStatus").Text);
            }
        }, boxes);
        // Five boxes appear under the editor's caption, four of them from the four buttons checked
        // above.
        Assert.Equal(5, boxes.Count(x => x == "Access / MDB Schema Editor"));
    }

    // A source whose tables cannot be listed (its folder is gone) is reported by each migration
    // center, on opening and on Reload Tables.
    [Fact]
    public void MigrationCentersReportAFailedTableList()
    {
        var gone = new DatabaseConnectionInfo { Name = "gone", Kind = DatabaseKind.SQLite, ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "x.db") };
        var boxes = new List<string>();
        RunTool(async form =>
        {
            foreach (var type in new[] { typeof(MdbMigrationCenterV18Form), typeof(MdbMigrationCenterV19Form), typeof(MdbMigrationCenterV20Form), typeof(MdbMigrationCenterV21Form) })
            {
                // Each center takes the factory and the list of connections it may use as source.
                using var center = (Form)Activator.CreateInstance(type, Factory, new[] { gone })!;
                center.Show(form);
                foreach (var step in new[] { "opening", "reload" })
                {
                    // The output is cleared before Reload so only an error from the reload itself
                    // can satisfy the check.
                    if (step == "reload") { DataJobsTests.Get<TextBox>(center, "txtOutput").Text = ""; Click(center, "btnReload_Click"); }
                    await Task.Delay(500);
                    Assert.True(DataJobsTests.Get<TextBox>(center, "txtOutput").Text.Contains("ERROR: "), type.Name + " " + step);
                }
            }
        }, boxes);
        // The V18 center's caption has no version suffix, while the other three carry theirs.
        Assert.All(new[] { "", " v1.9", " v2.0", " v2.1" }, v => Assert.Contains("MDB Migration Center" + v, boxes));
    }

    // A v2.0 profile and a v2.1 rule saved on another source (MariaDB, whose tables list
    // asynchronously) bring back their own table checks.
    [Fact]
    public void LoadedProfileAndRuleKeepTheirTables()
    {
        var a = TestDatabases.Sqlite(); var b = TestDatabases.MySql();
        Factory.Get(a.Kind).ExecuteAsync(a, "CREATE TABLE x(id INT)").GetAwaiter().GetResult();
        Factory.Get(b.Kind).ExecuteAsync(b, "CREATE TABLE p(id INT); CREATE TABLE q(id INT); CREATE TABLE r(id INT)").GetAwaiter().GetResult();
        var name = "t" + Guid.NewGuid().ToString("N");
        try
        {
            RunTool(async form =>
            {
                foreach (var (type, box, list, save, load) in new[] { (typeof(MdbMigrationCenterV20Form), "txtProfile", "cboProfiles", "btnSaveProfile_Click", "btnLoadProfile_Click"), (typeof(MdbMigrationCenterV21Form), "txtRuleName", "cboRules", "btnSaveRule_Click", "btnLoadRule_Click") })
                {
                    using var center = (Form)Activator.CreateInstance(type, Factory, new[] { a, b })!;
                    center.Show(form);
                    var source = DataJobsTests.Get<ComboBox>(center, "cboSource"); var tables = DataJobsTests.Get<CheckedListBox>(center, "lstTables");
                    // Index 1 picks the MariaDB source; after the wait its tables p, q and r are
                    // listed, and q, the second item, is unchecked before saving.
                    source.SelectedIndex = 1;
                    await Task.Delay(500);
                    tables.SetItemChecked(1, false);
                    DataJobsTests.Get<TextBox>(center, box).Text = name;
                    Click(center, save);
                    // Switching to the SQLite source replaces the table list before loading, so
                    // the checks for p and r can only come back from the saved profile or rule.
                    source.SelectedIndex = 0;
                    await Task.Delay(500);
                    DataJobsTests.Get<ComboBox>(center, list).SelectedItem = name;
                    Click(center, load);
                    await Task.Delay(500);
                    Assert.Equal(new[] { "p", "r" }, tables.CheckedItems.Cast<object>().Select(x => x.ToString()));
                }
            }, new List<string>());
        }
        finally { new MdbMigrationProfileV20Service().Delete(name); new MdbMigrationRulesV21Service().Delete(name); }
    }

    // As the converter window and the sync of the migration centers run it: SQLite keeps dates as
    // text and flags as integers, which PostgreSQL takes for TIMESTAMP and BOOLEAN columns.
    [Fact]
    public async Task SqliteDatesAndFlagsConvertAndUpdateIntoPostgreSql()
    {
        var source = TestDatabases.Sqlite(); var target = TestDatabases.Postgres();
        var sp = Factory.Get(source.Kind);
        await sp.ExecuteAsync(source, "CREATE TABLE events(id INTEGER PRIMARY KEY, at DATETIME, done BOOLEAN, amount NUMERIC(10,2))");
        await sp.ExecuteAsync(source, "INSERT INTO events VALUES (1,'2024-01-02 03:04:05',1,'12.50'),(2,NULL,0,3)");
        var runner = new DatabaseConversionAdvancedRunner(Factory);
        // The first run creates the target table and copies both rows.
        var first = await runner.ConvertAsync(source, target, new[] { "events" }, new DatabaseConversionOptions());
        Assert.True(first.Errors.Count == 0, string.Join("; ", first.Errors));
        await sp.ExecuteAsync(source, "UPDATE events SET at='2025-05-06 07:08:09', done=0 WHERE id=1");
        // In UpdateExistingByPrimaryKey mode the second run overwrites row 1 with the new date and
        // flag instead of failing on its key.
        var second = await runner.ConvertAsync(source, target, new[] { "events" }, new DatabaseConversionOptions { ConflictMode = DatabaseConversionConflictMode.UpdateExistingByPrimaryKey });
        Assert.True(second.Errors.Count == 0, string.Join("; ", second.Errors));
        var rows = (await Factory.Get(target.Kind).ExecuteQueryAsync(target, "SELECT at, done, amount FROM events ORDER BY id")).Rows;
        // The date text arrives as a DateTime, the integer flags 1 and 0 as booleans, and the text
        // '12.50' and the integer 3 as decimals.
        Assert.Equal(new object[] { new DateTime(2025, 5, 6, 7, 8, 9), false, 12.50m }, rows[0].ItemArray);
        Assert.Equal(new object[] { DBNull.Value, false, 3m }, rows[1].ItemArray);
    }

    [Theory]
    [InlineData(DatabaseKind.MySql)]
    [InlineData(DatabaseKind.PostgreSql)]
    public async Task LineageAndDumpSeeForeignKeysAndIndexes(DatabaseKind kind)
    {
        var c = kind == DatabaseKind.MySql ? TestDatabases.MySql() : TestDatabases.Postgres();
        var p = Factory.Get(kind);
        await p.ExecuteAsync(c, "CREATE TABLE parent(id INT PRIMARY KEY)");
        await p.ExecuteAsync(c, "CREATE TABLE child(id INT PRIMARY KEY, parent_id INT, note VARCHAR(20), CONSTRAINT fk_child_parent FOREIGN KEY (parent_id) REFERENCES parent(id))");
        await p.ExecuteAsync(c, "CREATE UNIQUE INDEX ix_child_note ON child(note)");

        // Lineage for parent finds the single incoming foreign key from child.parent_id, under its
        // constraint name.
        var lineage = Assert.Single(await DataLineageService.BuildAsync(p, c, "parent"));
        Assert.Equal(new LineageItem("IN", "child", "parent_id", "parent", "id", "fk_child_parent"), lineage);

        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sql");
        await new MySqlDumpExportService().ExportAsync(p, c, new[] { "parent", "child" }, file, new MySqlDumpOptions(), new Progress<string>(_ => { }));
        var dump = File.ReadAllLines(file);
        // The unique index and the foreign key are written as their own statements in the dump.
        Assert.Contains("CREATE UNIQUE INDEX `ix_child_note` ON `child` (`note`);", dump);
        Assert.Contains("ALTER TABLE `child` ADD CONSTRAINT `fk_child_parent` FOREIGN KEY (`parent_id`) REFERENCES `parent` (`id`);", dump);
    }
}
