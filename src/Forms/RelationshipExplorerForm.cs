/*
 * Shows relationship rows in a grid with a live text filter. _rows keeps the full set. Each filter
 * change selects from it, and Bind rebinds the grid and updates the count label.
 */
using TordeRa.Models;
using System.ComponentModel;

namespace TordeRa.Forms;

public class RelationshipExplorerForm : Form
{
    private readonly List<RelationshipInfo> _rows;
    private IContainer? components = null;
    private DataGridView grid = null!;
    private TextBox txtFilter = null!;
    private Label lblSummary = null!;

    public RelationshipExplorerForm(IEnumerable<RelationshipInfo> rows)
    {
        InitializeComponent();
        _rows = rows.ToList();
        Bind(_rows);
    }

    private void txtFilter_TextChanged(object? sender, EventArgs e)
    {
        var q = txtFilter.Text.Trim();
        // The fields are joined with spaces, so a query can span two of them: "Orders Cust"
        // matches table Orders with column CustomerId.
        Bind(q.Length == 0 ? _rows : _rows.Where(x =>
            (x.Table + " " + x.Column + " " + x.Name + " " + x.ReferencedTable + " " + x.ReferencedColumn)
            .Contains(q, StringComparison.OrdinalIgnoreCase)).ToList());
    }

    private void Bind(IEnumerable<RelationshipInfo> rows)
    {
        // Materializing once means the grid and the count come from the same list.
        var list = rows.ToList();
        grid.DataSource = list;
        lblSummary.Text = $"Relationships: {list.Count}";
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Docked controls lay out in reverse order of adding, so the filter sits topmost, the summary
    /// below it, and the grid fills the rest.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        grid = new DataGridView();
        txtFilter = new TextBox();
        lblSummary = new Label();
        SuspendLayout();
        txtFilter.Dock = DockStyle.Top;
        txtFilter.PlaceholderText = "Filter table / FK / referenced table...";
        txtFilter.TextChanged += txtFilter_TextChanged;
        lblSummary.Dock = DockStyle.Top;
        lblSummary.Height = 26;
        lblSummary.Padding = new Padding(6, 5, 0, 0);
        grid.Dock = DockStyle.Fill;
        grid.ReadOnly = true;
        grid.AutoGenerateColumns = true;
        grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
        grid.AllowUserToAddRows = false;
        Controls.Add(grid);
        Controls.Add(lblSummary);
        Controls.Add(txtFilter);
        Text = "Relationship Explorer";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(920, 600);
        ResumeLayout(false);
        PerformLayout();
    }
}
