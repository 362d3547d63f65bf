/*
 * Lists, in a read-only grid, the foreign-key relationships that ForeignKeyImpactService finds for
 * one table. A scan runs on first display and on each Refresh, and the status label shows progress
 * and then the row count; failures appear in a message box. Copy puts every grid cell on the
 * clipboard.
 */
namespace TordeRa.Forms;

using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

public class ForeignKeyImpactForm : Form
{
    private readonly IDatabaseProvider _provider;
    private readonly DatabaseConnectionInfo _connection;
    private readonly string _table;
    private System.ComponentModel.IContainer components = null;
    private ToolStrip tool = null;
    private ToolStripButton btnRefresh = null, btnCopy = null;
    private DataGridView gridImpact = null;
    private StatusStrip status = null;
    private ToolStripStatusLabel lblStatus = null;

    public ForeignKeyImpactForm(IDatabaseProvider p, DatabaseConnectionInfo c, string table)
    {
        // This must run before the title is set below, because it assigns a generic title that
        // would otherwise replace the table-specific one.
        InitializeComponent();
        _provider = p;
        _connection = c;
        _table = table;
        Text = "FK Impact - " + table;
        // Shown fires once, so the first scan starts only after the window is visible.
        Shown += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            lblStatus.Text = "Scanning foreign keys...";
            var rows = await ForeignKeyImpactService.AnalyzeAsync(_provider, _connection, _table);
            gridImpact.DataSource = rows;
            lblStatus.Text = $"{rows.Count} relationship(s)";
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "FK Impact");
        }
    }

    private async void btnRefresh_Click(object s, EventArgs e) => await LoadAsync();
    private void btnCopy_Click(object s, EventArgs e)
    {
        // GetClipboardContent copies only selected cells, so every cell is selected first and the
        // selection is cleared afterwards.
        gridImpact.SelectAll();
        var data = gridImpact.GetClipboardContent();
        if (data != null) Clipboard.SetDataObject(data);
        gridImpact.ClearSelection();
    }

    protected override void Dispose(bool disposing) { if (disposing && components != null) components.Dispose(); base.Dispose(disposing); }
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        tool = new ToolStrip(); btnRefresh = new ToolStripButton("Refresh"); btnCopy = new ToolStripButton("Copy");
        gridImpact = new DataGridView(); status = new StatusStrip(); lblStatus = new ToolStripStatusLabel("Ready");
        tool.Items.AddRange(new ToolStripItem[] { btnRefresh, btnCopy });
        btnRefresh.Click += btnRefresh_Click; btnCopy.Click += btnCopy_Click;
        gridImpact.Dock = DockStyle.Fill; gridImpact.ReadOnly = true; gridImpact.AllowUserToAddRows = false;
        gridImpact.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        status.Items.Add(lblStatus); Controls.Add(gridImpact); Controls.Add(status); Controls.Add(tool);
        tool.Dock = DockStyle.Top; status.Dock = DockStyle.Bottom; ClientSize = new Size(1000, 560); StartPosition = FormStartPosition.CenterParent;
        Name = "ForeignKeyImpactForm"; Text = "Foreign Key Impact";
    }
}
