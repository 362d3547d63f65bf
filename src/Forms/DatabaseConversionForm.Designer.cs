using TordeRa.Models;

namespace TordeRa.Forms;

partial class DatabaseConversionForm
{
    private System.ComponentModel.IContainer? components = null;
    private ComboBox cboSource = null!, cboTarget = null!;
    private CheckedListBox lstTables = null!;
    private CheckBox chkCreate = null!, chkRecreate = null!, chkClearTarget = null!, chkData = null!, chkIndexes = null!, chkForeignKeys = null!;
    private CheckBox chkPk = null!, chkNullability = null!, chkDefaults = null!, chkVerify = null!, chkContinue = null!, chkChecksum = null!;
    private ComboBox cboConflict = null!;
    private NumericUpDown numChecksumRows = null!, numBatch = null!, numRetry = null!, numBlobLimitMb = null!;
    private CheckBox chkDependencyOrder = null!, chkResume = null!, chkNormalizeText = null!, chkTrimText = null!, chkEmptyToNull = null!, chkValidateSchema = null!;
    private Button btnReload = null!, btnPreview = null!, btnConvert = null!, btnCancel = null!, btnNewSqlite = null!, btnNewAccess = null!, btnPreflight = null!, btnSaveProfile = null!, btnSavePlan = null!, btnLoadPlan = null!, btnVerifyRows = null!, btnSanitizeNames = null!, btnDryRunHtml = null!, btnSafety = null!, btnBatchPlan = null!, btnValidationSummary = null!, btnExportHistory = null!, btnSaveFavorite = null!, btnSchemaQuick = null!, btnRetryPlan = null!, btnManifest = null!, btnDataQuality = null!, btnReadiness = null!, btnTableRisk = null!, btnVerifyManifest = null!, btnMappingAudit = null!, btnSizeEstimate = null!, btnSaveCheckpoint = null!, btnLoadCheckpoint = null!, btnDependencyPlan = null!, btnCompatibilityHtml = null!, btnExecutionPreview = null!, btnTableStats = null!, btnSaveSessionNote = null!, btnSchemaDrift = null!, btnRowSampleCompare = null!, btnRunbook = null!, btnTypeCompatibility = null!, btnRowDiffHints = null!, btnAuditPackage = null!;
    private TextBox txtPreview = null!, txtLog = null!;
    private ProgressBar progress = null!;
    private Label lblRoute = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        Text = "Database Converter v3.6 - MDB / SQLite / MySQL / MSSQL / PostgreSQL";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(1240, 820);
        MinimumSize = new Size(1050, 700);

