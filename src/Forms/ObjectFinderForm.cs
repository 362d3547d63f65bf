/*
 * Searches the connected database for objects by name. Clicking Find, or pressing Enter since it
 * is the accept button, passes the text box contents, the injected provider and the connection to
 * DatabaseObjectFinderService.SearchAsync. The result is bound to a read-only grid whose columns
 * are generated from it.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
using System.ComponentModel;

namespace TordeRa.Forms;

public class ObjectFinderForm : Form
{
    private readonly IDatabaseProvider _provider;
    private readonly DatabaseConnectionInfo _connection;
    private IContainer? components;
    private TextBox txtFind=null!;
    private Button btnFind=null!;
    private DataGridView grid=null!;
    private Label lbl=null!;
    public ObjectFinderForm(IDatabaseProvider p,DatabaseConnectionInfo c){
        _provider=p;
        _connection=c;
        InitializeComponent();
    }
    private async void btnFind_Click(object? s,EventArgs e){
        // Disabling the button stops a second search from starting while one is still awaited; the
        // finally block enables it again even after an error.
        btnFind.Enabled=false;
        try{
            grid.DataSource=await DatabaseObjectFinderService.SearchAsync(_provider,_connection,txtFind.Text);
        }catch(Exception ex){
            // The error is shown here, because an exception escaping an async void handler would
            // be raised on the UI thread.
            MessageBox.Show(this,ex.Message,"Object Finder");
        }finally{
            btnFind.Enabled=true;
        }
    }
    protected override void Dispose(bool disposing){
        if(disposing) components?.Dispose();
        base.Dispose(disposing);
    }
    private void InitializeComponent(){
        components=new Container();
        txtFind=new TextBox();
        btnFind=new Button();
        grid=new DataGridView();
        lbl=new Label();
        SuspendLayout();
        lbl.Text="Search tables, views, functions, triggers...";
        lbl.SetBounds(12,12,420,23);
        txtFind.SetBounds(12,40,500,28);
        btnFind.Text="Find";
        btnFind.SetBounds(520,39,90,30);
        btnFind.Click+=btnFind_Click;
        grid.SetBounds(12,82,760,430);
        grid.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right|AnchorStyles.Bottom;
        grid.AutoGenerateColumns=true;
        grid.ReadOnly=true;
        grid.AllowUserToAddRows=false;
        Controls.AddRange([lbl,txtFind,btnFind,grid]);
        ClientSize=new Size(784,531);
        Text="Database Object Finder";
        StartPosition=FormStartPosition.CenterParent;
        AcceptButton=btnFind;
        ResumeLayout(false);
    }
}
