using System.Drawing;
using System.Windows.Forms;

namespace TordeRa.Forms;

public partial class DatabaseDashboardForm
{
    private System.ComponentModel.IContainer components = null;
    private ToolStrip tool = null!;
    private ToolStripButton btnRefresh = null!;
    private ToolStripButton btnCopy = null!;
    private DataGridView gridMetrics = null!;
    private StatusStrip status = null!;
    private ToolStripStatusLabel lblStatus = null!;

    protected override void Dispose(bool disposing) { if (disposing && components != null) components.Dispose(); base.Dispose(disposing); }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        tool = new ToolStrip();
        btnRefresh = new ToolStripButton("Refresh");
        btnCopy = new ToolStripButton("Copy Summary");
        gridMetrics = new DataGridView();
        status = new StatusStrip();
        lblStatus = new ToolStripStatusLabel("Ready");

        tool.Items.AddRange(new ToolStripItem[] { btnRefresh, btnCopy });
        btnRefresh.Click += btnRefresh_Click;
        btnCopy.Click += btnCopy_Click;

        gridMetrics.Dock = DockStyle.Fill;
        gridMetrics.ReadOnly = true;
        gridMetrics.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        gridMetrics.AllowUserToAddRows = false;

        status.Items.Add(lblStatus);
        Controls.Add(gridMetrics);
        Controls.Add(status);
        Controls.Add(tool);
        tool.Dock = DockStyle.Top;
        status.Dock = DockStyle.Bottom;
        ClientSize = new Size(900, 560);
        MinimumSize = new Size(700, 420);
        StartPosition = FormStartPosition.CenterParent;
        Name = "DatabaseDashboardForm";
        Text = "Database Dashboard";
    }
}
