/*
 * Shows a column profile of one table in a read-only grid, computed by ColumnProfilerService over
 * at most 5,000 rows. Profiling runs when the form is first shown and again on Refresh, both
 * through LoadAsync. Copy puts the whole grid on the clipboard.
 */
using System; using System.Threading; using System.Windows.Forms; using TordeRa.Core; using TordeRa.Models; using TordeRa.Services;
namespace TordeRa.Forms;
public class ColumnProfilerForm : Form {
 private readonly IDatabaseProvider _provider; private readonly DatabaseConnectionInfo _connection; private readonly string _table;
 public ColumnProfilerForm(IDatabaseProvider p,DatabaseConnectionInfo c,string table){InitializeComponent();_provider=p;_connection=c;_table=table;Text="Column Profiler - "+table;Shown+=async(_,__)=>await LoadAsync();}
 /// <summary>
 /// Refresh is disabled for the duration so runs do not overlap. It is re-enabled in finally even
 /// after an error, which is shown in a message box and not rethrown.
 /// </summary>
 private async System.Threading.Tasks.Task LoadAsync(){try{btnRefresh.Enabled=false;lblStatus.Text="Profiling up to 5,000 rows...";gridProfile.DataSource=await ColumnProfilerService.ProfileAsync(_provider,_connection,_table,5000);lblStatus.Text="Profile ready";}catch(Exception ex){MessageBox.Show(this,ex.Message,"Column Profiler");}finally{btnRefresh.Enabled=true;}}
 private async void btnRefresh_Click(object s,EventArgs e){await LoadAsync();}
 /// <summary>
 /// GetClipboardContent copies only selected cells, so everything is selected first and the
 /// selection cleared afterwards. A null result leaves the clipboard untouched.
 /// </summary>
 private void btnCopy_Click(object s,EventArgs e){gridProfile.SelectAll();var data=gridProfile.GetClipboardContent();if(data!=null)Clipboard.SetDataObject(data);gridProfile.ClearSelection();}
 protected override void Dispose(bool disposing){if(disposing&&components!=null)components.Dispose();base.Dispose(disposing);} private System.ComponentModel.IContainer? components=null;
 /// <summary>
 /// The fill-docked grid is added before the status strip and toolbar, so both bars take their
 /// edges first and the grid fills the space between them.
 /// </summary>
 private void InitializeComponent(){components=new System.ComponentModel.Container();tool=new ToolStrip();btnRefresh=new ToolStripButton("Refresh");btnCopy=new ToolStripButton("Copy");gridProfile=new DataGridView();status=new StatusStrip();lblStatus=new ToolStripStatusLabel("Ready");tool.Items.AddRange(new ToolStripItem[]{btnRefresh,btnCopy});btnRefresh.Click+=btnRefresh_Click;btnCopy.Click+=btnCopy_Click;gridProfile.Dock=DockStyle.Fill;gridProfile.ReadOnly=true;gridProfile.AllowUserToAddRows=false;gridProfile.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.AllCells;status.Items.Add(lblStatus);Controls.Add(gridProfile);Controls.Add(status);Controls.Add(tool);tool.Dock=DockStyle.Top;status.Dock=DockStyle.Bottom;ClientSize=new System.Drawing.Size(1050,590);MinimumSize=new System.Drawing.Size(760,450);StartPosition=FormStartPosition.CenterParent;Name="ColumnProfilerForm";Text="Column Profiler";}
 ToolStrip tool=null!; ToolStripButton btnRefresh=null!,btnCopy=null!; DataGridView gridProfile=null!; StatusStrip status=null!; ToolStripStatusLabel lblStatus=null!;
}
