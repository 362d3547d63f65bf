/*
 * Menu handlers on the main form that work out the current connection or selected table from the
 * connection tree, then open modal tool dialogs or write generated SQL into a new query tab. When
 * the form is first shown it starts a two-minute timer that saves a workspace snapshot, and it
 * saves once more while closing. The command palette wraps many of these handlers, and others
 * defined on the form, as named actions, so running one from the palette goes through the same
 * checks as the menu.
 */
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
namespace TordeRa.Forms;
public partial class MainForm
{
    /// <summary>
    /// Returns the selected node's DatabaseTreeItem only when its object type contains "table" in
    /// any letter case, so "Table" passes while "VIEW" gives null. A node whose Tag is not a
    /// DatabaseTreeItem also gives null, which callers turn into a message.
    /// </summary>
    private DatabaseTreeItem? SelectedTable()
    {
        var item = treeConnections.SelectedNode?.Tag as DatabaseTreeItem;
        return item != null && item.Object.Type.Contains("table", StringComparison.OrdinalIgnoreCase) ? item : null;
    }
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // The interval is in milliseconds, so 120_000 is the two minutes named in the status text.
        // A Windows Forms timer raises Tick on the UI thread, so each save runs there.
        _workspaceAutosave = new System.Windows.Forms.Timer { Interval = 120_000 };
        // The timer and the closing path pass false, while the menu command and the palette's Save
        // Workspace entry pass true.
        _workspaceAutosave.Tick += (_, _) => SaveWorkspaceSnapshot(false);
        _workspaceAutosave.Start();
        SetStatus("Ready - workspace autosave every 2 minutes");
    }
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The last snapshot is taken before the timer is torn down, and any exception from it is
        // swallowed so base.OnFormClosing still runs.
        try { SaveWorkspaceSnapshot(false); } catch { }
        // Null-conditional calls, because the timer exists only if OnShown has run.
        _workspaceAutosave?.Stop(); _workspaceAutosave?.Dispose();
        base.OnFormClosing(e);
    }
    private void menuDashboard_Click(object sender, EventArgs e)
    {
        // A connection found from the selected tree node wins, and the stored active connection is
        // the fallback.
        var c = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (c == null) { MessageBox.Show(this, "Open/select a database connection first.", "Dashboard"); return; }
        // The provider is picked by the connection's Kind, and the using declaration disposes the
        // dialog after ShowDialog returns.
        using var frm = new DatabaseDashboardForm(_providerFactory.Get(c.Kind), c); frm.ShowDialog(this);
    }

    private void menuColumnProfiler_Click(object sender, EventArgs e)
    {
        var item = SelectedTable();
        if (item == null) { MessageBox.Show(this, "Select a table in Connection Explorer first.", "Column Profiler"); return; }
        using var frm = new ColumnProfilerForm(_providerFactory.Get(item.Connection.Kind), item.Connection, item.Object.Name); frm.ShowDialog(this);
    }
    private void menuFkImpact_Click(object sender, EventArgs e)
    {
        var item = SelectedTable();
        if (item == null) { MessageBox.Show(this, "Select a table in Connection Explorer first.", "Foreign Key Impact"); return; }
        using var frm = new ForeignKeyImpactForm(_providerFactory.Get(item.Connection.Kind), item.Connection, item.Object.Name); frm.ShowDialog(this);
    }
    private void menuBatchExport_Click(object sender, EventArgs e)
    {
        var c = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (c == null) { MessageBox.Show(this, "Open/select a database connection first.", "Batch Export"); return; }
        using var frm = new BatchExportForm(_providerFactory.Get(c.Kind), c); frm.ShowDialog(this);
    }
    /// <summary>
    /// Because this is async void, every failure is caught by the try block and shown in a message
    /// box rather than escaping the handler.
    /// </summary>
    private async void menuCloneTableScript_Click(object sender, EventArgs e)
    {
        var item = SelectedTable();
        if (item == null) { MessageBox.Show(this, "Select a table first.", "Clone Table Script"); return; }
        try
        {
            var provider = _providerFactory.Get(item.Connection.Kind);
            var meta = await provider.GetTableMetadataAsync(item.Connection, item.Object.Name);
            // The copy's name is the source name plus "_copy", so a table "orders" becomes
            // "orders_copy".
            var clone = item.Object.Name + "_copy";
            // Each column's name, data type, nullability and primary-key flag come from the
            // fetched metadata.
            var sql = TordeRa.Services.SchemaScriptBuilder.CreateTable(provider, clone, meta.Columns.Select(c => (c.Name, c.DataType, c.IsNullable, c.IsPrimaryKey)));
            // Both table names go through the provider's QuoteIdentifier, so the quoting suits the
            // connection kind.
            sql += Environment.NewLine + Environment.NewLine + $"-- Data copy template (review before execution){Environment.NewLine}INSERT INTO {provider.QuoteIdentifier(clone)} SELECT * FROM {provider.QuoteIdentifier(item.Object.Name)};";
            // The script is copied to the clipboard and opened in a tab bound to the table's
            // connection; nothing is executed here.
            Clipboard.SetText(sql); CreateQueryTab(item.Connection, sql); SetStatus("Clone-table script created in a query tab and copied");
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Clone Table Script"); }
    }
    private void menuAutosaveNow_Click(object sender, EventArgs e) => SaveWorkspaceSnapshot(true);
    private void menuCommandPalette_Click(object sender, EventArgs e)
    {
        // Each entry pairs a display name and a description with an action that calls an existing
        // handler with this and EventArgs.Empty.
        var actions = new List<(string Name, string Description, Action Run)> {
            ("New SQL Query","Open a new query tab",()=>menuNewQuery_Click(this,EventArgs.Empty)),
            ("Refresh Connection","Reload selected connection schema",()=>menuRefresh_Click(this,EventArgs.Empty)),
            ("Database Dashboard","Schema and connection metrics",()=>menuDashboard_Click(this,EventArgs.Empty)),
            ("Column Profiler","Profile the selected table",()=>menuColumnProfiler_Click(this,EventArgs.Empty)),
            ("Foreign Key Impact","Show incoming and outgoing FKs",()=>menuFkImpact_Click(this,EventArgs.Empty)),
            ("Batch Export","Export many tables to CSV/JSON",()=>menuBatchExport_Click(this,EventArgs.Empty)),
            ("Schema Sync Planner","Compare two database schemas",()=>menuSchemaSync_Click(this,EventArgs.Empty)),
            ("Data Transfer Script Builder","Build cross-database insert scripts",()=>menuDataTransfer_Click(this,EventArgs.Empty)),
            ("Database Integrity Check","Run safe integrity diagnostics",()=>menuIntegrityCheck_Click(this,EventArgs.Empty)),
            ("Object Finder","Find objects by name/type",()=>menuObjectFinder_Click(this,EventArgs.Empty)),
            ("Save Workspace","Save connections and tabs",()=>SaveWorkspaceSnapshot(true)),
            ("Close Other Tabs","Keep only the current tab",()=>menuCloseOtherTabs_Click(this,EventArgs.Empty))
        };
        // The palette only receives the list; which action runs is left to that form.
        using var frm = new CommandPaletteForm(actions); frm.ShowDialog(this);
    }
}
