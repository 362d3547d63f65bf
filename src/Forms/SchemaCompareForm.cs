/*
 * Compares the schemas of two connections picked from drop-downs, shows the resulting DataTable in
 * a grid and exports it to CSV. The comparison itself is done by
 * SchemaCompareService.CompareAsync. The last successful result is kept in _result, which is the
 * only data Export writes, so exporting does nothing until a compare has succeeded.
 */
using System; using System.Collections.Generic; using System.Data; using System.Drawing; using System.Linq; using System.Windows.Forms; using TordeRa.Core; using TordeRa.Models; using TordeRa.Services;
namespace TordeRa.Forms; public class SchemaCompareForm:Form{private readonly DatabaseProviderFactory _factory;private readonly List<DatabaseConnectionInfo> _connections;private DataTable? _result;private System.ComponentModel.IContainer? components=null;private ComboBox cboLeft=null!,cboRight=null!;private Button btnCompare=null!,btnExport=null!;private DataGridView grid=null!;private Label lblInfo=null!;
/// <summary>
/// Both lists hold the same connection objects. Left defaults to the first and Right to the second
/// only when at least two exist; with a single connection Right stays empty and Compare returns
/// early.
/// </summary>
public SchemaCompareForm(DatabaseProviderFactory factory,IEnumerable<DatabaseConnectionInfo> connections){_factory=factory;_connections=connections.ToList();InitializeComponent();cboLeft.Items.AddRange(_connections.Cast<object>().ToArray());cboRight.Items.AddRange(_connections.Cast<object>().ToArray());if(cboLeft.Items.Count>0)cboLeft.SelectedIndex=0;if(cboRight.Items.Count>1)cboRight.SelectedIndex=1;}
/// <summary>
/// The button is disabled while the async compare runs so compares cannot overlap, and finally
/// re-enables it even on failure. If an exception occurs, the grid and _result keep the previous
/// comparison.
/// </summary>
private async void btnCompare_Click(object s,EventArgs e){if(cboLeft.SelectedItem is not DatabaseConnectionInfo l||cboRight.SelectedItem is not DatabaseConnectionInfo r)return;btnCompare.Enabled=false;lblInfo.Text="Comparing...";try{_result=await SchemaCompareService.CompareAsync(_factory,l,r);grid.DataSource=_result;lblInfo.Text=$"Compared {l.Name} ↔ {r.Name}: {_result.Rows.Count} object row(s).";}catch(Exception ex){MessageBox.Show(this,ex.Message,"Schema compare");}finally{btnCompare.Enabled=true;}}
/// <summary>
/// _result is null until a compare succeeds. The dialog suggests schema_diff.csv as the file name.
/// </summary>
private void btnExport_Click(object s,EventArgs e){if(_result==null)return;using var d=new SaveFileDialog{Filter="CSV (*.csv)|*.csv",FileName="schema_diff.csv"};if(d.ShowDialog(this)==DialogResult.OK)CsvExportService.Export(_result,d.FileName);}
protected override void Dispose(bool disposing){if(disposing&&components!=null)components.Dispose();base.Dispose(disposing);}
/// <summary>
/// The grid is added before the label and top panel, so the docked bars take their edges first and
/// the grid fills the rest.
/// </summary>
private void InitializeComponent(){components=new System.ComponentModel.Container();cboLeft=new ComboBox{Width=260,DropDownStyle=ComboBoxStyle.DropDownList};cboRight=new ComboBox{Width=260,DropDownStyle=ComboBoxStyle.DropDownList};btnCompare=new Button{Text="Compare Schema",AutoSize=true};btnExport=new Button{Text="Export CSV",AutoSize=true};grid=new DataGridView{Dock=DockStyle.Fill,ReadOnly=true,AllowUserToAddRows=false,AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.DisplayedCells};lblInfo=new Label{Dock=DockStyle.Bottom,Height=28,Padding=new Padding(8,6,0,0)};var top=new FlowLayoutPanel{Dock=DockStyle.Top,Height=44,Padding=new Padding(8),WrapContents=false};top.Controls.AddRange(new Control[]{new Label{Text="Left",AutoSize=true,Padding=new Padding(0,7,0,0)},cboLeft,new Label{Text="Right",AutoSize=true,Padding=new Padding(8,7,0,0)},cboRight,btnCompare,btnExport});Controls.Add(grid);Controls.Add(lblInfo);Controls.Add(top);Text="Schema Compare";StartPosition=FormStartPosition.CenterParent;MinimumSize=new Size(900,560);ClientSize=new Size(1100,700);btnCompare.Click+=btnCompare_Click;btnExport.Click+=btnExport_Click;}}
