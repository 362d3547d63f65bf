using System.Data;
using System.Reflection;
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Forms;
using TordeRa.Models;

namespace TordeRa.Tests;

/// <summary>
/// Window tests run one at a time, after the others: each runs its own message loop.
/// </summary>
[CollectionDefinition("Main window", DisableParallelization = true)]
public class MainWindowCollection { }

/// <summary>
/// The main window under Xvfb: it starts with its menus, and a SQLite file opened the way the File
/// menu opens it lists its tables and opens one as a table tab.
/// </summary>
[Collection("Main window")]
public class MainWindowTests
{
    internal const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    static readonly Lazy<SynchronizationContext> UiThread = new(() =>
    {
        SynchronizationContext? context = null;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            typeof(MainForm).Assembly.GetType("ApplicationConfiguration")!.GetMethod("Initialize")!.Invoke(null, null);
            SynchronizationContext.SetSynchronizationContext(context = new WindowsFormsSynchronizationContext());
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return context!;
    });

    /// <summary>
    /// Shows the program's main window on the one UI thread that all window tests share and runs
    /// body in it; each other window that shows meanwhile is handed to onDialog, or closed.
    /// </summary>
    internal static void RunWindow(Func<MainForm, Task> body, Action<Form>? onDialog = null)
    {
        Exception? error = null;
        using var done = new ManualResetEventSlim();
        UiThread.Value.Post(async _ =>
        {
            var form = new MainForm();
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (_, _) =>
            {
                foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible).ToList())
                    if (onDialog != null) onDialog(f); else f.Close();
            };
            try { form.Show(); timer.Start(); await body(form); }
            catch (Exception ex) { error = ex; }
            finally { timer.Dispose(); form.Close(); form.Dispose(); done.Set(); }
        }, null);
        Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the main window did not close");
        if (error != null) throw new Exception("in the main window", error);
    }

    /// <summary>
    /// Picks path in Mono's own file dialog window: goes to its folder first (a rooted name is
    /// refused while the dialog shows a virtual folder such as Desktop), then confirms after the
    /// timer tick, so that a message box the dialog shows is closed like any other window.
    /// </summary>
    internal static void PickFile(Form dialogForm, string path)
    {
        var dialog = dialogForm.GetType().GetField("owner", Private)!.GetValue(dialogForm)!;
        FieldInfo DialogField(string name) => typeof(FileDialog).GetField(name, Private)!;
        var view = DialogField("mwfFileView").GetValue(dialog)!;
        view.GetType().GetMethod("ChangeDirectory", Private | BindingFlags.Public, null, new[] { typeof(object), typeof(string) }, null)!.Invoke(view, new object?[] { null, Path.GetDirectoryName(path) });
        ((ComboBox)DialogField("fileNameComboBox").GetValue(dialog)!).Text = Path.GetFileName(path);
        var button = (Button)DialogField("openSaveButton").GetValue(dialog)!;
        dialogForm.BeginInvoke(new Action(button.PerformClick));
    }

    internal static T Field<T>(MainForm form, string name) => (T)typeof(MainForm).GetField(name, Private)!.GetValue(form)!;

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
    /// <summary>
    /// With the tree on another connection, the table tab's Save Filter, Duplicate SQL Query Tab and
    /// Save Query Recovery Snapshot keep to the tab's connection; the tree's right-click menu acts on
    /// the node clicked; and closing the last tab while its editor has the focus leaves the program running.
    /// </summary>
    [Fact]
    public void TabJobsAndTreeMenuUseTheirOwnConnectionAndFocusedTabsClose()
    {
        var a = TestDatabases.Postgres(); var b = TestDatabases.Sqlite();
        new DatabaseProviderFactory().Get(a.Kind).ExecuteAsync(a, "CREATE TABLE products(id INT, name TEXT)").GetAwaiter().GetResult();
        RunWindow(async form =>
        {
            void Menu(string name) => typeof(MainForm).GetMethod(name, Private)!.Invoke(form, new object?[] { form, EventArgs.Empty });
            var tree = Field<TreeView>(form, "treeConnections"); var tabs = Field<TabControl>(form, "tabWorkspace");
            DatabaseConnectionInfo? TabConnection() => tabs.SelectedTab!.Tag as DatabaseConnectionInfo;
            await (Task)typeof(MainForm).GetMethod("AddConnectionAsync", Private)!.Invoke(form, new object[] { a })!;
            await (Task)typeof(MainForm).GetMethod("AddConnectionAsync", Private)!.Invoke(form, new object[] { b })!;
            await (Task)typeof(MainForm).GetMethod("OpenTableTab", Private)!.Invoke(form, new object[] { a, "products" })!;
            Menu("menuSavedFilters_Click");
            Assert.Same(a, TabConnection());
            Menu("menuDuplicateTab_Click");
            Assert.Same(a, TabConnection());
            Menu("menuRecoverySnapshot_Click");
            Assert.Equal(a.Name, TordeRa.Services.QueryRecoveryV13Service.Load()[0].ConnectionName);

            void RightClick(DatabaseConnectionInfo c, string item)
            {
                var bounds = tree.Nodes.Cast<TreeNode>().Single(n => n.Tag == c).Bounds;
                var at = (IntPtr)((bounds.Y + 4) << 16 | (bounds.X + 4));
                foreach (var msg in new[] { 0x0204, 0x0205 }) typeof(Control).GetMethod("WndProc", Private)!.Invoke(tree, new object[] { Message.Create(tree.Handle, msg, (IntPtr)(msg == 0x0204 ? 2 : 0), at) });
                tree.ContextMenuStrip!.Items.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick();
            }
            tree.SelectedNode = tree.Nodes[1];
            RightClick(a, "New Query");
            Assert.Same(a, TabConnection());
            RightClick(b, "Close Connection");
            Assert.Same(a, tree.Nodes.Cast<TreeNode>().Single().Tag);

            foreach (var menu in new[] { "menuCloseTab_Click", "menuCloseAllTabs_Click" })
            {
                tabs.SelectedIndex = tabs.TabCount - 1;
                Assert.True(((SplitContainer)tabs.SelectedTab!.Controls[0]).Panel1.Controls[0].Controls.OfType<RichTextBox>().Single().Focus());
                Menu(menu);
            }
            await Task.Delay(300);
            Assert.Equal(0, tabs.TabCount);
        }, f =>
        {
            // Saved Filters: a filter is saved and opened; any other window is closed.
            if (f.Text != "Saved Filters v1.3") { f.Close(); return; }
            void Set(string name, string text) => ((Control)f.GetType().GetField(name, Private)!.GetValue(f)!).Text = text;
            Set("txtName", "named"); Set("txtExpression", "name = 'x'");
            foreach (var button in new[] { "btnSave", "btnApply" }) ((Button)f.GetType().GetField(button, Private)!.GetValue(f)!).PerformClick();
        });
    }
}
