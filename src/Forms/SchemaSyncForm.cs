/*
 * Lets a user pick source and target connections and compare them with SchemaSyncPlanService,
 * which fills a read-only grid with the resulting items and a text box with their combined missing
 * scripts. The copy and save buttons act on whatever that text box holds.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

public class SchemaSyncForm : Form
{
    private readonly DatabaseProviderFactory _factory;
    private readonly List<DatabaseConnectionInfo> _connections;
    private List<SchemaSyncItem> _items = [];
    private System.ComponentModel.IContainer? components = null;
    private ComboBox cboSource = null!;
    private ComboBox cboTarget = null!;
    private Button btnCompare = null!, btnCopy = null!, btnSave = null!;
    private DataGridView grid = null!;
    private TextBox txtScript = null!;
    private SplitContainer split = null!;

    public SchemaSyncForm(DatabaseProviderFactory factory, IEnumerable<DatabaseConnectionInfo> connections)
    {
        _factory = factory;
        _connections = connections.ToList();
        InitializeComponent();
        // Each combo gets its own list copy so their selections move independently; one shared
        // list would tie them to a single position.
        cboSource.DataSource = _connections.ToList();
        cboTarget.DataSource = _connections.ToList();
        // Defaults the target to the second connection so a new form does not compare a database
        // with itself.
        if (_connections.Count > 1) cboTarget.SelectedIndex = 1;
    }

    private async void btnCompare_Click(object? s, EventArgs e)
    {
        // Returns silently when either box has no selection, as with an empty connection list.
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        UseWaitCursor = true;
        try
        {
            _items = await SchemaSyncPlanService.BuildAsync(_factory, source, target, default);
            grid.DataSource = _items;
            txtScript.Text = SchemaSyncPlanService.CombineMissingScripts(_items);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Schema Sync"); }
        finally { UseWaitCursor = false; }
    }

    /// <summary>
    /// Blank text is skipped because the clipboard rejects an empty string.
    /// </summary>
    private void btnCopy_Click(object? s, EventArgs e) { if (!string.IsNullOrWhiteSpace(txtScript.Text)) Clipboard.SetText(txtScript.Text); }

    private void btnSave_Click(object? s, EventArgs e)
    {
        using var dlg = new SaveFileDialog { Filter = "SQL (*.sql)|*.sql", FileName = "schema_sync.sql" };
        if (dlg.ShowDialog(this) == DialogResult.OK) File.WriteAllText(dlg.FileName, txtScript.Text);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Top is added after split so it docks first and the fill-docked split takes the area below
    /// it.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        cboSource = new ComboBox();
        cboTarget = new ComboBox();
        btnCompare = new Button();
        btnCopy = new Button();
        btnSave = new Button();
        grid = new DataGridView();
        txtScript = new TextBox();
        split = new SplitContainer();
        var top = new FlowLayoutPanel();
        Text = "Schema Sync Planner";
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new Size(900, 620);
        ClientSize = new Size(1100, 720);
        top.Dock = DockStyle.Top; top.Height = 42; top.Padding = new Padding(8);
        top.Controls.Add(new Label { Text = "Source:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
        cboSource.Width = 230; top.Controls.Add(cboSource);
        top.Controls.Add(new Label { Text = "Target:", AutoSize = true, Padding = new Padding(12, 6, 0, 0) });
        cboTarget.Width = 230; top.Controls.Add(cboTarget);
        btnCompare.Text = "Compare"; btnCopy.Text = "Copy Missing Scripts"; btnSave.Text = "Save SQL";
        top.Controls.Add(btnCompare); top.Controls.Add(btnCopy); top.Controls.Add(btnSave);
        split.Dock = DockStyle.Fill; split.Orientation = Orientation.Horizontal; split.SplitterDistance = 340;
        grid.Dock = DockStyle.Fill; grid.ReadOnly = true; grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        txtScript.Dock = DockStyle.Fill; txtScript.Multiline = true; txtScript.ScrollBars = ScrollBars.Both; txtScript.Font = new Font("Consolas", 10); txtScript.WordWrap = false;
        split.Panel1.Controls.Add(grid); split.Panel2.Controls.Add(txtScript);
        Controls.Add(split); Controls.Add(top);
        btnCompare.Click += btnCompare_Click; btnCopy.Click += btnCopy_Click; btnSave.Click += btnSave_Click;
    }
}
