/*
 * Turns the fields into a provider connection string through the Npgsql or MySqlConnector builder,
 * so values are quoted by the builder and not by hand. The connect button has no DialogResult of
 * its own, so the dialog closes with OK only after btnOk_Click has checked the host and filled
 * ConnectionInfo.
 */
using MySqlConnector;
using Npgsql;
using TordeRa.Models;

namespace TordeRa.Forms;

/// <summary>
/// Host, port, database and login for a MySQL/MariaDB or PostgreSQL server; the kind given to the
/// constructor picks the connection string format and the default port and user. The caller tests
/// the connection when it is added.
/// </summary>
public class ServerConnectionForm : Form
{
    private readonly DatabaseKind _kind;
    private System.ComponentModel.IContainer? components = null;
    private TextBox txtHost = null!;
    private NumericUpDown numPort = null!;
    private TextBox txtDatabase = null!;
    private TextBox txtUser = null!;
    private TextBox txtPassword = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;

    /// <summary>
    /// Set only when the dialog closes with OK.
    /// </summary>
    public DatabaseConnectionInfo? ConnectionInfo { get; private set; }

    public ServerConnectionForm(DatabaseKind kind)
    {
        _kind = kind;
        InitializeComponent();
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // A blank or whitespace host keeps the dialog open.
        if (string.IsNullOrWhiteSpace(txtHost.Text)) { MessageBox.Show(this, "Enter a host name.", Text); return; }
        var host = txtHost.Text.Trim();
        var database = txtDatabase.Text.Trim();
        string connectionString;
        if (_kind == DatabaseKind.PostgreSql)
        {
            // The user and host are trimmed but the password is not, so spaces inside or around it
            // are kept.
            var pg = new NpgsqlConnectionStringBuilder { Host = host, Port = (int)numPort.Value, Username = txtUser.Text.Trim(), Password = txtPassword.Text };
            // An empty database is left unset, so the key is left out of the string.
            if (database.Length > 0) pg.Database = database;
            connectionString = pg.ConnectionString;
        }
        else
        {
            // MySqlConnectionStringBuilder.Port is a uint; the spinner's range of 1 to 65535 fits
            // either builder.
            var my = new MySqlConnectionStringBuilder { Server = host, Port = (uint)numPort.Value, UserID = txtUser.Text.Trim(), Password = txtPassword.Text };
            if (database.Length > 0) my.Database = database;
            connectionString = my.ConnectionString;
        }
        ConnectionInfo = new DatabaseConnectionInfo
        {
            Name = database.Length > 0 ? $"{database}@{host}" : host,
            Kind = _kind,
            ConnectionString = connectionString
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
        var postgres = _kind == DatabaseKind.PostgreSql;
        components = new System.ComponentModel.Container();
        txtHost = new TextBox { Text = "127.0.0.1", Width = 260 };
        numPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = postgres ? 5432 : 3306, Width = 100 };
        txtDatabase = new TextBox { Width = 260 };
        txtUser = new TextBox { Text = postgres ? "postgres" : "root", Width = 260 };
        txtPassword = new TextBox { Width = 260, UseSystemPasswordChar = true };
        btnOk = new Button { Text = "Connect" };
        btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        SuspendLayout();

        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(10), AutoSize = true };
        layout.Controls.Add(new Label { Text = "Host:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0); layout.Controls.Add(txtHost, 1, 0);
        layout.Controls.Add(new Label { Text = "Port:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1); layout.Controls.Add(numPort, 1, 1);
        layout.Controls.Add(new Label { Text = "Database:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2); layout.Controls.Add(txtDatabase, 1, 2);
        layout.Controls.Add(new Label { Text = "User:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 3); layout.Controls.Add(txtUser, 1, 3);
        layout.Controls.Add(new Label { Text = "Password:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 4); layout.Controls.Add(txtPassword, 1, 4);
        var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(6) };
        buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });

        btnOk.Click += btnOk_Click;

        Controls.Add(layout);
        Controls.Add(buttons);
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        Text = postgres ? "Connect PostgreSQL" : "Connect MySQL / MariaDB";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(400, 230);
        ResumeLayout(false);
    }
}
