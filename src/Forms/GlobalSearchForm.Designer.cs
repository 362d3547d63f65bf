namespace TordeRa.Forms;
partial class GlobalSearchForm
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TextBox txtSearch = null!;
    private System.Windows.Forms.Button btnSearch = null!;
    private System.Windows.Forms.Button btnCancel = null!;
    private System.Windows.Forms.DataGridView gridResults = null!;
    private System.Windows.Forms.Label lblInfo = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        txtSearch = new System.Windows.Forms.TextBox();
        btnSearch = new System.Windows.Forms.Button();
        btnCancel = new System.Windows.Forms.Button();
        gridResults = new System.Windows.Forms.DataGridView();
        lblInfo = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)gridResults).BeginInit();
        SuspendLayout();

        txtSearch.SetBounds(12, 12, 520, 28);
        btnSearch.SetBounds(540, 10, 100, 30);
        btnSearch.Text = "Search";
        btnCancel.SetBounds(648, 10, 100, 30);
        btnCancel.Text = "Cancel";
        lblInfo.SetBounds(760, 14, 260, 24);
        gridResults.SetBounds(12, 50, 1000, 560);
        gridResults.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        gridResults.ReadOnly = true;
        gridResults.AllowUserToAddRows = false;
        gridResults.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;

        Controls.AddRange(new System.Windows.Forms.Control[] { txtSearch, btnSearch, btnCancel, lblInfo, gridResults });
        ClientSize = new System.Drawing.Size(1024, 625);
        MinimumSize = new System.Drawing.Size(760, 480);
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Search Across Database";
        AcceptButton = btnSearch;
        btnSearch.Click += btnSearch_Click;
        btnCancel.Click += btnCancel_Click;

        ((System.ComponentModel.ISupportInitialize)gridResults).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
