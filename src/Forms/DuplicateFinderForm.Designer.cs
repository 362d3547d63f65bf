namespace TordeRa.Forms;
partial class DuplicateFinderForm
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.CheckedListBox lst = null!;
    private System.Windows.Forms.DataGridView grid = null!;
    private System.Windows.Forms.Button btnFind = null!;
    protected override void Dispose(bool d) { if (d) components?.Dispose(); base.Dispose(d); }
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        lst = new System.Windows.Forms.CheckedListBox { Dock = System.Windows.Forms.DockStyle.Left, Width = 240, CheckOnClick = true };
        grid = new System.Windows.Forms.DataGridView { Dock = System.Windows.Forms.DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill };
        btnFind = new System.Windows.Forms.Button { Text = "Find duplicates", Dock = System.Windows.Forms.DockStyle.Bottom, Height = 42 };
        Controls.Add(grid); Controls.Add(lst); Controls.Add(btnFind);
        ClientSize = new System.Drawing.Size(900, 540);
        MinimumSize = new System.Drawing.Size(700, 420);
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Duplicate Finder";
    }
}
