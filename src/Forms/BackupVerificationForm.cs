/*
 * Lets the user pick or type a path to a database or backup file and checks it with
 * BackupVerificationService.Verify, using the trimmed path. Each field of the returned result is
 * printed in a read-only text box. The form keeps no state beyond its controls, and
 * InitializeComponent wires both click handlers.
 */
using System; using System.Windows.Forms; using TordeRa.Services;
namespace TordeRa.Forms;
public class BackupVerificationForm : Form { TextBox txtPath=new(), txtResult=new(){Multiline=true,ReadOnly=true,ScrollBars=ScrollBars.Vertical}; Button btnBrowse=new(){Text="Browse..."}, btnVerify=new(){Text="Verify"};
 public BackupVerificationForm(){InitializeComponent();}
 /// <summary>
 /// The first filter entry groups the listed database and backup extensions, and the second falls
 /// back to any file.
 /// </summary>
 void btnBrowse_Click(object s,EventArgs e){using var d=new OpenFileDialog{Filter="Database/Backup files|*.zip;*.db;*.sqlite;*.sqlite3;*.mdb;*.accdb;*.bak;*.sql|All files|*.*"};if(d.ShowDialog(this)==DialogResult.OK)txtPath.Text=d.FileName;}
 /// <summary>
 /// Size uses N0, so 1234567 bytes shows as 1,234,567 under a culture with comma group separators.
 /// </summary>
 void btnVerify_Click(object s,EventArgs e){var r=BackupVerificationService.Verify(txtPath.Text.Trim());txtResult.Text=$"Exists: {r.Exists}\r\nReadable/Openable: {r.CanOpen}\r\nSize: {r.SizeBytes:N0} bytes\r\nLast write: {r.LastWriteTime}\r\nExtension: {r.Extension}\r\n\r\n{r.Message}";}
 protected override void Dispose(bool d){if(d&&components!=null)components.Dispose();base.Dispose(d);} private System.ComponentModel.IContainer? components=null;
 void InitializeComponent(){components=new System.ComponentModel.Container(); var p=new TableLayoutPanel{Dock=DockStyle.Top,Height=42,ColumnCount=3,Padding=new Padding(6)}; p.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100)); p.ColumnStyles.Add(new ColumnStyle()); p.ColumnStyles.Add(new ColumnStyle()); txtPath.Dock=DockStyle.Fill; p.Controls.Add(txtPath,0,0);p.Controls.Add(btnBrowse,1,0);p.Controls.Add(btnVerify,2,0); txtResult.Dock=DockStyle.Fill; btnBrowse.Click+=btnBrowse_Click; btnVerify.Click+=btnVerify_Click; Controls.Add(txtResult);Controls.Add(p); Text="Backup Verification"; StartPosition=FormStartPosition.CenterParent; Size=new(760,430);}
}
