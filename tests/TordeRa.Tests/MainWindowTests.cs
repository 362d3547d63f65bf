using System.Data;
using System.Reflection;
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Forms;
using TordeRa.Models;

namespace TordeRa.Tests;

/// <summary>
/// The main window under Xvfb: it starts with its menus, and a SQLite file opened the way the File
/// menu opens it lists its tables and opens one as a table tab.
/// </summary>
[Collection("Main window")]
public class MainWindowTests
{
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    static void RunWindow(Func<MainForm, Task> body)
    {
        Exception? error = null;
        var thread = new Thread(() =>
        {
            typeof(MainForm).Assembly.GetType("ApplicationConfiguration")!.GetMethod("Initialize")!.Invoke(null, null);
            var form = new MainForm();
            form.Shown += async (_, _) =>
            {
                try { await body(form); }
                catch (Exception ex) { error = ex; }
                finally { form.Close(); }
            };
            Application.Run(form);
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the main window did not close");
        if (error != null) throw new Exception("in the main window", error);
    }

    static T Field<T>(MainForm form, string name) => (T)typeof(MainForm).GetField(name, Private)!.GetValue(form)!;

    [Fact]
    public void MainWindowStartsWithItsMenus() => RunWindow(form =>
    {
        Assert.True(form.Visible);
        var menus = form.MainMenuStrip!.Items.Cast<ToolStripMenuItem>().ToList();
        Assert.Equal(new[] { "File", "Database", "Tools" }, menus.Take(3).Select(m => m.Text));
        Assert.Contains(menus[0].DropDownItems.Cast<ToolStripItem>(), i => i.Text == "Open SQLite (.db/.sqlite)...");
        return Task.CompletedTask;
    });

    [Fact]
    public void OpeningSqliteListsTablesAndOpensATableTab()
    {
        var c = TestDatabases.Sqlite();
        var provider = new DatabaseProviderFactory().Get(DatabaseKind.SQLite);
        provider.ExecuteAsync(c, "CREATE TABLE customers(id INTEGER PRIMARY KEY, name TEXT); INSERT INTO customers(name) VALUES ('ann'),('bob');").GetAwaiter().GetResult();
        RunWindow(async form =>
        {
            var builder = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder { DataSource = c.FilePath, Mode = Microsoft.Data.Sqlite.SqliteOpenMode.ReadWriteCreate };
            var info = new DatabaseConnectionInfo { Name = Path.GetFileName(c.FilePath), Kind = DatabaseKind.SQLite, FilePath = c.FilePath, ConnectionString = builder.ToString() };
            await (Task)typeof(MainForm).GetMethod("AddConnectionAsync", Private)!.Invoke(form, new object[] { info })!;

            var tree = Field<TreeView>(form, "treeConnections");
            var tables = tree.Nodes.Cast<TreeNode>().Single(n => n.Tag == info).Nodes.Cast<TreeNode>().Single(n => n.Text == "Tables");
            var node = Assert.Single(tables.Nodes.Cast<TreeNode>());
            Assert.Equal("customers", node.Text);

            await (Task)typeof(MainForm).GetMethod("OpenTableTab", Private)!.Invoke(form, new object[] { info, node.Text })!;
            var page = Field<TabControl>(form, "tabWorkspace").SelectedTab!;
            Assert.Equal("customers", page.Text);
            var grid = page.Controls[0].Controls.OfType<DataGridView>().Single();
            var rows = ((DataTable)grid.DataSource!).Rows.Cast<DataRow>().Select(r => r["name"]);
            Assert.Equal(new object[] { "ann", "bob" }, rows);
        });
    }
}
