/*
 * Manages saved connection presets in a grid and hands one back to the caller. Each save or delete
 * edits the in-memory list, writes the whole list through ConnectionPresetV13Service.Save and then
 * reloads it from the service. Choosing a preset converts it to a connection, exposes it as
 * SelectedConnection and closes with DialogResult.OK.
 */
using TordeRa.Models;
using TordeRa.Services;
using System.Linq;
using System.Windows.Forms;

namespace TordeRa.Forms;

public partial class ConnectionPresetV13Form : Form
{
    private readonly DatabaseConnectionInfo? current;
    public DatabaseConnectionInfo? SelectedConnection { get; private set; }
    private System.Collections.Generic.List<ConnectionPresetV13> items = new();
    public ConnectionPresetV13Form(DatabaseConnectionInfo? current)
    {
        this.current = current;
        InitializeComponent();
        Reload();
    }
    private void Reload()
    {
        items = ConnectionPresetV13Service.Load();
        // Clearing the data source first makes the grid rebind; it is bound to a copy, so edits to
        // items appear only after the next reload.
        grid.DataSource = null;
        grid.DataSource = items.ToList();
    }
    private void btnSaveCurrent_Click(object s, System.EventArgs e)
    {
        if (current == null) { MessageBox.Show(this, "No active connection."); return; }
        // An empty or whitespace name, including a cancelled prompt, aborts the save.
        var name = Microsoft.VisualBasic.Interaction.InputBox("Preset name:", "Save Connection Preset", current.Name);
        if (string.IsNullOrWhiteSpace(name)) return;
        // The with expression copies the preset and replaces only its name.
        var p = ConnectionPresetV13Service.FromConnection(current, "") with { Name = name };
        // A preset with the same name in any letter case is replaced rather than duplicated.
        items.RemoveAll(x => x.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
        items.Add(p); ConnectionPresetV13Service.Save(items); Reload();
    }
    private void btnUse_Click(object s, System.EventArgs e)
    {
        if (grid.CurrentRow?.DataBoundItem is not ConnectionPresetV13 p) return;
        SelectedConnection = ConnectionPresetV13Service.ToConnection(p); DialogResult = DialogResult.OK; Close();
    }
    private void btnDelete_Click(object s, System.EventArgs e)
    {
        if (grid.CurrentRow?.DataBoundItem is not ConnectionPresetV13 p) return;
        // Removes presets whose name matches the selected one exactly, then saves and reloads.
        items.RemoveAll(x => x.Name == p.Name); ConnectionPresetV13Service.Save(items); Reload();
    }
}
public partial class ConnectionPresetV13Form
{
    private System.ComponentModel.IContainer components;
    private DataGridView grid = null;
    private Button btnSaveCurrent = null;
    private Button btnUse = null;
    private Button btnDelete = null;
    protected override void Dispose(bool d) { if (d && components != null) components.Dispose(); base.Dispose(d); }
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.grid = new DataGridView();
        this.btnSaveCurrent = new Button();
        this.btnUse = new Button();
        this.btnDelete = new Button();
        SuspendLayout();
        var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 44, Padding = new System.Windows.Forms.Padding(6) };
        this.btnSaveCurrent.Text = "Save Current"; this.btnUse.Text = "Use Preset"; this.btnDelete.Text = "Delete";
        foreach (var b in new[] { btnSaveCurrent, btnUse, btnDelete }) b.AutoSize = true;
        this.btnSaveCurrent.Click += this.btnSaveCurrent_Click;
        this.btnUse.Click += this.btnUse_Click;
        this.btnDelete.Click += this.btnDelete_Click;
        top.Controls.AddRange(new Control[] { btnSaveCurrent, btnUse, btnDelete });
        this.grid.Dock = DockStyle.Fill; this.grid.ReadOnly = true; this.grid.AutoGenerateColumns = true; this.grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
        this.Controls.Add(this.grid); this.Controls.Add(top);
        this.Text = "Connection Presets v1.3"; this.StartPosition = FormStartPosition.CenterParent; this.Size = new System.Drawing.Size(1000, 600);
        ResumeLayout(false);
    }
}
