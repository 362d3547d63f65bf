/*
 * Lists integrity check results in a read-only grid and copies them as tab-separated Check, Status
 * and Details lines through a button docked above the grid.
 */
using TordeRa.Models;

namespace TordeRa.Forms;

public class IntegrityCheckForm : Form
{
    private readonly List<IntegrityCheckResult> _rows;
    private System.ComponentModel.IContainer? components = null;
    private DataGridView grid = null!;
    private Button btnCopy = null!;

    public IntegrityCheckForm(IEnumerable<IntegrityCheckResult> rows)
    {
        InitializeComponent();
        // Materializing once gives the grid a bindable list and makes the copy handler emit
        // exactly the rows shown.
        _rows = rows.ToList();
        grid.DataSource = _rows;
    }

    private void btnCopy_Click(object sender, EventArgs e)
    {
        var text = string.Join(Environment.NewLine,
            _rows.Select(x => $"{x.Check}\t{x.Status}\t{x.Details}"));
        if (text.Length > 0)
            Clipboard.SetText(text);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        grid = new DataGridView();
        btnCopy = new Button();
        SuspendLayout();

        btnCopy.Dock = DockStyle.Top;
        btnCopy.Height = 34;
        btnCopy.Text = "Copy Report";
        btnCopy.Click += btnCopy_Click;

        grid.Dock = DockStyle.Fill;
        grid.ReadOnly = true;
        grid.AllowUserToAddRows = false;
        grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

        Controls.Add(grid);
        Controls.Add(btnCopy);

        Text = "Database Integrity Check";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(860, 520);
        ResumeLayout(false);
    }
}
