/*
 * Modal dialog that only collects a count: the spinner limits it to 1 through 100000, starting at
 * 100, and RowCount reads it back as an int after the dialog closes.
 */
namespace TordeRa.Forms;

/// <summary>
/// Asks how many sample rows to generate; the caller builds them from the open table.
/// </summary>
public class DataGeneratorForm : Form
{
    private System.ComponentModel.IContainer? components = null;
    private NumericUpDown numRows = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;

    public int RowCount => (int)numRows.Value;

    public DataGeneratorForm()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        numRows = new NumericUpDown { Minimum = 1, Maximum = 100000, Value = 100, Width = 120 };
        btnOk = new Button { Text = "Generate", DialogResult = DialogResult.OK };
        btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        SuspendLayout();

        var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(10) };
        panel.Controls.AddRange(new Control[] { new Label { Text = "Rows to generate:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, numRows });
        var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(6) };
        buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });

        Controls.Add(panel);
        Controls.Add(buttons);
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        Text = "Sample Data Generator";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(320, 100);
        ResumeLayout(false);
    }
}
