/*
 * A dialog where SQL is typed in the top pane, wrapped into a transaction script shown in the
 * read-only bottom preview, copied, or returned with OK so the caller reads GeneratedSql.
 */
using System.Drawing;
using System.Windows.Forms;
using TordeRa.Models;
using TordeRa.Services;
namespace TordeRa.Forms;
public class TransactionConsoleForm : Form
{
    readonly DatabaseKind _kind;
    public string GeneratedSql => txtPreview.Text;
    public TransactionConsoleForm(DatabaseKind kind, string initialSql = "")
    {
        _kind = kind; InitializeComponent(); txtBody.Text = initialSql;
    }
    private void btnWrap_Click(object s, EventArgs e)=>txtPreview.Text=SqlBatchService.BuildTransactionScript(_kind,txtBody.Text);
    /// <summary>
    /// An empty preview is built first, so GeneratedSql holds a script before the dialog returns
    /// OK.
    /// </summary>
    private void btnOpenQuery_Click(object s, EventArgs e){ if(txtPreview.TextLength==0)btnWrap_Click(s,e); DialogResult=DialogResult.OK; Close(); }
    private System.ComponentModel.IContainer components=null;
    private ToolStrip tool=null; private ToolStripButton btnWrap=null, btnCopy=null, btnOpenQuery=null;
    private SplitContainer split=null; private RichTextBox txtBody=null, txtPreview=null; private Label lblTop=null;
    protected override void Dispose(bool d){ if(d&&components!=null)components.Dispose(); base.Dispose(d); }
    private void InitializeComponent(){
        this.components=new System.ComponentModel.Container();
        this.tool=new ToolStrip(); this.btnWrap=new ToolStripButton("Build Transaction"); this.btnCopy=new ToolStripButton("Copy Preview"); this.btnOpenQuery=new ToolStripButton("Open in Query Editor");
        this.split=new SplitContainer(); this.txtBody=new RichTextBox(); this.txtPreview=new RichTextBox(); this.lblTop=new Label();
        this.tool.Items.AddRange(new ToolStripItem[]{this.btnWrap,this.btnCopy,this.btnOpenQuery});
        this.btnWrap.Click+=btnWrap_Click; this.btnCopy.Click+=(_,_)=>{ if(txtPreview.TextLength>0)Clipboard.SetText(txtPreview.Text); }; this.btnOpenQuery.Click+=btnOpenQuery_Click;
        this.split.BeginInit();this.split.Panel1.SuspendLayout();this.split.Panel2.SuspendLayout();this.split.SuspendLayout();SuspendLayout();
        this.lblTop.Dock=DockStyle.Top;this.lblTop.Height=38;this.lblTop.Padding=new Padding(8);this.lblTop.Text="Preview-first: COMMIT/ROLLBACK remain commented until you deliberately choose one.";
        this.tool.Dock=DockStyle.Top; this.split.Dock=DockStyle.Fill; this.split.Size=new Size(1050,570); this.split.Orientation=Orientation.Horizontal;this.split.SplitterDistance=470;
        this.txtBody.Dock=DockStyle.Fill; this.txtPreview.Dock=DockStyle.Fill; this.txtBody.Font=this.txtPreview.Font=new Font("Consolas",10F); this.txtBody.WordWrap=this.txtPreview.WordWrap=false; this.txtPreview.ReadOnly=true;
        this.split.Panel1.Controls.Add(this.txtBody);this.split.Panel2.Controls.Add(this.txtPreview);
        this.ClientSize=new Size(1050,650);Controls.Add(this.split);Controls.Add(this.lblTop);Controls.Add(this.tool);Text="Transaction Console / Script Builder";StartPosition=FormStartPosition.CenterParent;
        this.split.Panel1.ResumeLayout(false);this.split.Panel2.ResumeLayout(false);this.split.EndInit();this.split.ResumeLayout(false);ResumeLayout(false);PerformLayout();
    }
}
