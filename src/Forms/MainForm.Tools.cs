/*
 * Menu handlers for the main window's tools menu. Each handler reads the current selection and
 * passes it to a service or a dialog. The selection is the workspace tab's grid or editor, that
 * tab's Tag state, or the connection tree node, which falls back to _activeConnection. Results
 * come back as new workspace tabs, modal dialogs, clipboard text, saved files or status-line text.
 * The handlers share tabWorkspace, treeConnections, _connections and _providerFactory, which picks
 * the database provider from a connection's Kind. All async handlers except the integrity-check
 * and SELECT-sample ones wrap their work in try/catch and show the exception message in a message
 * box.
 */
using TordeRa.Core;
using TordeRa.Forms;
using TordeRa.Models;
using TordeRa.Services;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using MySqlConnector;
using Npgsql;

namespace TordeRa.Forms;

public partial class MainForm : Form
{
    private void menuDuplicateFinder_Click(object? sender, EventArgs e)
    {
        // The grid must be bound directly to a DataTable. A null grid and any other kind of
        // DataSource both fail the pattern test and get the prompt.
        var grid = FindGrid(tabWorkspace.SelectedTab);
        if (grid?.DataSource is not DataTable dt)
        {
            MessageBox.Show(this, "Select a table/result grid first.", "Duplicate Finder");
            return;
        }
        using var form = new DuplicateFinderForm(dt);
        form.ShowDialog(this);
    }

    private void menuResultStats_Click(object? sender, EventArgs e)
    {
        var grid = FindGrid(tabWorkspace.SelectedTab);
        // Unlike the duplicate finder, this returns without a message. Each click adds another
        // "Statistics" tab rather than reusing an earlier one.
        if (grid?.DataSource is not DataTable dt) return;
        var page = new TabPage("Statistics");
        var statGrid = CreateResultGrid();
        statGrid.DataSource = TordeRa.Services.ResultStatisticsService.Build(dt);
        page.Controls.Add(statGrid);
        tabWorkspace.TabPages.Add(page);
        tabWorkspace.SelectedTab = page;
    }

    private void menuIndexAdvisor_Click(object? sender, EventArgs e)
    {
        // Needs a table tab whose Tag is a TableTabState with loaded Metadata. The advice is
        // computed synchronously before the dialog opens.
        if (tabWorkspace.SelectedTab?.Tag is not TableTabState state || state.Metadata is null)
        {
            MessageBox.Show(this, "Open/select a table tab first.", "Index Advisor");
            return;
        }
        var advice = IndexAdvisorService.Analyze(_providerFactory.Get(state.Connection.Kind), state.TableName, state.Metadata);
        using var form = new IndexAdvisorForm(advice);
        form.ShowDialog(this);
    }

    private async void menuSchemaExport_Click(object? sender, EventArgs e)
    {
        // The connection comes from the selected tree node when it maps to one, and otherwise from
        // the active connection. With neither, the click does nothing.
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        try
        {
            SetStatus("Building schema export...");
            // The script is built before the save dialog opens, so the file is chosen only once
            // the script exists. If the dialog is cancelled, the script is dropped but the status
            // still reports it ready. A failed file write is caught below like a failed build.
            var sql = await SchemaExportService.BuildAsync(_providerFactory.Get(connection.Kind), connection);
            using var dialog = new SaveFileDialog { Filter = "SQL (*.sql)|*.sql", FileName = SanitizeFileName(connection.Name) + "_schema.sql" };
            if (dialog.ShowDialog(this) == DialogResult.OK) File.WriteAllText(dialog.FileName, sql);
            SetStatus("Schema export ready");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Schema export");
        }
    }

