/*
 * Drives the main window's table tab, tree Find box and query Cancel by reflecting into MainForm's
 * private fields and methods and clicking toolbar items by their visible text. RunWindow wraps the
 * shared window runner. It records each dialog's caption together with its private string fields
 * and answers the dialog through the caller's rule, which defaults to Cancel. The tests assert on
 * these records afterwards. Until polls a condition while asynchronous work such as a save or a
 * cancelled query completes.
 */
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Forms;
using TordeRa.Models;

namespace TordeRa.Tests;

/// <summary>
/// The main window's table tab, tree filter box and query Cancel, driven the way a user clicks them
/// under Mono; every dialog that appears is answered by <c>answer</c> and its texts are collected.
/// </summary>
[Collection("Main window")]
public class MainWindowTableTabTests
{
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    static List<string> RunWindow(Func<MainForm, Task> body, Func<string, DialogResult>? answer = null)
    {
        var seen = new List<string>();
        MainWindowTests.RunWindow(body, f =>
        {
            // A form that already has a result was answered on an earlier timer tick, so skipping
            // it keeps it from being recorded and answered twice.
            if (f.DialogResult != DialogResult.None) return;
            // Joining the caption with the form's private string fields lets the answer rule and
            // the assertions match on texts the dialog holds besides its title.
            var text = f.Text + " | " + string.Join(" ", f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f)));
            seen.Add(text);
            f.DialogResult = answer?.Invoke(text) ?? DialogResult.Cancel;
        });
        return seen;
    }

    static T Field<T>(MainForm form, string name) => (T)typeof(MainForm).GetField(name, Private)!.GetValue(form)!;
    static Task Call(MainForm form, string method, params object[] args) => (Task)typeof(MainForm).GetMethod(method, Private)!.Invoke(form, args)!;
    /// <summary>
    /// Recurses through every nested control, so items on tool strips deep inside a tab page are
    /// found too.
    /// </summary>
    static IEnumerable<ToolStripItem> Items(Control root) => root.Controls.Cast<Control>().SelectMany(c => (c is ToolStrip ts ? ts.Items.Cast<ToolStripItem>() : Enumerable.Empty<ToolStripItem>()).Concat(Items(c)));
    static void Click(Control page, string text) => Items(page).First(i => i.Text == text).PerformClick();
    /// <summary>
    /// Polls at most 100 times at 100 ms, about ten seconds. On timeout it returns quietly and
    /// leaves the failure to the caller's assertion.
    /// </summary>
    static async Task Until(Func<bool> done) { for (int i = 0; i < 100 && !done(); i++) await Task.Delay(100); }

    [Theory]
    [InlineData(DatabaseKind.SQLite)]
    [InlineData(DatabaseKind.MySql)]
    [InlineData(DatabaseKind.PostgreSql)]
    public void TableTabEditAddDeleteSaveAndUndo(DatabaseKind kind)
    {
        var c = kind == DatabaseKind.SQLite ? TestDatabases.Sqlite() : kind == DatabaseKind.MySql ? TestDatabases.MySql() : TestDatabases.Postgres();
        var provider = new DatabaseProviderFactory().Get(kind);
        // Each engine needs its own spelling of a generated key so that the insert below can leave
        // id out.
        var key = kind == DatabaseKind.SQLite ? "id INTEGER PRIMARY KEY" : kind == DatabaseKind.MySql ? "id INT AUTO_INCREMENT PRIMARY KEY" : "id SERIAL PRIMARY KEY";
        provider.ExecuteAsync(c, $"CREATE TABLE t({key}, name VARCHAR(20))").GetAwaiter().GetResult();
        provider.ExecuteAsync(c, "INSERT INTO t(name) VALUES ('a'),('b'),('c')").GetAwaiter().GetResult();
        var seen = RunWindow(async form =>
        {
            await Call(form, "AddConnectionAsync", c);
            await Call(form, "OpenTableTab", c, "t");
            var page = Field<TabControl>(form, "tabWorkspace").SelectedTab!;
            var grid = page.Controls[0].Controls.OfType<DataGridView>().Single();
            var data = (DataTable)grid.DataSource!;
            Assert.True(Items(page).OfType<ToolStripTextBox>().Single().Width > 0, "the Filter box has no width");
            Click(page, "Edit");
            grid.CurrentCell = grid.Rows[0].Cells["name"]; grid.BeginEdit(false); grid.EditingControl!.Text = "A2"; grid.EndEdit();
            grid.CurrentCell = grid.Rows[1].Cells["name"];
            // Starting from a, b, c, the edit gives A2. The expected result shows that the two
            // added rows end up named b and that deleting the third grid row removes c, leaving
            // A2, b, b, b.
            Click(page, "+ Row"); Click(page, "+ Row");
            grid.CurrentCell = grid.Rows[2].Cells["name"];
            Click(page, "Delete Row");
            Click(page, "Save");
            // The wait ends once the grid is bound to a different table than before Save, which
            // the test takes as the reload after saving.
            await Until(() => grid.DataSource != data);
            // A row added and undone straight away must leave the saved rows unchanged, as both
            // the grid check and the database check below expect.
            Click(page, "+ Row"); Click(page, "Undo");
            grid.CurrentCell = grid.Rows[0].Cells["name"];
            // Sorted ordinally so that the check does not depend on the order in which the grid
            // shows the rows.
            Assert.Equal(new[] { "A2", "b", "b", "b" }, ((DataTable)grid.DataSource!).Rows.Cast<DataRow>().Select(r => (string)r["name"]).OrderBy(x => x, StringComparer.Ordinal));
        }, text => text.Contains("Delete selected row") ? DialogResult.OK : text.Contains("pending row change") ? DialogResult.Yes : DialogResult.Cancel);
        // Any dialog whose text mentions a failure fails the test, even though the grid looked
        // right.
        Assert.DoesNotContain(seen, s => s.Contains("failed"));
        var rows = provider.ExecuteQueryAsync(c, "SELECT name FROM t ORDER BY id").GetAwaiter().GetResult();
        // Reading back in id order from the database itself shows that Save wrote the edits
        // through.
        Assert.Equal(new object[] { "A2", "b", "b", "b" }, rows.Rows.Cast<DataRow>().Select(r => r[0]));
    }

    [Fact]
    public void FindBoxIsVisibleAndHighlightsMatchingObjects()
    {
        var c = TestDatabases.Sqlite();
        new DatabaseProviderFactory().Get(DatabaseKind.SQLite).ExecuteAsync(c, "CREATE TABLE customers(id INTEGER PRIMARY KEY); CREATE TABLE orders(id INTEGER PRIMARY KEY);").GetAwaiter().GetResult();
        RunWindow(async form =>
        {
            await Call(form, "AddConnectionAsync", c);
            var find = Field<ToolStripTextBox>(form, "txtTreeSearch");
            Assert.True(find.Width > 0, "the Find box has no width");
            // Upper-case input against lower-case table names requires a case-insensitive match,
            // and only the matching node may be painted Khaki.
            find.Text = "CUST";
            var tables = Field<TreeView>(form, "treeConnections").Nodes[0].Nodes[0].Nodes.Cast<TreeNode>();
            Assert.Equal(new[] { "customers" }, tables.Where(n => n.BackColor == System.Drawing.Color.Khaki).Select(n => n.Text));
        });
    }

    [Fact]
    public void CancellingARunningMySqlQueryReportsItCancelled()
    {
        var c = TestDatabases.MySql();
        var seen = RunWindow(async form =>
        {
            await Call(form, "AddConnectionAsync", c);
            typeof(MainForm).GetMethod("menuNewQuery_Click", Private)!.Invoke(form, new object?[] { form, EventArgs.Empty });
            var page = Field<TabControl>(form, "tabWorkspace").SelectedTab!;
            var split = (SplitContainer)page.Controls[0];
            // SLEEP(5) keeps the query running, so Cancel, clicked 700 ms after Run, arrives while
            // it is still executing.
            split.Panel1.Controls[0].Controls.OfType<RichTextBox>().Single().Text = "SELECT SLEEP(5)";
            var info = split.Panel2.Controls[0].Controls.OfType<Label>().Single();
            Click(page, "Run F5");
            await Task.Delay(700);
            Click(page, "Cancel");
            // Waits for the status label to leave Ready, which happens once the run has ended one
            // way or another.
            await Until(() => info.Text != "Ready");
            Assert.Equal("Query cancelled", info.Text);
        });
        // No dialog may appear: the cancellation must show only in the status label and not as an
        // error box.
        Assert.Empty(seen);
    }
}
