/*
 * Shows index suggestions in a read-only grid, with buttons that close the window or copy every
 * row's SuggestedSql to the clipboard, one statement per line. The constructor must build the
 * controls before it binds the rows and hooks the click handlers, since the fields are null until
 * then.
 */
using System.Linq;
using TordeRa.Models;

namespace TordeRa.Forms;

public class IndexAdvisorForm : Form
{
    private readonly IReadOnlyList<IndexAdvice> _rows;
    private System.ComponentModel.IContainer? components;
    private DataGridView grid = null!;
    private Button btnCopy = null!;
    private Button btnClose = null!;

    /// <summary>
    /// Empty joined text, as with no rows, is not copied because Clipboard.SetText rejects an empty
    /// string.
    /// </summary>
    public IndexAdvisorForm(IReadOnlyList<IndexAdvice> rows) { InitializeComponent(); _rows=rows; grid.DataSource=rows.ToList(); btnClose.Click+=(_,_)=>Close(); btnCopy.Click+=(_,_)=>{var s=string.Join(Environment.NewLine,_rows.Select(x=>x.SuggestedSql)); if(s.Length>0) Clipboard.SetText(s);}; }
    protected override void Dispose(bool d) { if(d) components?.Dispose(); base.Dispose(d);}
    /// <summary>
    /// Right-to-left flow puts Close, added first, at the far right with Copy SQL to its left.
    /// </summary>
    private void InitializeComponent(){components=new System.ComponentModel.Container(); grid=new DataGridView{Dock=DockStyle.Fill,ReadOnly=true,AllowUserToAddRows=false,AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.DisplayedCells}; var panel=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=44,FlowDirection=FlowDirection.RightToLeft}; btnClose=new Button{Text="Close",Width=90}; btnCopy=new Button{Text="Copy SQL",Width=100}; panel.Controls.AddRange(new Control[]{btnClose,btnCopy}); Controls.Add(grid); Controls.Add(panel); ClientSize=new Size(1000,560); MinimumSize=new Size(760,420); StartPosition=FormStartPosition.CenterParent; Text="Index Advisor";}
}
