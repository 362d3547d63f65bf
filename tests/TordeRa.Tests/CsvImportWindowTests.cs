using System.Data;
using System.Reflection;
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Forms;
using TordeRa.Models;

namespace TordeRa.Tests;

/// <summary>
/// Import CSV into Current Table, clicked in the main window with the file picked in its Open dialog.
/// </summary>
public class CsvImportWindowTests
{
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    [Fact]
    public void CsvRowsWithoutTheKeyBecomePendingInsertsOnSqlite()
    {
        var c = TestDatabases.Sqlite();
        new DatabaseProviderFactory().Get(DatabaseKind.SQLite).ExecuteAsync(c, "CREATE TABLE people(id INTEGER PRIMARY KEY, name TEXT); INSERT INTO people(name) VALUES ('ann');").GetAwaiter().GetResult();
        var csv = Path.ChangeExtension(c.FilePath!, ".csv");
        File.WriteAllText(csv, "name\ncarl\ndan\n");
        var dialogs = new List<string>();
        DataTable? data = null;
        Exception? error = null;
        var thread = new Thread(() =>
        {
            var form = new MainForm();
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            // The Open dialog gets the file name typed in; any other window is noted and closed.
            timer.Tick += (_, _) =>
            {
                foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible && !f.InvokeRequired).ToList())
                {
                    dialogs.Add(f.Text);
                    var all = Controls(f).ToList();
                    if (f.Text != "Open") { f.Close(); continue; }
                    all.OfType<ComboBox>().Single(x => x.GetType() == typeof(ComboBox) && x.DropDownStyle == ComboBoxStyle.DropDown).Text = csv;
                    all.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                }
            };
            form.Shown += async (_, _) =>
            {
                try
                {
                    timer.Start();
                    await (Task)typeof(MainForm).GetMethod("AddConnectionAsync", Private)!.Invoke(form, new object[] { c })!;
                    await (Task)typeof(MainForm).GetMethod("OpenTableTab", Private)!.Invoke(form, new object[] { c, "people" })!;
                    typeof(MainForm).GetMethod("menuImportCsv_Click", Private)!.Invoke(form, new object?[] { form, EventArgs.Empty });
                    await Task.Delay(1000);
                    var grid = ((TabControl)typeof(MainForm).GetField("tabWorkspace", Private)!.GetValue(form)!).SelectedTab!.Controls[0].Controls.OfType<DataGridView>().Single();
                    data = (DataTable)grid.DataSource!;
                }
                catch (Exception ex) { error = ex; }
                finally { timer.Stop(); form.Close(); }
            };
            Application.Run(form);
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the main window did not close");
        if (error != null) throw new Exception("in the main window", error);
        Assert.Equal(new[] { "Open" }, dialogs);
        Assert.Equal(new object[] { "carl", "dan" }, data!.GetChanges(DataRowState.Added)!.Rows.Cast<DataRow>().Select(r => r["name"]));
    }

    static IEnumerable<Control> Controls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));
}
