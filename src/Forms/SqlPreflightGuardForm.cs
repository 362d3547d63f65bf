/*
 * Passes the editor text to SqlPreflightGuardService.Analyze and shows the report's findings,
 * statement count and blocking flag. The last report is kept in _report for the copy button.
 */
using TordeRa.Services;

namespace TordeRa.Forms;

/// <summary>
/// Checks SQL for common risky patterns before it is run; the text can be edited and checked again.
/// </summary>
public class SqlPreflightGuardForm : Form
{
    private System.ComponentModel.IContainer? components = null;
    private RichTextBox txtSql = null!;
    private DataGridView grid = null!;
    private Button btnAnalyze = null!;
    private Button btnCopy = null!;
    private Label lblSummary = null!;
    private SqlPreflightReport? _report;

    public SqlPreflightGuardForm(string sql)
    {
        InitializeComponent();
        txtSql.Text = sql;
        // Analysing in the constructor means the form opens with a report already shown.
        Analyze();
    }

    private void Analyze()
    {
        // Each run replaces the report, so Copy Report uses the last analysed text, not later
        // edits.
        _report = SqlPreflightGuardService.Analyze(txtSql.Text);
        grid.DataSource = _report.Findings.ToList();
        lblSummary.Text = $"{_report.StatementCount} statement(s) - " + (_report.HasBlockingRisk ? "BLOCKING RISK: review before running" : "no blocking risk");
        // Red marks a blocking risk and green marks none, matching the label text.
        lblSummary.ForeColor = _report.HasBlockingRisk ? Color.Firebrick : Color.DarkGreen;
    }

    private void btnCopy_Click(object? sender, EventArgs e)
    {
        if (_report is null) return;
        // The summary comes first, then one finding per line with tab-separated severity, rule and
        // detail.
        var text = lblSummary.Text + Environment.NewLine + string.Join(Environment.NewLine, _report.Findings.Select(x => $"{x.Severity}\t{x.Rule}\t{x.Detail}"));
        Clipboard.SetText(text);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        txtSql = new RichTextBox { Dock = DockStyle.Fill, Font = new Font("Consolas", 10f), WordWrap = false };
        grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        btnAnalyze = new Button { Text = "Analyze", AutoSize = true };
        btnCopy = new Button { Text = "Copy Report", AutoSize = true };
        lblSummary = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        SuspendLayout();

        var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 260 };
        split.Panel1.Controls.Add(txtSql);
        split.Panel2.Controls.Add(grid);
        var panel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(6) };
        panel.Controls.AddRange(new Control[] { btnAnalyze, btnCopy, lblSummary });
        btnAnalyze.Click += (_, _) => Analyze();
        btnCopy.Click += btnCopy_Click;

        Controls.Add(split);
        Controls.Add(panel);
        Text = "SQL Preflight Guard";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(900, 620);
        ResumeLayout(false);
    }
}
