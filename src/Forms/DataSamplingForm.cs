/*
 * Loads a chosen number of rows from one table, starting at a chosen offset, through
 * DataSamplingService.LoadSampleAsync, shows them in a grid and can copy the bound table to the
 * clipboard as tab-separated text. The table list fills once the form is first shown. Loading
 * reads the current combo selection and spinner values, and copying reads whatever DataTable the
 * grid is bound to, so it does nothing before a load.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
namespace TordeRa.Forms;
public class DataSamplingForm : Form
{
    private readonly IDatabaseProvider _provider;
    private readonly DatabaseConnectionInfo _connection;
    private System.ComponentModel.IContainer? components = null;
    private ComboBox cboTable = null!; private NumericUpDown numSize = null!; private NumericUpDown numOffset = null!; private Button btnLoad = null!; private Button btnCopy = null!; private DataGridView grid = null!; private Label lblTable = null!; private Label lblSize = null!; private Label lblOffset = null!; private Label lblStatus = null!;
    public DataSamplingForm(IDatabaseProvider provider, DatabaseConnectionInfo connection) { _provider = provider; _connection = connection; InitializeComponent(); Shown += async (_, __) => await InitAsync(); }
    private async Task InitAsync() { try { var objs = await _provider.GetObjectsAsync(_connection); cboTable.DataSource = objs.Where(x => x.Type.Equals("Table", StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.Name).ToList(); cboTable.DisplayMember = nameof(DatabaseObjectInfo.Name); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "Sampling"); } }
    /// <summary>
    /// The button is disabled while the load is awaited so a second click cannot start an
    /// overlapping load, and finally re-enables it even after an error. The spinner ranges (1 to
    /// 5000 rows, offset 0 to 100,000,000) fit in int, so the casts cannot overflow.
    /// </summary>
    private async void btnLoad_Click(object? s, EventArgs e) { if (cboTable.SelectedItem is not DatabaseObjectInfo o) return; try { btnLoad.Enabled = false; lblStatus.Text = "Loading..."; var dt = await DataSamplingService.LoadSampleAsync(_provider, _connection, o.Name, (int)numSize.Value, (int)numOffset.Value); grid.DataSource = dt; lblStatus.Text = $"{dt.Rows.Count} row(s)"; } catch (Exception ex) { MessageBox.Show(this, ex.Message, "Sampling"); } finally { btnLoad.Enabled = true; } }
    /// <summary>
    /// Writes one header line of column names, then one line per row. DBNull and null become empty
    /// cells, and tabs, carriage returns and line feeds inside a value become spaces so each value
    /// stays one field on one line: a value of a, tab, b, newline, c is copied as "a b c".
    /// </summary>
    private void btnCopy_Click(object? s, EventArgs e) { if (grid.DataSource is not System.Data.DataTable dt) return; var lines = new List<string> { string.Join("\t", dt.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName)) }; lines.AddRange(dt.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("\t", r.ItemArray.Select(v => (v == DBNull.Value ? "" : v?.ToString() ?? "").Replace("\t", " ").Replace("\r", " ").Replace("\n", " "))))); Clipboard.SetText(string.Join(Environment.NewLine, lines)); lblStatus.Text = "Copied TSV"; }
    protected override void Dispose(bool d) { if (d && components != null) components.Dispose(); base.Dispose(d); }
    /// <summary>
    /// Only the status label sizes itself to its text. The grid is added before the top panel so it
    /// fills the rest of the form.
    /// </summary>
    private void InitializeComponent() { components = new System.ComponentModel.Container(); cboTable = new ComboBox { Width = 250 }; numSize = new NumericUpDown { Minimum = 1, Maximum = 5000, Value = 100 }; numOffset = new NumericUpDown { Minimum = 0, Maximum = 100000000 }; btnLoad = new Button { Text = "Load Sample" }; btnCopy = new Button { Text = "Copy TSV" }; grid = new DataGridView { ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells }; lblTable = new Label { Text = "Table:" }; lblSize = new Label { Text = "Rows:" }; lblOffset = new Label { Text = "Offset:" }; lblStatus = new Label { Text = "Ready", AutoSize = true }; var panel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(8) }; panel.Controls.AddRange(new Control[] { lblTable, cboTable, lblSize, numSize, lblOffset, numOffset, btnLoad, btnCopy, lblStatus }); grid.Dock = DockStyle.Fill; btnLoad.Click += btnLoad_Click; btnCopy.Click += btnCopy_Click; Controls.Add(grid); Controls.Add(panel); Text = "Data Sampling"; StartPosition = FormStartPosition.CenterParent; Size = new Size(1100, 700); }
}