        var top = new TableLayoutPanel { Dock = DockStyle.Top, Height = 122, ColumnCount = 4, Padding = new Padding(8) };
        top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80)); top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80)); top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        top.Controls.Add(new Label { Text = "Source", AutoSize = true }, 0, 0);
        cboSource = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList }; top.Controls.Add(cboSource, 1, 0);
        top.Controls.Add(new Label { Text = "Target", AutoSize = true }, 2, 0);
        cboTarget = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList }; top.Controls.Add(cboTarget, 3, 0);
        btnReload = new Button { Text = "Reload Tables", AutoSize = true }; top.Controls.Add(btnReload, 1, 1);
        btnNewSqlite = new Button { Text = "New SQLite .db...", AutoSize = true };
        btnNewAccess = new Button { Text = "New MDB/ACCDB...", AutoSize = true };
        var targetButtons = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
        targetButtons.Controls.Add(btnNewSqlite); targetButtons.Controls.Add(btnNewAccess);
        top.Controls.Add(targetButtons, 3, 1);
        lblRoute = new Label { Text = "Route", Dock = DockStyle.Fill, AutoEllipsis = true };
        top.Controls.Add(lblRoute, 1, 2); top.SetColumnSpan(lblRoute, 3);

        var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, Size = new Size(1210, 630), Panel1MinSize = 360, Panel2MinSize = 520, SplitterDistance = 430 };
        var left = new Panel { Dock = DockStyle.Fill };
        lstTables = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        var options = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 380, FlowDirection = FlowDirection.TopDown, WrapContents = true, AutoScroll = true, Padding = new Padding(8) };
        chkCreate = new CheckBox { Text = "Create missing tables", Checked = true, AutoSize = true };
        chkRecreate = new CheckBox { Text = "Drop + recreate target tables", AutoSize = true };
        chkClearTarget = new CheckBox { Text = "Clear target rows before copy", AutoSize = true };
        chkData = new CheckBox { Text = "Copy table data", Checked = true, AutoSize = true };
        chkIndexes = new CheckBox { Text = "Copy indexes (best effort)", Checked = true, AutoSize = true };
        chkForeignKeys = new CheckBox { Text = "Copy foreign keys (best effort)", AutoSize = true };
        chkPk = new CheckBox { Text = "Preserve primary key", Checked = true, AutoSize = true };
        chkNullability = new CheckBox { Text = "Preserve NOT NULL", Checked = true, AutoSize = true };
        chkDefaults = new CheckBox { Text = "Preserve defaults", Checked = true, AutoSize = true };
        chkVerify = new CheckBox { Text = "Verify row counts", Checked = true, AutoSize = true };
        chkContinue = new CheckBox { Text = "Continue on table error", Checked = true, AutoSize = true };
        chkChecksum = new CheckBox { Text = "Verify sample checksum", Checked = true, AutoSize = true };
        cboConflict = new ComboBox { Width = 190, DropDownStyle = ComboBoxStyle.DropDownList };
        cboConflict.Items.AddRange(Enum.GetNames(typeof(DatabaseConversionConflictMode))); cboConflict.SelectedIndex = 0;
        numChecksumRows = new NumericUpDown { Minimum = 1, Maximum = 5000, Value = 200, Width = 80 };
        numBatch = new NumericUpDown { Minimum = 10, Maximum = 5000, Value = 250, Width = 80 };
        numRetry = new NumericUpDown { Minimum = 0, Maximum = 10, Value = 2, Width = 60 };
        numBlobLimitMb = new NumericUpDown { Minimum = 0, Maximum = 2048, Value = 0, Width = 70 };
        chkDependencyOrder = new CheckBox { Text = "Order tables by FK dependency", Checked = true, AutoSize = true };
        chkResume = new CheckBox { Text = "Resume/checkpoint completed tables", Checked = true, AutoSize = true };
        chkNormalizeText = new CheckBox { Text = "Normalize Unicode text (NFC)", Checked = true, AutoSize = true };
        chkTrimText = new CheckBox { Text = "Trim text values", AutoSize = true };
        chkEmptyToNull = new CheckBox { Text = "Empty string -> NULL", AutoSize = true };
        chkValidateSchema = new CheckBox { Text = "Validate schema after each table", Checked = true, AutoSize = true };
        btnPreflight = new Button { Text = "Preflight Schema + Rows", AutoSize = true };
        btnSaveProfile = new Button { Text = "Save Options Profile", AutoSize = true };
        btnPreview = new Button { Text = "Preview Mapping + CREATE", AutoSize = true };
        btnConvert = new Button { Text = "Convert Selected", AutoSize = true };
        btnSavePlan = new Button { Text = "Save Migration Plan", AutoSize = true };
        btnLoadPlan = new Button { Text = "Load Migration Plan", AutoSize = true };
        btnVerifyRows = new Button { Text = "Verify Row Counts", AutoSize = true };
        btnSanitizeNames = new Button { Text = "MySQL Name Check", AutoSize = true };
        btnDryRunHtml = new Button { Text = "Dry Run HTML", AutoSize = true };
        btnSafety = new Button { Text = "Safety Checklist", AutoSize = true };
        btnBatchPlan = new Button { Text = "Batch Plan", AutoSize = true };
        btnValidationSummary = new Button { Text = "Validate Migration", AutoSize = true };
        btnExportHistory = new Button { Text = "Export History", AutoSize = true };
        btnSaveFavorite = new Button { Text = "Save Favorite", AutoSize = true };
        btnSchemaQuick = new Button { Text = "Quick Schema Compare", AutoSize = true };
        btnRetryPlan = new Button { Text = "Save Retry Plan", AutoSize = true };
        btnManifest = new Button { Text = "Save Manifest", AutoSize = true };
        btnDataQuality = new Button { Text = "Data Quality", AutoSize = true };
        btnReadiness = new Button { Text = "Readiness Score", AutoSize = true };
        btnTableRisk = new Button { Text = "Table Risk", AutoSize = true };
        btnVerifyManifest = new Button { Text = "Verify Manifest", AutoSize = true };
        btnMappingAudit = new Button { Text = "Column Mapping Audit", AutoSize = true };
        btnSizeEstimate = new Button { Text = "Size Estimate", AutoSize = true };
        btnSaveCheckpoint = new Button { Text = "Save Checkpoint", AutoSize = true };
        btnLoadCheckpoint = new Button { Text = "Load Checkpoint", AutoSize = true };
        btnDependencyPlan = new Button { Text = "Dependency Plan", AutoSize = true };
        btnCompatibilityHtml = new Button { Text = "Compatibility HTML", AutoSize = true };
        btnExecutionPreview = new Button { Text = "Execution Preview", AutoSize = true };
        btnTableStats = new Button { Text = "Table Stats Compare", AutoSize = true };
        btnSaveSessionNote = new Button { Text = "Save Session Note", AutoSize = true };
        btnSchemaDrift = new Button { Text = "Schema Drift", AutoSize = true };
        btnRowSampleCompare = new Button { Text = "Row Sample Compare", AutoSize = true };
        btnRunbook = new Button { Text = "Export Runbook", AutoSize = true };
        btnTypeCompatibility = new Button { Text = "Type Compatibility", AutoSize = true };
        btnRowDiffHints = new Button { Text = "Row Diff Hints", AutoSize = true };
        btnAuditPackage = new Button { Text = "Audit Package", AutoSize = true };
        btnCancel = new Button { Text = "Cancel", AutoSize = true, Enabled = false };
        options.Controls.AddRange(new Control[] { chkCreate, chkRecreate, chkClearTarget, chkData, chkIndexes, chkForeignKeys,
            chkPk, chkNullability, chkDefaults, chkVerify, chkChecksum, chkContinue,
            chkDependencyOrder, chkResume, chkNormalizeText, chkTrimText, chkEmptyToNull, chkValidateSchema,
            new Label { Text = "Conflict", AutoSize = true }, cboConflict,
            new Label { Text = "Checksum rows", AutoSize = true }, numChecksumRows, new Label { Text = "Progress step", AutoSize = true }, numBatch,
            new Label { Text = "Retries/table", AutoSize = true }, numRetry,
            new Label { Text = "Max BLOB MB (0=unlimited)", AutoSize = true }, numBlobLimitMb,
            btnPreflight, btnSaveProfile, btnSavePlan, btnLoadPlan, btnSanitizeNames, btnDryRunHtml, btnSafety, btnBatchPlan, btnValidationSummary, btnExportHistory, btnSaveFavorite, btnSchemaQuick, btnRetryPlan, btnManifest, btnDataQuality, btnReadiness, btnTableRisk, btnVerifyManifest, btnMappingAudit, btnSizeEstimate, btnSaveCheckpoint, btnLoadCheckpoint, btnDependencyPlan, btnCompatibilityHtml, btnExecutionPreview, btnTableStats, btnSaveSessionNote, btnSchemaDrift, btnRowSampleCompare, btnRunbook, btnTypeCompatibility, btnRowDiffHints, btnAuditPackage, btnPreview, btnConvert, btnVerifyRows, btnCancel });
        left.Controls.Add(lstTables); left.Controls.Add(options); split.Panel1.Controls.Add(left);

        var tabs = new TabControl { Dock = DockStyle.Fill };
        var preview = new TabPage("Mapping / Schema Preview"); txtPreview = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, Font = new Font("Consolas", 10f), WordWrap = false }; preview.Controls.Add(txtPreview);
        var log = new TabPage("Conversion Log / Verification"); txtLog = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, ReadOnly = true, Font = new Font("Consolas", 9f), WordWrap = false }; log.Controls.Add(txtLog);
        tabs.TabPages.Add(preview); tabs.TabPages.Add(log);
        split.Panel2.Controls.Add(tabs);
        progress = new ProgressBar { Dock = DockStyle.Bottom, Height = 22 };
        Controls.Add(split); Controls.Add(progress); Controls.Add(top);
        cboSource.SelectedIndexChanged += cboSource_SelectedIndexChanged;
        cboTarget.SelectedIndexChanged += cboTarget_SelectedIndexChanged;
        btnReload.Click += btnReload_Click; btnNewSqlite.Click += btnNewSqlite_Click; btnNewAccess.Click += btnNewAccess_Click; btnPreflight.Click += btnPreflight_Click; btnSaveProfile.Click += btnSaveProfile_Click; btnPreview.Click += btnPreview_Click; btnConvert.Click += btnConvert_Click; btnCancel.Click += btnCancel_Click; btnSavePlan.Click += btnSavePlan_Click; btnLoadPlan.Click += btnLoadPlan_Click; btnVerifyRows.Click += btnVerifyRows_Click; btnSanitizeNames.Click += btnSanitizeNames_Click; btnDryRunHtml.Click += btnDryRunHtml_Click; btnSafety.Click += btnSafety_Click; btnBatchPlan.Click += btnBatchPlan_Click; btnValidationSummary.Click += btnValidationSummary_Click; btnExportHistory.Click += btnExportHistory_Click; btnSaveFavorite.Click += btnSaveFavorite_Click; btnSchemaQuick.Click += btnSchemaQuick_Click; btnRetryPlan.Click += btnRetryPlan_Click; btnManifest.Click += btnManifest_Click; btnDataQuality.Click += btnDataQuality_Click; btnReadiness.Click += btnReadiness_Click; btnTableRisk.Click += btnTableRisk_Click; btnVerifyManifest.Click += btnVerifyManifest_Click; btnMappingAudit.Click += btnMappingAudit_Click; btnSizeEstimate.Click += btnSizeEstimate_Click; btnSaveCheckpoint.Click += btnSaveCheckpoint_Click; btnLoadCheckpoint.Click += btnLoadCheckpoint_Click; btnDependencyPlan.Click += btnDependencyPlan_Click; btnCompatibilityHtml.Click += btnCompatibilityHtml_Click; btnExecutionPreview.Click += btnExecutionPreview_Click; btnTableStats.Click += btnTableStats_Click; btnSaveSessionNote.Click += btnSaveSessionNote_Click; btnSchemaDrift.Click += btnSchemaDrift_Click; btnRowSampleCompare.Click += btnRowSampleCompare_Click; btnRunbook.Click += btnRunbook_Click; btnTypeCompatibility.Click += btnTypeCompatibility_Click; btnRowDiffHints.Click += btnRowDiffHints_Click; btnAuditPackage.Click += btnAuditPackage_Click;
    }
}
