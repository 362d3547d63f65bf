namespace TordeRa.Forms;
public partial class SchemaDesignerForm
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TextBox txtTable = null!, txtColumn = null!, txtType = null!, txtScript = null!;
    private System.Windows.Forms.CheckBox chkNullable = null!, chkPk = null!, chkUnique = null!;
    private System.Windows.Forms.Button btnCreateTable = null!, btnAddColumn = null!, btnCreateIndex = null!, btnCopy = null!, btnOpenQuery = null!;
    private System.Windows.Forms.Label lblTable = null!, lblColumn = null!, lblType = null!;
    protected override void Dispose(bool disposing) { if (disposing) components?.Dispose(); base.Dispose(disposing); }
    private void InitializeComponent()
    {
        txtTable=new(); txtColumn=new(); txtType=new(); txtScript=new(); chkNullable=new(); chkPk=new(); chkUnique=new(); btnCreateTable=new(); btnAddColumn=new(); btnCreateIndex=new(); btnCopy=new(); btnOpenQuery=new(); lblTable=new(); lblColumn=new(); lblType=new(); SuspendLayout();
        lblTable.Text="Table"; lblTable.SetBounds(12,15,80,24); txtTable.SetBounds(95,12,220,27);
        lblColumn.Text="Column"; lblColumn.SetBounds(12,50,80,24); txtColumn.SetBounds(95,47,220,27);
        lblType.Text="Type"; lblType.SetBounds(12,85,80,24); txtType.SetBounds(95,82,220,27); txtType.Text="TEXT";
        chkNullable.Text="Nullable"; chkNullable.SetBounds(335,14,90,24); chkPk.Text="Primary key"; chkPk.SetBounds(335,49,110,24); chkUnique.Text="Unique index"; chkUnique.SetBounds(335,84,110,24);
        btnCreateTable.Text="Create Table Script"; btnCreateTable.SetBounds(470,10,150,30); btnAddColumn.Text="Add Column Script"; btnAddColumn.SetBounds(470,45,150,30); btnCreateIndex.Text="Create Index Script"; btnCreateIndex.SetBounds(470,80,150,30);
        btnCopy.Text="Copy SQL"; btnCopy.SetBounds(630,10,100,30); btnOpenQuery.Text="Open Query"; btnOpenQuery.SetBounds(630,45,100,30); btnOpenQuery.DialogResult=System.Windows.Forms.DialogResult.OK;
        txtScript.Multiline=true; txtScript.ScrollBars=System.Windows.Forms.ScrollBars.Both; txtScript.AcceptsTab=true; txtScript.Font=new("Consolas",10F); txtScript.SetBounds(12,125,820,430); txtScript.Anchor=System.Windows.Forms.AnchorStyles.Top|System.Windows.Forms.AnchorStyles.Left|System.Windows.Forms.AnchorStyles.Right|System.Windows.Forms.AnchorStyles.Bottom;
        Controls.AddRange(new System.Windows.Forms.Control[]{lblTable,txtTable,lblColumn,txtColumn,lblType,txtType,chkNullable,chkPk,chkUnique,btnCreateTable,btnAddColumn,btnCreateIndex,btnCopy,btnOpenQuery,txtScript});
        ClientSize=new(845,570); MinimumSize=new(720,480); StartPosition=System.Windows.Forms.FormStartPosition.CenterParent; Text="Schema Designer / SQL Generator"; btnCreateTable.Click+=btnCreateTable_Click; btnAddColumn.Click+=btnAddColumn_Click; btnCreateIndex.Click+=btnCreateIndex_Click; btnCopy.Click+=btnCopy_Click; ResumeLayout(false); PerformLayout();
    }
}
