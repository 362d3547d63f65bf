/*
 * Gets one TableDiagnosticInfo row per table from TableMaintenanceService and binds them to the
 * grid. Selecting a row asks the service for that table's maintenance script. The script box is
 * the single source for both Copy Script and Run Script, so any edits made there are what gets
 * copied or executed.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

/// <summary>
/// Lists a diagnosis of every table (rows, columns, indexes, foreign keys, health) and builds the
/// provider's maintenance script for the selected table, which can be copied or run.
/// </summary>
public class TableMaintenanceForm : Form
{
    private readonly IDatabaseProvider _provider;
    private readonly DatabaseConnectionInfo _connection;
    private System.ComponentModel.IContainer? components = null;
    private DataGridView grid = null!;
    private RichTextBox txtScript = null!;
    private Button btnDiagnose = null!;
    private Button btnCopy = null!;
    private Button btnRun = null!;
    private Label lblStatus = null!;

    public TableMaintenanceForm(IDatabaseProvider provider, DatabaseConnectionInfo connection)
    {
        _provider = provider;
        _connection = connection;
        InitializeComponent();
        // Diagnosing on Shown lets the window appear before the query runs; DiagnoseAsync catches
        // its own errors, so none reach the async lambda.
        Shown += async (_, _) => await DiagnoseAsync();
    }

    private async Task DiagnoseAsync()
    {
        try
        {
            btnDiagnose.Enabled = false;
            lblStatus.Text = "Diagnosing...";
            var rows = await TableMaintenanceService.DiagnoseAsync(_provider, _connection);
            grid.DataSource = rows;
            lblStatus.Text = $"{rows.Count} table(s)";
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Table Maintenance"); }
        finally { btnDiagnose.Enabled = true; }
    }

    private void grid_SelectionChanged(object? sender, EventArgs e)
    {
        // Each selection rebuilds the script and overwrites any edits in the box.
        if (grid.CurrentRow?.DataBoundItem is TableDiagnosticInfo info)
            txtScript.Text = TableMaintenanceService.BuildMaintenanceScript(_connection.Kind, _provider, info.Table);
    }

    private async void btnRun_Click(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtScript.Text)) return;
        try
        {
            btnRun.Enabled = false;
            lblStatus.Text = "Running...";
            // The whole box goes to the provider in one ExecuteAsync call, and its message becomes
            // the status.
            var result = await _provider.ExecuteAsync(_connection, txtScript.Text);
            lblStatus.Text = result.Message;
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Table Maintenance"); lblStatus.Text = "Failed"; }
        finally { btnRun.Enabled = true; }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, MultiSelect = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        txtScript = new RichTextBox { Dock = DockStyle.Bottom, Height = 110, Font = new Font("Consolas", 10f), WordWrap = false };
        btnDiagnose = new Button { Text = "Diagnose", AutoSize = true };
        btnCopy = new Button { Text = "Copy Script", AutoSize = true };
        btnRun = new Button { Text = "Run Script", AutoSize = true };
        lblStatus = new Label { Text = "Ready", AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        SuspendLayout();

        var panel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(6) };
        panel.Controls.AddRange(new Control[] { btnDiagnose, btnCopy, btnRun, lblStatus });
        btnDiagnose.Click += async (_, _) => await DiagnoseAsync();
        btnCopy.Click += (_, _) => { if (txtScript.TextLength > 0) Clipboard.SetText(txtScript.Text); };
        btnRun.Click += btnRun_Click;
        grid.SelectionChanged += grid_SelectionChanged;

        Controls.Add(grid);
        Controls.Add(txtScript);
        Controls.Add(panel);
        Text = "Table Maintenance Center - " + _connection.Name;
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(900, 600);
        ResumeLayout(false);
    }
}
