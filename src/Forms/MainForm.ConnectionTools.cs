/*
 * Menu handlers that find a connection through ActiveConnectionV12, show a message and stop when
 * there is none, and otherwise open a modal tool built with the provider for that connection's
 * kind. Two handlers pass SQL from the selected tab's editor to their tool. One runs connection
 * diagnostics and reports the results in a message box.
 */
using System.Data;
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

public partial class MainForm
{
    /// <summary>
    /// This uses the same tree-first and active-connection fallback as ActiveConnectionV11.
    /// </summary>
    private DatabaseConnectionInfo? ActiveConnectionV12() => GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
    private void menuMetadataExplorer_Click(object sender, EventArgs e)
    {
        var c = ActiveConnectionV12(); if (c==null){MessageBox.Show(this,"Open/select a connection first.","Metadata Explorer");return;}
        using var f = new TableMetadataExplorerForm(_providerFactory.Get(c.Kind),c); f.ShowDialog(this);
    }
    private void menuDataSampling_Click(object sender, EventArgs e)
    {
        var c = ActiveConnectionV12(); if (c==null){MessageBox.Show(this,"Open/select a connection first.","Data Sampling");return;}
        using var f = new DataSamplingForm(_providerFactory.Get(c.Kind),c); f.ShowDialog(this);
    }
    private void menuBatchRunner_Click(object sender, EventArgs e)
    {
        var c = ActiveConnectionV12(); if (c==null){MessageBox.Show(this,"Open/select a connection first.","SQL Batch Runner");return;}
        // Selected text wins over the whole editor text; with no editor on the selected tab an
        // empty string is passed.
        var editor = FindEditor(tabWorkspace.SelectedTab); var sql = editor!=null && editor.SelectedText.Length>0 ? editor.SelectedText : editor?.Text ?? string.Empty;
        using var f = new SqlBatchRunnerV12Form(_providerFactory.Get(c.Kind),c,sql); f.ShowDialog(this);
    }
    private void menuBackupVerify_Click(object sender, EventArgs e)
    {
        // This tool needs no connection, so it opens without the check the other handlers make.
        using var f = new BackupVerificationForm(); f.ShowDialog(this);
    }
    private void menuSchemaDocs_Click(object sender, EventArgs e)
    {
        var c = ActiveConnectionV12(); if (c==null){MessageBox.Show(this,"Open/select a connection first.","Schema Documentation");return;}
        using var f = new SchemaDocumentationForm(_providerFactory.Get(c.Kind),c); f.ShowDialog(this);
    }
    private void menuResultCompare_Click(object sender, EventArgs e)
    {
        var c = ActiveConnectionV12(); if (c==null){MessageBox.Show(this,"Open/select a connection first.","Result Compare");return;}
        // "SELECT 1" is used only when there is no editor; an editor with empty text still passes
        // an empty string.
        var editor = FindEditor(tabWorkspace.SelectedTab); var sql = editor!=null && editor.SelectedText.Length>0 ? editor.SelectedText : editor?.Text ?? "SELECT 1";
        using var f = new ResultSetCompareForm(_providerFactory.Get(c.Kind),c,sql); f.ShowDialog(this);
    }
    private async void menuConnectionDiagnosticsV12_Click(object sender, EventArgs e)
    {
        var c = ActiveConnectionV12(); if (c==null){MessageBox.Show(this,"Open/select a connection first.","Connection Diagnostics");return;}
        try
        {
            var items = await ConnectionDiagnosticsV12Service.RunAsync(_providerFactory.Get(c.Kind),c);
            // Each diagnostic becomes one line such as "[OK] Ping: 12 ms".
            var text = string.Join(Environment.NewLine,items.Select(x=>$"[{x.Status}] {x.Name}: {x.Detail}"));
            // The warning icon appears only when some item's status is exactly "ERROR", compared
            // case-sensitively.
            MessageBox.Show(this,text,"Connection Diagnostics v1.2",MessageBoxButtons.OK,items.Any(x=>x.Status=="ERROR")?MessageBoxIcon.Warning:MessageBoxIcon.Information);
        }
        catch(Exception ex){MessageBox.Show(this,ex.Message,"Connection Diagnostics");}
    }
}
