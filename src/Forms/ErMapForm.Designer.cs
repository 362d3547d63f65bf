namespace TordeRa.Forms;
partial class ErMapForm
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TextBox txtMap = null!;
    private System.Windows.Forms.Button btnCopy = null!;
    private System.Windows.Forms.Button btnSave = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        txtMap = new System.Windows.Forms.TextBox();
        btnCopy = new System.Windows.Forms.Button();
        btnSave = new System.Windows.Forms.Button();
        SuspendLayout();

        btnCopy.Text = "Copy";
        btnCopy.SetBounds(12, 12, 90, 30);
        btnSave.Text = "Save TXT...";
        btnSave.SetBounds(110, 12, 100, 30);
        btnCopy.Click += (_ , _) => { if (txtMap.TextLength > 0) Clipboard.SetText(txtMap.Text); };
        btnSave.Click += btnSave_Click;

        txtMap.SetBounds(12, 52, 800, 500);
        txtMap.Multiline = true;
        txtMap.ReadOnly = true;
        txtMap.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        txtMap.Font = new System.Drawing.Font("Consolas", 10F);
        txtMap.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;

        Controls.AddRange(new System.Windows.Forms.Control[] { btnCopy, btnSave, txtMap });
        ClientSize = new System.Drawing.Size(824, 565);
        Text = "ER / Relationship Map";
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        ResumeLayout(false);
    }
}
