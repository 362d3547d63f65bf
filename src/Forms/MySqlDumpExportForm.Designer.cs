namespace TordeRa.Forms;

partial class MySqlDumpExportForm
{
    private System.ComponentModel.IContainer components = null;
    private CheckedListBox lstTables = null!; private TextBox txtOutput = null!; private TextBox txtDatabase = null!; private TextBox txtLog = null!;
    private CheckBox chkDrop = null!, chkCreate = null!, chkData = null!, chkIndexes = null!, chkFks = null!, chkFkChecks = null!, chkTransaction = null!, chkUtf8 = null!, chkDatabase = null!,
        chkNfc = null!, chkTrim = null!, chkEmptyNull = null!;
    private NumericUpDown numBatch = null!, numMaxRows = null!, numMaxText = null!, numMaxBlobKb = null!;
    private ComboBox cboInsertMode = null!, cboPreset = null!;
    private CheckBox chkIfNotExists = null!, chkSqlMode = null!, chkUtc = null!, chkLocks = null!, chkAnalyze = null!;
    private Button btnBrowse = null!, btnAll = null!, btnNone = null!, btnPreview = null!, btnExport = null!, btnCancel = null!, btnAnalyze = null!, btnValidate = null!, btnSplit = null!, btnGzip = null!, btnImportGuide = null!, btnApplyPreset = null!, btnAuditHtml = null!, btnImportBat = null!, btnImportSh = null!, btnVerifyParts = null!;
    private Label lblSource = null!; private ProgressBar progress = null!;

    protected override void Dispose(bool disposing) { if (disposing) components?.Dispose(); base.Dispose(disposing); }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        Text = "MySQL SQL Dump Center";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(1120, 760);
        MinimumSize = new Size(920, 640);

        var top = new TableLayoutPanel { Dock = DockStyle.Top, Height = 100, ColumnCount = 3, Padding = new Padding(8) };
        top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
        top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
        lblSource = new Label { Text = "Source", AutoSize = true, Dock = DockStyle.Fill };
        top.Controls.Add(lblSource, 0, 0); top.SetColumnSpan(lblSource, 3);
        top.Controls.Add(new Label { Text = "Output .sql", AutoSize = true }, 0, 1);
        txtOutput = new TextBox { Dock = DockStyle.Fill }; btnBrowse = new Button { Text = "Browse...", Dock = DockStyle.Fill };
        top.Controls.Add(txtOutput, 1, 1); top.Controls.Add(btnBrowse, 2, 1);

