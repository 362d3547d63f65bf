/*
 * Lists the tables of one connection and shows the relationships DataLineageService.BuildAsync
 * finds for the chosen table. The tables load once the form is first shown, and the analyze
 * handler needs a selected DatabaseObjectInfo, so it does nothing until that load has filled the
 * list.
 */
using TordeRa.Core; using TordeRa.Models; using TordeRa.Services;
namespace TordeRa.Forms;public class DataLineageForm:Form{private readonly IDatabaseProvider p;private readonly DatabaseConnectionInfo c;private System.ComponentModel.IContainer? components;private ComboBox cmb=null!;private Button btnAnalyze=null!;private DataGridView grid=null!;private Label lbl=null!;
public DataLineageForm(IDatabaseProvider p,DatabaseConnectionInfo c){this.p=p;this.c=c;InitializeComponent();Shown+=async(_,__)=>await LoadTables();}
/// <summary>
/// Type is matched case-insensitively, so "table" and "TABLE" both count; the list is sorted by
/// name and displays that property.
/// </summary>
async Task LoadTables(){try{var o=await p.GetObjectsAsync(c);cmb.DataSource=o.Where(x=>x.Type.Equals("Table",StringComparison.OrdinalIgnoreCase)).OrderBy(x=>x.Name).ToList();cmb.DisplayMember="Name";}catch(Exception ex){MessageBox.Show(this,ex.Message);}}
async void btnAnalyze_Click(object?s,EventArgs e){if(cmb.SelectedItem is not DatabaseObjectInfo o)return;try{lbl.Text="Scanning...";var x=await DataLineageService.BuildAsync(p,c,o.Name);grid.DataSource=x;lbl.Text=$"{x.Count} relationship(s)";}catch(Exception ex){MessageBox.Show(this,ex.Message,"Lineage");}}
protected override void Dispose(bool d){if(d&&components!=null)components.Dispose();base.Dispose(d);}
/// <summary>
/// DropDownList stops typed text, so the selection is one of the loaded objects or nothing.
/// </summary>
void InitializeComponent(){components=new System.ComponentModel.Container();cmb=new ComboBox{Width=280,DropDownStyle=ComboBoxStyle.DropDownList};btnAnalyze=new Button{Text="Analyze Lineage",AutoSize=true};btnAnalyze.Click+=btnAnalyze_Click;lbl=new Label{AutoSize=true,Margin=new Padding(14,8,3,3)};SuspendLayout();var panel=new FlowLayoutPanel{Dock=DockStyle.Top,Height=44,Padding=new Padding(6)};panel.Controls.AddRange(new Control[]{cmb,btnAnalyze,lbl});grid=new DataGridView{Dock=DockStyle.Fill,ReadOnly=true,AutoGenerateColumns=true,AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.DisplayedCells};Controls.Add(grid);Controls.Add(panel);Text="Data Lineage / FK Impact v1.3";StartPosition=FormStartPosition.CenterParent;Size=new Size(1050,650);ResumeLayout(false);}}
