/*
 * Lets the user pick tables from a database connection, choose a format, a row limit and a folder,
 * then runs DatabaseExportV14Service.ExportAsync with progress reporting and cancellation. When
 * the form is first shown, the table list is filled with every entry checked, and any failure is
 * shown in a message box. Each export creates a CancellationTokenSource held in _cts. The Cancel
 * button signals it, and the export's finally block disposes and clears it.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
namespace TordeRa.Forms;
public class DatabaseExportV14Form : Form { private readonly IDatabaseProvider _p; private readonly DatabaseConnectionInfo _c; private CheckedListBox lstTables=null!; private ComboBox cboFormat=null!; private NumericUpDown numRows=null!; private TextBox txtFolder=null!, txtLog=null!; private Button btnBrowse=null!, btnAll=null!, btnNone=null!, btnExport=null!, btnCancel=null!; private ProgressBar progress=null!; private CancellationTokenSource? _cts; private System.ComponentModel.IContainer components=null!;
 public DatabaseExportV14Form(IDatabaseProvider p, DatabaseConnectionInfo c){_p=p;_c=c;InitializeComponent();Shown+=async(_,__)=>{try{await LoadTables();}catch(Exception ex){MessageBox.Show(this,ex.Message,"Export");}};}
 /// <summary>
 /// Keeps only objects whose Type contains "table" in any letter case, sorts them by name and adds
 /// each one checked.
 /// </summary>
 private async Task LoadTables(){var objs=await _p.GetObjectsAsync(_c,default); foreach(var t in objs.Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name).OrderBy(x=>x)) lstTables.Items.Add(t,true);}
 private void btnBrowse_Click(object s,EventArgs e){using var d=new FolderBrowserDialog(); if(d.ShowDialog(this)==DialogResult.OK) txtFolder.Text=d.SelectedPath;}
 private void btnAll_Click(object s,EventArgs e){for(int i=0;i<lstTables.Items.Count;i++)lstTables.SetItemChecked(i,true);}
 private void btnNone_Click(object s,EventArgs e){for(int i=0;i<lstTables.Items.Count;i++)lstTables.SetItemChecked(i,false);}
 /// <summary>
 /// Returns silently when no table is checked or the folder is blank. Each progress message is
 /// appended to the log and moves the bar forward by one. The bar is capped at the table count, so
 /// extra reports cannot push it past Maximum.
 /// </summary>
 private async void btnExport_Click(object s,EventArgs e){var tables=lstTables.CheckedItems.Cast<object>().Select(x=>x.ToString()!).ToList(); if(tables.Count==0||string.IsNullOrWhiteSpace(txtFolder.Text))return; _cts=new CancellationTokenSource(); btnExport.Enabled=false;btnCancel.Enabled=true;progress.Maximum=tables.Count;int done=0; var pr=new Progress<string>(x=>{txtLog.AppendText(x+"\r\n");progress.Value=Math.Min(progress.Maximum,++done);});
 // Whether the export finishes, is cancelled or fails, the buttons are reset and the token source
 // is released.
 try{await new DatabaseExportV14Service().ExportAsync(_p,_c,tables,txtFolder.Text,cboFormat.Text,(int)numRows.Value,pr,_cts.Token);txtLog.AppendText("Export complete.\r\n");}catch(OperationCanceledException){txtLog.AppendText("Cancelled.\r\n");}catch(Exception ex){MessageBox.Show(this,ex.Message,"Export");}finally{btnExport.Enabled=true;btnCancel.Enabled=false;_cts?.Dispose();_cts=null;}}
 private void btnCancel_Click(object s,EventArgs e)=>_cts?.Cancel();
 protected override void Dispose(bool d){if(d) components?.Dispose();base.Dispose(d);}
 private void InitializeComponent(){components=new System.ComponentModel.Container();this.Text="Database Export Center v1.7";this.StartPosition=FormStartPosition.CenterParent;this.Size=new Size(900,650);
 var top=new FlowLayoutPanel{Dock=DockStyle.Top,Height=80,Padding=new Padding(8)};txtFolder=new TextBox{Width=420,PlaceholderText="Export folder"};btnBrowse=new Button{Text="Browse..."};cboFormat=new ComboBox{Width=135,DropDownStyle=ComboBoxStyle.DropDownList};cboFormat.Items.AddRange(new object[]{"CSV","TSV","JSON","NDJSON","HTML","METADATA JSON","SQL INSERT","SCHEMA SQL","SQL DATA+SCHEMA","MYSQL SQL DUMP","PACKAGE ZIP"});cboFormat.SelectedIndex=0;numRows=new NumericUpDown{Minimum=1,Maximum=1000000,Value=100000,Width=100};btnAll=new Button{Text="Check All"};btnNone=new Button{Text="Clear"};
 top.Controls.Add(txtFolder);top.Controls.Add(btnBrowse);top.Controls.Add(new Label{Text="Format",AutoSize=true});top.Controls.Add(cboFormat);top.Controls.Add(new Label{Text="Max rows/table",AutoSize=true});top.Controls.Add(numRows);top.Controls.Add(btnAll);top.Controls.Add(btnNone);
 var split=new SplitContainer{Dock=DockStyle.Fill,Size=new Size(880,500),SplitterDistance=330,Panel1MinSize=260,Panel2MinSize=400};lstTables=new CheckedListBox{Dock=DockStyle.Fill,CheckOnClick=true};txtLog=new TextBox{Dock=DockStyle.Fill,Multiline=true,ScrollBars=ScrollBars.Both,ReadOnly=true};
 split.Panel1.Controls.Add(lstTables);split.Panel2.Controls.Add(txtLog);
 var bottom=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=45,Padding=new Padding(8)};btnExport=new Button{Text="Export Selected",AutoSize=true};btnCancel=new Button{Text="Cancel",Enabled=false,AutoSize=true};progress=new ProgressBar{Width=300};bottom.Controls.Add(btnExport);bottom.Controls.Add(btnCancel);bottom.Controls.Add(progress);
 Controls.Add(split);Controls.Add(bottom);Controls.Add(top);
 btnBrowse.Click += btnBrowse_Click;btnAll.Click += btnAll_Click;btnNone.Click += btnNone_Click;btnExport.Click += btnExport_Click;btnCancel.Click += btnCancel_Click;
}}