        var split = new SplitContainer { Dock = DockStyle.Fill, Size = new Size(1090, 590), Panel1MinSize = 300, Panel2MinSize = 500, SplitterDistance = 350 };
        var left = new Panel { Dock = DockStyle.Fill };
        lstTables = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        var tableButtons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 38, Padding = new Padding(5) };
        btnAll = new Button { Text = "Check All", AutoSize = true }; btnNone = new Button { Text = "Clear", AutoSize = true }; tableButtons.Controls.AddRange(new Control[] { btnAll, btnNone });
        var options = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 500, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
        chkDrop = new CheckBox { Text = "DROP TABLE IF EXISTS", Checked = true, AutoSize = true }; chkCreate = new CheckBox { Text = "CREATE TABLE", Checked = true, AutoSize = true };
        chkData = new CheckBox { Text = "INSERT data", Checked = true, AutoSize = true }; chkIndexes = new CheckBox { Text = "Secondary indexes", Checked = true, AutoSize = true }; chkFks = new CheckBox { Text = "Foreign keys", Checked = true, AutoSize = true }; chkFkChecks = new CheckBox { Text = "Disable FK checks during import", Checked = true, AutoSize = true }; chkTransaction = new CheckBox { Text = "Wrap data in transaction", Checked = true, AutoSize = true }; chkUtf8 = new CheckBox { Text = "utf8mb4 / InnoDB", Checked = true, AutoSize = true }; chkDatabase = new CheckBox { Text = "CREATE DATABASE + USE", AutoSize = true };
        txtDatabase = new TextBox { Width = 220, PlaceholderText = "MySQL database name" }; chkNfc = new CheckBox { Text = "Normalize Unicode NFC", Checked = true, AutoSize = true }; chkTrim = new CheckBox { Text = "Trim text", AutoSize = true }; chkEmptyNull = new CheckBox { Text = "Empty string -> NULL", AutoSize = true };
        numBatch = new NumericUpDown { Minimum = 1, Maximum = 5000, Value = 250, Width = 100 }; numMaxRows = new NumericUpDown { Minimum = 0, Maximum = 10000000, Value = 0, Width = 120 }; cboInsertMode = new ComboBox { Width = 220, DropDownStyle = ComboBoxStyle.DropDownList }; cboInsertMode.Items.AddRange(Enum.GetNames<TordeRa.Models.MySqlDumpInsertMode>()); cboInsertMode.SelectedIndex = 0;
        cboPreset = new ComboBox { Width = 220, DropDownStyle = ComboBoxStyle.DropDownList }; cboPreset.Items.AddRange(TordeRa.Services.MySqlDumpPresetService.BuiltIns().Select(x => x.Name).ToArray()); cboPreset.SelectedIndex = 0; btnApplyPreset = new Button { Text = "Apply preset", AutoSize = true };
        chkIfNotExists = new CheckBox { Text = "CREATE TABLE IF NOT EXISTS", AutoSize = true }; chkSqlMode = new CheckBox { Text = "Set safe SQL mode", Checked = true, AutoSize = true }; chkUtc = new CheckBox { Text = "Set session timezone UTC", AutoSize = true }; chkLocks = new CheckBox { Text = "LOCK TABLES while importing", AutoSize = true }; chkAnalyze = new CheckBox { Text = "ANALYZE TABLE after data", AutoSize = true };
        numMaxText = new NumericUpDown { Minimum = 0, Maximum = 100000000, Value = 0, Width = 120 }; numMaxBlobKb = new NumericUpDown { Minimum = 0, Maximum = 1048576, Value = 0, Width = 120 };
        options.Controls.AddRange(new Control[] { chkDrop, chkCreate, chkData, chkIndexes, chkFks, chkFkChecks, chkTransaction, chkUtf8, chkDatabase, txtDatabase, chkNfc, chkTrim, chkEmptyNull, new Label { Text = "Dump preset", AutoSize = true }, cboPreset, btnApplyPreset, new Label { Text = "INSERT conflict mode", AutoSize = true }, cboInsertMode, chkIfNotExists, chkSqlMode, chkUtc, chkLocks, chkAnalyze, new Label { Text = "Rows per INSERT batch", AutoSize = true }, numBatch, new Label { Text = "Max rows/table (0 = all)", AutoSize = true }, numMaxRows, new Label { Text = "Max text chars (0 = all)", AutoSize = true }, numMaxText, new Label { Text = "Max BLOB KB (0 = all)", AutoSize = true }, numMaxBlobKb });
        left.Controls.Add(lstTables); left.Controls.Add(tableButtons); left.Controls.Add(options); split.Panel1.Controls.Add(left);

        var right = new Panel { Dock = DockStyle.Fill };
        txtLog = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font("Consolas", 9F) };
        var footer = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(7) };
        btnPreview = new Button { Text = "Preview CREATE", AutoSize = true }; btnExport = new Button { Text = "Export MySQL .sql", AutoSize = true }; btnCancel = new Button { Text = "Cancel", Enabled = false, AutoSize = true }; btnAnalyze = new Button { Text = "Compatibility", AutoSize = true }; btnValidate = new Button { Text = "Validate .sql", AutoSize = true }; btnSplit = new Button { Text = "Split dump", AutoSize = true }; btnGzip = new Button { Text = "GZip", AutoSize = true }; btnImportGuide = new Button { Text = "Import Guide", AutoSize = true };
        btnAuditHtml = new Button { Text = "Audit HTML", AutoSize = true }; btnImportBat = new Button { Text = "Import .BAT", AutoSize = true }; btnImportSh = new Button { Text = "Import .SH", AutoSize = true }; btnVerifyParts = new Button { Text = "Verify Parts", AutoSize = true }; progress = new ProgressBar { Width = 220 };
        footer.Controls.AddRange(new Control[] { btnPreview, btnAnalyze, btnExport, btnValidate, btnSplit, btnGzip, btnImportGuide, btnAuditHtml, btnImportBat, btnImportSh, btnVerifyParts, btnCancel, progress });
        right.Controls.Add(txtLog); right.Controls.Add(footer); split.Panel2.Controls.Add(right);
        Controls.Add(split); Controls.Add(top);

        btnBrowse.Click += btnBrowse_Click; btnAll.Click += btnAll_Click; btnNone.Click += btnNone_Click; btnPreview.Click += btnPreview_Click; btnAnalyze.Click += btnAnalyze_Click; btnExport.Click += btnExport_Click; btnValidate.Click += btnValidate_Click; btnSplit.Click += btnSplit_Click; btnGzip.Click += btnGzip_Click; btnImportGuide.Click += btnImportGuide_Click; btnAuditHtml.Click += btnAuditHtml_Click; btnImportBat.Click += btnImportBat_Click; btnImportSh.Click += btnImportSh_Click; btnVerifyParts.Click += btnVerifyParts_Click; btnApplyPreset.Click += btnApplyPreset_Click; btnCancel.Click += btnCancel_Click;
    }
}
