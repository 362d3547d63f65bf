/*
 * Builds and runs the main window's workspace tabs: table schema views, SQL query editors, CSV
 * export, tree search highlighting, and the saved row limit and query history. A query tab is
 * assembled from fresh controls whose event handlers capture that tab's connection, editor, grid
 * and label, while all tabs share the form-wide _queryCts, _queryHistory, _settings and _auditLog.
 * A run goes from editor text through an optional destructive-command prompt to the provider's
 * ExecuteAsync, then binds the grid, saves history and settings, and writes an audit entry. Tabs
 * are linked to connections through TabPage.Tag, which lets closing a connection remove its tabs,
 * and tree nodes find their connection by walking up to their parents.
 */
using System.Data;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Fetches metadata without a cancellation token and adds the tab only after all three
        /// sub-pages are built, so a failure shows a message box and leaves no partial tab.
        /// </summary>
        private async Task OpenSchemaAsync(DatabaseConnectionInfo c, string table)
        {
            try
            {
                var meta = await _providerFactory.Get(c.Kind).GetTableMetadataAsync(c, table, default);
                var page = new TabPage("Schema: " + table);
                var tabs = new TabControl { Dock = DockStyle.Fill };
                // The anonymous projections choose which metadata properties become grid columns,
                // and their property names become the headers.
                tabs.TabPages.Add(MakeDataPage("Columns", meta.Columns.Select(x => new { x.Ordinal, x.Name, x.DataType, x.IsNullable, x.IsPrimaryKey, x.DefaultValue })));
                tabs.TabPages.Add(MakeDataPage("Indexes", meta.Indexes.Select(x => new { x.Name, x.IsUnique, x.Columns })));
                tabs.TabPages.Add(MakeDataPage("Foreign Keys", meta.ForeignKeys.Select(x => new { x.Name, x.Column, x.ReferencedTable, x.ReferencedColumn })));
                page.Controls.Add(tabs); tabWorkspace.TabPages.Add(page); tabWorkspace.SelectedTab = page;
            }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, "Schema", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// ToList gives the grid an IList to bind to, since a plain IEnumerable cannot be a
        /// DataGridView data source; the grid shows a snapshot of the rows.
        /// </summary>
        private static TabPage MakeDataPage<T>(string title, IEnumerable<T> rows)
        {
            var p = new TabPage(title);
            var g = CreateResultGrid();
            g.DataSource = rows.ToList();
            p.Controls.Add(g);
            return p;
        }

        private void menuNewQuery_Click(object sender, EventArgs e)
        {
            // The selected tree node's connection takes priority, and the active connection is
            // only a fallback.
            var connection = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
            if (connection == null) { MessageBox.Show(this, "Open or select a database connection first.", "New Query"); return; }
            CreateQueryTab(connection);
        }

        private void CreateQueryTab(DatabaseConnectionInfo connection, string? initialSql = null)
        {
            // The number is the current tab count plus one, so with two tabs open, closing one and
            // creating another gives "Query 2" again. The Tag is what GetTabConnection reads when
            // a connection is closed.
            var page = new TabPage($"Query {tabWorkspace.TabPages.Count + 1} - {connection.Name}") { Tag = connection };
            // A vertical splitter puts the editor on the left, starting 290 pixels wide, and the
            // results on the right.
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, SplitterDistance = 290, Panel1MinSize = 100, Panel2MinSize = 100 };
            var editor = new RichTextBox
            {
                Dock = DockStyle.Fill,
                Font = new Font("Consolas", 11f),
                AcceptsTab = true,
                WordWrap = false,
                Text = initialSql ?? DefaultSql(connection.Kind)
            };
            var resultGrid = CreateResultGrid();
            var infoLabel = new Label { Dock = DockStyle.Top, Height = 24, Text = "Ready", Padding = new Padding(6, 4, 0, 0) };
            var resultHost = new Panel { Dock = DockStyle.Fill };
            // The label is added after the grid so that, as the last control in the collection, it
            // is docked first and takes the top strip, leaving the grid to fill the rest; the
            // toolbar and editor below follow the same pattern.
            resultHost.Controls.Add(resultGrid); resultHost.Controls.Add(infoLabel);

            var toolbar = new ToolStrip { Dock = DockStyle.Top };
            var runButton = new ToolStripButton("Run F5");
            var runSelectionButton = new ToolStripButton("Run Selection Ctrl+Enter");
            var cancelButton = new ToolStripButton("Cancel");
            var formatButton = new ToolStripButton("Format");
            var historyButton = new ToolStripDropDownButton("History");
            var saveButton = new ToolStripButton("Save SQL");
            var openButton = new ToolStripButton("Open SQL");
            var clearButton = new ToolStripButton("Clear");
            var explainButton = new ToolStripButton("Explain");
            toolbar.Items.AddRange(new ToolStripItem[] { runButton, runSelectionButton, cancelButton, new ToolStripSeparator(), saveButton, openButton, formatButton, historyButton, clearButton, explainButton, new ToolStripSeparator(), new ToolStripLabel(connection.Name) });

            var editorHost = new Panel { Dock = DockStyle.Fill };
            editorHost.Controls.Add(editor); editorHost.Controls.Add(toolbar);
            split.Panel1.Controls.Add(editorHost); split.Panel2.Controls.Add(resultHost);
            page.Controls.Add(split);
            tabWorkspace.TabPages.Add(page); tabWorkspace.SelectedTab = page;

            // Each handler captures this call's locals, so buttons in one tab never touch another
            // tab's editor or grid.
            runButton.Click += async (_, _) => await RunQueryAsync(connection, editor, resultGrid, infoLabel, false);
            runSelectionButton.Click += async (_, _) => await RunQueryAsync(connection, editor, resultGrid, infoLabel, true);
            // The token source is form-wide, so Cancel in any tab signals whichever query started
            // most recently; with no query yet, only the status text changes.
            cancelButton.Click += (_, _) => { _queryCts?.Cancel(); SetStatus("Cancelling query..."); };
            clearButton.Click += (_, _) => editor.Clear();
            // Access gets its statement wrapped as a subquery instead of an explain statement. The
            // rewritten SQL replaces the editor text before it runs.
            explainButton.Click += async (_, _) => { var explainSql = connection.Kind == DatabaseKind.Access ? "SELECT * FROM (" + editor.Text.TrimEnd(';') + ") AS q" : SqlTextService.BuildExplain(connection.Kind, editor.Text); editor.Text = explainSql; await RunQueryAsync(connection, editor, resultGrid, infoLabel, false); };
            formatButton.Click += (_, _) => editor.Text = SqlTextService.FormatBasic(editor.Text);
            saveButton.Click += (_, _) => SaveSql(editor.Text);
            openButton.Click += (_, _) => OpenSql(editor);
            historyButton.DropDownOpening += (_, _) => PopulateHistory(historyButton, editor);
            // The keys go through PerformClick so shortcuts and buttons share one handler, and
            // SuppressKeyPress keeps Enter from adding a newline.
            editor.KeyDown += (_, e) => { if (e.Control && e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; runSelectionButton.PerformClick(); } else if (e.KeyCode == Keys.F5) { e.SuppressKeyPress = true; runButton.PerformClick(); } };
        }

        private async Task RunQueryAsync(DatabaseConnectionInfo c, RichTextBox editor, DataGridView grid, Label info, bool selectionOnly)
        {
            // Any non-blank selection is run whether or not selectionOnly is set; otherwise the
            // whole editor text is used.
            var sql = selectionOnly && !string.IsNullOrWhiteSpace(editor.SelectedText) ? editor.SelectedText : (!string.IsNullOrWhiteSpace(editor.SelectedText) ? editor.SelectedText : editor.Text);
            if (string.IsNullOrWhiteSpace(sql)) return;
            // The prompt appears only when the setting is on, and any answer but Yes returns
            // before a token source is created.
            if (_settings.ConfirmDestructiveQueries && QuerySafetyService.IsDestructive(sql)) { var r = MessageBox.Show(this, "This query contains a destructive SQL command. Continue?", "SQL Safety", MessageBoxButtons.YesNo, MessageBoxIcon.Warning); if (r != DialogResult.Yes) return; }
            try
            {
                // The previous source is disposed and replaced before each run, so a later Cancel
                // reaches only this query.
                _queryCts?.Dispose(); _queryCts = new CancellationTokenSource(); SetStatus("Executing query...");
                var result = await _providerFactory.Get(c.Kind).ExecuteAsync(c, sql, _queryCts.Token);
                grid.DataSource = result.Table;
                // N0 formats whole milliseconds with the culture's group separator, so 1234.6 ms
                // shows as "1,235 ms" in English cultures.
                info.Text = $"{result.Message} • {result.Elapsed.TotalMilliseconds:N0} ms";
                SetStatus("Query completed");
                // History is capped at 100 both by Add's limit and by Take(100), and settings are
                // written to disk after every successful query; failed or cancelled queries are
                // not recorded.
                QueryHistoryService.Add(_queryHistory, sql, 100); _settings.QueryHistory = _queryHistory.Take(100).ToList(); _settingsService.Save(_settings);
                // A 620-character query is logged as its first 500 characters followed by "...".
                _auditLog.Write(new AuditLogEntry { Action = "Query", Connection = c.Name, Kind = c.Kind, Details = sql.Length > 500 ? sql.Substring(0, 500) + "..." : sql, Success = true, DurationMs = (long)result.Elapsed.TotalMilliseconds });
            }
            // MySqlConnector reports a cancelled query as a "Query execution was interrupted" error, not
            // OperationCanceledException, so any failure after Cancel was pressed counts as cancelled.
            catch (Exception ex) when (ex is OperationCanceledException || _queryCts?.IsCancellationRequested == true) { info.Text = "Query cancelled"; SetStatus("Query cancelled"); }
            catch (Exception ex) { _auditLog.Write(new AuditLogEntry { Action = "Query", Connection = c.Name, Kind = c.Kind, Details = ex.Message, Success = false }); info.Text = "ERROR: " + ex.Message; MessageBox.Show(this, ex.Message, "SQL Error", MessageBoxButtons.OK, MessageBoxIcon.Error); SetStatus("Query failed"); }
        }

        /// <summary>
        /// Provides starter SQL for a new tab; any kind not listed gets LIMIT syntax.
        /// </summary>
        private static string DefaultSql(DatabaseKind kind) => kind switch
        {
            DatabaseKind.SQLite => "SELECT name, type FROM sqlite_master ORDER BY type, name;",
            DatabaseKind.Access => "SELECT TOP 100 * FROM [YourTable];",
            DatabaseKind.SqlServer => "SELECT TOP (100) * FROM [YourTable];",
            _ => "SELECT * FROM your_table LIMIT 100;"
        };

        private string BuildSelectSql(DatabaseConnectionInfo c, string table)
        {
            var q = _providerFactory.Get(c.Kind).QuoteIdentifier(table);
            // SQLite, MySQL and PostgreSQL use LIMIT and every other kind uses TOP; with the
            // default limit of 500 this gives "SELECT * FROM q LIMIT 500;" or "SELECT TOP 500 *
            // FROM q;".
            return c.Kind is DatabaseKind.SQLite or DatabaseKind.MySql or DatabaseKind.PostgreSql ? $"SELECT * FROM {q} LIMIT {GetRowLimit()};" : $"SELECT TOP {GetRowLimit()} * FROM {q};";
        }

        /// <summary>
        /// As an async void handler it catches every exception itself, because nothing awaits it.
        /// </summary>
        private async void menuRefresh_Click(object sender, EventArgs e)
        {
            var c = GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection; if (c == null) return;
            try { SetStatus("Refreshing..."); await LoadConnectionNodeAsync(c); SetStatus("Refreshed"); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "Refresh failed"); }
        }

        private void ctxCloseConnection_Click(object sender, EventArgs e)
        {
            var c = GetConnectionFromNode(treeConnections.SelectedNode); if (c == null) return;
            // Only top-level nodes are checked, and a match needs the Tag to be the very same
            // connection object.
            var node = treeConnections.Nodes.Cast<TreeNode>().FirstOrDefault(x => x.Tag == c); if (node != null) treeConnections.Nodes.Remove(node);
            _connections.Remove(c);
            // ToList takes a snapshot before removing pages so the collection is not changed while
            // being enumerated; schema tabs have no Tag, so they stay open.
            foreach (var page in tabWorkspace.TabPages.Cast<TabPage>().Where(p => GetTabConnection(p) == c).ToList()) tabWorkspace.TabPages.Remove(page);
            // The active connection falls back to the last one left, or null when none remain.
            if (_activeConnection == c) _activeConnection = _connections.LastOrDefault();
            lblConnection.Text = _activeConnection == null ? "No connection" : $"{_activeConnection.Kind}: {_activeConnection.Name}";
            SetStatus("Closed " + c.Name);
        }

        // The focus moves to the tab strip first: Mono's TabControl fails when a removed page holds it.
        private void menuCloseTab_Click(object sender, EventArgs e) { tabWorkspace.Focus(); if (tabWorkspace.SelectedTab != null) tabWorkspace.TabPages.Remove(tabWorkspace.SelectedTab); }
        private void menuCloseAllTabs_Click(object sender, EventArgs e) { tabWorkspace.Focus(); tabWorkspace.TabPages.Clear(); }
        /// <summary>
        /// Schema tabs bind lists rather than DataTables, so exporting one shows the
        /// not-a-DataTable message.
        /// </summary>
        private void menuExportCurrent_Click(object sender, EventArgs e) { var grid = FindGrid(tabWorkspace.SelectedTab); if (grid != null) ExportGrid(grid, tabWorkspace.SelectedTab?.Text ?? "result"); }

        private void ExportGrid(DataGridView grid, string name)
        {
            if (grid.DataSource is not DataTable table) { MessageBox.Show(this, "Current grid is not a DataTable result.", "Export CSV"); return; }
            using var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = SanitizeFileName(name) + ".csv" };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            CsvExportService.Export(table, dlg.FileName);
            // Select() counts all of the table's rows and ignores any RowFilter set on its
            // DefaultView.
            SetStatus($"Exported {table.Select().Length} rows to {dlg.FileName}");
        }

        private void txtTreeSearch_TextChanged(object sender, EventArgs e) => ApplyTreeFilter();

        /// <summary>
        /// Matches are highlighted rather than hidden. Only third-level item nodes are tested, and
        /// their group and connection nodes are expanded when anything matches.
        /// </summary>
        private void ApplyTreeFilter()
        {
            var f = txtTreeSearch.Text.Trim();
            foreach (TreeNode root in treeConnections.Nodes)
            {
                var any = false;
                foreach (TreeNode group in root.Nodes)
                {
                    foreach (TreeNode item in group.Nodes)
                    {
                        var visible = f.Length == 0 || item.Text.Contains(f, StringComparison.OrdinalIgnoreCase);
                        // With an empty search every item goes back to the tree's background
                        // colour, which clears earlier highlights.
                        item.BackColor = visible && f.Length > 0 ? Color.Khaki : treeConnections.BackColor;
                        if (visible) { any = true; if (f.Length > 0) group.Expand(); }
                    }
                }
                if (any && f.Length > 0) root.Expand();
            }
        }

        private void cboRowLimit_SelectedIndexChanged(object sender, EventArgs e)
        {
            _settings.DefaultRowLimit = GetRowLimit();
            _settingsService.Save(_settings);
        }

        private int GetRowLimit()
        {
            // Text that is not a number gives 500, and numbers are clamped, so "5" becomes 10 and
            // "250000" becomes 100000.
            return int.TryParse(cboRowLimit.Text, out var n) ? Math.Clamp(n, 10, 100000) : 500;
        }

        /// <summary>
        /// Matches the text against every string column with OR, and with no string columns the
        /// joined filter is empty and all rows show. A filter that fails to parse is cleared.
        /// </summary>
        private static void ApplyGridFilter(DataGridView grid, string text)
        {
            if (grid.DataSource is not DataTable table) return;
            var view = table.DefaultView;
            if (string.IsNullOrWhiteSpace(text)) { view.RowFilter = ""; return; }
            // Quotes are doubled for the string literal and "[" is wrapped for LIKE, so "O'Brien"
            // becomes "O''Brien" and "[a" becomes "[[]a".
            var safe = text.Replace("'", "''").Replace("[", "[[]");
            var clauses = table.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(string)).Select(c => $"CONVERT([{c.ColumnName.Replace("]", "]]")}], 'System.String') LIKE '%{safe}%'");
            try { view.RowFilter = string.Join(" OR ", clauses); } catch { view.RowFilter = ""; }
        }

        /// <summary>
        /// Cancelling the dialog writes nothing, and an existing file is overwritten.
        /// </summary>
        private static void SaveSql(string text)
        {
            using var dlg = new SaveFileDialog { Filter = "SQL files (*.sql)|*.sql|Text files (*.txt)|*.txt|All files (*.*)|*.*", FileName = "query.sql" };
            if (dlg.ShowDialog() == DialogResult.OK) File.WriteAllText(dlg.FileName, text);
        }

        private static void OpenSql(RichTextBox editor)
        {
            using var dlg = new OpenFileDialog { Filter = "SQL files (*.sql)|*.sql|Text files (*.txt)|*.txt|All files (*.*)|*.*" };
            if (dlg.ShowDialog() == DialogResult.OK) editor.Text = File.ReadAllText(dlg.FileName);
        }

        /// <summary>
        /// The menu is rebuilt each time it opens from the first 20 history entries, with line
        /// breaks turned into spaces and labels cut to 80 characters plus an ellipsis.
        /// </summary>
        private void PopulateHistory(ToolStripDropDownButton history, RichTextBox editor)
        {
            history.DropDownItems.Clear();
            foreach (var q in _queryHistory.Take(20))
            {
                var shortText = q.Replace("\r", " ").Replace("\n", " ").Trim();
                if (shortText.Length > 80) shortText = shortText.Substring(0, 80) + "…";
                var item = new ToolStripMenuItem(shortText) { Tag = q };
                // The full query text is kept in Tag, so clicking loads it, not the shortened
                // label.
                item.Click += (_, _) => editor.Text = (string)item.Tag!;
                history.DropDownItems.Add(item);
            }
            if (history.DropDownItems.Count == 0)
                history.DropDownItems.Add(new ToolStripMenuItem("No query history") { Enabled = false });
        }

        /// <summary>
        /// Each character that is invalid in a file name becomes an underscore, so "Query 1 - x/y"
        /// becomes "Query 1 - x_y".
        /// </summary>
        private static string SanitizeFileName(string s) => string.Concat(s.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch));
        /// <summary>
        /// The search is depth-first and returns the first grid found.
        /// </summary>
        private static DataGridView? FindGrid(Control? root) { if (root == null) return null; if (root is DataGridView g) return g; foreach (Control c in root.Controls) { var found = FindGrid(c); if (found != null) return found; } return null; }
        /// <summary>
        /// Query tabs store the connection itself and table tabs wrap it in TableTabState; any
        /// other tab gives null.
        /// </summary>
        private static DatabaseConnectionInfo? GetTabConnection(TabPage p) => p.Tag switch { DatabaseConnectionInfo c => c, TableTabState t => t.Connection, _ => null };
        /// <summary>
        /// Walks up the parents until a node's Tag holds a connection or a tree item, so any node
        /// under a connection resolves to it.
        /// </summary>
        private static DatabaseConnectionInfo? GetConnectionFromNode(TreeNode? node) { while (node != null) { if (node.Tag is DatabaseConnectionInfo c) return c; if (node.Tag is DatabaseTreeItem item) return item.Connection; node = node.Parent; } return null; }
        /// <summary>
        /// Result grids are read-only, and copying rows includes the header text.
        /// </summary>
        private static DataGridView CreateResultGrid() => new()
        {
            Dock = DockStyle.Fill,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            ReadOnly = true,
            ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText,
            SelectionMode = DataGridViewSelectionMode.RowHeaderSelect,
            MultiSelect = true,
            RowHeadersVisible = true,
            AlternatingRowsDefaultCellStyle = new DataGridViewCellStyle { BackColor = Color.FromArgb(248, 250, 252) }
        };

        /// <summary>
        /// The workspace, row limit and history are saved before Close.
        /// </summary>
        private void menuExit_Click(object sender, EventArgs e) { SaveWorkspaceSnapshot(false); _settings.DefaultRowLimit = GetRowLimit(); _settings.QueryHistory = _queryHistory.Take(100).ToList(); _settingsService.Save(_settings); Close(); }
        private void SetStatus(string text) => lblStatus.Text = text;

        protected override void Dispose(bool disposing) { if (disposing && components != null) components.Dispose(); base.Dispose(disposing); }
    }
}
