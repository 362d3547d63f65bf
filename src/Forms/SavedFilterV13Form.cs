/*
 * Shows the saved WHERE filters for one connection and table, and lets the user save, delete or
 * clear them, or pick one to hand back to the caller. Every change goes through SavedFilterService
 * and is followed by Reload, which re-reads the whole store, keeps this pair's entries and rebinds
 * the grid. Selecting a row copies its name and expression into the edit boxes. Apply stores the
 * chosen row in SelectedFilter and closes with OK, so the caller reads it only after that result.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Windows.Forms; using TordeRa.Services;
namespace TordeRa.Forms; public class SavedFilterV13Form : Form {
 private readonly string connection,table; private readonly SavedFilterService svc=new();
 public SavedFilter? SelectedFilter {get;private set;} private List<SavedFilter> items=new();
 private System.ComponentModel.IContainer? components=null; private DataGridView grid=null!; private TextBox txtConnection=null!,txtTable=null!,txtName=null!,txtExpression=null!; private Button btnSave=null!,btnApply=null!,btnDelete=null!,btnClear=null!; private Label lbl=null!;
 /// <summary>
 /// InitializeComponent must run first, because the text boxes and grid are null until it creates
 /// them.
 /// </summary>
 public SavedFilterV13Form(string connection,string table){this.connection=connection;this.table=table;InitializeComponent();txtConnection.Text=connection;txtTable.Text=table;Reload();}
 /// <summary>
 /// Filters are sorted newest first by SavedAt, so a filter that was just saved appears at the top.
 /// </summary>
 private void Reload(){ items=svc.Load().Where(x=>x.Connection==connection&&x.Table==table).OrderByDescending(x=>x.SavedAt).ToList(); grid.DataSource=null; grid.DataSource=items; lbl.Text=$"{items.Count} saved filter(s)"; }
 /// <summary>
 /// Both fields are trimmed and must be non-blank. The saved time is local DateTime.Now.
 /// </summary>
 private void btnSave_Click(object s,EventArgs e){if(string.IsNullOrWhiteSpace(txtName.Text)||string.IsNullOrWhiteSpace(txtExpression.Text)){MessageBox.Show(this,"Enter name and WHERE expression.");return;}svc.Save(new SavedFilter(connection,table,txtName.Text.Trim(),txtExpression.Text.Trim(),DateTime.Now));Reload();}
 /// <summary>
 /// Nothing happens when no row is current.
 /// </summary>
 private void btnApply_Click(object s,EventArgs e){if(grid.CurrentRow?.DataBoundItem is not SavedFilter f)return;SelectedFilter=f;DialogResult=DialogResult.OK;Close();}
 private void btnDelete_Click(object s,EventArgs e){if(grid.CurrentRow?.DataBoundItem is not SavedFilter f)return;svc.Delete(f);Reload();}
 /// <summary>
 /// The clear covers only this connection and table. Declining the prompt leaves everything
 /// unchanged.
 /// </summary>
 private void btnClear_Click(object s,EventArgs e){if(MessageBox.Show(this,"Clear all filters for this table?","Saved Filters",MessageBoxButtons.YesNo)!=DialogResult.Yes)return;svc.Clear(connection,table);Reload();}
 private void grid_SelectionChanged(object s,EventArgs e){if(grid.CurrentRow?.DataBoundItem is not SavedFilter f)return;txtName.Text=f.Name;txtExpression.Text=f.Expression;}
 protected override void Dispose(bool d){if(d&&components!=null)components.Dispose();base.Dispose(d);}
 private void InitializeComponent(){components=new System.ComponentModel.Container(); grid=new DataGridView();txtConnection=new TextBox();txtTable=new TextBox();txtName=new TextBox();txtExpression=new TextBox();btnSave=new Button();btnApply=new Button();btnDelete=new Button();btnClear=new Button();lbl=new Label();SuspendLayout();
var p=new TableLayoutPanel{Dock=DockStyle.Top,Height=116,ColumnCount=4,RowCount=3,Padding=new Padding(6)};p.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,90));p.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));p.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,90));p.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));txtConnection.ReadOnly=true;txtTable.ReadOnly=true;txtConnection.Dock=DockStyle.Fill;txtTable.Dock=DockStyle.Fill;txtName.Dock=DockStyle.Fill;txtExpression.Dock=DockStyle.Fill;p.Controls.Add(new Label{Text="Connection",AutoSize=true},0,0);p.Controls.Add(txtConnection,1,0);p.Controls.Add(new Label{Text="Table",AutoSize=true},2,0);p.Controls.Add(txtTable,3,0);p.Controls.Add(new Label{Text="Name",AutoSize=true},0,1);p.Controls.Add(txtName,1,1);p.Controls.Add(new Label{Text="WHERE expr",AutoSize=true},2,1);p.Controls.Add(txtExpression,3,1);var b=new FlowLayoutPanel{Dock=DockStyle.Fill};btnSave.Text="Save / Update";btnApply.Text="Open Filtered Query";btnDelete.Text="Delete";btnClear.Text="Clear Table Filters";foreach(var btn in new[]{btnSave,btnApply,btnDelete,btnClear})btn.AutoSize=true;btnSave.Click+=btnSave_Click;btnApply.Click+=btnApply_Click;btnDelete.Click+=btnDelete_Click;btnClear.Click+=btnClear_Click;b.Controls.AddRange(new Control[]{btnSave,btnApply,btnDelete,btnClear,lbl});p.SetColumnSpan(b,4);p.Controls.Add(b,0,2);grid.Dock=DockStyle.Fill;grid.ReadOnly=true;grid.AutoGenerateColumns=true;grid.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.DisplayedCells;grid.SelectionMode=DataGridViewSelectionMode.FullRowSelect;grid.SelectionChanged+=grid_SelectionChanged;Controls.Add(grid);Controls.Add(p);Text="Saved Filters v1.3";StartPosition=FormStartPosition.CenterParent;Size=new System.Drawing.Size(1000,620);ResumeLayout(false);} }
