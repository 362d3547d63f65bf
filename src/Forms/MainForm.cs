/*
 * Main window that opens SQLite and Access files and SQL Server connections, checks each one
 * through a provider chosen by its DatabaseKind, and lists its objects in a tree grouped by type.
 * AddConnectionAsync is the single entry point for connecting: it rejects duplicates, tests the
 * connection, records it in the open list and in the saved recent list, then builds its tree node.
 * Selecting a tree node changes the active connection, and double-clicking an object opens its
 * data or a procedure call. Table data is read one page at a time, with a limit and offset taken
 * from the row-limit box. The AppSettings instance loaded in the constructor is shared by the
 * recent menu, the row limit and the saved query history.
 */
using System.Data;
using System.Text.Json;

using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using MySqlConnector;
using Npgsql;
using Microsoft.VisualBasic;

namespace TordeRa.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// Supplies the provider for a given DatabaseKind. Every connection test, object listing,
    /// identifier quoting and page read in this form goes through it.
    /// </summary>
    private readonly DatabaseProviderFactory _providerFactory = new();
    /// <summary>
    /// Holds the connections that passed their test. Two entries count as the same when they have
    /// the same kind and connection strings that match ignoring case, and AddConnectionAsync
    /// refuses to add a second one.
    /// </summary>
    private readonly List<DatabaseConnectionInfo> _connections = new();
    /// <summary>
    /// Loaded once in the constructor. RememberConnection changes this same instance and then saves
    /// it.
    /// </summary>
    private readonly AppSettings _settings;
    private readonly SettingsService _settingsService = new();
    private readonly BackupService _backupService = new();
    private readonly AuditLogService _auditLog = new();
    private readonly WorkspaceSessionService _workspaceService = new();
    private readonly FavoritesService _favorites = new();
    private CancellationTokenSource? _queryCts;
    private System.Windows.Forms.Timer? _workspaceAutosave;
    /// <summary>
    /// Set when a connection opens and whenever a tree node is selected. It becomes null when the
    /// selected node gives no connection.
    /// </summary>
    private DatabaseConnectionInfo? _activeConnection;
    /// <summary>
    /// Starts with the history saved in the settings, added in the constructor.
    /// </summary>
    private readonly List<string> _queryHistory = new();
    private readonly QueryPlanHistoryService _queryPlanHistory = new();

    private System.ComponentModel.IContainer? components = null;
    private MenuStrip menuMain = null!;
    private ToolStripMenuItem menuFile = null!;
    private ToolStripMenuItem menuOpenSqlite = null!;
    private ToolStripMenuItem menuOpenAccess = null!;
    private ToolStripMenuItem menuConnectSqlServer = null!;
    private ToolStripMenuItem menuConnectMySql = null!;
    private ToolStripMenuItem menuConnectPostgreSql = null!;
    private ToolStripMenuItem menuRecent = null!;
    private ToolStripMenuItem menuExit = null!;
    private ToolStripMenuItem menuDatabase = null!;
    private ToolStripMenuItem menuNewQuery = null!;
    private ToolStripMenuItem menuRefresh = null!;
    private ToolStripMenuItem menuExportCurrent = null!;
    private ToolStripMenuItem menuImportCsv = null!;
    private ToolStripMenuItem menuScriptObject = null!;
    private ToolStripMenuItem menuBackupFileDatabase = null!;
    private ToolStripMenuItem menuCopyConnectionInfo = null!;
    private ToolStripMenuItem menuClearHistory = null!;
    private ToolStripMenuItem menuGlobalSearch = null!;
    private ToolStripMenuItem menuSchemaDesigner = null!;
    private ToolStripMenuItem menuSmartBackup = null!;
    private ToolStripMenuItem menuInsertSnippet = null!;
    private ToolStripMenuItem menuView = null!;
    private ToolStripMenuItem menuCloseTab = null!;
    private ToolStripMenuItem menuCloseAllTabs = null!;
    private ToolStripMenuItem menuTools = null!;
    private ToolStripMenuItem menuDataCompare = null!;
    private ToolStripMenuItem menuSchemaCompare = null!;
    private ToolStripMenuItem menuConnectionHealth = null!;
    private ToolStripMenuItem menuDataQuality = null!;
    private ToolStripMenuItem menuBulkTemplates = null!;
    private ToolStripMenuItem menuAuditLog = null!;
    private ToolStripMenuItem menuClearAuditLog = null!;
    private ToolStripMenuItem menuSqlBookmarks = null!;
    private ToolStripMenuItem menuToggleReadOnly = null!;
    private ToolStripMenuItem menuCopySafeConnectionString = null!;
    private ToolStripMenuItem menuSaveWorkspace = null!;
    private ToolStripMenuItem menuRestoreWorkspace = null!;
    private ToolStripMenuItem menuExportJson = null!;
    private ToolStripMenuItem menuMaskedCopy = null!;
    private ToolStripMenuItem menuDuplicateFinder = null!;
    private ToolStripMenuItem menuResultStats = null!;
    private ToolStripMenuItem menuIndexAdvisor = null!;
    private ToolStripMenuItem menuSchemaExport = null!;
    private ToolStripMenuItem menuDependencies = null!;
    private ToolStripMenuItem menuProfileQuery = null!;
    private ToolStripMenuItem menuParameterRunner = null!;
    private ToolStripMenuItem menuCopyGridTsv = null!;
    private ToolStripMenuItem menuCsvDialect = null!;
    private ToolStripMenuItem menuRelationships = null!;
    private ToolStripMenuItem menuIntegrityCheck = null!;
    private ToolStripMenuItem menuMigrationSnapshot = null!;
    private ToolStripMenuItem menuGenerateData = null!;
    private ToolStripMenuItem menuSqlTemplates = null!;
    private ToolStripMenuItem menuFavoriteObject = null!;
    private ToolStripMenuItem menuScratchpadSave = null!;
    private ToolStripMenuItem menuQuickCount = null!;
    private ToolStripMenuItem menuCopyObjectName = null!;
    private ToolStripMenuItem menuOpenParentFolder = null!;
    private ToolStripMenuItem menuObjectFinder = null!;
    private ToolStripMenuItem menuTableMaintenance = null!;
    private ToolStripMenuItem menuErMap = null!;
    private ToolStripMenuItem menuCopyCreateTable = null!;
    private ToolStripMenuItem menuCopySelectTop = null!;
    private ToolStripMenuItem menuShowPlanHistory = null!;
    private ToolStripMenuItem menuClearPlanHistory = null!;
    private ToolStripMenuItem menuDuplicateTab = null!;
    private ToolStripMenuItem menuUppercaseSql = null!;
    private ToolStripMenuItem menuCopyConnectionSummary = null!;
    private ToolStripMenuItem menuSchemaSync = null!;
    private ToolStripMenuItem menuDataTransfer = null!;
    private ToolStripMenuItem menuDataCleanup = null!;
    private ToolStripMenuItem menuCommentSql = null!;
    private ToolStripMenuItem menuUncommentSql = null!;
    private ToolStripMenuItem menuNormalizeSql = null!;
    private ToolStripMenuItem menuCountStatements = null!;
    private ToolStripMenuItem menuCloseOtherTabs = null!;
    private ToolStripMenuItem menuCopyTabSql = null!;
    private ToolStripMenuItem menuDashboard = null!;
    private ToolStripMenuItem menuColumnProfiler = null!;
    private ToolStripMenuItem menuFkImpact = null!;
    private ToolStripMenuItem menuBatchExport = null!;
    private ToolStripMenuItem menuCommandPalette = null!;
    private ToolStripMenuItem menuCloneTableScript = null!;
    private ToolStripMenuItem menuAutosaveNow = null!;
    private ToolStripMenuItem menuMultiResult = null!;
    private ToolStripMenuItem menuTransactionConsole = null!;
    private ToolStripMenuItem menuSchemaHistory = null!;
    private ToolStripMenuItem menuQueryDiagnostics = null!;
    private ToolStripMenuItem menuPendingChanges = null!;
    private ToolStripMenuItem menuCopyWhere = null!;
    private ToolStripMenuItem menuExportSelectedRows = null!;
    private ToolStripMenuItem menuConnectionSnapshot = null!;
    private ToolStripMenuItem menuSafeDeleteTemplate = null!;
    private ToolStripMenuItem menuSafeUpdateTemplate = null!;
    private ToolStripMenuItem menuSessionRecovery = null!;
    private ToolStripMenuItem menuImportMapping = null!;
    private ToolStripMenuItem menuMetadataExplorer = null!;
    private ToolStripMenuItem menuDataSampling = null!;
    private ToolStripMenuItem menuBatchRunner = null!;
    private ToolStripMenuItem menuBackupVerify = null!;
    private ToolStripMenuItem menuSchemaDocs = null!;
    private ToolStripMenuItem menuResultCompare = null!;
    private ToolStripMenuItem menuConnectionDiagnosticsV12 = null!;
    private ToolStripMenuItem menuCopyPkWhere = null!;
    private ToolStripMenuItem menuCopySafeDeletePk = null!;
    private ToolStripMenuItem menuCopySafeUpdatePk = null!;
    private ToolStripMenuItem menuSqlPreflightV13 = null!;
    private ToolStripMenuItem menuDataLineageV13 = null!;
    private ToolStripMenuItem menuPackageExportV13 = null!;
    private ToolStripMenuItem menuSavedFilters = null!;
    private ToolStripMenuItem menuConnectionPresetsV13 = null!;
    private ToolStripMenuItem menuQueryRecoveryV13 = null!;
    private ToolStripMenuItem menuBulkDeleteScript = null!;
    private ToolStripMenuItem menuBulkUpdateScript = null!;
    private ToolStripMenuItem menuRecoverySnapshot = null!;
    private ToolStripMenuItem menuAccessSchema = null!;
    private ToolStripMenuItem menuDatabaseConvert = null!;
    private ToolStripMenuItem menuDatabaseExport = null!;
    private ToolStripMenuItem menuMdbMigrationV18 = null!;
    private ToolStripMenuItem menuMdbMigrationV19 = null!;
    private ToolStripMenuItem menuMdbMigrationV20 = null!;
    private ToolStripMenuItem menuMdbMigrationV21 = null!;
    private ToolStripMenuItem menuMySqlDump = null!;
    private ToolStrip toolMain = null!;
    private ToolStripButton btnOpenSqlite = null!;
    private ToolStripButton btnOpenAccess = null!;
    private ToolStripButton btnSqlServer = null!;
    private ToolStripButton btnMySql = null!;
    private ToolStripButton btnPostgreSql = null!;
    private ToolStripButton btnNewQuery = null!;
    private ToolStripButton btnRefresh = null!;
    private ToolStripTextBox txtTreeSearch = null!;
    private ToolStripComboBox cboRowLimit = null!;
    private SplitContainer splitMain = null!;
    private TreeView treeConnections = null!;
    private TabControl tabWorkspace = null!;
    private StatusStrip statusMain = null!;
    private ToolStripStatusLabel lblStatus = null!;
    private ToolStripStatusLabel lblConnection = null!;
    private ContextMenuStrip ctxTree = null!;
    private ToolStripMenuItem ctxNewQuery = null!;
    private ToolStripMenuItem ctxRefresh = null!;
    private ToolStripMenuItem ctxCloseConnection = null!;

    public MainForm()
    {
        // The control fields start as null! placeholders, so InitializeComponent must run before
        // cboRowLimit or menuRecent are used further down.
        InitializeComponent();
        _settings = _settingsService.Load();
        _queryHistory.AddRange(_settings.QueryHistory);
        // The saved row limit is raised to at least 10. A saved 0 or 5 shows as 10, while 250
        // stays 250.
        cboRowLimit.Text = Math.Max(10, _settings.DefaultRowLimit).ToString();
        UpdateRecentMenu();
    }


    /// <summary>
    /// Each selected file is connected in turn, and each await finishes testing and loading the
    /// tree before the next file starts. ReadWriteCreate opens the file for writing and creates it
    /// if it does not exist.
    /// </summary>
    private async void menuOpenSqlite_Click(object? sender, EventArgs e)
    {
        using var dialog = new OpenFileDialog { Title = "Open SQLite database", Filter = "SQLite databases (*.db;*.sqlite;*.sqlite3)|*.db;*.sqlite;*.sqlite3|All files (*.*)|*.*", Multiselect = true };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        foreach (var file in dialog.FileNames)
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = file, Mode = SqliteOpenMode.ReadWriteCreate };
            await AddConnectionAsync(new DatabaseConnectionInfo { Name = System.IO.Path.GetFileName(file), Kind = DatabaseKind.SQLite, FilePath = file, ConnectionString = builder.ToString() });
        }
    }

    /// <summary>
    /// The OLE DB connection string is built by putting the chosen path straight into the ACE
    /// provider string. The node name is the file name without its folder.
    /// </summary>
    private async void menuOpenAccess_Click(object? sender, EventArgs e)
    {
        using var dialog = new OpenFileDialog { Title = "Open Microsoft Access database", Filter = "Access databases (*.mdb;*.accdb)|*.mdb;*.accdb|All files (*.*)|*.*", Multiselect = true };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        foreach (var file in dialog.FileNames)
            await AddConnectionAsync(new DatabaseConnectionInfo
            {
                Name = System.IO.Path.GetFileName(file),
                Kind = DatabaseKind.Access,
                FilePath = file,
                ConnectionString = $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={file};Persist Security Info=False;"
            });
    }

    /// <summary>
    /// A connection is added only when the dialog returns OK and also supplies a ConnectionInfo.
    /// </summary>
    private async void menuConnectSqlServer_Click(object? sender, EventArgs e)
    {
        using var dialog = new SqlServerConnectionForm();
        if (dialog.ShowDialog(this) == DialogResult.OK && dialog.ConnectionInfo != null) await AddConnectionAsync(dialog.ConnectionInfo);
    }


    /// <summary>
    /// Any failure, from the provider lookup through the tree load, is caught here and shown in a
    /// message box. Callers can therefore discard the returned task without missing an error.
    /// </summary>
    private async Task AddConnectionAsync(DatabaseConnectionInfo info)
    {
        try
        {
            // Uses the same duplicate rule as RememberConnection. For example, one SQLite file
            // opened once as C:\Data\a.db and again as c:\data\A.DB counts as already open.
            var duplicate = _connections.FirstOrDefault(x => x.Kind == info.Kind && string.Equals(x.ConnectionString, info.ConnectionString, StringComparison.OrdinalIgnoreCase));
            if (duplicate != null)
            {
                // Only root nodes are searched, and they are matched by reference to the existing
                // info object. If no root matches, the selection is cleared.
                treeConnections.SelectedNode = treeConnections.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag == duplicate);
                SetStatus($"Already open: {info.Name}");
                return;
            }

            SetStatus($"Connecting to {info.Name}...");
            var provider = _providerFactory.Get(info.Kind);
            // The connection is added to the list and made active only after this test succeeds. A
            // failed test leaves both unchanged.
            await provider.TestConnectionAsync(info);
            _connections.Add(info);
            _activeConnection = info;
            _auditLog.Write(new AuditLogEntry { Action = "Connect", Connection = info.Name, Kind = info.Kind, Details = "Connection opened" });
            RememberConnection(info);
            await LoadConnectionNodeAsync(info);
            lblConnection.Text = $"{provider.DisplayName}: {info.Name}";
            SetStatus("Connected");
        }
        catch (Exception ex)
        {
            // The extra install hint is added to the error message only for Access connections.
            var help = info.Kind == DatabaseKind.Access ? "\n\nInstall Microsoft Access Database Engine (ACE) matching this app's 32/64-bit architecture." : "";
            MessageBox.Show(this, ex.Message + help, "Connection failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            SetStatus("Connection failed");
        }
    }

    /// <summary>
    /// Keeps the recent list newest first, with no duplicates and at most 12 entries. For example,
    /// 12 stored entries plus a new one gives 13, and RemoveRange(12, 1) drops the oldest. A
    /// reconnect moves its entry back to the top. The current row limit is saved with the same
    /// write.
    /// </summary>
    private void RememberConnection(DatabaseConnectionInfo info)
    {
        _settings.RecentConnections.RemoveAll(x => x.Kind == info.Kind && string.Equals(x.ConnectionString, info.ConnectionString, StringComparison.OrdinalIgnoreCase));
        _settings.RecentConnections.Insert(0, info);
        if (_settings.RecentConnections.Count > 12) _settings.RecentConnections.RemoveRange(12, _settings.RecentConnections.Count - 12);
        _settings.DefaultRowLimit = GetRowLimit();
        _settingsService.Save(_settings);
        UpdateRecentMenu();
    }

    /// <summary>
    /// Rebuilds the Recent submenu from the start on every call. The submenu is disabled when the
    /// saved list is empty.
    /// </summary>
    private void UpdateRecentMenu()
    {
        menuRecent.DropDownItems.Clear();
        foreach (var item in _settings.RecentConnections.Take(12))
        {
            var recent = new ToolStripMenuItem($"{item.Kind}  |  {item.Name}") { Tag = item };
            // Clicking an entry runs the full connect path again. If that connection is still
            // open, the duplicate check only selects its node and reports "Already open".
            recent.Click += (_, _) => _ = AddConnectionAsync(item);
            menuRecent.DropDownItems.Add(recent);
        }
        menuRecent.Enabled = menuRecent.DropDownItems.Count > 0;
    }

    /// <summary>
    /// Rebuilds the tree node for one connection. Any root already tagged with the same info object
    /// is removed first, so refreshing never leaves two copies of the node.
    /// </summary>
    private async Task LoadConnectionNodeAsync(DatabaseConnectionInfo info)
    {
        var old = treeConnections.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag == info);
        if (old != null) treeConnections.Nodes.Remove(old);
        var root = new TreeNode(info.Name) { Tag = info, ToolTipText = info.FilePath ?? info.ConnectionString };
        // Keys match case-insensitively, and the values become the six group folders in the order
        // they are added here.
        var groups = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase)
        {
            ["table"] = new("Tables"), ["view"] = new("Views"), ["procedure"] = new("Procedures"),
            ["function"] = new("Functions"), ["trigger"] = new("Triggers"), ["index"] = new("Indexes")
        };
        root.Nodes.AddRange(groups.Values.ToArray());
        treeConnections.Nodes.Add(root);
        var provider = _providerFactory.Get(info.Kind);
        foreach (var obj in await provider.GetObjectsAsync(info))
        {
            // Each object goes to the first group key that appears anywhere in its type text, and
            // anything unmatched goes under Tables. For example, "BASE TABLE" lands in Tables,
            // "MATERIALIZED VIEW" in Views, and "SEQUENCE" falls back to Tables.
            string key = groups.Keys.FirstOrDefault(k => obj.Type.Contains(k, StringComparison.OrdinalIgnoreCase)) ?? "table";
            // Object nodes carry a DatabaseTreeItem with both the connection and the object.
            // Double-click handling depends on that tag, while roots and group folders do not
            // carry it.
            groups[key].Nodes.Add(new TreeNode(obj.Name) { Tag = new DatabaseTreeItem(info, obj), ToolTipText = obj.Type });
        }

        // Groups left with no objects are kept in the tree but drawn in gray text.
        foreach (var empty in groups.Values.Where(n => n.Nodes.Count == 0)) empty.ForeColor = SystemColors.GrayText;
        // Selects the new root and then calls ApplyTreeFilter, so the new node is handled in the
        // same way as the nodes already in the tree.
        root.Expand(); groups["table"].Expand(); treeConnections.SelectedNode = root; ApplyTreeFilter();
    }
    private void treeConnections_AfterSelect(object? sender, TreeViewEventArgs e)
    {
        // The status label here shows the kind, not the provider's DisplayName that
        // AddConnectionAsync shows after a successful connect.
        _activeConnection = GetConnectionFromNode(e.Node);
        lblConnection.Text = _activeConnection == null ? "No connection" : $"{_activeConnection.Kind}: {_activeConnection.Name}";
    }

    // A right-click selects its node, so the tree's menu acts on the node clicked, not the one selected before.
    private void treeConnections_NodeMouseClick(object? sender, TreeNodeMouseClickEventArgs e) { if (e.Button == MouseButtons.Right) treeConnections.SelectedNode = e.Node; }

    private async void treeConnections_NodeMouseDoubleClick(object? sender, TreeNodeMouseClickEventArgs e)
    {
        // Roots and group folders do not carry a DatabaseTreeItem, so double-clicking them does
        // nothing.
        if (e.Node.Tag is not DatabaseTreeItem item) return;
        // Tables and views open their data. Procedures open a query tab with a CALL (MySQL) or EXEC
        // call using the provider's quoting. Any other object type does nothing on double-click.
        if (item.Object.Type.Contains("table", StringComparison.OrdinalIgnoreCase) || item.Object.Type.Contains("view", StringComparison.OrdinalIgnoreCase))
            await OpenTableTab(item.Connection, item.Object.Name);
        else if (item.Object.Type.Contains("procedure", StringComparison.OrdinalIgnoreCase))
            CreateQueryTab(item.Connection, $"{(item.Connection.Kind == DatabaseKind.MySql ? "CALL" : "EXEC")} {_providerFactory.Get(item.Connection.Kind).QuoteIdentifier(item.Object.Name)};");
    }

    /// <summary>
    /// Reads one page of a table into the tab's grid. Any error is shown in a message box, and the
    /// grid keeps the page it was showing before.
    /// </summary>
    private async Task LoadTablePageAsync(TableTabState state)
    {
        try
        {
            // The row limit is read again on every load, so a change in the box applies from the
            // next page request onward.
            int limit = GetRowLimit();
            SetStatus($"Loading {state.TableName}, page {state.Page + 1}...");
            // The offset is Page times the limit. For example, Page 2 with a limit of 100 skips
            // 200 rows and reads rows 201 to 300, which the label shows as "Page 3".
            var data = await _providerFactory.Get(state.Connection.Kind).GetTableDataAsync(state.Connection, state.TableName, limit, state.Page * limit);
            // Primary-key columns are marked "Key" = "PRI" for + Row, and may hold DBNull until the
            // database generates the key on save, so the loaded table's own key constraints and
            // auto-increment (which would number new rows from the page's highest key) are dropped.
            data.PrimaryKey = null; foreach (DataColumn col in data.Columns) if (state.Metadata?.Columns.Any(x => x.IsPrimaryKey && x.Name.Equals(col.ColumnName, StringComparison.OrdinalIgnoreCase)) == true) { col.ExtendedProperties["Key"] = "PRI"; col.AllowDBNull = true; col.Unique = false; col.AutoIncrement = false; }
            // AcceptChanges marks every loaded row Unchanged. Only edits made in the grid after
            // loading then count as changed rows.
            // The new-row line is dropped while rebinding: Mono's auto-sizing grid fails on it while
            // the columns are being rebuilt, so a page could not reload during Edit.
            data.AcceptChanges(); state.Grid.AllowUserToAddRows = false; state.Grid.DataSource = data; state.Grid.AllowUserToAddRows = !state.Grid.ReadOnly; state.Data = data;
            // The stored Page starts at zero, so the label adds one to show pages counting from 1.
            state.PageLabel.Text = $"Page {state.Page + 1} • {data.Rows.Count} row(s)";
            SetStatus($"Loaded {data.Rows.Count} rows from {state.TableName}");
            // An empty page after the first moves Page back by one and marks the label "End". For
            // example, with 250 rows and a limit of 100, Page 3 reads at offset 300 and gets 0
            // rows. Page then becomes 2, and the label reads "Page 4 • 0 row(s) • End".
            if (data.Rows.Count == 0 && state.Page > 0) { state.Page = Math.Max(0, state.Page - 1); state.PageLabel.Text += " • End"; }
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Open table failed", MessageBoxButtons.OK, MessageBoxIcon.Error); SetStatus("Open table failed"); }
    }
}
