/*
 * Handlers on the main window that turn the selected row or rows of a table tab into SQL scripts
 * for review, and that open modal tool dialogs for a chosen connection. A table tab keeps its
 * TableTabState in the tab's Tag. The row helpers read that state and fetch the table metadata on
 * first use, so the script builders always receive primary-key information. Finished scripts are
 * opened in a new query tab and also copied to the clipboard, but never run here. The tool
 * handlers take the connection selected in the tree or, failing that, the active connection.
 */
using System.ComponentModel;
using System.Data;

using TordeRa.Core;
using TordeRa.Models;

using System.Windows.Forms;

namespace TordeRa.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// Shows a message and yields null unless the selected tab is a table tab whose grid has a
    /// current row bound to a DataRowView. On success the tab's Metadata is filled in, so callers
    /// can use it as non-null.
    /// </summary>
    private async Task<(TableTabState State, DataRow Row)?> CurrentTableRowAsync()
    {
        if (tabWorkspace.SelectedTab?.Tag is not TableTabState st || st.Grid?.CurrentRow?.DataBoundItem is not DataRowView drv)
        {
            MessageBox.Show(this, "Open a table tab and select a row first.", "Row Safety");
            return null;
        }
        // Metadata is fetched once and cached on the tab state, so later script requests on the
        // same tab skip the provider round trip.
        if (st.Metadata == null) st.Metadata = await _providerFactory.Get(st.Connection.Kind).GetTableMetadataAsync(st.Connection,st.TableName);
        return (st,drv.Row);
    }
    /// <summary>
    /// Builds the primary-key predicate for the current row with the provider's identifier quoting
    /// and copies it with a leading "WHERE " so it can be pasted after a statement.
    /// </summary>
    private async void menuCopyPkWhere_Click(object s,EventArgs e)
    {
        var x=await CurrentTableRowAsync(); if(x==null)return; var (st,row)=x.Value; var p=_providerFactory.Get(st.Connection.Kind);
        var pred=Services.RowSafetyV12Service.BuildPkPredicate(row,st.Metadata,p.QuoteIdentifier); Clipboard.SetText("WHERE "+pred); SetStatus("Primary-key WHERE predicate copied");
    }
    private async void menuCopySafeDeletePk_Click(object s,EventArgs e)
    {
        var x=await CurrentTableRowAsync(); if(x==null)return; var (st,row)=x.Value; var p=_providerFactory.Get(st.Connection.Kind);
        var pred=Services.RowSafetyV12Service.BuildPkPredicate(row,st.Metadata,p.QuoteIdentifier);
        // The DELETE is only placed in a new query tab and on the clipboard, with a header comment
        // asking for review. Nothing is run against the database.
        var sql=$"-- REVIEW BEFORE RUNNING\r\nDELETE FROM {p.QuoteIdentifier(st.TableName)}\r\nWHERE {pred};"; CreateQueryTab(st.Connection,sql); Clipboard.SetText(sql);
    }
    private async void menuCopySafeUpdatePk_Click(object s,EventArgs e)
    {
        var x=await CurrentTableRowAsync(); if(x==null)return; var (st,row)=x.Value; var p=_providerFactory.Get(st.Connection.Kind);
        var pred=Services.RowSafetyV12Service.BuildPkPredicate(row,st.Metadata,p.QuoteIdentifier);
        // The SET clause uses the first non-key column in metadata order, with the row's current
        // value as a literal. For columns Id (key) and Name it becomes the quoted Name = literal
        // of that row's Name. If every column is a key, a placeholder comment stands in its place.
        var editable=st.Metadata.Columns.FirstOrDefault(c=>!c.IsPrimaryKey); var set=editable==null?"/* column = value */":p.QuoteIdentifier(editable.Name)+" = "+Services.RowSafetyV12Service.Literal(row[editable.Name]);
        var sql=$"-- REVIEW SET + WHERE BEFORE RUNNING\r\nUPDATE {p.QuoteIdentifier(st.TableName)}\r\nSET {set}\r\nWHERE {pred};"; CreateQueryTab(st.Connection,sql); Clipboard.SetText(sql);
    }
    /// <summary>
    /// A connection selected in the tree takes priority over the active connection. The result is
    /// null when neither exists.
    /// </summary>
    private DatabaseConnectionInfo? ActiveConnectionV13() => GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
    /// <summary>
    /// Checks only the selected text when some is selected, otherwise the whole editor text. With
    /// no editor in the tab, the dialog gets an empty string.
    /// </summary>
    private void menuSqlPreflightV13_Click(object s,EventArgs e){ var ed=FindEditor(tabWorkspace.SelectedTab); var sql=ed?.SelectedText.Length>0?ed.SelectedText:ed?.Text??""; using var f=new SqlPreflightGuardForm(sql); f.ShowDialog(this); }
    private void menuDataLineageV13_Click(object s,EventArgs e){ var c=ActiveConnectionV13(); if(c==null)MessageBox.Show(this,"Open/select a connection first."); else{using var f=new DataLineageForm(_providerFactory.Get(c.Kind),c);f.ShowDialog(this);} }
    private void menuPackageExportV13_Click(object s,EventArgs e){ var c=ActiveConnectionV13(); if(c==null)MessageBox.Show(this,"Open/select a connection first."); else{using var f=new DatabasePackageExportForm(_providerFactory.Get(c.Kind),c);f.ShowDialog(this);} }
    /// <summary>
    /// The chosen filter's Expression is inserted into the WHERE clause as written. Cancelling the
    /// dialog, or closing it with no filter chosen, opens nothing.
    /// </summary>
    private void menuSavedFilters_Click(object s,EventArgs e){ if(tabWorkspace.SelectedTab?.Tag is not TableTabState st){MessageBox.Show(this,"Open a table tab first.");return;} var c=st.Connection; using var f=new SavedFilterV13Form(c.Name,st.TableName); if(f.ShowDialog(this)!=DialogResult.OK||f.SelectedFilter==null)return; var p=_providerFactory.Get(c.Kind); var sql=$"SELECT * FROM {p.QuoteIdentifier(st.TableName)} WHERE {f.SelectedFilter.Expression};"; CreateQueryTab(c,sql); SetStatus("Opened saved filter: "+f.SelectedFilter.Name); }
    /// <summary>
    /// Shows the chosen preset's name and provider only. It does not connect and does not add the
    /// preset to the open connections.
    /// </summary>
    private void menuConnectionPresetsV13_Click(object s,EventArgs e){ using var f=new ConnectionPresetV13Form(ActiveConnectionV13()); if(f.ShowDialog(this)==DialogResult.OK&&f.SelectedConnection!=null){ var c=f.SelectedConnection; MessageBox.Show(this,$"Preset loaded: {c.Name}\nProvider: {c.Kind}\n\nUse the matching Connect/Open command to open it. The preset stores the connection definition only.","Connection Preset"); } }
    /// <summary>
    /// Restores the query to the open connection whose name matches the saved one, ignoring case.
    /// It falls back to the tree or active connection, and refuses if there is none.
    /// </summary>
    private void menuQueryRecoveryV13_Click(object s,EventArgs e){ using var f=new QueryRecoveryV13Form(); if(f.ShowDialog(this)!=DialogResult.OK||f.SelectedItem==null)return; var c=_connections.FirstOrDefault(x=>x.Name.Equals(f.SelectedItem.ConnectionName,StringComparison.OrdinalIgnoreCase))??ActiveConnectionV13(); if(c==null){MessageBox.Show(this,"Open a connection before restoring this query.");return;} CreateQueryTab(c,f.SelectedItem.Sql); SetStatus("Recovered query: "+f.SelectedItem.Title); }
    /// <summary>
    /// Like CurrentTableRowAsync, but collects many rows. Distinct makes several selected cells in
    /// one row count that row once.
    /// </summary>
    private async Task<(TableTabState State,List<DataRow> Rows)?> CurrentSelectedRowsAsync()
    {
        if(tabWorkspace.SelectedTab?.Tag is not TableTabState st || st.Grid==null){ MessageBox.Show(this,"Open a table tab first."); return null; }
        var rows=st.Grid.SelectedCells.Cast<DataGridViewCell>().Select(x=>(x.OwningRow.DataBoundItem as DataRowView)?.Row).Where(x=>x!=null).Cast<DataRow>().Distinct().ToList();
        // The grid selects cells, not rows, so every row holding a selected cell counts; with no
        // cell selected the row under the cursor is used.
        if(rows.Count==0 && st.Grid.CurrentRow?.DataBoundItem is DataRowView drv) rows.Add(drv.Row);
        // Reached when nothing is selected and the grid has no current row, for example when it is
        // empty.
        if(rows.Count==0){MessageBox.Show(this,"Select one or more rows first.");return null;}
        if(st.Metadata==null)st.Metadata=await _providerFactory.Get(st.Connection.Kind).GetTableMetadataAsync(st.Connection,st.TableName);
        return (st,rows);
    }
    /// <summary>
    /// Builds the DELETE text for all the collected rows through the bulk service, then opens and
    /// copies it like the single-row version.
    /// </summary>
    private async void menuBulkDeleteScript_Click(object s,EventArgs e){ var x=await CurrentSelectedRowsAsync(); if(x==null)return; var (st,rows)=x.Value; var p=_providerFactory.Get(st.Connection.Kind); var sql=Services.BulkRowScriptV13Service.BuildDelete(p,st.TableName,st.Metadata,rows); CreateQueryTab(st.Connection,sql); Clipboard.SetText(sql); }
    /// <summary>
    /// Unlike the single-row UPDATE, which falls back to a placeholder, this refuses when the table
    /// has no non-key column. The first non-key column is passed as the template column.
    /// </summary>
    private async void menuBulkUpdateScript_Click(object s,EventArgs e){ var x=await CurrentSelectedRowsAsync(); if(x==null)return; var (st,rows)=x.Value; var p=_providerFactory.Get(st.Connection.Kind); var col=st.Metadata.Columns.FirstOrDefault(z=>!z.IsPrimaryKey)?.Name; if(col==null){MessageBox.Show(this,"No editable non-PK column found.");return;} var sql=Services.BulkRowScriptV13Service.BuildUpdateTemplate(p,st.TableName,st.Metadata,rows,col); CreateQueryTab(st.Connection,sql); Clipboard.SetText(sql); }
    /// <summary>
    /// Refuses a missing editor or whitespace-only SQL. It saves the tab title (or "Query"), the
    /// tab's connection name (empty when there is none) and the full editor text.
    /// </summary>
    private void menuRecoverySnapshot_Click(object s,EventArgs e){ var ed=FindEditor(tabWorkspace.SelectedTab); if(ed==null||string.IsNullOrWhiteSpace(ed.Text)){MessageBox.Show(this,"Open a query tab with SQL first.");return;} var c=GetTabConnection(tabWorkspace.SelectedTab!); Services.QueryRecoveryV13Service.Save(tabWorkspace.SelectedTab?.Text ?? "Query",c?.Name??"",ed.Text); SetStatus("Query recovery snapshot saved"); }

    /// <summary>
    /// Opens only for a connection whose Kind is Access; any other kind gets the message instead.
    /// </summary>
    private void menuAccessSchema_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection == null || connection.Kind != DatabaseKind.Access)
        {
            MessageBox.Show(this, "Select/open an Access .mdb/.accdb connection first.", "MDB Schema Editor");
            return;
        }

        using var form = new AccessSchemaEditorForm(_providerFactory.Get(connection.Kind), connection);
        form.ShowDialog(this);
    }

    /// <summary>
    /// Passes the whole provider factory and the list of open connections, so the dialog can use
    /// any open database. It needs at least one.
    /// </summary>
    private void menuDatabaseConvert_Click(object? sender, EventArgs e)
    {
        if (_connections.Count == 0)
        {
            MessageBox.Show(this, "Open at least one source database first.");
            return;
        }

        using var form = new DatabaseConversionForm(_providerFactory, _connections);
        form.ShowDialog(this);
    }

    /// <summary>
    /// Opens the export dialog with the provider that matches the chosen connection's kind.
    /// </summary>
    private void menuDatabaseExport_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection == null)
        {
            MessageBox.Show(this, "Open/select a database first.");
            return;
        }

        using var form = new DatabaseExportV14Form(_providerFactory.Get(connection.Kind), connection);
        form.ShowDialog(this);
    }

    /// <summary>
    /// Each migration center handler uses the same empty-list guard and passes the factory and
    /// every open connection. They differ only in the dialog type and the message caption.
    /// </summary>
    private void menuMdbMigrationV18_Click(object sender, EventArgs e)
    {
        if (_connections.Count == 0)
        {
            MessageBox.Show(this, "Open at least one database connection first.", "MDB Migration Center");
            return;
        }

        using var form = new MdbMigrationCenterV18Form(_providerFactory, _connections);
        form.ShowDialog(this);
    }

    private void menuMdbMigrationV19_Click(object sender, EventArgs e)
    {
        if (_connections.Count == 0)
        {
            MessageBox.Show(this, "Open at least one database connection first.", "MDB Migration Center v1.9");
            return;
        }

        using var form = new MdbMigrationCenterV19Form(_providerFactory, _connections);
        form.ShowDialog(this);
    }

    private void menuMdbMigrationV20_Click(object sender, EventArgs e)
    {
        if (_connections.Count == 0)
        {
            MessageBox.Show(this, "Open at least one database connection first.", "MDB Migration Center v2.0");
            return;
        }

        using var form = new MdbMigrationCenterV20Form(_providerFactory, _connections);
        form.ShowDialog(this);
    }

    private void menuMdbMigrationV21_Click(object sender, EventArgs e)
    {
        if (_connections.Count == 0)
        {
            MessageBox.Show(this, "Open at least one database connection first.", "MDB Migration Center v2.1");
            return;
        }

        using var form = new MdbMigrationCenterV21Form(_providerFactory, _connections);
        form.ShowDialog(this);
    }

    /// <summary>
    /// The provider passed in is chosen from the source connection's kind, not fixed to MySQL.
    /// </summary>
    private void menuMySqlDump_Click(object sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection == null)
        {
            MessageBox.Show(this, "Open/select a source database first.", "MySQL SQL Dump");
            return;
        }

        using var form = new MySqlDumpExportForm(_providerFactory.Get(connection.Kind), connection);
        form.ShowDialog(this);
    }

    /// <summary>
    /// Pairs a database object with the connection it belongs to, as one value.
    /// </summary>
    private sealed record DatabaseTreeItem(DatabaseConnectionInfo Connection, DatabaseObjectInfo Object);
    /// <summary>
    /// Per-tab state stored in a table tab's Tag. Connection and TableName are fixed when it is
    /// built, while grid, data and metadata are set later. Metadata stays null until a row-script
    /// handler first loads it.
    /// </summary>
    private sealed class TableTabState
    {
        public TableTabState(DatabaseConnectionInfo c, string table) { Connection = c; TableName = table; }
        public DatabaseConnectionInfo Connection { get; }
        public string TableName { get; }
        public int Page { get; set; }
        public DataGridView? Grid { get; set; }
        public ToolStripLabel? PageLabel { get; set; }
        public DataTable? Data { get; set; }
        public TableMetadata? Metadata { get; set; }
    }
}
