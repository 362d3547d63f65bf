/*
 * Runs two SQL texts through the provider on the same connection and compares the two results with
 * ResultSetCompareService. An optional key column guides the comparison. Both editors start with
 * the same seed SQL. Per-row results fill the grid, and summary counts go to the status label.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
namespace TordeRa.Forms;
public class ResultSetCompareForm:Form{readonly IDatabaseProvider _provider;readonly DatabaseConnectionInfo _connection;System.ComponentModel.IContainer? components=null;SplitContainer split=null!;RichTextBox txtLeft=null!,txtRight=null!;TextBox txtKey=null!;Button btnCompare=null!;DataGridView grid=null!;Label lbl=null!;
public ResultSetCompareForm(IDatabaseProvider p,DatabaseConnectionInfo c,string seed){_provider=p;_connection=c;InitializeComponent();txtLeft.Text=seed;txtRight.Text=seed;}
/// <summary>
/// The queries run one after the other, left then right. A blank key is passed as null, otherwise
/// trimmed. Item1 holds the counts and Item2 the grid rows. The finally block re-enables the button
/// even when a query or the compare throws.
/// </summary>
async void btnCompare_Click(object s,EventArgs e){try{btnCompare.Enabled=false;lbl.Text="Running...";var l=await _provider.ExecuteQueryAsync(_connection,txtLeft.Text);var r=await _provider.ExecuteQueryAsync(_connection,txtRight.Text);var res=ResultSetCompareService.Compare(l,r,string.IsNullOrWhiteSpace(txtKey.Text)?null:txtKey.Text.Trim());grid.DataSource=res.Item2;lbl.Text=$"L {res.Item1.LeftRows} | R {res.Item1.RightRows} | Only L {res.Item1.OnlyLeft} | Only R {res.Item1.OnlyRight} | Match {res.Item1.Matching}";}catch(Exception ex){MessageBox.Show(this,ex.Message,"Result Compare");}finally{btnCompare.Enabled=true;}}
protected override void Dispose(bool d){if(d&&components!=null)components.Dispose();base.Dispose(d);}
/// <summary>
/// Controls are added as split, grid, panel, so the top panel and the bottom grid dock first and
/// the split fills what remains.
/// </summary>
void InitializeComponent(){
components=new System.ComponentModel.Container();
split=new SplitContainer{Size=new Size(1100,430),Orientation=Orientation.Vertical,SplitterDistance=480};
txtLeft=new RichTextBox{Dock=DockStyle.Fill,Font=new Font("Consolas",9.5F)};
txtRight=new RichTextBox{Dock=DockStyle.Fill,Font=new Font("Consolas",9.5F)};
split.Panel1.Controls.Add(txtLeft);split.Panel2.Controls.Add(txtRight);
txtKey=new TextBox{Width=180};
btnCompare=new Button{Text="Compare Queries"};
lbl=new Label{Text="Ready",AutoSize=true,Name="lblStatus"};
var p=new FlowLayoutPanel{Dock=DockStyle.Top,Height=40,Padding=new Padding(6)};
p.Controls.AddRange(new Control[]{new Label{Text="Key column:",AutoSize=true,Padding=new Padding(0,7,0,0)},txtKey,btnCompare,lbl});
grid=new DataGridView{Dock=DockStyle.Bottom,Height=260,ReadOnly=true,AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill};
btnCompare.Click+=btnCompare_Click;
Controls.Add(split);Controls.Add(grid);Controls.Add(p);
split.Dock=DockStyle.Fill;
Text="Result-Set Compare";StartPosition=FormStartPosition.CenterParent;Size=new Size(1100,760);
}
}
