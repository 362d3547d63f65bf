/*
 * Shows the schema of a connection's tables. Once the form is shown, the provider's object list is
 * fetched, and the names of the objects typed "Table" fill the left list in sorted order.
 * Selecting a name fetches that table's metadata and binds its columns, indexes and foreign keys
 * to three read-only grids on tabs, with counts in the status label. Both loads run asynchronously
 * from UI events, and their errors appear in a message box instead of being thrown.
 */
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Forms;

/// <summary>
/// Lists the connection's tables; selecting one shows its columns, indexes and foreign keys.
/// </summary>
public class TableMetadataExplorerForm : Form
{
    private readonly IDatabaseProvider _provider;
    private readonly DatabaseConnectionInfo _connection;
    private System.ComponentModel.IContainer? components = null;
    private ListBox lstTables = null!;
    private DataGridView gridColumns = null!;
    private DataGridView gridIndexes = null!;
    private DataGridView gridForeignKeys = null!;
    private Label lblStatus = null!;

    public TableMetadataExplorerForm(IDatabaseProvider provider, DatabaseConnectionInfo connection)
    {
        _provider = provider;
        _connection = connection;
        InitializeComponent();
        // The list is filled only after the form is visible, so the window appears before the
        // provider call returns.
        Shown += async (_, _) => await LoadTablesAsync();
    }

    private async Task LoadTablesAsync()
    {
        try
        {
            var objects = await _provider.GetObjectsAsync(_connection);
            lstTables.DataSource = objects.Where(x => x.Type.Equals("Table", StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).OrderBy(x => x).ToList();
            lblStatus.Text = $"{lstTables.Items.Count} table(s)";
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Metadata Explorer"); }
    }

    /// <summary>
    /// This is async void because it is an event handler, so every failure must be caught inside
    /// it.
    /// </summary>
    private async void lstTables_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (lstTables.SelectedItem is not string table) return;
        try
        {
            lblStatus.Text = "Loading " + table + "...";
            var meta = await _provider.GetTableMetadataAsync(_connection, table);
            // A quicker click on another table may have finished first; only the selected one is shown.
            if (!Equals(lstTables.SelectedItem, table)) return;
            // Columns are sorted by Ordinal, so the grid shows them in table order whatever order
            // the provider returns.
            gridColumns.DataSource = meta.Columns.OrderBy(x => x.Ordinal).ToList();
            gridIndexes.DataSource = meta.Indexes.ToList();
            gridForeignKeys.DataSource = meta.ForeignKeys.ToList();
            lblStatus.Text = $"{table}: {meta.Columns.Count} column(s), {meta.Indexes.Count} index(es), {meta.ForeignKeys.Count} foreign key(s)";
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Metadata Explorer"); }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private static DataGridView NewGrid() => new() { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

    /// <summary>
    /// The Fill tab control is added before the docked list and label, so it takes only the space
    /// those two leave.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        lstTables = new ListBox { Dock = DockStyle.Left, Width = 260 };
        gridColumns = NewGrid();
        gridIndexes = NewGrid();
        gridForeignKeys = NewGrid();
        lblStatus = new Label { Dock = DockStyle.Bottom, Height = 24, Text = "Loading tables...", Padding = new Padding(6, 4, 0, 0) };
        SuspendLayout();

        var tabs = new TabControl { Dock = DockStyle.Fill };
        var pageColumns = new TabPage("Columns"); pageColumns.Controls.Add(gridColumns);
        var pageIndexes = new TabPage("Indexes"); pageIndexes.Controls.Add(gridIndexes);
        var pageForeignKeys = new TabPage("Foreign Keys"); pageForeignKeys.Controls.Add(gridForeignKeys);
        tabs.TabPages.AddRange(new[] { pageColumns, pageIndexes, pageForeignKeys });
        lstTables.SelectedIndexChanged += lstTables_SelectedIndexChanged;

        Controls.Add(tabs);
        Controls.Add(lstTables);
        Controls.Add(lblStatus);
        Text = "Table Metadata Explorer - " + _connection.Name;
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(1000, 620);
        ResumeLayout(false);
    }
}
