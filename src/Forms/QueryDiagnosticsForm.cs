/*
 * Shows a SQL text in an editable box on top and a list of diagnostic findings below, produced by
 * QueryDiagnosticsService.Analyze. The constructor loads the given SQL and analyzes it at once, so
 * findings are visible on open. The Analyze button reruns the service on whatever text is
 * currently in the editor. Copy Findings puts every listed finding on the clipboard, one per line.
 */
using TordeRa.Services;
namespace TordeRa.Forms;
public class QueryDiagnosticsForm:Form{
 System.ComponentModel.IContainer components=null;SplitContainer split=null!;RichTextBox txtSql=null!;ListBox list=null!;ToolStrip tool=null!;ToolStripButton btnAnalyze=null!,btnCopy=null!;
 public QueryDiagnosticsForm(string sql){InitializeComponent();txtSql.Text=sql;Analyze();}
 void btnAnalyze_Click(object s,EventArgs e)=>Analyze();
 /// <summary>
 /// The list is cleared first so repeated runs replace the findings instead of piling up; each
 /// finding is stored as an object and shown through its ToString.
 /// </summary>
 void Analyze(){list.Items.Clear();foreach(var x in QueryDiagnosticsService.Analyze(txtSql.Text))list.Items.Add(x);}
 protected override void Dispose(bool d){if(d&&components!=null)components.Dispose();base.Dispose(d);}
 /// <summary>
 /// The split is added before the toolbar so that, in WinForms docking order, the top-docked
 /// toolbar claims its strip first and the fill-docked splitter takes the rest. Copy joins the
 /// items' ToString values with Environment.NewLine.
 /// </summary>
 void InitializeComponent(){components=new System.ComponentModel.Container();tool=new ToolStrip();btnAnalyze=new ToolStripButton("Analyze");btnCopy=new ToolStripButton("Copy Findings");split=new SplitContainer();txtSql=new RichTextBox();list=new ListBox();tool.Items.AddRange(new ToolStripItem[]{btnAnalyze,btnCopy});btnAnalyze.Click+=btnAnalyze_Click;btnCopy.Click+=(_,_)=>Clipboard.SetText(string.Join(Environment.NewLine,list.Items.Cast<object>()));((System.ComponentModel.ISupportInitialize)split).BeginInit();split.Panel1.SuspendLayout();split.Panel2.SuspendLayout();split.SuspendLayout();SuspendLayout();tool.Dock=DockStyle.Top;split.Dock=DockStyle.Fill;split.Size=new Size(920,600);split.Orientation=Orientation.Horizontal;split.SplitterDistance=300;txtSql.Dock=DockStyle.Fill;txtSql.Font=new Font("Consolas",10F);txtSql.WordWrap=false;list.Dock=DockStyle.Fill;split.Panel1.Controls.Add(txtSql);split.Panel2.Controls.Add(list);ClientSize=new Size(920,640);Controls.Add(split);Controls.Add(tool);Text="Query Diagnostics";StartPosition=FormStartPosition.CenterParent;split.Panel1.ResumeLayout(false);split.Panel2.ResumeLayout(false);((System.ComponentModel.ISupportInitialize)split).EndInit();split.ResumeLayout(false);ResumeLayout(false);PerformLayout();}
}
