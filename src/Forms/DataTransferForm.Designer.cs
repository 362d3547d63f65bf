namespace TordeRa.Forms;
partial class DataTransferForm
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.ComboBox cboSource = null!;
    private System.Windows.Forms.ComboBox cboTarget = null!;
    private System.Windows.Forms.ComboBox cboTable = null!;
    private System.Windows.Forms.NumericUpDown numRows = null!;
    private System.Windows.Forms.Button btnLoad = null!;
    private System.Windows.Forms.Button btnBuild = null!;
    private System.Windows.Forms.Button btnCopy = null!;
    private System.Windows.Forms.Button btnSave = null!;
    private System.Windows.Forms.DataGridView grid = null!;
    private System.Windows.Forms.TextBox txtSql = null!;
    private System.Windows.Forms.SplitContainer split = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }
}
