/*
 * Runs DataCleanupService.Analyze on the given DataTable, shows the result in a read-only grid,
 * and lets the user copy the grid to the clipboard as tab-separated text.
 */
using System.Data;
using TordeRa.Services;
namespace TordeRa.Forms;
public class DataCleanupForm : Form
{
    private System.ComponentModel.IContainer components = null!;
    private DataGridView grid = null!; private Button btnCopy = null!;
    public DataCleanupForm(DataTable table)
    {
        InitializeComponent();
        grid.DataSource = DataCleanupService.Analyze(table);
    }
    private void btnCopy_Click(object s, EventArgs e)
    {
        var lines = new List<string> { "Column\tIssue\tCount\tSuggested Action" };
        // The grid's placeholder new row is skipped, and Convert.ToString turns null cell values
        // into empty fields.
        foreach (DataGridViewRow r in grid.Rows) if (!r.IsNewRow) lines.Add(string.Join("\t", r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value))));
        Clipboard.SetText(string.Join(Environment.NewLine, lines));
    }
    protected override void Dispose(bool disposing) { if (disposing) components?.Dispose(); base.Dispose(disposing); }
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container(); grid = new DataGridView(); btnCopy = new Button(); var top = new Panel { Dock = DockStyle.Top, Height = 42 };
        btnCopy.Text = "Copy Report"; btnCopy.Location = new Point(8, 8); top.Controls.Add(btnCopy);
        grid.Dock = DockStyle.Fill; grid.ReadOnly = true; grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        Controls.Add(grid); Controls.Add(top); Text = "Data Cleanup Analyzer"; StartPosition = FormStartPosition.CenterParent; ClientSize = new Size(850, 520);
        btnCopy.Click += btnCopy_Click;
    }
}
