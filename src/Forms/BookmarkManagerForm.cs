/*
 * Edits the saved list of SQL bookmarks and hands one back to the caller. The constructor loads
 * the list from SqlBookmarkService into _items. That list is the single copy that Save and Delete
 * change and write back in full before rebinding; the list box only shows snapshots of it. When
 * the dialog closes with OK, SelectedBookmark holds the chosen or ad hoc bookmark.
 */
using System; using System.Collections.Generic; using System.Windows.Forms; using TordeRa.Models; using TordeRa.Services;
namespace TordeRa.Forms;
public class BookmarkManagerForm : Form { private readonly List<SqlBookmark> _items; private readonly SqlBookmarkService _service=new(); public SqlBookmark? SelectedBookmark{get;private set;} public string InitialSql{get;set;}="";
 /// <summary>
 /// With no saved bookmarks and non-empty SQL passed in, the editor is prefilled so the user can
 /// save it under a name at once.
 /// </summary>
 public BookmarkManagerForm(string initialSql=""){InitializeComponent();_items=_service.Load();InitialSql=initialSql;RefreshList();if(_items.Count==0 && initialSql.Length>0){txtName.Text="New bookmark";txtSql.Text=initialSql;}}
 /// <summary>
 /// A List raises no change events, so each refresh binds a new copy: its binding position starts
 /// anew and never points past the end after a delete (Mono throws on that). No bookmark is left
 /// selected, so Save adds a new one until one is picked.
 /// </summary>
 private void RefreshList(){lst.DataSource=null;lst.DataSource=_items.ToList();lst.DisplayMember="Name";lst.ClearSelected();}
 private void lst_SelectedIndexChanged(object s,EventArgs e){if(lst.SelectedItem is SqlBookmark b){txtName.Text=b.Name;txtSql.Text=b.Sql;}}
 /// <summary>
 /// Both fields must be non-blank. With no list selection, a new bookmark is appended. Otherwise
 /// the selected object is edited in place; it is the same instance held in _items, since the bound
 /// copy holds the same references. The name is trimmed but the SQL is stored as typed.
 /// </summary>
 private void btnSave_Click(object s,EventArgs e){if(string.IsNullOrWhiteSpace(txtName.Text)||string.IsNullOrWhiteSpace(txtSql.Text))return;var b=lst.SelectedItem as SqlBookmark;if(b==null){b=new SqlBookmark();_items.Add(b);}b.Name=txtName.Text.Trim();b.Sql=txtSql.Text;b.UpdatedUtc=DateTime.UtcNow;_service.Save(_items);RefreshList();}
 private void btnDelete_Click(object s,EventArgs e){if(lst.SelectedItem is not SqlBookmark b)return;_items.Remove(b);_service.Save(_items);RefreshList();}
 /// <summary>
 /// Without a selection, any SQL text becomes an unsaved bookmark under the typed name. If neither
 /// case applies, the dialog stays open.
 /// </summary>
 private void btnUse_Click(object s,EventArgs e){if(lst.SelectedItem is SqlBookmark b)SelectedBookmark=b;else if(txtSql.TextLength>0)SelectedBookmark=new SqlBookmark{Name=txtName.Text,Sql=txtSql.Text};if(SelectedBookmark!=null){DialogResult=DialogResult.OK;Close();}}
 protected override void Dispose(bool disposing){if(disposing&&components!=null)components.Dispose();base.Dispose(disposing);} private System.ComponentModel.IContainer? components=null; ListBox lst=new(){Dock=DockStyle.Left,Width=260}; TextBox txtName=new(){Dock=DockStyle.Top,PlaceholderText="Bookmark name"}; TextBox txtSql=new(){Dock=DockStyle.Fill,Multiline=true,ScrollBars=ScrollBars.Both,AcceptsTab=true,Font=new System.Drawing.Font("Consolas",10),WordWrap=false}; Button btnSave=new(){Text="Save / Update",AutoSize=true}, btnDelete=new(){Text="Delete",AutoSize=true}, btnUse=new(){Text="Open in Query",AutoSize=true};
 private void InitializeComponent(){components=new System.ComponentModel.Container();var buttons=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=44,Padding=new Padding(8)};buttons.Controls.AddRange(new Control[]{btnSave,btnDelete,btnUse});var right=new Panel{Dock=DockStyle.Fill,Padding=new Padding(8)};right.Controls.Add(txtSql);right.Controls.Add(txtName);right.Controls.Add(buttons);Controls.Add(right);Controls.Add(lst);Text="SQL Bookmarks";StartPosition=FormStartPosition.CenterParent;ClientSize=new System.Drawing.Size(900,620);MinimumSize=new System.Drawing.Size(760,500);lst.SelectedIndexChanged+=lst_SelectedIndexChanged;btnSave.Click+=btnSave_Click;btnDelete.Click+=btnDelete_Click;btnUse.Click+=btnUse_Click;}
}
