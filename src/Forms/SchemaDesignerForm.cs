/*
 * Builds SQL for the given provider from the fields and checkboxes; each script button replaces
 * the script box, and Open Query closes with OK so the caller reads GeneratedSql.
 */
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Services;
namespace TordeRa.Forms;
public partial class SchemaDesignerForm : Form
{
    private readonly IDatabaseProvider _provider;
    public string GeneratedSql => txtScript.Text;
    public SchemaDesignerForm(IDatabaseProvider provider, string? table = null) { _provider = provider; InitializeComponent(); txtTable.Text = table ?? "new_table"; }
    /// <summary>
    /// An empty column name becomes "id", giving a one-column table.
    /// </summary>
    private void btnCreateTable_Click(object? s, EventArgs e) { txtScript.Text = SchemaScriptBuilder.CreateTable(_provider, txtTable.Text, new[] { (txtColumn.Text.Length == 0 ? "id" : txtColumn.Text, txtType.Text, chkNullable.Checked, chkPk.Checked) }); }
    private void btnAddColumn_Click(object? s, EventArgs e) => txtScript.Text = SchemaScriptBuilder.AddColumn(_provider, txtTable.Text, txtColumn.Text, txtType.Text, chkNullable.Checked);
    /// <summary>
    /// Table orders and column date give the index name IX_orders_date.
    /// </summary>
    private void btnCreateIndex_Click(object? s, EventArgs e) => txtScript.Text = SchemaScriptBuilder.CreateIndex(_provider, txtTable.Text, "IX_" + txtTable.Text + "_" + txtColumn.Text, new[] { txtColumn.Text }, chkUnique.Checked);
    /// <summary>
    /// Clipboard.SetText rejects empty text, so an empty script is skipped.
    /// </summary>
    private void btnCopy_Click(object? s, EventArgs e) { if (txtScript.TextLength > 0) Clipboard.SetText(txtScript.Text); }
}
