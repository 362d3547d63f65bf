namespace TordeRa.Forms;

partial class ImportMappingForm
{
    private System.ComponentModel.IContainer components = null!;
    private ToolStrip tool = null!; private ToolStripButton btnOpen = null!, btnAuto = null!, btnPreview = null!, btnCopy = null!;
    private SplitContainer split = null!; private DataGridView mapGrid = null!, previewGrid = null!;
    private StatusStrip status = null!; private ToolStripStatusLabel lbl = null!;

    protected override void Dispose(bool d) { if (d && components != null) components.Dispose(); base.Dispose(d); }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        tool = new ToolStrip();
        btnOpen = new ToolStripButton("Open CSV/TSV"); btnAuto = new ToolStripButton("Auto Map Names"); btnPreview = new ToolStripButton("Preview Mapping"); btnCopy = new ToolStripButton("Copy Preview TSV");
        split = new SplitContainer(); mapGrid = new DataGridView(); previewGrid = new DataGridView();
        status = new StatusStrip(); lbl = new ToolStripStatusLabel("Open a delimited file to begin");
        tool.Items.AddRange(new ToolStripItem[] { btnOpen, btnAuto, btnPreview, new ToolStripSeparator(), btnCopy });
        btnOpen.Click += btnOpen_Click; btnAuto.Click += btnAuto_Click; btnPreview.Click += btnPreview_Click; btnCopy.Click += btnCopy_Click;
        ((System.ComponentModel.ISupportInitialize)split).BeginInit(); split.Panel1.SuspendLayout(); split.Panel2.SuspendLayout(); split.SuspendLayout(); SuspendLayout();
        tool.Dock = DockStyle.Top; split.Dock = DockStyle.Fill; split.Size = new Size(1080, 590); split.SplitterDistance = 420;
        mapGrid.Dock = DockStyle.Fill; mapGrid.AllowUserToAddRows = false; mapGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        previewGrid.Dock = DockStyle.Fill; previewGrid.ReadOnly = true; previewGrid.AllowUserToAddRows = false; previewGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
        split.Panel1.Controls.Add(mapGrid); split.Panel2.Controls.Add(previewGrid);
        status.Items.Add(lbl); status.Dock = DockStyle.Bottom;
        ClientSize = new Size(1080, 650); Controls.Add(split); Controls.Add(status); Controls.Add(tool);
        Text = "Import Mapping Preview"; StartPosition = FormStartPosition.CenterParent;
        split.Panel1.ResumeLayout(false); split.Panel2.ResumeLayout(false); ((System.ComponentModel.ISupportInitialize)split).EndInit(); split.ResumeLayout(false); ResumeLayout(false); PerformLayout();
    }
}
