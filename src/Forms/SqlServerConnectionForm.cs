/*
 * Builds a SqlClient connection string from the fields with SqlConnectionStringBuilder.
 * ConnectionInfo is filled only when OK passes the server check. The radio buttons decide both
 * which login fields are enabled and whether integrated security is used.
 */
using Microsoft.Data.SqlClient;
using TordeRa.Models;

namespace TordeRa.Forms;

/// <summary>
/// Asks for a SQL Server instance, database and login. The connection is only built here; the
/// caller tests it when it is added.
/// </summary>
public class SqlServerConnectionForm : Form
{
    private System.ComponentModel.IContainer? components = null;
    private TextBox txtServer = null!;
    private TextBox txtDatabase = null!;
    private RadioButton rdoWindows = null!;
    private RadioButton rdoSql = null!;
    private TextBox txtUser = null!;
    private TextBox txtPassword = null!;
    private CheckBox chkTrust = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;

    /// <summary>
    /// Set only when the dialog closes with OK.
    /// </summary>
    public DatabaseConnectionInfo? ConnectionInfo { get; private set; }

    public SqlServerConnectionForm()
    {
        InitializeComponent();
        UpdateLoginFields();
    }

    /// <summary>
    /// Both fields follow rdoSql. The constructor calls this once so the starting state matches the
    /// Windows default.
    /// </summary>
    private void UpdateLoginFields() => txtUser.Enabled = txtPassword.Enabled = rdoSql.Checked;

    private void btnOk_Click(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtServer.Text)) { MessageBox.Show(this, "Enter a server name.", "SQL Server"); return; }
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = txtServer.Text.Trim(),
            IntegratedSecurity = rdoWindows.Checked,
            TrustServerCertificate = chkTrust.Checked
        };
        // An empty database leaves InitialCatalog unset.
        if (txtDatabase.Text.Trim().Length > 0) builder.InitialCatalog = txtDatabase.Text.Trim();
        // Credentials are written only for a SQL login, so a Windows authentication string carries
        // no user or password.
        if (rdoSql.Checked) { builder.UserID = txtUser.Text.Trim(); builder.Password = txtPassword.Text; }
        ConnectionInfo = new DatabaseConnectionInfo
        {
            Name = builder.InitialCatalog.Length > 0 ? $"{builder.InitialCatalog}@{builder.DataSource}" : builder.DataSource,
            Kind = DatabaseKind.SqlServer,
            ConnectionString = builder.ConnectionString
        };
        DialogResult = DialogResult.OK;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        txtServer = new TextBox { Text = "localhost", Width = 260 };
        txtDatabase = new TextBox { Width = 260 };
        rdoWindows = new RadioButton { Text = "Windows authentication", AutoSize = true, Checked = true };
        rdoSql = new RadioButton { Text = "SQL Server login", AutoSize = true };
        txtUser = new TextBox { Width = 260 };
        txtPassword = new TextBox { Width = 260, UseSystemPasswordChar = true };
        chkTrust = new CheckBox { Text = "Trust server certificate", AutoSize = true, Checked = true };
        btnOk = new Button { Text = "Connect" };
        btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        SuspendLayout();

        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(10), AutoSize = true };
        layout.Controls.Add(new Label { Text = "Server:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0); layout.Controls.Add(txtServer, 1, 0);
        layout.Controls.Add(new Label { Text = "Database:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1); layout.Controls.Add(txtDatabase, 1, 1);
        layout.Controls.Add(rdoWindows, 1, 2);
        layout.Controls.Add(rdoSql, 1, 3);
        layout.Controls.Add(new Label { Text = "User:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 4); layout.Controls.Add(txtUser, 1, 4);
        layout.Controls.Add(new Label { Text = "Password:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 5); layout.Controls.Add(txtPassword, 1, 5);
        layout.Controls.Add(chkTrust, 1, 6);
        var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(6) };
        buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });

        rdoWindows.CheckedChanged += (_, _) => UpdateLoginFields();
        rdoSql.CheckedChanged += (_, _) => UpdateLoginFields();
        btnOk.Click += btnOk_Click;

        Controls.Add(layout);
        Controls.Add(buttons);
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        Text = "Connect SQL Server";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(400, 290);
        ResumeLayout(false);
    }
}
