/*
 * Lists the tables of one connection as checked items. The checked ones are exported through
 * BatchExportService into a chosen folder, as CSV or JSON, with a row cap per table. Table loading
 * starts when the form is first shown. Each export run owns a CancellationTokenSource in _cts,
 * which the Cancel button signals. The export handler's finally block restores the buttons and
 * releases that source whatever the outcome.
 */
using System; using System.Linq; using System.Threading; using System.Windows.Forms; using TordeRa.Core; using TordeRa.Models; using TordeRa.Services;
namespace TordeRa.Forms;
public class BatchExportForm : Form {
 private readonly IDatabaseProvider _provider; private readonly DatabaseConnectionInfo _connection; private CancellationTokenSource? _cts;
 /// <summary>
 /// Loading waits for Shown instead of running in the constructor. Any failure, including a
 /// provider error, appears as a message box instead of escaping the async handler.
 /// </summary>
 public BatchExportForm(IDatabaseProvider p, DatabaseConnectionInfo c){InitializeComponent();_provider=p;_connection=c;Text="Batch Export - "+c.Name;Shown+=async(_,__)=>{try{await LoadTablesAsync();}catch(Exception ex){MessageBox.Show(this,ex.Message,"Batch Export");}};}
 /// <summary>
 /// Any object whose Type contains "table" in any letter case is kept, so a type such as "BASE
 /// TABLE" matches too. Every listed table starts checked.
 /// </summary>
 async System.Threading.Tasks.Task LoadTablesAsync(){var objs=await _provider.GetObjectsAsync(_connection);lstTables.Items.Clear();foreach(var o in objs.Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)))lstTables.Items.Add(o.Name,true);lblStatus.Text=$"{lstTables.Items.Count} table(s)";}
 void btnBrowse_Click(object s,EventArgs e){using var d=new FolderBrowserDialog();if(d.ShowDialog(this)==DialogResult.OK)txtFolder.Text=d.SelectedPath;}
 /// <summary>
 /// Exits silently when nothing is checked. The format flag is true only for the second combo
 /// entry, JSON, and the count shown is whatever the service returns. Cancellation shows
 /// "Cancelled" instead of an error. _cts is disposed and set to null, so a Cancel click after the
 /// run does nothing.
 /// </summary>
 async void btnExport_Click(object s,EventArgs e){if(string.IsNullOrWhiteSpace(txtFolder.Text)){MessageBox.Show(this,"Choose an export folder first.");return;}var tables=lstTables.CheckedItems.Cast<object>().Select(x=>x.ToString()!).ToList();if(tables.Count==0)return;try{_cts=new CancellationTokenSource();btnExport.Enabled=false;btnCancel.Enabled=true;lblStatus.Text="Exporting...";int n=await BatchExportService.ExportTablesAsync(_provider,_connection,tables,txtFolder.Text,cboFormat.SelectedIndex==1,(int)numLimit.Value,_cts.Token);lblStatus.Text=$"Exported {n} table(s)";}catch(OperationCanceledException){lblStatus.Text="Cancelled";}catch(Exception ex){MessageBox.Show(this,ex.Message,"Batch Export");}finally{btnExport.Enabled=true;btnCancel.Enabled=false;_cts?.Dispose();_cts=null;}}
 /// <summary>
 /// Cancel only signals the token; with no run in progress _cts is null and the click has no
 /// effect.
 /// </summary>
 void btnCancel_Click(object s,EventArgs e){_cts?.Cancel();} void btnAll_Click(object s,EventArgs e){for(int i=0;i<lstTables.Items.Count;i++)lstTables.SetItemChecked(i,true);} void btnNone_Click(object s,EventArgs e){for(int i=0;i<lstTables.Items.Count;i++)lstTables.SetItemChecked(i,false);} protected override void Dispose(bool disposing){if(disposing&&components!=null)components.Dispose();base.Dispose(disposing);} private System.ComponentModel.IContainer? components=null;
 /// <summary>
 /// These fields are assigned in InitializeComponent, which the constructor calls first; the null!
 /// initializers only satisfy nullable checking until then.
 /// </summary>
 CheckedListBox lstTables=null!; TextBox txtFolder=null!; Button btnBrowse=null!,btnExport=null!,btnCancel=null!,btnAll=null!,btnNone=null!; ComboBox cboFormat=null!; NumericUpDown numLimit=null!; Label lblFolder=null!,lblFormat=null!,lblLimit=null!; StatusStrip status=null!; ToolStripStatusLabel lblStatus=null!;
 /// <summary>
 /// numLimit spans 1 to 1,000,000 rows per table with 10,000 as the default. CSV is preselected,
 /// and Cancel starts disabled until an export begins.
 /// </summary>
 void InitializeComponent(){components=new System.ComponentModel.Container();lstTables=new CheckedListBox();txtFolder=new TextBox();btnBrowse=new Button();btnExport=new Button();btnCancel=new Button();btnAll=new Button();btnNone=new Button();cboFormat=new ComboBox();numLimit=new NumericUpDown();lblFolder=new Label();lblFormat=new Label();lblLimit=new Label();status=new StatusStrip();lblStatus=new ToolStripStatusLabel("Ready");lblFolder.Text="Folder:";lblFolder.Location=new System.Drawing.Point(12,15);txtFolder.Location=new System.Drawing.Point(70,12);txtFolder.Size=new System.Drawing.Size(600,23);btnBrowse.Text="Browse...";btnBrowse.Location=new System.Drawing.Point(680,11);btnBrowse.Click+=btnBrowse_Click;lblFormat.Text="Format:";lblFormat.Location=new System.Drawing.Point(12,49);cboFormat.Location=new System.Drawing.Point(70,45);cboFormat.Items.AddRange(new object[]{"CSV","JSON"});cboFormat.SelectedIndex=0;lblLimit.Text="Rows/table:";lblLimit.Location=new System.Drawing.Point(235,49);numLimit.Location=new System.Drawing.Point(315,45);numLimit.Maximum=1000000;numLimit.Minimum=1;numLimit.Value=10000;btnAll.Text="Check All";btnAll.Location=new System.Drawing.Point(12,80);btnAll.Click+=btnAll_Click;btnNone.Text="Clear";btnNone.Location=new System.Drawing.Point(98,80);btnNone.Click+=btnNone_Click;lstTables.Location=new System.Drawing.Point(12,115);lstTables.Size=new System.Drawing.Size(746,360);lstTables.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right|AnchorStyles.Bottom;btnExport.Text="Export Checked";btnExport.Location=new System.Drawing.Point(12,490);btnExport.Size=new System.Drawing.Size(130,30);btnExport.Anchor=AnchorStyles.Left|AnchorStyles.Bottom;btnExport.Click+=btnExport_Click;btnCancel.Text="Cancel";btnCancel.Location=new System.Drawing.Point(150,490);btnCancel.Size=new System.Drawing.Size(90,30);btnCancel.Anchor=AnchorStyles.Left|AnchorStyles.Bottom;btnCancel.Enabled=false;btnCancel.Click+=btnCancel_Click;status.Items.Add(lblStatus);status.Dock=DockStyle.Bottom;Controls.AddRange(new Control[]{lblFolder,txtFolder,btnBrowse,lblFormat,cboFormat,lblLimit,numLimit,btnAll,btnNone,lstTables,btnExport,btnCancel,status});ClientSize=new System.Drawing.Size(780,560);MinimumSize=new System.Drawing.Size(650,480);StartPosition=FormStartPosition.CenterParent;Name="BatchExportForm";Text="Batch Export";}
}
