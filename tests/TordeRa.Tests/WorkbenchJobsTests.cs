using System.Data;
using System.Reflection;
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Forms;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Tests;

/// <summary>
/// Workbench menu jobs on a server connection: Copy WHERE / Export Selected Rows from a table tab.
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
        p.ExecuteAsync(c, "INSERT INTO people VALUES (1,'ann','2001-02-03'),(2,'bob',NULL),(3,'o''neil','1999-12-31')").GetAwaiter().GetResult();
        var csv = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
        var where = new List<string>();
        RunWindow(async form =>
        {
            await (Task)Call(form, "AddConnectionAsync", c)!;
            await (Task)Call(form, "OpenTableTab", c, "people")!;
            var grid = (DataGridView)typeof(MainForm).GetMethod("FindGrid", Any)!.Invoke(null, new object?[] { Field<TabControl>(form, "tabWorkspace").SelectedTab })!;
            foreach (var i in new[] { 0, 1, 2 }) { grid.CurrentCell = grid.Rows[i].Cells[0]; Call(form, "menuCopyWhereV11_Click", form, EventArgs.Empty); where.Add(Clipboard.GetText()); }
            grid.ClearSelection(); grid.Rows[0].Selected = true; grid.Rows[2].Selected = true;
            Call(form, "menuExportSelectedRowsV11_Click", form, EventArgs.Empty);
        }, csv);
        foreach (var w in where) Assert.Single((p.ExecuteQueryAsync(c, "SELECT * FROM people " + w).GetAwaiter().GetResult()).Rows.Cast<DataRow>());
        Assert.Equal(new[] { "\"id\"", "\"1\"", "\"3\"" }, File.ReadAllLines(csv).Select(l => l.Split(',')[0]));
    }

    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
    static object? Call(MainForm form, string name, params object?[] args) => typeof(MainForm).GetMethod(name, Any)!.Invoke(form, args);
    static T Field<T>(object o, string name)
    {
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
