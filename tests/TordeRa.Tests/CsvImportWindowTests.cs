/*
 * Drives the main window's Import CSV into Current Table through reflection. Each test adds a
 * connection, opens a table tab and invokes the private menu handler. It answers each window
 * passed to the RunWindow callback, typing the file name into Open dialogs and recording every
 * title. One theory checks on SQLite, MariaDB and PostgreSQL that imported rows without the key
 * column are saved with keys the database assigns. The fact checks a repeated header and a value
 * that does not fit its column.
 */
using System.Data;
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Forms;
using TordeRa.Models;
using static TordeRa.Tests.MainWindowTests;

namespace TordeRa.Tests;

/// <summary>
/// Import CSV into Current Table, clicked in the main window with the file picked in its Open dialog.
/// </summary>
[Collection("Main window")]
public class CsvImportWindowTests
{
    /// <summary>
    /// Keys 1 to 101 exist and the tab shows 100 rows; had new keys been taken from the loaded
    /// page, carl would get 101, which is taken, so the expected 102 and 103 come from the
    /// database.
    /// </summary>
    [Theory]
    [InlineData(DatabaseKind.SQLite)]
    [InlineData(DatabaseKind.MySql)]
    [InlineData(DatabaseKind.PostgreSql)]
    public void CsvRowsWithoutTheKeyAreSavedWithKeysFromTheDatabase(DatabaseKind kind)
    {
        // 101 rows, so the first page of 100 lacks the highest key.
        var c = kind == DatabaseKind.SQLite ? TestDatabases.Sqlite() : kind == DatabaseKind.MySql ? TestDatabases.MySql() : TestDatabases.Postgres();
        var provider = new DatabaseProviderFactory().Get(kind);
        // Each engine generates the key itself: SQLite's INTEGER PRIMARY KEY, MariaDB's
        // AUTO_INCREMENT and PostgreSQL's SERIAL.
        var key = kind == DatabaseKind.SQLite ? "id INTEGER PRIMARY KEY" : kind == DatabaseKind.MySql ? "id INT AUTO_INCREMENT PRIMARY KEY" : "id SERIAL PRIMARY KEY";
        provider.ExecuteAsync(c, $"CREATE TABLE people({key}, name VARCHAR(20))").GetAwaiter().GetResult();
        provider.ExecuteAsync(c, "INSERT INTO people(name) VALUES " + string.Join(",", Enumerable.Repeat("('ann')", 101))).GetAwaiter().GetResult();
        var csv = Path.Combine(Path.GetTempPath(), c.Name + ".csv");
        File.WriteAllText(csv, "name\ncarl\ndan\n");
        var dialogs = new List<string>();
        DataTable? data = null;
        RunWindow(async form =>
        {
            // Set before the tab opens, so the tab loads a page of 100 rows.
            Field<ToolStripComboBox>(form, "cboRowLimit").Text = "100";
            await (Task)typeof(MainForm).GetMethod("AddConnectionAsync", Private)!.Invoke(form, new object[] { c })!;
            await (Task)typeof(MainForm).GetMethod("OpenTableTab", Private)!.Invoke(form, new object[] { c, "people" })!;
            typeof(MainForm).GetMethod("menuImportCsv_Click", Private)!.Invoke(form, new object?[] { form, EventArgs.Empty });
            await Task.Delay(1000);
            var panel = Field<TabControl>(form, "tabWorkspace").SelectedTab!.Controls[0];
            var grid = panel.Controls.OfType<DataGridView>().Single();
            data = (DataTable)grid.DataSource!;
            // GetChanges(Added) holds only the pending imported rows, not the 100 loaded ones.
            Assert.Equal(new object[] { "carl", "dan" }, data.GetChanges(DataRowState.Added)!.Rows.Cast<DataRow>().Select(r => r["name"]));
            panel.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Save").PerformClick();
            // Polls for up to 10 seconds until the grid gets a new DataSource after Save.
            for (int i = 0; i < 100 && grid.DataSource == data; i++) await Task.Delay(100);
        }, f =>
        {
            // The Open dialog gets the file name typed in and Save is confirmed; any other window is noted and closed.
            dialogs.Add(f.Text);
            if (f.Text == "Open") PickFile(f, csv); else if (f.Text == "Save changes") f.DialogResult = DialogResult.Yes; else f.Close();
        });
        // Any error box would appear in this list, so the import and the save raised none.
        Assert.Equal(new[] { "Open", "Save changes" }, dialogs);
        var rows = provider.ExecuteQueryAsync(c, "SELECT id, name FROM people WHERE id > 101 ORDER BY id").GetAwaiter().GetResult();
        Assert.Equal(new[] { "102 carl", "103 dan" }, rows.Rows.Cast<DataRow>().Select(r => $"{r[0]} {r[1]}"));
    }

    /// <summary>
    /// A CSV whose header repeats a column name imports; one with a value that does not fit its
    /// column fails and leaves none of its rows pending.
    /// </summary>
    [Fact]
    public void CsvWithARepeatedHeaderImportsAndABadValueAddsNoRows()
    {
        var c = TestDatabases.Sqlite();
        new DatabaseProviderFactory().Get(c.Kind).ExecuteAsync(c, "CREATE TABLE people(id INTEGER PRIMARY KEY, name TEXT, age INTEGER)").GetAwaiter().GetResult();
        var files = new Queue<string>();
        foreach (var text in new[] { "name,name,age\ncarl,c,30\ndan,d,40\n", "name,age\neve,50\nfay,x\n" })
        {
            // files.Count is read before each Enqueue, so the names end in 0 and 1 and the first
            // Open dialog gets the repeated-header file.
            var csv = Path.Combine(Path.GetTempPath(), c.Name + files.Count + ".csv");
            File.WriteAllText(csv, text); files.Enqueue(csv);
        }
        var dialogs = new List<string>(); var added = new List<object>();
        RunWindow(async form =>
        {
            await (Task)typeof(MainForm).GetMethod("AddConnectionAsync", Private)!.Invoke(form, new object[] { c })!;
            await (Task)typeof(MainForm).GetMethod("OpenTableTab", Private)!.Invoke(form, new object[] { c, "people" })!;
            for (int i = 0; i < 2; i++) typeof(MainForm).GetMethod("menuImportCsv_Click", Private)!.Invoke(form, new object?[] { form, EventArgs.Empty });
            var data = (DataTable)Field<TabControl>(form, "tabWorkspace").SelectedTab!.Controls[0].Controls.OfType<DataGridView>().Single().DataSource!;
            added.AddRange(data.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Added).Select(r => r["name"]));
        }, f => { dialogs.Add(f.Text); if (f.Text == "Open") PickFile(f, files.Dequeue()); else f.Close(); });
        Assert.Equal(new[] { "Open", "Open", "Import CSV failed" }, dialogs);
        // carl and dan, not c and d, so the first of two same-named columns is used; eve is absent
        // although her age fits, because the second file fails on fay's 'x'.
        Assert.Equal(new object[] { "carl", "dan" }, added);
    }
}
