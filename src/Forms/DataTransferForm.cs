/*
 * Lets the user pick a source and target connection and a table, loads rows of that table from the
 * source into a grid, and turns the loaded rows into an INSERT script with the target connection's
 * provider. The script can then be copied or saved as a .sql file. Load must run before Build,
 * because Build works only on the DataTable kept from the last successful load.
 */
using System.Data;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

public partial class DataTransferForm : Form
{
    private readonly DatabaseProviderFactory _factory;
    private readonly List<DatabaseConnectionInfo> _connections;
    private DataTable? _data;
    /// <summary>
    /// Each combo box gets its own copy of the list, so each keeps its own binding position and
    /// choosing a source does not move the target. With two or more connections, the target starts
    /// on the second one.
    /// </summary>
    public DataTransferForm(DatabaseProviderFactory factory, IEnumerable<DatabaseConnectionInfo> connections)
    { _factory = factory; _connections = connections.ToList(); InitializeComponent(); cboSource.DataSource = _connections.ToList(); cboTarget.DataSource = _connections.ToList(); if (_connections.Count > 1) cboTarget.SelectedIndex = 1; }
    private async void cboSource_SelectedIndexChanged(object? s, EventArgs e)
    {
        // Only objects whose type contains "table" are listed, sorted by name. On failure the
        // list is emptied, so no table of the previous source stays, and the error is shown.
        if (cboSource.SelectedItem is not DatabaseConnectionInfo c) return; try { var objs = await _factory.Get(c.Kind).GetObjectsAsync(c); cboTable.DataSource = objs.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).OrderBy(x=>x).ToList(); } catch (Exception ex) { cboTable.DataSource = null; MessageBox.Show(this, ex.Message, "Data Transfer"); }
    }
    private async void btnLoad_Click(object? s, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo c || cboTable.SelectedItem is not string table) return;
        // Rows are read from offset 0, up to the count in numRows. A failed load leaves the
        // earlier _data and grid unchanged.
        try { _data = await _factory.Get(c.Kind).GetTableDataAsync(c, table, (int)numRows.Value, 0); grid.DataSource = _data; } catch (Exception ex) { MessageBox.Show(this, ex.Message, "Data Transfer"); }
    }
    private void btnBuild_Click(object? s, EventArgs e)
    {
        // The script uses the target connection's provider, so its SQL follows the target's kind
        // rather than the source's.
        if (_data is null || cboTarget.SelectedItem is not DatabaseConnectionInfo t || cboTable.SelectedItem is not string table) return;
        txtSql.Text = DataTransferScriptService.BuildInsertScript(_factory.Get(t.Kind), table, _data, (int)numRows.Value);
    }
    private void btnCopy_Click(object? s, EventArgs e) { if (!string.IsNullOrWhiteSpace(txtSql.Text)) Clipboard.SetText(txtSql.Text); }
    private void btnSave_Click(object? s, EventArgs e) { using var dialog = new SaveFileDialog { Filter = "SQL (*.sql)|*.sql", FileName = "data_transfer.sql" }; if (dialog.ShowDialog(this) == DialogResult.OK) File.WriteAllText(dialog.FileName, txtSql.Text); }
    /// <summary>
    /// numRows accepts 1 to 10000 and starts at 500.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        cboSource = new ComboBox(); cboTarget = new ComboBox(); cboTable = new ComboBox(); numRows = new NumericUpDown(); btnLoad = new Button(); btnBuild = new Button(); btnCopy = new Button(); btnSave = new Button(); grid = new DataGridView(); txtSql = new TextBox(); split = new SplitContainer();
        var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 72, Padding = new Padding(8), AutoScroll = true };
        Text = "Data Transfer Script Builder"; StartPosition = FormStartPosition.CenterParent; MinimumSize = new Size(950,650); ClientSize = new Size(1160,760);
        top.Controls.Add(new Label { Text = "Source:", AutoSize = true, Padding=new Padding(0,6,0,0) }); cboSource.Width=190; top.Controls.Add(cboSource); top.Controls.Add(new Label{Text="Target:",AutoSize=true,Padding=new Padding(8,6,0,0)}); cboTarget.Width=190; top.Controls.Add(cboTarget); top.Controls.Add(new Label{Text="Table:",AutoSize=true,Padding=new Padding(8,6,0,0)}); cboTable.Width=190; top.Controls.Add(cboTable); numRows.Minimum=1; numRows.Maximum=10000; numRows.Value=500; numRows.Width=80; top.Controls.Add(numRows); btnLoad.Text="Load Preview"; btnBuild.Text="Build INSERT SQL"; btnCopy.Text="Copy SQL"; btnSave.Text="Save SQL"; top.Controls.Add(btnLoad); top.Controls.Add(btnBuild); top.Controls.Add(btnCopy); top.Controls.Add(btnSave);
        split.Dock = DockStyle.Fill; split.Orientation = Orientation.Horizontal; split.SplitterDistance = 360; grid.Dock=DockStyle.Fill; grid.ReadOnly=true; grid.AllowUserToAddRows=false; grid.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.DisplayedCells; txtSql.Dock=DockStyle.Fill; txtSql.Multiline=true; txtSql.ScrollBars=ScrollBars.Both; txtSql.WordWrap=false; txtSql.Font=new Font("Consolas",10F); split.Panel1.Controls.Add(grid); split.Panel2.Controls.Add(txtSql); Controls.Add(split); Controls.Add(top);
        cboSource.SelectedIndexChanged+=cboSource_SelectedIndexChanged; btnLoad.Click+=btnLoad_Click; btnBuild.Click+=btnBuild_Click; btnCopy.Click+=btnCopy_Click; btnSave.Click+=btnSave_Click;
    }
}
