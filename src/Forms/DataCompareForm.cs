/*
 * Lets the user pick two of the tables passed in and a column name they share, then shows the rows
 * DataDiffService.Compare returns in a read-only grid and can save them to CSV. The selection
 * handler is wired inside InitializeComponent, so when the constructor picks default tables the
 * key list is filled too. Only the last successful compare, kept in _result, is exported.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
using System.Data;
namespace TordeRa.Forms;
public class DataCompareForm:Form{
 /// <summary>
 /// _tables is looked up by the names chosen in the combos; _result stays null until a compare
 /// succeeds, and a compare that throws leaves the previous result in place.
 /// </summary>
 private readonly Dictionary<string,DataTable> _tables;private DataTable? _result;
 private System.ComponentModel.IContainer? components=null;private ComboBox cboLeft=null!;private ComboBox cboRight=null!;private ComboBox cboKey=null!;private Button btnCompare=null!;private Button btnExport=null!;private DataGridView grid=null!;private Label lblInfo=null!;
 /// <summary>
 /// Both lists get the same names in dictionary order. The right list starts on the second name
 /// only when there are at least two, so with one table no key is offered until the user picks a
 /// right table.
 /// </summary>
 public DataCompareForm(Dictionary<string,DataTable> tables){_tables=tables;InitializeComponent();cboLeft.Items.AddRange(tables.Keys.Cast<object>().ToArray());cboRight.Items.AddRange(tables.Keys.Cast<object>().ToArray());if(cboLeft.Items.Count>0)cboLeft.SelectedIndex=0;if(cboRight.Items.Count>1)cboRight.SelectedIndex=1;}
 /// <summary>
 /// Rebuilds the key list on every change to either side, offering each left-table column whose
 /// name also exists in the right table, in left-table column order. If either side is unselected,
 /// the list stays empty.
 /// </summary>
 private void selectionChanged(object?s,EventArgs e){cboKey.Items.Clear();if(cboLeft.SelectedItem is not string l||cboRight.SelectedItem is not string r)return;foreach(DataColumn c in _tables[l].Columns)if(_tables[r].Columns.Contains(c.ColumnName))cboKey.Items.Add(c.ColumnName);if(cboKey.Items.Count>0)cboKey.SelectedIndex=0;}
 private void btnCompare_Click(object?s,EventArgs e){if(cboLeft.SelectedItem is not string l||cboRight.SelectedItem is not string r||cboKey.SelectedItem is not string key)return;try{_result=DataDiffService.Compare(_tables[l],_tables[r],key);grid.DataSource=_result;lblInfo.Text=$"{_result.Rows.Count} difference(s) by key '{key}'.";}catch(Exception ex){MessageBox.Show(this,ex.Message,"Data compare");}}
 private void btnExport_Click(object?s,EventArgs e){if(_result==null)return;using var d=new SaveFileDialog{Filter="CSV (*.csv)|*.csv",FileName="data_diff.csv"};if(d.ShowDialog(this)==DialogResult.OK)CsvExportService.Export(_result,d.FileName);}
 protected override void Dispose(bool disposing){if(disposing&&components!=null)components.Dispose();base.Dispose(disposing);}
 /// <summary>
 /// The grid is added before the docked label and panel so it fills only the space they leave.
 /// </summary>
 private void InitializeComponent(){this.components=new System.ComponentModel.Container();this.cboLeft=new ComboBox();this.cboRight=new ComboBox();this.cboKey=new ComboBox();this.btnCompare=new Button();this.btnExport=new Button();this.grid=new DataGridView();this.lblInfo=new Label();var panel=new FlowLayoutPanel{Dock=DockStyle.Top,Height=42,Padding=new Padding(8),WrapContents=false};cboLeft.Width=220;cboRight.Width=220;cboKey.Width=160;btnCompare.Text="Compare";btnExport.Text="Export CSV";panel.Controls.AddRange(new Control[]{new Label{Text="Left",AutoSize=true,Padding=new Padding(0,7,0,0)},cboLeft,new Label{Text="Right",AutoSize=true,Padding=new Padding(8,7,0,0)},cboRight,new Label{Text="Key",AutoSize=true,Padding=new Padding(8,7,0,0)},cboKey,btnCompare,btnExport});grid.Dock=DockStyle.Fill;grid.ReadOnly=true;grid.AllowUserToAddRows=false;grid.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.DisplayedCells;lblInfo.Dock=DockStyle.Bottom;lblInfo.Height=28;lblInfo.Padding=new Padding(8,6,0,0);Controls.Add(grid);Controls.Add(lblInfo);Controls.Add(panel);Text="Data Compare";StartPosition=FormStartPosition.CenterParent;MinimumSize=new Size(900,560);ClientSize=new Size(1100,700);btnCompare.Click+=btnCompare_Click;btnExport.Click+=btnExport_Click;cboLeft.SelectedIndexChanged+=selectionChanged;cboRight.SelectedIndexChanged+=selectionChanged;}
}
