using Microsoft.Data.SqlClient;
using MySqlConnector;
using Npgsql;

namespace TordeRa.Forms;

public partial class MainForm : Form
{
    #region Windows Form Designer generated code

    /// <summary>
    /// Fill-docked splitMain is added first so the bars claim edges first; toolbar buttons reuse
    /// menu handlers.
    /// </summary>
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.menuFile = new System.Windows.Forms.ToolStripMenuItem("File");
            this.menuOpenSqlite = new System.Windows.Forms.ToolStripMenuItem("Open SQLite (.db/.sqlite)...");
            this.menuOpenAccess = new System.Windows.Forms.ToolStripMenuItem("Open Access (.mdb/.accdb)...");
            this.menuConnectSqlServer = new System.Windows.Forms.ToolStripMenuItem("Connect SQL Server...");
            this.menuConnectMySql = new System.Windows.Forms.ToolStripMenuItem("Connect MySQL / MariaDB...");
            this.menuConnectPostgreSql = new System.Windows.Forms.ToolStripMenuItem("Connect PostgreSQL...");
            this.menuRecent = new System.Windows.Forms.ToolStripMenuItem("Recent Connections");
            this.menuExit = new System.Windows.Forms.ToolStripMenuItem("Exit");
            this.menuDatabase = new System.Windows.Forms.ToolStripMenuItem("Database");
            this.menuNewQuery = new System.Windows.Forms.ToolStripMenuItem("New SQL Query");
            this.menuRefresh = new System.Windows.Forms.ToolStripMenuItem("Refresh Connection");
            this.menuExportCurrent = new System.Windows.Forms.ToolStripMenuItem("Export Current Grid to CSV...");
            this.menuImportCsv = new System.Windows.Forms.ToolStripMenuItem("Import CSV into Current Table...");
            this.menuScriptObject = new System.Windows.Forms.ToolStripMenuItem("Script Selected Object");
            this.menuBackupFileDatabase = new System.Windows.Forms.ToolStripMenuItem("Backup File Database...");
            this.menuCopyConnectionInfo = new System.Windows.Forms.ToolStripMenuItem("Copy Connection Info");
            this.menuClearHistory = new System.Windows.Forms.ToolStripMenuItem("Clear Query History");
            this.menuGlobalSearch = new System.Windows.Forms.ToolStripMenuItem("Search Across Database...");
            this.menuSchemaDesigner = new System.Windows.Forms.ToolStripMenuItem("Schema Designer / SQL Generator...");
            this.menuSmartBackup = new System.Windows.Forms.ToolStripMenuItem("Smart Backup (ZIP)...");
            this.menuInsertSnippet = new System.Windows.Forms.ToolStripMenuItem("SQL Snippets...");
            this.menuView = new System.Windows.Forms.ToolStripMenuItem("Workspace");
            this.menuCloseTab = new System.Windows.Forms.ToolStripMenuItem("Close Current Tab");
            this.menuCloseAllTabs = new System.Windows.Forms.ToolStripMenuItem("Close All Tabs");
            this.menuTools = new System.Windows.Forms.ToolStripMenuItem("Tools");
            this.menuDataCompare = new System.Windows.Forms.ToolStripMenuItem("Data Compare...");
            this.menuSchemaCompare = new System.Windows.Forms.ToolStripMenuItem("Schema Compare...");
            this.menuConnectionHealth = new System.Windows.Forms.ToolStripMenuItem("Connection Health");
            this.menuDataQuality = new System.Windows.Forms.ToolStripMenuItem("Data Quality Report");
            this.menuBulkTemplates = new System.Windows.Forms.ToolStripMenuItem("Bulk SQL Templates");
            this.menuAuditLog = new System.Windows.Forms.ToolStripMenuItem("Open Audit Log");
            this.menuClearAuditLog = new System.Windows.Forms.ToolStripMenuItem("Clear Audit Log");
            this.menuSqlBookmarks = new System.Windows.Forms.ToolStripMenuItem("SQL Bookmarks...");
            this.menuToggleReadOnly = new System.Windows.Forms.ToolStripMenuItem("Toggle Connection Read-only Lock");
            this.menuCopySafeConnectionString = new System.Windows.Forms.ToolStripMenuItem("Copy Masked Connection String");
            this.menuSaveWorkspace = new System.Windows.Forms.ToolStripMenuItem("Save Workspace");
            this.menuRestoreWorkspace = new System.Windows.Forms.ToolStripMenuItem("Restore Last Workspace");
            this.menuExportJson = new System.Windows.Forms.ToolStripMenuItem("Export Current Grid to JSON...");
            this.menuMaskedCopy = new System.Windows.Forms.ToolStripMenuItem("Create Masked Data Copy");
            this.menuDuplicateFinder = new System.Windows.Forms.ToolStripMenuItem("Duplicate Finder...");
            this.menuResultStats = new System.Windows.Forms.ToolStripMenuItem("Result Statistics");
            this.menuIndexAdvisor = new System.Windows.Forms.ToolStripMenuItem("Index Advisor...");
            this.menuSchemaExport = new System.Windows.Forms.ToolStripMenuItem("Export Full Schema Script...");
            this.menuDependencies = new System.Windows.Forms.ToolStripMenuItem("Object Dependencies");
            this.menuProfileQuery = new System.Windows.Forms.ToolStripMenuItem("Profile Current Query");
            this.menuParameterRunner = new System.Windows.Forms.ToolStripMenuItem("SQL Parameter Runner...");
            this.menuCopyGridTsv = new System.Windows.Forms.ToolStripMenuItem("Copy Current Grid as TSV");
            this.menuCsvDialect = new System.Windows.Forms.ToolStripMenuItem("Detect CSV Dialect...");
            this.menuRelationships = new System.Windows.Forms.ToolStripMenuItem("Relationship Explorer...");
            this.menuIntegrityCheck = new System.Windows.Forms.ToolStripMenuItem("Database Integrity Check...");
            this.menuMigrationSnapshot = new System.Windows.Forms.ToolStripMenuItem("Generate Migration Snapshot...");
            this.menuGenerateData = new System.Windows.Forms.ToolStripMenuItem("Sample Data Generator...");
            this.menuSqlTemplates = new System.Windows.Forms.ToolStripMenuItem("Query Templates...");
            this.menuFavoriteObject = new System.Windows.Forms.ToolStripMenuItem("Toggle Favorite Object");
            this.menuScratchpadSave = new System.Windows.Forms.ToolStripMenuItem("Save Query to Scratchpad");
            this.menuQuickCount = new System.Windows.Forms.ToolStripMenuItem("Quick Table Row Count");
            this.menuCopyObjectName = new System.Windows.Forms.ToolStripMenuItem("Copy Selected Object Name");
            this.menuOpenParentFolder = new System.Windows.Forms.ToolStripMenuItem("Open Database Folder");
            this.menuObjectFinder = new System.Windows.Forms.ToolStripMenuItem("Database Object Finder...");
            this.menuTableMaintenance = new System.Windows.Forms.ToolStripMenuItem("Table Maintenance Center...");
            this.menuErMap = new System.Windows.Forms.ToolStripMenuItem("ER / Relationship Map...");
            this.menuCopyCreateTable = new System.Windows.Forms.ToolStripMenuItem("Copy CREATE TABLE Script");
            this.menuCopySelectTop = new System.Windows.Forms.ToolStripMenuItem("Copy SELECT Sample");
            this.menuShowPlanHistory = new System.Windows.Forms.ToolStripMenuItem("Show Query Plan History");
            this.menuClearPlanHistory = new System.Windows.Forms.ToolStripMenuItem("Clear Query Plan History");
            this.menuDuplicateTab = new System.Windows.Forms.ToolStripMenuItem("Duplicate SQL Query Tab");
            this.menuUppercaseSql = new System.Windows.Forms.ToolStripMenuItem("Uppercase SQL Keywords");
            this.menuCopyConnectionSummary = new System.Windows.Forms.ToolStripMenuItem("Copy Connection Summary");
            this.menuSchemaSync = new System.Windows.Forms.ToolStripMenuItem("Schema Sync Planner...");
            this.menuDataTransfer = new System.Windows.Forms.ToolStripMenuItem("Data Transfer Script Builder...");
            this.menuDataCleanup = new System.Windows.Forms.ToolStripMenuItem("Data Cleanup Analyzer");
            this.menuCommentSql = new System.Windows.Forms.ToolStripMenuItem("Comment SQL Selection");
            this.menuUncommentSql = new System.Windows.Forms.ToolStripMenuItem("Uncomment SQL Selection");
            this.menuNormalizeSql = new System.Windows.Forms.ToolStripMenuItem("Normalize SQL Whitespace");
            this.menuCountStatements = new System.Windows.Forms.ToolStripMenuItem("Count SQL Statements");
            this.menuCloseOtherTabs = new System.Windows.Forms.ToolStripMenuItem("Close Other Tabs");
            this.menuCopyTabSql = new System.Windows.Forms.ToolStripMenuItem("Copy Current Query SQL");
            this.menuDashboard = new System.Windows.Forms.ToolStripMenuItem("Database Dashboard...");
            this.menuColumnProfiler = new System.Windows.Forms.ToolStripMenuItem("Column Profiler...");
            this.menuFkImpact = new System.Windows.Forms.ToolStripMenuItem("Foreign Key Impact...");
            this.menuBatchExport = new System.Windows.Forms.ToolStripMenuItem("Batch Export Center...");
            this.menuCommandPalette = new System.Windows.Forms.ToolStripMenuItem("Command Palette...");
            this.menuCloneTableScript = new System.Windows.Forms.ToolStripMenuItem("Copy Clone Table Script");
            this.menuAutosaveNow = new System.Windows.Forms.ToolStripMenuItem("Autosave Workspace Now");
            this.menuMultiResult = new System.Windows.Forms.ToolStripMenuItem("Multi-Result Query Runner...");
            this.menuTransactionConsole = new System.Windows.Forms.ToolStripMenuItem("Transaction Console...");
            this.menuSchemaHistory = new System.Windows.Forms.ToolStripMenuItem("Schema History...");
            this.menuQueryDiagnostics = new System.Windows.Forms.ToolStripMenuItem("Query Diagnostics...");
            this.menuPendingChanges = new System.Windows.Forms.ToolStripMenuItem("Pending Table Changes");
            this.menuCopyWhere = new System.Windows.Forms.ToolStripMenuItem("Copy WHERE from Selected Row");
            this.menuExportSelectedRows = new System.Windows.Forms.ToolStripMenuItem("Export Selected Rows to CSV...");
            this.menuConnectionSnapshot = new System.Windows.Forms.ToolStripMenuItem("Connection Snapshot");
            this.menuSafeDeleteTemplate = new System.Windows.Forms.ToolStripMenuItem("Safe DELETE Template");
            this.menuSafeUpdateTemplate = new System.Windows.Forms.ToolStripMenuItem("Safe UPDATE Template");
            this.menuSessionRecovery = new System.Windows.Forms.ToolStripMenuItem("Session Recovery Status");
            this.menuImportMapping = new System.Windows.Forms.ToolStripMenuItem("Import Mapping Preview...");
            this.menuMetadataExplorer = new System.Windows.Forms.ToolStripMenuItem("Table Metadata Explorer...");
            this.menuDataSampling = new System.Windows.Forms.ToolStripMenuItem("Data Sampling...");
            this.menuBatchRunner = new System.Windows.Forms.ToolStripMenuItem("SQL Batch Runner...");
            this.menuBackupVerify = new System.Windows.Forms.ToolStripMenuItem("Backup Verification...");
            this.menuSchemaDocs = new System.Windows.Forms.ToolStripMenuItem("Generate Schema Documentation...");
            this.menuResultCompare = new System.Windows.Forms.ToolStripMenuItem("Result-Set Compare...");
            this.menuConnectionDiagnosticsV12 = new System.Windows.Forms.ToolStripMenuItem("Connection Diagnostics v1.2");
            this.menuCopyPkWhere = new System.Windows.Forms.ToolStripMenuItem("Copy PK WHERE from Selected Row");
            this.menuCopySafeDeletePk = new System.Windows.Forms.ToolStripMenuItem("Safe DELETE by PK");
            this.menuCopySafeUpdatePk = new System.Windows.Forms.ToolStripMenuItem("Safe UPDATE by PK");
            this.menuSqlPreflightV13 = new System.Windows.Forms.ToolStripMenuItem("SQL Preflight Guard v1.3...");
            this.menuDataLineageV13 = new System.Windows.Forms.ToolStripMenuItem("Data Lineage v1.3...");
            this.menuPackageExportV13 = new System.Windows.Forms.ToolStripMenuItem("Database Package Export v1.3...");
            this.menuSavedFilters = new System.Windows.Forms.ToolStripMenuItem("Save Filter for Current Table...");
            this.menuConnectionPresetsV13 = new System.Windows.Forms.ToolStripMenuItem("Connection Presets v1.3...");
            this.menuQueryRecoveryV13 = new System.Windows.Forms.ToolStripMenuItem("Query Recovery Center v1.3...");
            this.menuBulkDeleteScript = new System.Windows.Forms.ToolStripMenuItem("Bulk DELETE Script from Selected Rows");
            this.menuBulkUpdateScript = new System.Windows.Forms.ToolStripMenuItem("Bulk UPDATE Template from Selected Rows");
            this.menuRecoverySnapshot = new System.Windows.Forms.ToolStripMenuItem("Save Query Recovery Snapshot");
            this.menuAccessSchema = new System.Windows.Forms.ToolStripMenuItem("MDB / Access Schema Editor...");
            this.menuDatabaseConvert = new System.Windows.Forms.ToolStripMenuItem("Convert Database (MDB / SQLite / MySQL / MSSQL / PostgreSQL)...");
            this.menuDatabaseExport = new System.Windows.Forms.ToolStripMenuItem("Export Database Tables...");
            this.menuMdbMigrationV18 = new System.Windows.Forms.ToolStripMenuItem("MDB Migration Center v1.8...");
            this.menuMdbMigrationV19 = new System.Windows.Forms.ToolStripMenuItem("MDB Migration Center v1.9 - Schema Transform / Reconcile...");
            this.menuMdbMigrationV20 = new System.Windows.Forms.ToolStripMenuItem("MDB Migration Center v2.0 - Edit / Export / Two-way Sync...");
            this.menuMdbMigrationV21 = new System.Windows.Forms.ToolStripMenuItem("MDB Migration Center v2.1 - Rules / Tombstone / Rollback...");
            this.menuMySqlDump = new System.Windows.Forms.ToolStripMenuItem("Export MySQL-compatible SQL Dump (.sql)...");
            this.toolMain = new System.Windows.Forms.ToolStrip();
            this.btnOpenSqlite = new System.Windows.Forms.ToolStripButton("SQLite");
            this.btnOpenAccess = new System.Windows.Forms.ToolStripButton("Access");
            this.btnSqlServer = new System.Windows.Forms.ToolStripButton("SQL Server");
            this.btnMySql = new System.Windows.Forms.ToolStripButton("MySQL");
            this.btnPostgreSql = new System.Windows.Forms.ToolStripButton("PostgreSQL");
            this.btnNewQuery = new System.Windows.Forms.ToolStripButton("New Query");
            this.btnRefresh = new System.Windows.Forms.ToolStripButton("Refresh");
            // Mono reports a ToolStripTextBox's preferred width as 0, so the hosted box's minimum width keeps it visible.
            this.txtTreeSearch = new System.Windows.Forms.ToolStripTextBox { Width = 180, ToolTipText = "Search database objects", TextBox = { MinimumSize = new System.Drawing.Size(180, 0) } };
            this.cboRowLimit = new System.Windows.Forms.ToolStripComboBox { Width = 80, DropDownStyle = ComboBoxStyle.DropDownList };
            this.splitMain = new System.Windows.Forms.SplitContainer();
            this.treeConnections = new System.Windows.Forms.TreeView();
            this.tabWorkspace = new System.Windows.Forms.TabControl();
            this.statusMain = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblConnection = new System.Windows.Forms.ToolStripStatusLabel();
            this.ctxTree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ctxNewQuery = new System.Windows.Forms.ToolStripMenuItem("New Query");
            this.ctxRefresh = new System.Windows.Forms.ToolStripMenuItem("Refresh");
            this.ctxCloseConnection = new System.Windows.Forms.ToolStripMenuItem("Close Connection");
            this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuOpenSqlite,
            this.menuOpenAccess,
            new System.Windows.Forms.ToolStripSeparator(),
            this.menuConnectSqlServer,
            this.menuConnectMySql,
            this.menuConnectPostgreSql,
            new System.Windows.Forms.ToolStripSeparator(),
            this.menuRecent,
            new System.Windows.Forms.ToolStripSeparator(),
            this.menuExit});
            this.menuDatabase.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.menuNewQuery,
                this.menuRefresh,
                this.menuScriptObject,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuImportCsv,
                this.menuExportCurrent,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuBackupFileDatabase,
                this.menuSmartBackup,
                this.menuCopyConnectionInfo,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuGlobalSearch,
                        this.menuSchemaDesigner,
                this.menuInsertSnippet,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuClearHistory,
                                                        new System.Windows.Forms.ToolStripSeparator(),
                        this.menuAccessSchema,
                this.menuDatabaseConvert,
                this.menuDatabaseExport,
                this.menuMdbMigrationV18,
                this.menuMdbMigrationV19,
                this.menuMdbMigrationV20,
                this.menuMdbMigrationV21,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuMySqlDump});
            this.menuView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.menuSaveWorkspace,
                this.menuRestoreWorkspace,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuCloseTab,
                this.menuCloseAllTabs,
                this.menuCloseOtherTabs,
                this.menuAutosaveNow,
                this.menuSessionRecovery});
            this.menuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.menuDataCompare,
                this.menuSchemaCompare,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuConnectionHealth,
                this.menuDataQuality,
                this.menuBulkTemplates,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuSqlBookmarks,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuToggleReadOnly,
                this.menuCopySafeConnectionString,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuAuditLog,
                this.menuClearAuditLog,
                                                        new System.Windows.Forms.ToolStripSeparator(),
                this.menuExportJson,
                this.menuCopyGridTsv,
                this.menuMaskedCopy,
                this.menuResultStats,
                this.menuDuplicateFinder,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuIndexAdvisor,
                this.menuSchemaExport,
                this.menuDependencies,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuProfileQuery,
                this.menuParameterRunner,
                this.menuCsvDialect,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuRelationships,
                this.menuIntegrityCheck,
                this.menuMigrationSnapshot,
                this.menuGenerateData,
                this.menuSqlTemplates,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuFavoriteObject,
                this.menuScratchpadSave,
                this.menuQuickCount,
                this.menuCopyObjectName,
                this.menuOpenParentFolder,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuObjectFinder,
                this.menuTableMaintenance,
                this.menuErMap,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuCopyCreateTable,
                this.menuCopySelectTop,
                this.menuCopyConnectionSummary,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuShowPlanHistory,
                this.menuClearPlanHistory,
                this.menuDuplicateTab,
                this.menuUppercaseSql,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuSchemaSync,
                this.menuDataTransfer,
                this.menuDataCleanup,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuCommentSql,
                this.menuUncommentSql,
                this.menuNormalizeSql,
                this.menuCountStatements,
                this.menuCopyTabSql,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuDashboard,
                this.menuColumnProfiler,
                this.menuFkImpact,
                this.menuBatchExport,
                this.menuCloneTableScript,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuCommandPalette,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuMultiResult,
                this.menuTransactionConsole,
                this.menuSchemaHistory,
                this.menuQueryDiagnostics,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuPendingChanges,
                this.menuCopyWhere,
                this.menuExportSelectedRows,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuConnectionSnapshot,
                this.menuSafeDeleteTemplate,
                this.menuSafeUpdateTemplate,
                this.menuImportMapping,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuMetadataExplorer,
                this.menuDataSampling,
                this.menuBatchRunner,
                this.menuBackupVerify,
                this.menuSchemaDocs,
                this.menuResultCompare,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuConnectionDiagnosticsV12,
                this.menuCopyPkWhere,
                this.menuCopySafeDeletePk,
                this.menuCopySafeUpdatePk,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuSqlPreflightV13,
                this.menuDataLineageV13,
                this.menuPackageExportV13,
                this.menuSavedFilters,
                this.menuConnectionPresetsV13,
                this.menuQueryRecoveryV13,
                this.menuRecoverySnapshot,
                new System.Windows.Forms.ToolStripSeparator(),
                this.menuBulkDeleteScript,
                this.menuBulkUpdateScript});
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuFile, this.menuDatabase, this.menuTools, this.menuView });
            this.menuOpenSqlite.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.menuNewQuery.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.menuRefresh.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.menuCloseTab.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.W)));
            this.menuOpenSqlite.Click += new System.EventHandler(this.menuOpenSqlite_Click);
            this.menuOpenAccess.Click += new System.EventHandler(this.menuOpenAccess_Click);
            this.menuConnectSqlServer.Click += new System.EventHandler(this.menuConnectSqlServer_Click);
            this.menuConnectMySql.Click += new System.EventHandler(this.menuConnectMySql_Click);
            this.menuConnectPostgreSql.Click += new System.EventHandler(this.menuConnectPostgreSql_Click);
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            this.menuNewQuery.Click += new System.EventHandler(this.menuNewQuery_Click);
            this.menuRefresh.Click += new System.EventHandler(this.menuRefresh_Click);
            this.menuExportCurrent.Click += new System.EventHandler(this.menuExportCurrent_Click);
            this.menuImportCsv.Click += new System.EventHandler(this.menuImportCsv_Click);
            this.menuScriptObject.Click += new System.EventHandler(this.menuScriptObject_Click);
            this.menuBackupFileDatabase.Click += new System.EventHandler(this.menuBackupFileDatabase_Click);
            this.menuCopyConnectionInfo.Click += new System.EventHandler(this.menuCopyConnectionInfo_Click);
            this.menuClearHistory.Click += new System.EventHandler(this.menuClearHistory_Click);
            this.menuGlobalSearch.Click += new System.EventHandler(this.menuGlobalSearch_Click);
            this.menuSchemaDesigner.Click += new System.EventHandler(this.menuSchemaDesigner_Click);
            this.menuSmartBackup.Click += new System.EventHandler(this.menuSmartBackup_Click);
            this.menuInsertSnippet.Click += new System.EventHandler(this.menuInsertSnippet_Click);
            this.menuCloseTab.Click += new System.EventHandler(this.menuCloseTab_Click);
            this.menuCloseAllTabs.Click += new System.EventHandler(this.menuCloseAllTabs_Click);
            this.menuDataCompare.Click += new System.EventHandler(this.menuDataCompare_Click);
            this.menuSchemaCompare.Click += new System.EventHandler(this.menuSchemaCompare_Click);
            this.menuConnectionHealth.Click += new System.EventHandler(this.menuConnectionHealth_Click);
            this.menuDataQuality.Click += new System.EventHandler(this.menuDataQuality_Click);
            this.menuBulkTemplates.Click += new System.EventHandler(this.menuBulkTemplates_Click);
            this.menuAuditLog.Click += new System.EventHandler(this.menuAuditLog_Click);
            this.menuClearAuditLog.Click += new System.EventHandler(this.menuClearAuditLog_Click);
            this.menuSqlBookmarks.Click += new System.EventHandler(this.menuSqlBookmarks_Click);
            this.menuToggleReadOnly.Click += new System.EventHandler(this.menuToggleReadOnly_Click);
            this.menuCopySafeConnectionString.Click += new System.EventHandler(this.menuCopySafeConnectionString_Click);
            this.menuSaveWorkspace.Click += new System.EventHandler(this.menuSaveWorkspace_Click);
            this.menuRestoreWorkspace.Click += new System.EventHandler(this.menuRestoreWorkspace_Click);
            this.menuExportJson.Click += new System.EventHandler(this.menuExportJson_Click);
            this.menuMaskedCopy.Click += new System.EventHandler(this.menuMaskedCopy_Click);
            this.menuDuplicateFinder.Click += new System.EventHandler(this.menuDuplicateFinder_Click);
            this.menuResultStats.Click += new System.EventHandler(this.menuResultStats_Click);
            this.menuIndexAdvisor.Click += new System.EventHandler(this.menuIndexAdvisor_Click);
            this.menuSchemaExport.Click += new System.EventHandler(this.menuSchemaExport_Click);
            this.menuDependencies.Click += new System.EventHandler(this.menuDependencies_Click);
            this.menuProfileQuery.Click += new System.EventHandler(this.menuProfileQuery_Click);
            this.menuParameterRunner.Click += new System.EventHandler(this.menuParameterRunner_Click);
            this.menuCopyGridTsv.Click += new System.EventHandler(this.menuCopyGridTsv_Click);
            this.menuCsvDialect.Click += new System.EventHandler(this.menuCsvDialect_Click);
            this.menuRelationships.Click += new System.EventHandler(this.menuRelationships_Click);
            this.menuIntegrityCheck.Click += new System.EventHandler(this.menuIntegrityCheck_Click);
            this.menuMigrationSnapshot.Click += new System.EventHandler(this.menuMigrationSnapshot_Click);
            this.menuGenerateData.Click += new System.EventHandler(this.menuGenerateData_Click);
            this.menuSqlTemplates.Click += new System.EventHandler(this.menuSqlTemplates_Click);
            this.menuFavoriteObject.Click += new System.EventHandler(this.menuFavoriteObject_Click);
            this.menuScratchpadSave.Click += new System.EventHandler(this.menuScratchpadSave_Click);
            this.menuQuickCount.Click += new System.EventHandler(this.menuQuickCount_Click);
            this.menuCopyObjectName.Click += new System.EventHandler(this.menuCopyObjectName_Click);
            this.menuOpenParentFolder.Click += new System.EventHandler(this.menuOpenParentFolder_Click);
            this.menuObjectFinder.Click += new System.EventHandler(this.menuObjectFinder_Click);
            this.menuTableMaintenance.Click += new System.EventHandler(this.menuTableMaintenance_Click);
            this.menuErMap.Click += new System.EventHandler(this.menuErMap_Click);
            this.menuCopyCreateTable.Click += new System.EventHandler(this.menuCopyCreateTable_Click);
            this.menuCopySelectTop.Click += new System.EventHandler(this.menuCopySelectTop_Click);
            this.menuShowPlanHistory.Click += new System.EventHandler(this.menuShowPlanHistory_Click);
            this.menuClearPlanHistory.Click += new System.EventHandler(this.menuClearPlanHistory_Click);
            this.menuDuplicateTab.Click += new System.EventHandler(this.menuDuplicateTab_Click);
            this.menuUppercaseSql.Click += new System.EventHandler(this.menuUppercaseSql_Click);
            this.menuCopyConnectionSummary.Click += new System.EventHandler(this.menuCopyConnectionSummary_Click);
            this.menuSchemaSync.Click += new System.EventHandler(this.menuSchemaSync_Click);
            this.menuDataTransfer.Click += new System.EventHandler(this.menuDataTransfer_Click);
            this.menuDataCleanup.Click += new System.EventHandler(this.menuDataCleanup_Click);
            this.menuCommentSql.Click += new System.EventHandler(this.menuCommentSql_Click);
            this.menuUncommentSql.Click += new System.EventHandler(this.menuUncommentSql_Click);
            this.menuNormalizeSql.Click += new System.EventHandler(this.menuNormalizeSql_Click);
            this.menuCountStatements.Click += new System.EventHandler(this.menuCountStatements_Click);
            this.menuCloseOtherTabs.Click += new System.EventHandler(this.menuCloseOtherTabs_Click);
            this.menuCopyTabSql.Click += new System.EventHandler(this.menuCopyTabSql_Click);
            this.menuDashboard.Click += new System.EventHandler(this.menuDashboard_Click);
            this.menuColumnProfiler.Click += new System.EventHandler(this.menuColumnProfiler_Click);
            this.menuFkImpact.Click += new System.EventHandler(this.menuFkImpact_Click);
            this.menuBatchExport.Click += new System.EventHandler(this.menuBatchExport_Click);
            this.menuCommandPalette.Click += new System.EventHandler(this.menuCommandPalette_Click);
            this.menuCloneTableScript.Click += new System.EventHandler(this.menuCloneTableScript_Click);
            this.menuAutosaveNow.Click += new System.EventHandler(this.menuAutosaveNow_Click);
            this.menuMultiResult.Click += new System.EventHandler(this.menuMultiResult_Click);
            this.menuTransactionConsole.Click += new System.EventHandler(this.menuTransactionConsole_Click);
            this.menuSchemaHistory.Click += new System.EventHandler(this.menuSchemaHistory_Click);
            this.menuQueryDiagnostics.Click += new System.EventHandler(this.menuQueryDiagnostics_Click);
            this.menuPendingChanges.Click += new System.EventHandler(this.menuPendingChanges_Click);
            this.menuCopyWhere.Click += new System.EventHandler(this.menuCopyWhere_Click);
            this.menuExportSelectedRows.Click += new System.EventHandler(this.menuExportSelectedRows_Click);
            this.menuConnectionSnapshot.Click += new System.EventHandler(this.menuConnectionSnapshot_Click);
            this.menuSafeDeleteTemplate.Click += new System.EventHandler(this.menuSafeDeleteTemplate_Click);
            this.menuSafeUpdateTemplate.Click += new System.EventHandler(this.menuSafeUpdateTemplate_Click);
            this.menuSessionRecovery.Click += new System.EventHandler(this.menuSessionRecovery_Click);
            this.menuImportMapping.Click += new System.EventHandler(this.menuImportMapping_Click);
            this.menuMetadataExplorer.Click += new System.EventHandler(this.menuMetadataExplorer_Click);
            this.menuDataSampling.Click += new System.EventHandler(this.menuDataSampling_Click);
            this.menuBatchRunner.Click += new System.EventHandler(this.menuBatchRunner_Click);
            this.menuBackupVerify.Click += new System.EventHandler(this.menuBackupVerify_Click);
            this.menuSchemaDocs.Click += new System.EventHandler(this.menuSchemaDocs_Click);
            this.menuResultCompare.Click += new System.EventHandler(this.menuResultCompare_Click);
            this.menuConnectionDiagnosticsV12.Click += new System.EventHandler(this.menuConnectionDiagnosticsV12_Click);
            this.menuCopyPkWhere.Click += new System.EventHandler(this.menuCopyPkWhere_Click);
            this.menuCopySafeDeletePk.Click += new System.EventHandler(this.menuCopySafeDeletePk_Click);
            this.menuCopySafeUpdatePk.Click += new System.EventHandler(this.menuCopySafeUpdatePk_Click);
            this.menuSqlPreflightV13.Click += new System.EventHandler(this.menuSqlPreflightV13_Click);
            this.menuDataLineageV13.Click += new System.EventHandler(this.menuDataLineageV13_Click);
            this.menuPackageExportV13.Click += new System.EventHandler(this.menuPackageExportV13_Click);
            this.menuSavedFilters.Click += new System.EventHandler(this.menuSavedFilters_Click);
            this.menuConnectionPresetsV13.Click += new System.EventHandler(this.menuConnectionPresetsV13_Click);
            this.menuQueryRecoveryV13.Click += new System.EventHandler(this.menuQueryRecoveryV13_Click);
            this.menuBulkDeleteScript.Click += new System.EventHandler(this.menuBulkDeleteScript_Click);
            this.menuBulkUpdateScript.Click += new System.EventHandler(this.menuBulkUpdateScript_Click);
            this.menuRecoverySnapshot.Click += new System.EventHandler(this.menuRecoverySnapshot_Click);
            this.menuAccessSchema.Click += new System.EventHandler(this.menuAccessSchema_Click);
            this.menuDatabaseConvert.Click += new System.EventHandler(this.menuDatabaseConvert_Click);
            this.menuDatabaseExport.Click += new System.EventHandler(this.menuDatabaseExport_Click);
            this.menuMdbMigrationV18.Click += new System.EventHandler(this.menuMdbMigrationV18_Click);
            this.menuMdbMigrationV19.Click += new System.EventHandler(this.menuMdbMigrationV19_Click);
            this.menuMdbMigrationV20.Click += new System.EventHandler(this.menuMdbMigrationV20_Click);
            this.menuMdbMigrationV21.Click += new System.EventHandler(this.menuMdbMigrationV21_Click);
            this.menuMySqlDump.Click += new System.EventHandler(this.menuMySqlDump_Click);
            this.menuSqlPreflightV13.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.G)));
            this.menuRecoverySnapshot.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.S)));
            this.menuBatchRunner.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.B)));
            this.menuMultiResult.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.M)));
            this.menuCommandPalette.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.P)));
            this.cboRowLimit.Items.AddRange(new object[] { "100", "250", "500", "1000", "5000", "10000" });
            this.cboRowLimit.SelectedIndexChanged += new System.EventHandler(this.cboRowLimit_SelectedIndexChanged);
            this.txtTreeSearch.TextChanged += new System.EventHandler(this.txtTreeSearch_TextChanged);
            this.toolMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.btnOpenSqlite,
                this.btnOpenAccess,
                this.btnSqlServer,
                this.btnMySql,
                this.btnPostgreSql,
                new System.Windows.Forms.ToolStripSeparator(),
                this.btnNewQuery,
                this.btnRefresh,
                new System.Windows.Forms.ToolStripSeparator(),
                new System.Windows.Forms.ToolStripLabel("Find:"),
                this.txtTreeSearch,
                new System.Windows.Forms.ToolStripSeparator(),
                new System.Windows.Forms.ToolStripLabel("Rows:"),
                this.cboRowLimit});
            this.btnOpenSqlite.Click += new System.EventHandler(this.menuOpenSqlite_Click);
            this.btnOpenAccess.Click += new System.EventHandler(this.menuOpenAccess_Click);
            this.btnSqlServer.Click += new System.EventHandler(this.menuConnectSqlServer_Click);
            this.btnMySql.Click += new System.EventHandler(this.menuConnectMySql_Click);
            this.btnPostgreSql.Click += new System.EventHandler(this.menuConnectPostgreSql_Click);
            this.btnNewQuery.Click += new System.EventHandler(this.menuNewQuery_Click);
            this.btnRefresh.Click += new System.EventHandler(this.menuRefresh_Click);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.SuspendLayout();
            this.menuMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.toolMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.Location = new System.Drawing.Point(0, 49);
            this.splitMain.Size = new System.Drawing.Size(1380, 729);
            this.splitMain.Panel1MinSize = 200;
            this.splitMain.Panel2MinSize = 400;
            this.splitMain.SplitterDistance = 310;
            this.treeConnections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeConnections.HideSelection = false;
            this.treeConnections.ShowNodeToolTips = true;
            this.treeConnections.ContextMenuStrip = this.ctxTree;
            this.treeConnections.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeConnections_AfterSelect);
            this.treeConnections.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeConnections_NodeMouseDoubleClick);
            this.treeConnections.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeConnections_NodeMouseClick);
            this.splitMain.Panel1.Controls.Add(this.treeConnections);
            this.tabWorkspace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.Panel2.Controls.Add(this.tabWorkspace);
            this.ctxTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.ctxNewQuery, this.ctxRefresh, new System.Windows.Forms.ToolStripSeparator(), this.ctxCloseConnection });
            this.ctxNewQuery.Click += new System.EventHandler(this.menuNewQuery_Click);
            this.ctxRefresh.Click += new System.EventHandler(this.menuRefresh_Click);
            this.ctxCloseConnection.Click += new System.EventHandler(this.ctxCloseConnection_Click);
            this.lblStatus.Spring = true;
            this.lblStatus.Text = "Ready";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConnection.Text = "No connection";
            this.statusMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.lblStatus, this.lblConnection });
            this.statusMain.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1380, 800);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.statusMain);
            this.Controls.Add(this.toolMain);
            this.Controls.Add(this.menuMain);
            this.MainMenuStrip = this.menuMain;
            this.MinimumSize = new System.Drawing.Size(980, 620);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PRIRONOR MultiDB Manager 2026 v2.2 - MySQL SQL Dump + MSSQL Conversion";
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
            this.splitMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
    }

    #endregion

}
