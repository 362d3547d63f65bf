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
    [Fact]
    public void CsvRowsWithoutTheKeyBecomePendingInsertsOnSqlite()
    {
        var c = TestDatabases.Sqlite();
        new DatabaseProviderFactory().Get(DatabaseKind.SQLite).ExecuteAsync(c, "CREATE TABLE people(id INTEGER PRIMARY KEY, name TEXT); INSERT INTO people(name) VALUES ('ann');").GetAwaiter().GetResult();
        var csv = Path.ChangeExtension(c.FilePath!, ".csv");
        File.WriteAllText(csv, "name\ncarl\ndan\n");
        var dialogs = new List<string>();
        DataTable? data = null;
        RunWindow(async form =>
        {
            await (Task)typeof(MainForm).GetMethod("AddConnectionAsync", Private)!.Invoke(form, new object[] { c })!;
            await (Task)typeof(MainForm).GetMethod("OpenTableTab", Private)!.Invoke(form, new object[] { c, "people" })!;
            typeof(MainForm).GetMethod("menuImportCsv_Click", Private)!.Invoke(form, new object?[] { form, EventArgs.Empty });
            await Task.Delay(1000);
            var grid = Field<TabControl>(form, "tabWorkspace").SelectedTab!.Controls[0].Controls.OfType<DataGridView>().Single();
            data = (DataTable)grid.DataSource!;
        }, f =>
        {
            // The Open dialog gets the file name typed in; any other window is noted and closed.
            dialogs.Add(f.Text);
            if (f.Text != "Open") f.Close(); else PickFile(f, csv);
        });
        Assert.Equal(new[] { "Open" }, dialogs);
        Assert.Equal(new object[] { "carl", "dan" }, data!.GetChanges(DataRowState.Added)!.Rows.Cast<DataRow>().Select(r => r["name"]));
    }
}