    private async void menuDependencies_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        try
        {
            SetStatus("Scanning object dependencies...");
            var rows = await ObjectDependencyService.ScanAsync(_providerFactory.Get(connection.Kind), connection);
            // The scanned rows go to MakeDataPage, and their count appears in the status line.
            var page = MakeDataPage("Dependencies", rows);
            tabWorkspace.TabPages.Add(page); tabWorkspace.SelectedTab = page;
            SetStatus($"Dependency scan: {rows.Count} links");
        }
        catch (Exception ex)
        {
            // The status is reset before the message so the "Scanning..." text does not stay after
            // a failure.
            SetStatus("Dependency scan failed");
            MessageBox.Show(this, ex.Message, "Object Dependencies");
        }
    }

    private async void menuProfileQuery_Click(object? sender, EventArgs e)
    {
        var page = tabWorkspace.SelectedTab;
        var editor = FindEditor(page);
        var connection = page is null ? null : GetTabConnection(page);
        if (editor is null || connection is null) { MessageBox.Show(this, "Select a SQL Query tab first.", "Query Profiler"); return; }
        // A selection is profiled in place of the whole editor text. A selection of only
        // whitespace counts as no selection, and an all-blank query returns silently.
        var sql = !string.IsNullOrWhiteSpace(editor.SelectedText) ? editor.SelectedText : editor.Text;
        if (string.IsNullOrWhiteSpace(sql)) return;
        try
        {
            var profile = await QueryProfilerService.RunAsync(_providerFactory.Get(connection.Kind), connection, sql);
            // The single profile object is wrapped in a one-element array, so the result page
            // shows exactly one row.
            var resultPage = MakeDataPage("Query Profile", new[] { profile });
            tabWorkspace.TabPages.Add(resultPage); tabWorkspace.SelectedTab = resultPage;
            SetStatus($"Profile: {profile.DurationMs} ms, {profile.Rows} rows");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Query Profiler");
        }
    }

    private void menuParameterRunner_Click(object? sender, EventArgs e)
    {
        var page = tabWorkspace.SelectedTab;
        var editor = FindEditor(page);
        var connection = page is null ? null : GetTabConnection(page);
        if (editor is null || connection is null) return;
        // The dialog gets the full editor text, not the selection. A new query tab on the same
        // connection opens only on OK with a non-empty ResultSql.
        using var form = new ParameterRunnerForm(editor.Text);
        if (form.ShowDialog(this) == DialogResult.OK && form.ResultSql.Length > 0) CreateQueryTab(connection, form.ResultSql);
    }

    private void menuCopyGridTsv_Click(object? sender, EventArgs e)
    {
        var grid = FindGrid(tabWorkspace.SelectedTab);
        if (grid?.DataSource is not DataTable table) return;
        // The first line is the column names joined by tabs. Each DataRow then adds one line, in
        // column order.
        var lines = new List<string> { string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) };
        // Tabs, CR and LF inside values become spaces, which keeps one row per line and the
        // columns aligned. For example, "a\tb" is copied as "a b". Null results from
        // Convert.ToString become empty cells.
        lines.AddRange(table.Rows.Cast<DataRow>().Select(row => string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => (Convert.ToString(row[c]) ?? string.Empty).Replace("\t", " ").Replace("\r", " ").Replace("\n", " ")))));
        Clipboard.SetText(string.Join(Environment.NewLine, lines));
        SetStatus($"Copied {table.Rows.Count} rows as TSV");
    }

    private void menuCsvDialect_Click(object? sender, EventArgs e)
    {
        using var open = new OpenFileDialog { Filter = "Delimited files (*.csv;*.tsv;*.txt)|*.csv;*.tsv;*.txt|All files (*.*)|*.*" };
        if (open.ShowDialog(this) != DialogResult.OK) return;
        // Only the first line is sampled. An empty file yields an empty string, which is passed on
        // to the detector.
        var first = File.ReadLines(open.FileName).FirstOrDefault() ?? string.Empty;
        var delimiter = CsvDialectDetector.DetectDelimiter(first);
        // A tab is shown as the word TAB because a literal tab character would be invisible in the
        // message box.
        MessageBox.Show(this, $"Detected delimiter: {(delimiter == '\t' ? "TAB" : delimiter.ToString())}\nHeader-like first row: {CsvDialectDetector.LooksLikeHeader(first, delimiter)}", "CSV Dialect");
    }

    private async void menuRelationships_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        try
        {
            SetStatus("Loading relationships...");
            // The form opens modally inside the try, so the status count is set only after it
            // closes.
            var rows = await RelationshipExplorerService.LoadAsync(_providerFactory.Get(connection.Kind), connection);
            using var form = new RelationshipExplorerForm(rows);
            form.ShowDialog(this);
            SetStatus($"Relationships loaded: {rows.Count}");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Relationship Explorer");
        }
    }

    private async void menuIntegrityCheck_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        SetStatus("Running integrity checks...");
        // The rows are shown in a modal form, and the status reports their count after that form
        // closes.
        var rows = await IntegrityCheckService.RunAsync(_providerFactory.Get(connection.Kind), connection);
        using var form = new IntegrityCheckForm(rows);
        form.ShowDialog(this);
        SetStatus($"Integrity checks completed: {rows.Count}");
    }

    private async void menuMigrationSnapshot_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        try
        {
            SetStatus("Generating migration snapshot...");
            // Follows the same build-then-save order as the schema export. Only the file name
            // suffix and the service differ.
            var sql = await MigrationScriptService.BuildSnapshotAsync(_providerFactory.Get(connection.Kind), connection);
            using var dialog = new SaveFileDialog { Filter = "SQL (*.sql)|*.sql", FileName = SanitizeFileName(connection.Name) + "_migration_snapshot.sql" };
            if (dialog.ShowDialog(this) == DialogResult.OK) File.WriteAllText(dialog.FileName, sql);
            SetStatus("Migration snapshot generated");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Migration Snapshot");
        }
    }

    private void menuGenerateData_Click(object? sender, EventArgs e)
    {
        // Needs a table tab whose state holds loaded Data, which serves as the template for
        // generation.
        if (tabWorkspace.SelectedTab?.Tag is not TableTabState state || state.Data is null)
        {
            MessageBox.Show(this, "Open/select a table tab first.", "Sample Data Generator");
            return;
        }
        // The read-only warning is informational only and does not stop the handler. The generated
        // rows go to a new grid tab and are not written to the database here.
        if (state.Connection.ReadOnly)
        {
            MessageBox.Show(this, "This connection is read-only. Generated data can only be previewed.", "Read-only");
        }
        using var form = new DataGeneratorForm();
        if (form.ShowDialog(this) != DialogResult.OK) return;
        // The row count comes from the dialog, and the generated table is bound to a fresh result
        // grid.
        var generated = DataGeneratorService.Generate(state.Data, form.RowCount);
        var page = new TabPage("Generated - " + state.TableName);
        var gridGenerated = CreateResultGrid();
        gridGenerated.DataSource = generated;
        page.Controls.Add(gridGenerated);
        tabWorkspace.TabPages.Add(page);
        tabWorkspace.SelectedTab = page;
        SetStatus($"Generated {generated.Rows.Count} sample rows (preview only)");
    }

    private void menuSqlTemplates_Click(object? sender, EventArgs e)
    {
        var page = tabWorkspace.SelectedTab;
        var editor = FindEditor(page);
        if (editor is null)
        {
            MessageBox.Show(this, "Select a SQL Query tab first.", "Query Templates");
            return;
        }

        // A fresh context menu is built on each call and shown at the mouse position rather than
        // under the menu item; it is disposed once it has closed and any clicked item has run.
        var menu = new ContextMenuStrip();
        foreach (var template in SqlTemplateService.Templates)
        {
            // The template key is the menu text and its SQL is kept in Tag. The click handler
            // reads the SQL back from Tag and assigns it to the editor's SelectedText.
            var item = new ToolStripMenuItem(template.Key) { Tag = template.Value };
            item.Click += (_, _) => editor.SelectedText = Convert.ToString(item.Tag) ?? string.Empty;
            menu.Items.Add(item);
        }

        // Disposal is queued with BeginInvoke rather than run inside the Closed handler, so the
        // strip is not torn down while it is still raising its own events.
        menu.Closed += (_, _) => BeginInvoke(new Action(menu.Dispose));
        menu.Show(Cursor.Position);
    }

    private void menuFavoriteObject_Click(object? sender, EventArgs e)
    {
        if (treeConnections.SelectedNode?.Tag is not DatabaseTreeItem item) return;
        // The key joins the connection kind, connection name, object type and object name with
        // "|". For example, a table Orders on a connection named Local gives
        // "Sqlite|Local|Table|Orders" for a SQLite connection.
        var key = $"{item.Connection.Kind}|{item.Connection.Name}|{item.Object.Type}|{item.Object.Name}";
        var favorites = _favorites.Load();
        // The match ignores case, so a key differing only in case counts as already present. The
        // click toggles: an existing entry is removed, otherwise the key is added.
        var existing = favorites.FirstOrDefault(x => x.Equals(key, StringComparison.OrdinalIgnoreCase));
        if (existing is not null)
        {
            favorites.Remove(existing);
            SetStatus("Removed from favorites");
        }
        else
        {
            favorites.Add(key);
            SetStatus("Added to favorites");
        }
        // The whole list is loaded, changed and saved back on each click.
        _favorites.Save(favorites);
    }

    private void menuScratchpadSave_Click(object? sender, EventArgs e)
    {
        var editor = FindEditor(tabWorkspace.SelectedTab);
        if (editor is null || string.IsNullOrWhiteSpace(editor.Text)) return;
        // The name is "query_" followed by the local date and time to the second.
        var name = $"query_{DateTime.Now:yyyyMMdd_HHmmss}";
        var path = QueryScratchpadService.Save(name, editor.Text);
        SetStatus("Scratchpad saved: " + path);
    }

    private async void menuQuickCount_Click(object? sender, EventArgs e)
    {
        // Only nodes whose object type is "Table" (in any case) are counted. Other nodes are
        // ignored silently.
        if (treeConnections.SelectedNode?.Tag is not DatabaseTreeItem item || !item.Object.Type.Equals("Table", StringComparison.OrdinalIgnoreCase)) return;
        try
        {
            var provider = _providerFactory.Get(item.Connection.Kind);
            var q = provider.QuoteIdentifier(item.Object.Name);
            // The table name is quoted by the provider of the node's own connection before it is
            // put into the COUNT query.
            var dt = await provider.ExecuteQueryAsync(item.Connection, $"SELECT COUNT(*) AS TotalRows FROM {q};");
            // The first cell of the first row holds the count. An empty result or a null
            // conversion both show "0".
            var count = dt.Rows.Count == 0 ? "0" : Convert.ToString(dt.Rows[0][0]) ?? "0";
            MessageBox.Show(this, item.Object.Name + ": " + count + " row(s)", "Quick Row Count");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Quick Row Count");
        }
    }

    private void menuCopyObjectName_Click(object? sender, EventArgs e)
    {
        if (treeConnections.SelectedNode?.Tag is not DatabaseTreeItem item) return;
        // The raw object name is copied, without the provider's identifier quoting.
        Clipboard.SetText(item.Object.Name);
        SetStatus("Object name copied");
    }

    private void menuOpenParentFolder_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        // The connection needs a FilePath that exists on disk. Server connections and missing
        // files get the message.
        if (connection?.FilePath is null || !File.Exists(connection.FilePath))
        {
            MessageBox.Show(this, "The selected connection is not a local file database.", "Open Database Folder");
            return;
        }
        // Explorer's /select switch opens the containing folder with the file highlighted. The
        // path is quoted so that spaces do not split the argument.
        Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + connection.FilePath + "\"") { UseShellExecute = true });
    }

    private void menuObjectFinder_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        // The finder gets the resolved provider and connection and runs modally.
        using var form = new ObjectFinderForm(_providerFactory.Get(connection.Kind), connection);
        form.ShowDialog(this);
    }

    private void menuTableMaintenance_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        // Uses the same tree-node-or-active connection resolution as the finder above.
        using var form = new TableMaintenanceForm(_providerFactory.Get(connection.Kind), connection);
        form.ShowDialog(this);
    }

    private async void menuErMap_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        try
        {
            SetStatus("Building ER map...");
            // The map is built as text before the modal form opens, and the status updates after
            // it closes.
            var map = await ErMapService.BuildTextMapAsync(_providerFactory.Get(connection.Kind), connection);
            using var form = new ErMapForm(map);
            form.ShowDialog(this);
            SetStatus("ER map ready");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "ER Map");
        }
    }

    private async void menuCopyCreateTable_Click(object? sender, EventArgs e)
    {
        if (treeConnections.SelectedNode?.Tag is not DatabaseTreeItem item || !item.Object.Type.Equals("Table", StringComparison.OrdinalIgnoreCase)) return;
        try
        {
            var provider = _providerFactory.Get(item.Connection.Kind);
            // The columns come from the provider's table metadata. Each is projected to a (name,
            // type, nullable, primary key) tuple in metadata order.
            var meta = await provider.GetTableMetadataAsync(item.Connection, item.Object.Name);
            var sql = SchemaScriptBuilder.CreateTable(provider, item.Object.Name, meta.Columns.Select(c => (c.Name, c.DataType, c.IsNullable, c.IsPrimaryKey)));
            Clipboard.SetText(sql);
            SetStatus("CREATE TABLE script copied");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "CREATE TABLE Script");
        }
    }

    private async void menuCopySelectTop_Click(object? sender, EventArgs e)
    {
        if (treeConnections.SelectedNode?.Tag is not DatabaseTreeItem item || !item.Object.Type.Equals("Table", StringComparison.OrdinalIgnoreCase)) return;
        var provider = _providerFactory.Get(item.Connection.Kind);
        var q = provider.QuoteIdentifier(item.Object.Name);
        // SQL Server gets TOP 100, and every other kind gets LIMIT 100. The statement is only
        // copied, never run.
        var sql = item.Connection.Kind == Models.DatabaseKind.SqlServer ? $"SELECT TOP 100 * FROM {q};" : $"SELECT * FROM {q} LIMIT 100;";
        Clipboard.SetText(sql);
        SetStatus("SELECT sample copied");
        // This await completes at once, since all the work above is synchronous.
        await Task.CompletedTask;
    }

    private void menuShowPlanHistory_Click(object? sender, EventArgs e)
    {
        var history = _queryPlanHistory.Load();
        var page = new TabPage("Plan History");
        var grid = CreateResultGrid();
        // The loaded history is bound to a new grid tab, and its Count goes to the status line.
        grid.DataSource = history;
        page.Controls.Add(grid);
        tabWorkspace.TabPages.Add(page);
        tabWorkspace.SelectedTab = page;
        SetStatus($"Query plan history: {history.Count}");
    }

    private void menuClearPlanHistory_Click(object? sender, EventArgs e)
    {
        // The history is cleared only on an explicit Yes. Closing the box or choosing No keeps it.
        if (MessageBox.Show(this, "Clear saved query-plan history?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        _queryPlanHistory.Clear();
        SetStatus("Query plan history cleared");
    }

    private void menuDuplicateTab_Click(object? sender, EventArgs e)
    {
        var editor = FindEditor(tabWorkspace.SelectedTab);
        if (editor is null) { MessageBox.Show(this, "Select a SQL query tab first.", "Duplicate Query Tab"); return; }
        // The copy opens on the source tab's own connection; a tab without one opens no copy, yet the
        // status line still reports success.
        if (GetTabConnection(tabWorkspace.SelectedTab!) is { } connection) CreateQueryTab(connection, editor.Text);
        SetStatus("Query tab duplicated");
    }

    private void menuUppercaseSql_Click(object? sender, EventArgs e)
    {
        var editor = FindEditor(tabWorkspace.SelectedTab);
        if (editor is null) return;
        // A blank or whitespace-only selection means the whole text is processed. The write-back
        // below follows the same test, so the result replaces exactly what was read.
        var text = string.IsNullOrWhiteSpace(editor.SelectedText) ? editor.Text : editor.SelectedText;
        // The keywords are joined into one alternation placed after the string and comment
        // branches. The replacer uppercases a match only when its first character is a letter.
        // That holds for keywords and not for quotes, backticks or comment openers.
        var keywords = new[] { "select", "from", "where", "join", "inner", "left", "right", "on", "group", "by", "order", "having", "insert", "into", "update", "delete", "create", "alter", "drop", "table", "view", "values", "set", "and", "or", "as", "limit", "top", "distinct", "union", "all", "case", "when", "then", "else", "end" };
        // The word boundaries keep keywords inside longer identifiers unchanged, e.g. "selected"
        // or "orders" stay as they are, while "select" becomes "SELECT".
        // Quoted text and comments are matched whole and kept as they are: 'on hold' stays.
        text = System.Text.RegularExpressions.Regex.Replace(text, "'(?:[^']|'')*'|\"(?:[^\"]|\"\")*\"|`[^`]*`|--[^\n]*|/\\*[\\s\\S]*?\\*/|\\b(?:" + string.Join("|", keywords) + ")\\b", m => char.IsLetter(m.Value[0]) ? m.Value.ToUpperInvariant() : m.Value, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (string.IsNullOrWhiteSpace(editor.SelectedText)) editor.Text = text; else editor.SelectedText = text;
        SetStatus("SQL keywords uppercased");
    }

    private void menuCopyConnectionSummary_Click(object? sender, EventArgs e)
    {
        var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
        if (connection is null) return;
        // Each field sits on its own CRLF line. A null FilePath interpolates as empty, leaving
        // "File:" blank.
        var summary = $"Name: {connection.Name}\r\nKind: {connection.Kind}\r\nRead-only: {connection.ReadOnly}\r\nFile: {connection.FilePath}";
        Clipboard.SetText(summary);
        SetStatus("Connection summary copied");
    }

    private void menuSchemaSync_Click(object? sender, EventArgs e)
    {
        // The planner needs two or more entries in _connections, and it receives the factory and
        // the full connection list.
        if (_connections.Count < 2)
        {
            MessageBox.Show(this, "Open at least two database connections first.", "Schema Sync Planner");
            return;
        }
        using var form = new SchemaSyncForm(_providerFactory, _connections);
        form.ShowDialog(this);
    }

    private void menuDataTransfer_Click(object? sender, EventArgs e)
    {
        // Has the same two-connection precondition as the schema sync planner, and passes the same
        // factory and list.
        if (_connections.Count < 2)
        {
            MessageBox.Show(this, "Open at least two database connections first.", "Data Transfer");
            return;
        }
        using var form = new DataTransferForm(_providerFactory, _connections);
        form.ShowDialog(this);
    }

    private void menuDataCleanup_Click(object? sender, EventArgs e)
    {
        var grid = FindGrid(tabWorkspace.SelectedTab);
        // The dialog receives the bound DataTable itself, not a copy made here.
        if (grid?.DataSource is not DataTable dt)
        {
            MessageBox.Show(this, "Open a table/result DataTable first.", "Data Cleanup");
            return;
        }
        using var form = new DataCleanupForm(dt);
        form.ShowDialog(this);
    }

    private void menuCommentSql_Click(object? sender, EventArgs e)
    {
        var editor = FindEditor(tabWorkspace.SelectedTab);
        if (editor is null) return;
        // Only an empty selection falls back to the whole text. A whitespace-only selection is
        // processed as the selection, unlike the uppercase tool.
        var source = string.IsNullOrEmpty(editor.SelectedText) ? editor.Text : editor.SelectedText;
        var result = QueryTabToolsService.CommentSelection(source);
        if (string.IsNullOrEmpty(editor.SelectedText)) editor.Text = result;
        else editor.SelectedText = result;
        SetStatus("SQL commented");
    }

    private void menuUncommentSql_Click(object? sender, EventArgs e)
    {
        var editor = FindEditor(tabWorkspace.SelectedTab);
        if (editor is null) return;
        // Mirrors the comment handler. The same text that was read is the one replaced by the
        // service's result.
        var source = string.IsNullOrEmpty(editor.SelectedText) ? editor.Text : editor.SelectedText;
        var result = QueryTabToolsService.UncommentSelection(source);
        if (string.IsNullOrEmpty(editor.SelectedText)) editor.Text = result;
        else editor.SelectedText = result;
        SetStatus("SQL uncommented");
    }

    private void menuNormalizeSql_Click(object? sender, EventArgs e)
    {
        var editor = FindEditor(tabWorkspace.SelectedTab);
        if (editor is null) return;
        // Always rewrites the whole editor text and ignores any selection.
        editor.Text = QueryTabToolsService.NormalizeWhitespace(editor.Text);
        SetStatus("SQL whitespace normalized");
    }

    private void menuCountStatements_Click(object? sender, EventArgs e)
    {
        var editor = FindEditor(tabWorkspace.SelectedTab);
        if (editor is null) return;
        // The count covers the whole editor text and is only displayed. The editor is not changed.
        var count = QueryTabToolsService.CountStatements(editor.Text);
        MessageBox.Show(this, $"SQL statements: {count}", "Query Statistics");
    }
}
