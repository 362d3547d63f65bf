using System.Windows.Forms;
namespace TordeRa.Forms;
public partial class DatabasePackageExportForm
{
    private System.ComponentModel.IContainer components;
    private CheckBox chkData=null!;private NumericUpDown numRows=null!;private Button btnExport=null!,btnCancel=null!;private ProgressBar bar=null!;private Label lbl=null!;
    protected override void Dispose(bool d){if(d&&components!=null)components.Dispose();base.Dispose(d);}
    private void InitializeComponent()
    {
        components=new System.ComponentModel.Container();chkData=new CheckBox();numRows=new NumericUpDown();btnExport=new Button();btnCancel=new Button();bar=new ProgressBar();lbl=new Label();SuspendLayout();
        var top=new FlowLayoutPanel{Dock=DockStyle.Top,Height=48,Padding=new Padding(8)};
        chkData.Text="Include table data (JSON)";chkData.Checked=true;chkData.AutoSize=true;numRows.Minimum=1;numRows.Maximum=100000;numRows.Value=5000;numRows.Width=100;
        btnExport.Text="Export ZIP...";btnExport.AutoSize=true;btnExport.Click+=btnExport_Click;btnCancel.Text="Cancel";btnCancel.AutoSize=true;btnCancel.Enabled=false;btnCancel.Click+=btnCancel_Click;
        top.Controls.AddRange(new Control[]{chkData,new Label{Text="Rows/table:",AutoSize=true,Margin=new Padding(12,6,3,3)},numRows,btnExport,btnCancel});
        bar.Dock=DockStyle.Top;bar.Height=24;lbl.Dock=DockStyle.Fill;lbl.Padding=new Padding(10);lbl.Text="Exports schema.sql + manifest.json + optional per-table JSON. Source database is never modified.";
        Controls.Add(lbl);Controls.Add(bar);Controls.Add(top);Text="Database Package Export v1.3";StartPosition=FormStartPosition.CenterParent;Size=new System.Drawing.Size(800,220);ResumeLayout(false);
    }
}
