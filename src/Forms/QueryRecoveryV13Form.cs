/*
 * Lets the user browse saved query recovery items from QueryRecoveryV13Service, preview their SQL,
 * and delete them, clear them, or pick one. The grid shows a projection of the loaded items, and
 * the rows are matched back to the full items by their Id. Restore stores the chosen item in
 * SelectedItem and closes with DialogResult.OK, so a caller reads SelectedItem only after an OK
 * result. Delete and Clear All change storage through the service and then reload everything from
 * it.
 */
using TordeRa.Services;
namespace TordeRa.Forms;
public class QueryRecoveryV13Form:Form{
 /// <summary>
 /// Stays null unless Restore finds an item matching the current row.
 /// </summary>
 System.ComponentModel.IContainer components;public TordeRa.Services.QueryRecoveryItem? SelectedItem {get;private set;}
 /// <summary>
 /// Backing list for the Id lookups; it is replaced, not edited, on each Reload.
 /// </summary>
 List<TordeRa.Services.QueryRecoveryItem> items=new();DataGridView grid=null!;TextBox txt=null!;Button btnRestore=null!,btnDelete=null!,btnClear=null!;Label lbl=null!;
 public QueryRecoveryV13Form(){InitializeComponent();Reload();}
 /// <summary>
 /// The grid is bound to anonymous rows that do not carry the item itself, so handlers look items
 /// up by the Id cell. Length is the SQL's character count. Unbinding to null first drops the old
 /// binding before the new list is set; two items give "2 recovery item(s)".
 /// </summary>
 void Reload(){items=TordeRa.Services.QueryRecoveryV13Service.Load();grid.DataSource=null;grid.DataSource=items.Select(x=>new{x.Id,x.Title,x.ConnectionName,x.SavedUtc,Length=x.Sql.Length}).ToList();lbl.Text=$"{items.Count} recovery item(s)";}
 /// <summary>
 /// An Id with no match, or a null cell, leaves the preview empty.
 /// </summary>
 void grid_SelectionChanged(object s,EventArgs e){if(grid.CurrentRow==null)return;var id=grid.CurrentRow.Cells["Id"].Value?.ToString();var it=items.FirstOrDefault(i=>i.Id==id);txt.Text=it?.Sql??"";}
 /// <summary>
 /// The form closes only when a match is found; otherwise it stays open and SelectedItem is null.
 /// </summary>
 void btnRestore_Click(object s,EventArgs e){if(grid.CurrentRow==null)return;var id=grid.CurrentRow.Cells["Id"].Value?.ToString();SelectedItem=items.FirstOrDefault(i=>i.Id==id);if(SelectedItem!=null){DialogResult=DialogResult.OK;Close();}}
 /// <summary>
 /// Reload runs even when the Id is null, so the grid always reflects storage after a click.
 /// </summary>
 void btnDelete_Click(object s,EventArgs e){if(grid.CurrentRow==null)return;var id=grid.CurrentRow.Cells["Id"].Value?.ToString();if(id!=null)TordeRa.Services.QueryRecoveryV13Service.Delete(id);Reload();}
 /// <summary>
 /// The preview is cleared explicitly because, with no rows left, the selection handler returns
 /// early on a null CurrentRow.
 /// </summary>
 void btnClear_Click(object s,EventArgs e){if(MessageBox.Show(this,"Clear all recovery items?","Recovery",MessageBoxButtons.YesNo)!=DialogResult.Yes)return;TordeRa.Services.QueryRecoveryV13Service.Clear();Reload();txt.Clear();}
 protected override void Dispose(bool d){if(d&&components!=null)components.Dispose();base.Dispose(d);}
 void InitializeComponent(){components=new System.ComponentModel.Container();grid=new DataGridView();txt=new TextBox();btnRestore=new Button();btnDelete=new Button();btnClear=new Button();lbl=new Label();var split=new SplitContainer{Dock=DockStyle.Fill,Size=new Size(1000,650),Orientation=Orientation.Horizontal,SplitterDistance=260};SuspendLayout();var panel=new FlowLayoutPanel{Dock=DockStyle.Top,Height=42,Padding=new Padding(6)};btnRestore.Text="Restore to Query";btnDelete.Text="Delete";btnClear.Text="Clear All";foreach(var b in new[]{btnRestore,btnDelete,btnClear})b.AutoSize=true;btnRestore.Click+=btnRestore_Click;btnDelete.Click+=btnDelete_Click;btnClear.Click+=btnClear_Click;lbl.AutoSize=true;lbl.Margin=new Padding(16,7,3,3);panel.Controls.AddRange(new Control[]{btnRestore,btnDelete,btnClear,lbl});grid.Dock=DockStyle.Fill;grid.ReadOnly=true;grid.AutoGenerateColumns=true;grid.SelectionMode=DataGridViewSelectionMode.FullRowSelect;grid.SelectionChanged+=grid_SelectionChanged;txt.Dock=DockStyle.Fill;txt.Multiline=true;txt.ReadOnly=true;txt.ScrollBars=ScrollBars.Both;txt.Font=new Font("Consolas",10F);split.Panel1.Controls.Add(grid);split.Panel2.Controls.Add(txt);Controls.Add(split);Controls.Add(panel);Text="Query Recovery Center v1.3";StartPosition=FormStartPosition.CenterParent;Size=new Size(1000,700);ResumeLayout(false);}
}
