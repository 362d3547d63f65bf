/*
 * Drives the main window from tests by calling its private handlers by name through reflection and
 * reading its private controls. Each job runs inside MainWindowTests.RunWindow, whose dialog
 * callback fills in the current save path on a file dialog and closes every other window. The
 * first test copies WHERE clauses and exports selected rows from a MariaDB table tab, then checks
 * the results against the database. The second test exports schema and migration scripts for
 * SQLite, MySQL and PostgreSQL, then replays each one into a new empty database of the same kind.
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
/// Workbench menu jobs on a server connection: Copy WHERE / Export Selected Rows from a table tab;
/// schema scripts that replay into an empty database of the same kind.
/// </summary>
[Collection("Main window")]
public class WorkbenchJobsTests
{
    [Fact]
    public void CopyWhereAndExportSelectedRowsFromAMariaDbTableTab()
    {
        var c = TestDatabases.MySql();
        var p = new DatabaseProviderFactory().Get(DatabaseKind.MySql);
        p.ExecuteAsync(c, "CREATE TABLE people(id INT PRIMARY KEY, name VARCHAR(20), born DATE NULL)").GetAwaiter().GetResult();
        // Row 2 has a NULL date and row 3 has an escaped quote, so each copied clause must handle
        // both of these to match exactly one row.
        p.ExecuteAsync(c, "INSERT INTO people VALUES (1,'ann','2001-02-03'),(2,'bob',NULL),(3,'o''neil','1999-12-31')").GetAwaiter().GetResult();
        var csv = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
        var where = new List<string>();
        RunWindow(async form =>
        {
            await (Task)Call(form, "AddConnectionAsync", c)!;
            await (Task)Call(form, "OpenTableTab", c, "people")!;
            var grid = (DataGridView)typeof(MainForm).GetMethod("FindGrid", Any)!.Invoke(null, new object?[] { Field<TabControl>(form, "tabWorkspace").SelectedTab })!;
            // For each row, the current cell is moved to it, the handler runs, and the clipboard
            // text is saved, so where holds three clauses in row order.
            foreach (var i in new[] { 0, 1, 2 }) { grid.CurrentCell = grid.Rows[i].Cells[0]; Call(form, "menuCopyWhere_Click", form, EventArgs.Empty); where.Add(Clipboard.GetText()); }
            // ClearSelection runs first so that only rows 0 and 2 are exported, to the csv path
            // given through the dialog callback.
            grid.ClearSelection(); grid.Rows[0].Selected = true; grid.Rows[2].Selected = true;
            Call(form, "menuExportSelectedRows_Click", form, EventArgs.Empty);
        }, csv);
        // Each copied clause is appended to a bare SELECT on the table and must return exactly one
        // row.
        foreach (var w in where) Assert.Single((p.ExecuteQueryAsync(c, "SELECT * FROM people " + w).GetAwaiter().GetResult()).Rows.Cast<DataRow>());
        // Only the first field of each line is compared: the quoted header "id", then ids 1 and 3.
        Assert.Equal(new[] { "\"id\"", "\"1\"", "\"3\"" }, File.ReadAllLines(csv).Select(l => l.Split(',')[0]));
    }

    [Fact]
    public void SchemaExportAndSnapshotReplayIntoAnEmptyDatabase()
    {
        var factory = new DatabaseProviderFactory();
        var dbs = new[] { TestDatabases.Sqlite(), TestDatabases.MySql(), TestDatabases.Postgres() };
        // The composite primary key and the view built on order_items are what the replayed
        // scripts are checked for at the end.
        foreach (var c in dbs) factory.Get(c.Kind).ExecuteAsync(c, "CREATE TABLE orders(id INT PRIMARY KEY); CREATE TABLE order_items(order_id INT NOT NULL, line INT NOT NULL, qty INT, PRIMARY KEY(order_id, line), FOREIGN KEY(order_id) REFERENCES orders(id)); CREATE VIEW order_totals AS SELECT order_id, SUM(qty) AS qty FROM order_items GROUP BY order_id;").GetAwaiter().GetResult();
        // Only MySQL gets a procedure, which is later scripted as a call from its tree node.
        factory.Get(DatabaseKind.MySql).ExecuteAsync(dbs[1], "CREATE PROCEDURE order_count() SELECT COUNT(*) FROM orders").GetAwaiter().GetResult();
        // The dialog callback reads save when a file dialog opens, so save must hold the next path
        // before each job handler runs.
        string save = "", call = "";
        var files = new List<string>();
        MainWindowTests.RunWindow(async form =>
        {
            foreach (var c in dbs)
            {
                await (Task)Call(form, "AddConnectionAsync", c)!;
                foreach (var job in new[] { "menuSchemaExport_Click", "menuMigrationSnapshot_Click" })
                {
                    // Files are added in pairs per connection (schema export, then snapshot), so
                    // files[i] belongs to dbs[i / 2].
                    files.Add(save = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sql"));
                    Call(form, job, form, EventArgs.Empty);
                    // Waits up to 100 × 100 ms, about 10 seconds, for the job to write its file,
                    // and moves on even if the file never appears.
                    for (int i = 0; i < 100 && !File.Exists(save); i++) await Task.Delay(100);
                }
            }
            var tree = Field<TreeView>(form, "treeConnections");
            // The MySQL connection node is found by its Tag, and the procedure is looked up among
            // its grandchildren (the nodes under each group).
            var node = tree.Nodes.Cast<TreeNode>().Single(n => n.Tag == dbs[1]).Nodes.Cast<TreeNode>().SelectMany(g => g.Nodes.Cast<TreeNode>()).Single(n => n.Text == "order_count");
            // A left double click (clicks = 2) opens a query tab, and that tab's editor text is
            // kept as the call script.
            Call(form, "treeConnections_NodeMouseDoubleClick", tree, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0));
            call = ((RichTextBox)Call(form, "FindEditor", Field<TabControl>(form, "tabWorkspace").SelectedTab)!).Text;
        }, d => { if (d.GetType().Name != "DialogForm") d.Close(); else MainWindowTests.PickFile(d, save); });
        // The generated call text must run as it is against the MySQL database.
        factory.Get(DatabaseKind.MySql).ExecuteAsync(dbs[1], call).GetAwaiter().GetResult();
        for (int i = 0; i < files.Count; i++)
        {
            var c = dbs[i / 2]; var p = factory.Get(c.Kind);
            // A new database of the same kind, so the replay starts empty.
            var copy = c.Kind == DatabaseKind.MySql ? TestDatabases.MySql() : c.Kind == DatabaseKind.PostgreSql ? TestDatabases.Postgres() : TestDatabases.Sqlite();
            p.ExecuteAsync(copy, File.ReadAllText(files[i])).GetAwaiter().GetResult();
            // The replay must rebuild order_items' two-column primary key and the view's
            // dependency on order_items.
            Assert.Equal(2, p.GetTableMetadataAsync(copy, "order_items").GetAwaiter().GetResult().Columns.Count(x => x.IsPrimaryKey));
            Assert.Contains(ObjectDependencyService.ScanAsync(p, copy).GetAwaiter().GetResult(), x => x.Object == "order_totals" && x.DependsOn == "order_items");
        }
    }

    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
    /// <summary>
    /// Invoke returns the handler's Task for async methods, which callers cast and await, and null
    /// for void handlers.
    /// </summary>
    static object? Call(MainForm form, string name, params object?[] args) => typeof(MainForm).GetMethod(name, Any)!.Invoke(form, args);
    static T Field<T>(object o, string name)
    {
        // Walks up the base types because GetField does not return private fields declared on a
        // base class; if no type in the chain has the field, MissingFieldException is thrown.
        for (var t = o.GetType(); t != null; t = t.BaseType) if (t.GetField(name, Any) is FieldInfo f) return (T)f.GetValue(o)!;
        throw new MissingFieldException(name);
    }

    /// <summary>
    /// A file dialog that opens (Mono's own dialog window) gets savePath as its file name and is
    /// confirmed, and any other window (a message box) is closed.
    /// </summary>
    static void RunWindow(Func<MainForm, Task> body, string savePath) => MainWindowTests.RunWindow(body, d =>
    {
        if (d.GetType().Name != "DialogForm") d.Close(); else MainWindowTests.PickFile(d, savePath);
    });
}
