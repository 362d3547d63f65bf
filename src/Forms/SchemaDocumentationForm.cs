/*
 * Builds Markdown schema documentation for one connection, shows it in a text box, and saves it to
 * a file or copies it. Generate awaits SchemaDocumentationService with the provider and connection
 * passed to the constructor. Save and Copy use whatever text is currently in the box and do
 * nothing while it is empty.
 */
using System; using System.Drawing; using System.IO; using System.Linq; using System.Windows.Forms; using TordeRa.Core; using TordeRa.Models; using TordeRa.Services;
namespace TordeRa.Forms; public class SchemaDocumentationForm:Form{private readonly IDatabaseProvider _provider;private readonly DatabaseConnectionInfo _connection;private System.ComponentModel.IContainer? components=null;private RichTextBox txt=null!;private Button btnGenerate=null!,btnSave=null!,btnCopy=null!;private Label lbl=null!;
public SchemaDocumentationForm(IDatabaseProvider p,DatabaseConnectionInfo c){_provider=p;_connection=c;InitializeComponent();}
/// <summary>
/// The button stays disabled during generation. On error the earlier text is kept, and the label
/// still says "Generating...".
/// </summary>
private async void btnGenerate_Click(object s,EventArgs e){try{btnGenerate.Enabled=false;lbl.Text="Generating...";txt.Text=await SchemaDocumentationService.GenerateMarkdownAsync(_provider,_connection);lbl.Text=$"Generated {txt.Lines.Length} line(s)";}catch(Exception ex){MessageBox.Show(this,ex.Message,"Schema Documentation");}finally{btnGenerate.Enabled=true;}}
/// <summary>
/// The suggested name comes from the connection name, so "db/1" gives "db_1_schema.md".
/// UTF8Encoding(true) writes a byte order mark, and the text is written the same way whichever
/// filter is picked.
/// </summary>
private void btnSave_Click(object s,EventArgs e){if(txt.TextLength==0)return;using var d=new SaveFileDialog{Filter="Markdown (*.md)|*.md|Text (*.txt)|*.txt",FileName=SafeFileName(_connection.Name)+"_schema.md"};if(d.ShowDialog(this)==DialogResult.OK)File.WriteAllText(d.FileName,txt.Text,new System.Text.UTF8Encoding(true));}
/// <summary>
/// Clipboard.SetText rejects an empty string, hence the length check. SafeFileName replaces each character
/// not allowed in file names with an underscore, so "a:b" becomes "a_b".
/// </summary>
private void btnCopy_Click(object s,EventArgs e){if(txt.TextLength>0)Clipboard.SetText(txt.Text);}private static string SafeFileName(string s)=>string.Concat(s.Select(c=>Path.GetInvalidFileNameChars().Contains(c)?'_':c));
protected override void Dispose(bool d){if(d&&components!=null)components.Dispose();base.Dispose(d);}
/// <summary>
/// The text box is added before the button panel, so the panel docks to the top first and the text
/// box fills what is left.
/// </summary>
private void InitializeComponent(){components=new System.ComponentModel.Container();txt=new RichTextBox{Dock=DockStyle.Fill,Font=new Font("Consolas",9.5f),WordWrap=false};btnGenerate=new Button{Text="Generate"};btnSave=new Button{Text="Save Markdown..."};btnCopy=new Button{Text="Copy"};lbl=new Label{Text="Ready",AutoSize=true};var p=new FlowLayoutPanel{Dock=DockStyle.Top,Height=40,Padding=new Padding(6)};p.Controls.AddRange(new Control[]{btnGenerate,btnSave,btnCopy,lbl});btnGenerate.Click+=btnGenerate_Click;btnSave.Click+=btnSave_Click;btnCopy.Click+=btnCopy_Click;Controls.Add(txt);Controls.Add(p);Text="Schema Documentation";StartPosition=FormStartPosition.CenterParent;Size=new Size(1000,720);}}
