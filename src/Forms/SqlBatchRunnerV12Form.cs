/*
 * Hands the script to SqlBatchRunnerV12Service, which splits and runs it and returns one
 * BatchRunItem per statement. The items fill the upper grid, and selecting one binds its Result to
 * the lower grid. A fresh CancellationTokenSource is made for each run, and the cancel button
 * reads _cts when it is clicked, so it always targets the latest run.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

/// <summary>
/// Runs a script statement by statement and lists each statement's outcome; selecting a statement
/// shows the rows it returned.
/// </summary>
public class SqlBatchRunnerV12Form : Form
{
    private readonly IDatabaseProvider _provider;
    private readonly DatabaseConnectionInfo _connection;
    private CancellationTokenSource? _cts;
    private System.ComponentModel.IContainer? components = null;
    private RichTextBox txtScript = null!;
    private DataGridView gridItems = null!;
    private DataGridView gridResult = null!;
    private CheckBox chkStopOnError = null!;
    private Button btnRun = null!;
    private Button btnCancel = null!;
    private Label lblStatus = null!;

    public SqlBatchRunnerV12Form(IDatabaseProvider provider, DatabaseConnectionInfo connection, string sql)
    {
        _provider = provider;
        _connection = connection;
        InitializeComponent();
        txtScript.Text = sql;
    }

    private async void btnRun_Click(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtScript.Text)) return;
        // Disposes the previous run's source before it is replaced; a click on cancel between runs
        // then has no run to stop.
        _cts?.Dispose();
        _cts = new CancellationTokenSource();
        // Progress reports are posted, so some arrive after the run has ended (at once on SQLite);
        // those are dropped and the summary stays.
        var running = true;
        try
        {
            btnRun.Enabled = false;
            gridResult.DataSource = null;
            // The Progress is created on the UI thread, so its callback runs there and may set the
            // label directly.
            var progress = new Progress<string>(text => { if (running) lblStatus.Text = text; });
            var items = await SqlBatchRunnerV12Service.RunAsync(_provider, _connection, txtScript.Text, chkStopOnError.Checked, progress, _cts.Token);
            gridItems.DataSource = items.ToList();
            // Result holds the statement's rows, which the lower grid shows, so the column is
            // hidden in the upper one.
            if (gridItems.Columns.Contains(nameof(BatchRunItem.Result))) gridItems.Columns[nameof(BatchRunItem.Result)].Visible = false;
            // Example: five items with one failure show "4 succeeded, 1 failed".
            lblStatus.Text = $"{items.Count(x => x.Success)} succeeded, {items.Count(x => !x.Success)} failed";
        }
        catch (OperationCanceledException) { lblStatus.Text = "Cancelled"; }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "SQL Batch Runner"); lblStatus.Text = "Failed"; }
        finally { running = false; btnRun.Enabled = true; }
    }

    private void gridItems_SelectionChanged(object? sender, EventArgs e)
    {
        // A row that is not a BatchRunItem leaves the previous result in place.
        if (gridItems.CurrentRow?.DataBoundItem is BatchRunItem item) gridResult.DataSource = item.Result;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) { components?.Dispose(); _cts?.Dispose(); }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        txtScript = new RichTextBox { Dock = DockStyle.Fill, Font = new Font("Consolas", 10f), WordWrap = false, AcceptsTab = true };
        gridItems = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, MultiSelect = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells };
        gridResult = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells };
        chkStopOnError = new CheckBox { Text = "Stop on first error", AutoSize = true, Checked = true, Padding = new Padding(0, 4, 0, 0) };
        btnRun = new Button { Text = "Run Batch", AutoSize = true };
        btnCancel = new Button { Text = "Cancel", AutoSize = true };
        lblStatus = new Label { Text = "Ready", AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        SuspendLayout();

        var results = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, SplitterDistance = 520 };
        results.Panel1.Controls.Add(gridItems);
        results.Panel2.Controls.Add(gridResult);
        var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 240 };
        split.Panel1.Controls.Add(txtScript);
        split.Panel2.Controls.Add(results);
        var panel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(6) };
        panel.Controls.AddRange(new Control[] { btnRun, btnCancel, chkStopOnError, lblStatus });
        btnRun.Click += btnRun_Click;
        btnCancel.Click += (_, _) => _cts?.Cancel();
        gridItems.SelectionChanged += gridItems_SelectionChanged;

        Controls.Add(split);
        Controls.Add(panel);
        Text = "SQL Batch Runner - " + _connection.Name;
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(1100, 720);
        ResumeLayout(false);
    }
}
