/*
 * Lists each parameter that SqlParameterService.Detect finds in the given SQL as an editable row.
 * On Create Preview, ApplyLiteralPreview builds ResultSql from the entered values. ResultSql stays
 * empty if the dialog is cancelled.
 */
using TordeRa.Services;
using System.ComponentModel;

namespace TordeRa.Forms;

public class ParameterRunnerForm : Form
{
    private readonly BindingList<Row> _rows;
    private readonly string _sql;
    private IContainer? components;
    public string ResultSql { get; private set; } = string.Empty;
    private DataGridView grid=null!;
    private Button btnOk=null!, btnCancel=null!;
    private Label lbl=null!;
    public ParameterRunnerForm(string sql){
        // The grid and buttons must exist before the constructor binds rows and attaches the click
        // handler below.
        InitializeComponent();
        _sql=sql;
        _rows=new BindingList<Row>(SqlParameterService.Detect(sql).Select(x=>new Row{Key=x}).ToList());
        grid.DataSource=_rows;
        // Keys are matched ignoring case, and ToDictionary requires them to be unique under that
        // comparison.
        btnOk.Click += (_,_)=>ResultSql=SqlParameterService.ApplyLiteralPreview(_sql,_rows.ToDictionary(x=>x.Key,x=>x.Value,StringComparer.OrdinalIgnoreCase));
    }
    protected override void Dispose(bool disposing){
        if(disposing) components?.Dispose();
        base.Dispose(disposing);
    }
    private void InitializeComponent(){
        components=new Container();
        grid=new DataGridView();
        btnOk=new Button();
        btnCancel=new Button();
        lbl=new Label();
        ((ISupportInitialize)grid).BeginInit();
        SuspendLayout();
        lbl.Text="Enter parameter values. Values are used to create a runnable SQL preview.";
        lbl.Dock=DockStyle.Top; lbl.Height=38; lbl.Padding=new Padding(8);
        grid.Dock=DockStyle.Fill;
        grid.AutoGenerateColumns=false;
        grid.AllowUserToAddRows=false;
        grid.RowHeadersVisible=false;
        grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Parameter",HeaderText="Parameter",DataPropertyName="Key",ReadOnly=true,Width=180});
        grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Value",HeaderText="Value",DataPropertyName="Value",AutoSizeMode=DataGridViewAutoSizeColumnMode.Fill});
        var panel=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=45,FlowDirection=FlowDirection.RightToLeft,Padding=new Padding(6)};
        btnOk.Text="Create Preview";
        btnOk.Width=120;
        btnOk.DialogResult=DialogResult.OK;
        btnCancel.Text="Cancel";
        btnCancel.DialogResult=DialogResult.Cancel;
        panel.Controls.AddRange([btnOk,btnCancel]);
        Controls.Add(grid);
        Controls.Add(lbl);
        Controls.Add(panel);
        AcceptButton=btnOk;CancelButton=btnCancel;
        ClientSize=new Size(620,420);
        MinimumSize=new Size(500,300);
        StartPosition=FormStartPosition.CenterParent;
        Text="SQL Parameter Runner";
        ((ISupportInitialize)grid).EndInit();
        ResumeLayout(false);
    }
    private sealed class Row{public string Key{get;set;}=string.Empty;public string Value{get;set;}=string.Empty;}
}
