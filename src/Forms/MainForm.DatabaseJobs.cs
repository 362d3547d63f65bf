/*
 * Menu handlers on the main form that act on a database connection, the selected workspace tab or
 * that tab's grid, and hand the real work to provider and service objects. Most handlers take the
 * connection from the selected tree node, falling back to the active connection, or take the
 * TableTabState kept in the selected tab's Tag. They then show a dialog and either open a new
 * query or data tab or report through the status line. Grid deletes and CSV imports only change
 * the tab's DataTable; SaveTableChangesAsync later sends those pending rows to the provider and
 * reloads the page. Workspace save and restore carry connections and tabs through the workspace
 * service, matching tabs back to connections by kind and name.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Providers;
using TordeRa.Services;
using System.Data;
using System.Text;

namespace TordeRa.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// Async void event handler: AddConnectionAsync runs only when the dialog returns OK and has
    /// produced connection details, and the dialog is disposed when the method ends.
    /// </summary>
    private async void menuConnectMySql_Click(object? sender, EventArgs e)
    {
        using var dlg = new ServerConnectionForm(DatabaseKind.MySql);
        if (dlg.ShowDialog(this) == DialogResult.OK && dlg.ConnectionInfo is not null)
            await AddConnectionAsync(dlg.ConnectionInfo);
    }

    /// <summary>
    /// Same flow as the MySQL handler, with the dialog opened for PostgreSQL.
    /// </summary>
    private async void menuConnectPostgreSql_Click(object? sender, EventArgs e)
    {
        using var dlg = new ServerConnectionForm(DatabaseKind.PostgreSql);
        if (dlg.ShowDialog(this) == DialogResult.OK && dlg.ConnectionInfo is not null)
            await AddConnectionAsync(dlg.ConnectionInfo);
    }


    /// <summary>
    /// Does nothing when the tab has no loaded data or metadata. Otherwise it checks for pending
    /// changes, the read-only flag and the user's confirmation, in that order. On success it
    /// reloads the page so the grid shows what the database now holds. Any exception from the
    /// provider or the reload goes to a message box.
    /// </summary>
    private async Task SaveTableChangesAsync(TableTabState state)
    {
        if (state.Data is null || state.Metadata is null) return;
        var currentChanges = state.Data.GetChanges();
        if (currentChanges is null || currentChanges.Rows.Count == 0)
        {
            SetStatus("No pending changes");
            return;
        }
        // The read-only check comes after the empty check, so a read-only connection with no edits
        // just reports "No pending changes".
        if (state.Connection.ReadOnly)
        {
            MessageBox.Show(this, "This connection is read-only.", "Save changes");
            return;
        }
        var pending = state.Data.GetChanges();
        if (pending is null) return;
        var count = pending.Rows.Count;
        if (MessageBox.Show(this, $"Save {count} pending row change(s) to {state.TableName}?\nThe operation runs inside a transaction.", "Save changes", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;
        try
        {
            SetStatus("Saving table changes...");
            // The whole tab table is passed, not the copy returned by GetChanges, along with the
            // column metadata the provider uses to build its statements.
            var result = await _providerFactory.Get(state.Connection.Kind).ApplyChangesAsync(state.Connection, state.TableName, state.Data, state.Metadata);
            SetStatus($"Saved. {result}");
            await LoadTablePageAsync(state);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Save changes failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            SetStatus("Save failed - transaction rolled back");
        }
    }

    /// <summary>
    /// Unlocks the grid as a side effect. Only marks rows deleted in the bound DataTable; nothing
    /// reaches the database until the changes are saved.
    /// </summary>
    private static void DeleteSelectedRows(DataGridView grid)
    {
        if (grid.ReadOnly) grid.ReadOnly = false;
        // Rows are collected from every selected cell, so a row with only one selected cell still
        // counts. Distinct keeps a row with several selected cells to one delete, the new-row
        // placeholder is skipped, and ToList takes a snapshot before any row is touched.
        var rows = grid.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow).Where(r => !r.IsNewRow).Distinct().ToList();
        foreach (var row in rows)
        {
            // Rows not bound to a DataRowView are skipped. DataRow.Delete marks an existing row as
            // Deleted, but removes a row that was only added and never saved.
            if (row.DataBoundItem is DataRowView drv)
                drv.Row.Delete();
        }
    }

    /// <summary>
    /// Works only when the grid is bound straight to a DataTable; any other data source gets the
    /// "No table data" message.
    /// </summary>
    private void ExportGridAsSql(DataGridView grid, DatabaseConnectionInfo connection, string tableName)
    {
        if (grid.DataSource is not DataTable data)
        {
            MessageBox.Show(this, "No table data to export.", "Export SQL");
            return;
        }
        var provider = _providerFactory.Get(connection.Kind);
        using var dlg = new SaveFileDialog { Filter = "SQL script (*.sql)|*.sql", FileName = SanitizeFileName(tableName) + "_data.sql" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // The table name is quoted once here, and the quoting function itself is passed so the
        // script builder can quote each column name the same way.
        File.WriteAllText(dlg.FileName, SqlScriptService.ToInsertStatements(data, provider.QuoteIdentifier(tableName), provider.QuoteIdentifier, connection.Kind), Encoding.UTF8);
        SetStatus("Exported INSERT script: " + dlg.FileName);
    }

    /// <summary>
    /// Appends the file's rows to the open table tab as pending inserts; saving them is left to the
    /// user.
    /// </summary>
    private async void menuImportCsv_Click(object? sender, EventArgs e)
    {
        var state = tabWorkspace.SelectedTab?.Tag as TableTabState;
        if (state?.Data is null)
        {
            MessageBox.Show(this, "Open a table tab first. CSV rows will be appended to that table.", "Import CSV");
            return;
        }
        using var dlg = new OpenFileDialog { Filter = "CSV files (*.csv)|*.csv|TSV files (*.tsv)|*.tsv|All files (*.*)|*.*" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        var added = new List<DataRow>();
        try
        {
            // A tab separator is used only for a .tsv extension, in any letter case; every other
            // file is read as comma-separated.
            var imported = DelimitedImportService.Read(dlg.FileName, Path.GetExtension(dlg.FileName).Equals(".tsv", StringComparison.OrdinalIgnoreCase) ? '\t' : ',');
            // Columns are matched by exact name. CSV columns the table lacks are ignored, and
            // table columns missing from the CSV keep their defaults on each new row.
            var common = imported.Columns.Cast<DataColumn>().Where(c => state.Data.Columns.Contains(c.ColumnName)).ToList();
            if (common.Count == 0)
                throw new InvalidOperationException("CSV header does not match any columns in the selected table.");
            // A nullable unique column the CSV lacks (a SQLite INTEGER PRIMARY KEY) stays empty on
            // every row for the database to fill, so the grid stops treating those empty values as
            // duplicates.
            foreach (DataColumn col in state.Data.Columns) if (col.Unique && col.AllowDBNull && !common.Any(c => c.ColumnName == col.ColumnName)) col.Unique = false;
            foreach (DataRow src in imported.Rows)
            {
                var dst = state.Data.NewRow();
                // If a value does not fit the column type, the exception stops the loop, and the
                // rows added before it are taken out again, so no part of the file stays pending.
                foreach (var c in common) dst[c.ColumnName] = src[c.ColumnName];
                state.Data.Rows.Add(dst); added.Add(dst);
            }
            // The grid is unlocked so the imported rows can be reviewed and edited before saving.
            state.Grid.ReadOnly = false;
            SetStatus($"Imported {imported.Rows.Count} CSV row(s) as pending inserts. Review, then click Save.");
        }
        catch (Exception ex)
        {
            // Rows.Remove drops the added rows outright rather than marking them deleted, so they
            // never show up as changes.
            foreach (var row in added) state.Data.Rows.Remove(row);
            MessageBox.Show(this, ex.Message, "Import CSV failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Asks the provider for a creation script of the selected tree object, by name and type, and
    /// opens it in a new query tab on that object's connection.
    /// </summary>
    private async void menuScriptObject_Click(object? sender, EventArgs e)
    {
        if (treeConnections.SelectedNode?.Tag is not DatabaseTreeItem item)
        {
            MessageBox.Show(this, "Select a database object first.", "Script object");
            return;
        }
        try
        {
            var sql = await _providerFactory.Get(item.Connection.Kind).GetCreateScriptAsync(item.Connection, item.Object.Name, item.Object.Type);
            CreateQueryTab(item.Connection, sql);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Script object failed");
        }
    }

    /// <summary>
    /// Copies the database file byte for byte, so it needs a connection whose FilePath names an
    /// existing file.
    /// </summary>
    private void menuBackupFileDatabase_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection?.FilePath is null || !File.Exists(connection.FilePath))
        {
            MessageBox.Show(this, "Select a SQLite or Access file database.", "Backup");
            return;
        }
        // The suggested name keeps the original extension and adds a timestamp, so shop.db becomes
        // shop_backup_<yyyyMMdd_HHmmss>.db.
        using var dlg = new SaveFileDialog
        {
            FileName = Path.GetFileNameWithoutExtension(connection.FilePath) + "_backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(connection.FilePath),
            Filter = "All files (*.*)|*.*"
        };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // Overwrite is true, so an existing file picked in the dialog is replaced.
        File.Copy(connection.FilePath, dlg.FileName, true);
        SetStatus("Backup created: " + dlg.FileName);
    }

    /// <summary>
    /// Copies only the name, kind and file path, never the connection string; server connections
    /// show a placeholder in place of the path.
    /// </summary>
    private void menuCopyConnectionInfo_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        Clipboard.SetText($"Name={connection.Name}\r\nKind={connection.Kind}\r\nFile={connection.FilePath ?? "(server connection)"}");
        SetStatus("Connection information copied (password omitted)");
    }

    /// <summary>
    /// Both the in-memory history and the settings copy are cleared before saving, so the history
    /// stays empty after a restart.
    /// </summary>
    private void menuClearHistory_Click(object? sender, EventArgs e)
    {
        _queryHistory.Clear();
        _settings.QueryHistory.Clear();
        _settingsService.Save(_settings);
        SetStatus("Query history cleared");
    }

    private void menuGlobalSearch_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) { MessageBox.Show(this, "Open/select a connection first.", "Database Search"); return; }
        using var dlg = new GlobalSearchForm(_providerFactory.Get(connection.Kind), connection);
        dlg.ShowDialog(this);
    }

    /// <summary>
    /// The selected object's name is passed to the designer, or null when the node is not a
    /// database object. A query tab opens only if the dialog returns OK with non-blank SQL.
    /// </summary>
    private void menuSchemaDesigner_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) { MessageBox.Show(this, "Open/select a connection first.", "Schema Designer"); return; }
        var selected = (treeConnections.SelectedNode?.Tag as DatabaseTreeItem)?.Object.Name;
        using var dlg = new SchemaDesignerForm(_providerFactory.Get(connection.Kind), selected);
        if (dlg.ShowDialog(this) == DialogResult.OK && !string.IsNullOrWhiteSpace(dlg.GeneratedSql))
            CreateQueryTab(connection, dlg.GeneratedSql);
    }

    /// <summary>
    /// Hands the connection and the chosen folder to the backup service with zipping on; no file
    /// check is made here, and any failure is shown in a message box.
    /// </summary>
    private void menuSmartBackup_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        using var dlg = new FolderBrowserDialog { Description = "Select backup destination folder" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            var path = _backupService.BackupFileDatabase(connection, dlg.SelectedPath, createZip: true);
            SetStatus("Backup created: " + path);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Backup failed"); }
    }

    /// <summary>
    /// Opens a popup of built-in snippets at the mouse position. Each item's Tag holds its SQL
    /// text, and a click opens that text in a new query tab on the connection that was active when
    /// the menu opened.
    /// </summary>
    private void menuInsertSnippet_Click(object? sender, EventArgs e)
    {
        var connection = _activeConnection;
        if (connection is null) return;
        var menu = new ContextMenuStrip();
        foreach (var s in SqlSnippetService.BuiltIns)
        {
            var item = new ToolStripMenuItem(s.Key) { Tag = s.Value };
            item.Click += (_, _) => CreateQueryTab(connection, (string)item.Tag!);
            menu.Items.Add(item);
        }
        // The menu is disposed once it has closed and any clicked item has run.
        menu.Closed += (_, _) => BeginInvoke(new Action(menu.Dispose));
        menu.Show(Cursor.Position);
    }

    /// <summary>
    /// Only table tabs with loaded data are offered, each as a copy, so the compare dialog cannot
    /// alter the tabs' tables.
    /// </summary>
    private void menuDataCompare_Click(object? sender, EventArgs e)
    {
        var tables = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);
        int i = 1;
        foreach (TabPage page in tabWorkspace.TabPages)
        {
            if (page.Tag is TableTabState table && table.Data is not null)
                tables[$"{i++}. {table.Connection.Name} / {table.TableName}"] = table.Data.Copy();
        }
        if (tables.Count < 2)
        {
            MessageBox.Show(this, "Open at least two table tabs before Data Compare.", "Data Compare");
            return;
        }
        using var dlg = new DataCompareForm(tables);
        dlg.ShowDialog(this);
    }

    /// <summary>
    /// The dialog gets the whole provider factory and connection list so it can read schemas from
    /// any two connections.
    /// </summary>
    private void menuSchemaCompare_Click(object? sender, EventArgs e)
    {
        if (_connections.Count < 2)
        {
            MessageBox.Show(this, "Open at least two database connections first.", "Schema Compare");
            return;
        }
        using var dlg = new SchemaCompareForm(_providerFactory, _connections);
        dlg.ShowDialog(this);
    }

    /// <summary>
    /// Connections are checked one after another, each awaited in turn, and the results are shown
    /// as a new data tab.
    /// </summary>
    private async void menuConnectionHealth_Click(object? sender, EventArgs e)
    {
        if (_connections.Count == 0) return;
        SetStatus("Checking connection health...");
        var results = new List<ConnectionHealthResult>();
        foreach (var c in _connections) results.Add(await ConnectionHealthService.CheckAsync(_providerFactory, c));
        var page = MakeDataPage("Connection Health", results);
        tabWorkspace.TabPages.Add(page);
        tabWorkspace.SelectedTab = page;
        // Only a status of exactly "Healthy" counts, so three connections with two healthy report
        // "2/3 healthy".
        SetStatus($"Health check complete: {results.Count(x => x.Status == "Healthy")}/{results.Count} healthy");
    }

    /// <summary>
    /// Works on any tab whose grid is bound to a DataTable, table or query result alike, and shows
    /// the report in a new tab.
    /// </summary>
    private void menuDataQuality_Click(object? sender, EventArgs e)
    {
        var grid = FindGrid(tabWorkspace.SelectedTab);
        if (grid?.DataSource is not DataTable data) { MessageBox.Show(this, "Select a table/result grid first.", "Data Quality"); return; }
        var report = DataQualityService.Analyze(data);
        var page = new TabPage("Data Quality");
        var rg = CreateResultGrid();
        rg.DataSource = report;
        page.Controls.Add(rg);
        tabWorkspace.TabPages.Add(page);
        tabWorkspace.SelectedTab = page;
    }

    /// <summary>
    /// Builds template SQL from the tab's table name and metadata, then opens it in a new query tab
    /// on the tab's connection.
    /// </summary>
    private void menuBulkTemplates_Click(object? sender, EventArgs e)
    {
        if (tabWorkspace.SelectedTab?.Tag is not TableTabState state) { MessageBox.Show(this, "Open/select a table tab first.", "Bulk SQL Templates"); return; }
        var sql = BulkSqlBuilder.BuildTemplates(_providerFactory.Get(state.Connection.Kind), state.TableName, state.Metadata);
        CreateQueryTab(state.Connection, sql);
    }

    /// <summary>
    /// The status count is taken from the rows the audit log actually returned.
    /// </summary>
    private void menuAuditLog_Click(object? sender, EventArgs e)
    {
        var data = _auditLog.Load(1500);
        var page = new TabPage("Audit Log");
        var grid = CreateResultGrid();
        grid.DataSource = data;
        page.Controls.Add(grid);
        tabWorkspace.TabPages.Add(page);
        tabWorkspace.SelectedTab = page;
        SetStatus($"Audit log: {data.Rows.Count} entries");
    }

    private void menuClearAuditLog_Click(object? sender, EventArgs e)
    {
        // Clearing needs an explicit Yes.
        if (MessageBox.Show(this, "Clear local audit log?", "Audit Log", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        _auditLog.Clear();
        SetStatus("Audit log cleared");
    }

    /// <summary>
    /// The current editor's SQL, or an empty string when the tab has none, is offered for
    /// bookmarking.
    /// </summary>
    private void menuSqlBookmarks_Click(object? sender, EventArgs e)
    {
        var sql = FindEditor(tabWorkspace.SelectedTab)?.Text ?? string.Empty;
        using var dlg = new BookmarkManagerForm(sql);
        if (dlg.ShowDialog(this) == DialogResult.OK && dlg.SelectedBookmark is not null)
        {
            // The chosen bookmark opens on the selected tab's connection, then the active one;
            // with neither, nothing opens.
            var connection = tabWorkspace.SelectedTab is not null ? GetTabConnection(tabWorkspace.SelectedTab) : _activeConnection;
            connection ??= _activeConnection;
            if (connection is not null) CreateQueryTab(connection, dlg.SelectedBookmark.Sql);
        }
    }

    /// <summary>
    /// Flips the flag on the shared connection object, so SaveTableChangesAsync sees the new value
    /// on every tab using it. Each toggle is also written to the audit log.
    /// </summary>
    private void menuToggleReadOnly_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        connection.ReadOnly = !connection.ReadOnly;
        SetStatus($"{connection.Name}: edit lock {(connection.ReadOnly ? "ON (read-only)" : "OFF")}");
        lblConnection.Text = $"{connection.Kind}: {connection.Name}{(connection.ReadOnly ? " [READ ONLY]" : "")}";
        _auditLog.Write(new AuditLogEntry { Action = "Toggle read-only", Connection = connection.Name, Kind = connection.Kind, Details = connection.ReadOnly ? "ON" : "OFF" });
    }

    /// <summary>
    /// Copies the connection string through the masking service rather than the raw text.
    /// </summary>
    private void menuCopySafeConnectionString_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        Clipboard.SetText(ConnectionStringMaskService.Mask(connection.ConnectionString));
        SetStatus("Masked connection string copied");
    }

    private void menuSaveWorkspace_Click(object? sender, EventArgs e) => SaveWorkspaceSnapshot(true);

    /// <summary>
    /// Connections are added first so the tab loop can find them.
    /// </summary>
    private async void menuRestoreWorkspace_Click(object? sender, EventArgs e)
    {
        var session = _workspaceService.Load();
        if (session is null) { MessageBox.Show(this, "No saved workspace was found.", "Workspace"); return; }
        SetStatus("Restoring workspace...");
        // A saved connection is skipped when one of the same kind and connection string, compared
        // ignoring case, is already open.
        foreach (var c in session.Connections)
            if (!_connections.Any(x => x.Kind == c.Kind && string.Equals(x.ConnectionString, c.ConnectionString, StringComparison.OrdinalIgnoreCase)))
                await AddConnectionAsync(c);
        // Tabs are matched to connections by kind and name, so a tab whose connection failed to
        // open, or was renamed, is skipped. The final status still reports the saved counts, not
        // how many were actually reopened.
        foreach (var t in session.Tabs)
        {
            var c = _connections.FirstOrDefault(x => x.Kind == t.Kind && string.Equals(x.Name, t.ConnectionName, StringComparison.OrdinalIgnoreCase));
            if (c is null) continue;
            if (t.Type == "Table" && !string.IsNullOrWhiteSpace(t.TableName)) await OpenTableTab(c, t.TableName);
            else if (t.Type == "Query") CreateQueryTab(c, t.Sql);
        }
        SetStatus($"Workspace restored ({session.Connections.Count} connections, {session.Tabs.Count} tabs)");
    }

    /// <summary>
    /// With notify false, both the success message and any error are silent.
    /// </summary>
    private void SaveWorkspaceSnapshot(bool notify)
    {
        try
        {
            // Connections are cloned, so the saved session holds separate objects from the live
            // ones.
            var session = new WorkspaceSession { Connections = _connections.Select(CloneConnection).ToList() };
            foreach (TabPage page in tabWorkspace.TabPages)
            {
                if (page.Tag is TableTabState table)
                    session.Tabs.Add(new WorkspaceTabSnapshot { ConnectionName = table.Connection.Name, Kind = table.Connection.Kind, Type = "Table", Title = page.Text, TableName = table.TableName });
                else
                {
                    // Non-table tabs are saved as query tabs only when both a connection and an
                    // editor are found. Pure data pages such as Health or Audit Log are therefore
                    // left out.
                    var conn = GetTabConnection(page);
                    var editor = FindEditor(page);
                    if (conn is not null && editor is not null)
                        session.Tabs.Add(new WorkspaceTabSnapshot { ConnectionName = conn.Name, Kind = conn.Kind, Type = "Query", Title = page.Text, Sql = editor.Text });
                }
            }
            _workspaceService.Save(session);
            if (notify) SetStatus($"Workspace saved: {session.Connections.Count} connections, {session.Tabs.Count} tabs");
        }
        catch (Exception ex)
        {
            if (notify) MessageBox.Show(this, ex.Message, "Save workspace");
        }
    }

    /// <summary>
    /// Copies exactly these six properties into a new instance; any other property of the
    /// connection is not carried over.
    /// </summary>
    private static DatabaseConnectionInfo CloneConnection(DatabaseConnectionInfo c) => new()
    {
        Id = c.Id,
        Name = c.Name,
        Kind = c.Kind,
        ConnectionString = c.ConnectionString,
        FilePath = c.FilePath,
        ReadOnly = c.ReadOnly
    };

    /// <summary>
    /// Depth-first search in control order: the root itself comes first, then each child subtree,
    /// and the first RichTextBox found is returned.
    /// </summary>
    private static RichTextBox? FindEditor(Control? root)
    {
        if (root is null) return null;
        if (root is RichTextBox rtb) return rtb;
        foreach (Control child in root.Controls)
        {
            var found = FindEditor(child);
            if (found is not null) return found;
        }
        return null;
    }

    private void menuExportJson_Click(object? sender, EventArgs e)
    {
        var grid = FindGrid(tabWorkspace.SelectedTab);
        if (grid?.DataSource is not DataTable data) { MessageBox.Show(this, "Select a DataTable grid first.", "Export JSON"); return; }
        // The file name is built from the tab's text after sanitizing, with "result" when no tab
        // is selected.
        using var dlg = new SaveFileDialog { Filter = "JSON (*.json)|*.json", FileName = SanitizeFileName(tabWorkspace.SelectedTab?.Text ?? "result") + ".json" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        JsonExportService.Export(data, dlg.FileName, true);
        SetStatus($"Exported {data.Rows.Count} rows to JSON");
    }

    /// <summary>
    /// Returns silently when the selected tab has no grid bound to a DataTable.
    /// </summary>
    private void menuMaskedCopy_Click(object? sender, EventArgs e)
    {
        var grid = FindGrid(tabWorkspace.SelectedTab);
        if (grid?.DataSource is not DataTable data) return;
        var masked = DataMaskingService.CreateMaskedCopy(data);
        var page = new TabPage("Masked - " + (tabWorkspace.SelectedTab?.Text ?? "Data"));
        var g = CreateResultGrid();
        g.DataSource = masked;
        page.Controls.Add(g);
        tabWorkspace.TabPages.Add(page);
        tabWorkspace.SelectedTab = page;
        // Sensitive columns are detected again here on the source table, only to report their
        // count.
        SetStatus($"Masked copy created ({DataMaskingService.DetectSensitiveColumns(data).Count} sensitive columns detected)");
    }
}
