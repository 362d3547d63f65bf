/*
 * Lists the snapshot names that SchemaHistoryService keeps for this connection and passes the
 * selected names back to the service's Load. Capture awaits the service and then rebinds the list.
 * Compare loads two names, orders them by capture time and shows the text the service's Diff
 * returns. The list and the status label are the only state this form keeps between clicks.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

/// <summary>
/// Captures snapshots of the connection's object list and compares two saved snapshots.
/// </summary>
public class SchemaHistoryForm : Form
{
    private readonly IDatabaseProvider _provider;
    private readonly DatabaseConnectionInfo _connection;
    private readonly SchemaHistoryService _service = new();
    private System.ComponentModel.IContainer? components = null;
    private ListBox lstFiles = null!;
    private RichTextBox txtDiff = null!;
    private Button btnCapture = null!;
    private Button btnCompare = null!;
    private Label lblStatus = null!;

    public SchemaHistoryForm(IDatabaseProvider provider, DatabaseConnectionInfo connection)
    {
        _provider = provider;
        _connection = connection;
        InitializeComponent();
        ReloadFiles();
    }

    private void ReloadFiles()
    {
        // Binding selects the first item, so ClearSelected stops it from silently counting as one
        // of the two compare picks.
        lstFiles.DataSource = _service.ListFiles(_connection.Name).ToList();
        lstFiles.ClearSelected();
    }

    private async void btnCapture_Click(object? sender, EventArgs e)
    {
        try
        {
            // The button stays disabled for the whole await, so a second click cannot start an
            // overlapping capture.
            btnCapture.Enabled = false;
            lblStatus.Text = "Capturing...";
            var snapshot = await _service.CaptureAsync(_provider, _connection);
            ReloadFiles();
            // The "g" format is the short date plus the short time.
            lblStatus.Text = $"Captured {snapshot.Objects.Count} object(s) at {snapshot.CapturedAt:g}";
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Schema History"); }
        finally { btnCapture.Enabled = true; }
    }

    /// <summary>
    /// Needs exactly two selected snapshots; the one captured first is the older side of the diff.
    /// </summary>
    private void btnCompare_Click(object? sender, EventArgs e)
    {
        if (lstFiles.SelectedItems.Count != 2) { MessageBox.Show(this, "Select two snapshots to compare.", "Schema History"); return; }
        var snapshots = lstFiles.SelectedItems.Cast<string>().Select(_service.Load).ToList();
        // Load yields null for a file it cannot read, and then no diff is attempted.
        if (snapshots.Any(x => x is null)) { MessageBox.Show(this, "A selected snapshot could not be read.", "Schema History"); return; }
        // The order of selection does not matter: picking the newer snapshot first still puts the
        // older one at index 0.
        var ordered = snapshots.OrderBy(x => x!.CapturedAt).ToList();
        txtDiff.Text = SchemaHistoryService.Diff(ordered[0]!, ordered[1]!);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        lstFiles = new ListBox { Dock = DockStyle.Left, Width = 360, SelectionMode = SelectionMode.MultiExtended, HorizontalScrollbar = true };
        txtDiff = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, Font = new Font("Consolas", 10f), WordWrap = false };
        btnCapture = new Button { Text = "Capture Snapshot", AutoSize = true };
        btnCompare = new Button { Text = "Compare Selected", AutoSize = true };
        lblStatus = new Label { Text = "Select two snapshots and compare them.", AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        SuspendLayout();

        var panel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(6) };
        panel.Controls.AddRange(new Control[] { btnCapture, btnCompare, lblStatus });
        btnCapture.Click += btnCapture_Click;
        btnCompare.Click += btnCompare_Click;

        Controls.Add(txtDiff);
        Controls.Add(lstFiles);
        Controls.Add(panel);
        Text = "Schema History - " + _connection.Name;
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(1000, 620);
        ResumeLayout(false);
    }
}
