/*
 * A Windows Forms window that splits the SQL in its editor into statements and runs them in order
 * against one connection. Each statement gets its own tab with a read-only grid and an info label.
 * Each run gets a new cancellation source, which Cancel signals. A failing statement marks its tab
 * with " !" and the batch moves on to the next statement.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
namespace TordeRa.Forms;
public class MultiResultRunnerForm : Form
{
    private readonly IDatabaseProvider _provider; private readonly DatabaseConnectionInfo _connection;
    private System.ComponentModel.IContainer components = null;
    private ToolStrip tool=null; private ToolStripButton btnRun=null, btnCancel=null, btnCopy=null;
    private SplitContainer split=null; private RichTextBox txtSql=null; private TabControl tabs=null; private StatusStrip status=null; private ToolStripStatusLabel lbl=null;
    /// <summary>
    /// Replaced on every run, so Cancel only affects the run in progress.
    /// </summary>
    private System.Threading.CancellationTokenSource? _cts;

    public MultiResultRunnerForm(IDatabaseProvider provider, DatabaseConnectionInfo connection, string sql = "")
    {
        _provider = provider; _connection = connection;
        InitializeComponent();
        txtSql.Text = sql;
    }

    private async void btnRun_Click(object? s, EventArgs e)
    {
        var parts = SqlBatchService.SplitStatements(txtSql.Text);
        if (parts.Count == 0) return;
        // Old tabs are disposed explicitly because clearing the collection only removes them,
        // leaving their grids undisposed.
        foreach (var old in tabs.TabPages.Cast<TabPage>().ToList()) old.Dispose(); tabs.TabPages.Clear(); _cts?.Dispose(); _cts = new System.Threading.CancellationTokenSource();
        btnRun.Enabled = false; lbl.Text = $"Running {parts.Count} statement(s)...";
        int i = 0;
        try
        {
            foreach (var sql in parts)
            {
                // A cancel during a statement is caught below as an ordinary error, so that tab
                // shows "ERROR". The loop then stops here before the next statement.
                _cts.Token.ThrowIfCancellationRequested();
                i++;
                var page = new TabPage($"Result {i}");
                var panel = new Panel { Dock = DockStyle.Fill };
                var info = new Label { Dock = DockStyle.Top, Height = 25, Padding = new Padding(6, 4, 0, 0) };
                var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells };
                panel.Controls.Add(grid); panel.Controls.Add(info); page.Controls.Add(panel); tabs.TabPages.Add(page);
                try { var r = await _provider.ExecuteAsync(_connection, sql, _cts.Token); grid.DataSource = r.Table; info.Text = $"{r.Message} • {r.Elapsed.TotalMilliseconds:N0} ms"; }
                catch (Exception ex) { info.Text = "ERROR: " + ex.Message; page.Text += " !"; }
            }
            // Reaching this line means i equals parts.Count.
            lbl.Text = $"Completed {i}/{parts.Count}";
        }
        catch (OperationCanceledException) { lbl.Text = $"Cancelled after {i} statement(s)"; }
        finally { btnRun.Enabled = true; }
    }
    private void btnCancel_Click(object? s, EventArgs e) => _cts?.Cancel();

    protected override void Dispose(bool disposing) { if (disposing && components != null) components.Dispose(); base.Dispose(disposing); }
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        tool = new ToolStrip(); btnRun = new ToolStripButton("Run Batch"); btnCancel = new ToolStripButton("Cancel"); btnCopy = new ToolStripButton("Copy SQL");
        split = new SplitContainer(); txtSql = new RichTextBox(); tabs = new TabControl(); status = new StatusStrip(); lbl = new ToolStripStatusLabel("Ready");
        tool.Items.AddRange(new ToolStripItem[] { btnRun, btnCancel, new ToolStripSeparator(), btnCopy });
        btnRun.Click += btnRun_Click; btnCancel.Click += btnCancel_Click; btnCopy.Click += (_, _) => { if (txtSql.TextLength > 0) Clipboard.SetText(txtSql.Text); };
        ((System.ComponentModel.ISupportInitialize)(split)).BeginInit(); split.Panel1.SuspendLayout(); split.Panel2.SuspendLayout(); split.SuspendLayout(); SuspendLayout();
        tool.Dock = DockStyle.Top; split.Dock = DockStyle.Fill; split.Size = new Size(1100, 650); split.Orientation = Orientation.Horizontal; split.SplitterDistance = 240;
        txtSql.Dock = DockStyle.Fill; txtSql.Font = new Font("Consolas", 10F); txtSql.WordWrap = false; tabs.Dock = DockStyle.Fill;
        split.Panel1.Controls.Add(txtSql); split.Panel2.Controls.Add(tabs);
        status.Items.Add(lbl); status.Dock = DockStyle.Bottom;
        ClientSize = new Size(1050, 720); Controls.Add(split); Controls.Add(status); Controls.Add(tool);
        StartPosition = FormStartPosition.CenterParent; Text = "Multi-Result Query Runner"; MinimumSize = new Size(760, 520);
        split.Panel1.ResumeLayout(false); split.Panel2.ResumeLayout(false); ((System.ComponentModel.ISupportInitialize)(split)).EndInit(); split.ResumeLayout(false); ResumeLayout(false); PerformLayout();
    }
}
