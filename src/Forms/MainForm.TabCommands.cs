/*
 * Two tab commands: close every tab except the selected one, and copy the selected editor's SQL.
 */
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
namespace TordeRa.Forms;
public partial class MainForm
{
    /// <summary>
    /// ToList takes a snapshot first, so pages are not removed from TabPages while it is being
    /// enumerated.
    /// </summary>
    private void menuCloseOtherTabs_Click(object sender, EventArgs e) { var keep = tabWorkspace.SelectedTab; if (keep == null) return; foreach (var page in tabWorkspace.TabPages.Cast<TabPage>().Where(x=>x!=keep).ToList()) tabWorkspace.TabPages.Remove(page); SetStatus("Other tabs closed"); }
    private void menuCopyTabSql_Click(object sender, EventArgs e) { var editor = FindEditor(tabWorkspace.SelectedTab); if(editor!=null && editor.Text.Length>0){ Clipboard.SetText(editor.Text); SetStatus("Current query SQL copied"); } }
}
