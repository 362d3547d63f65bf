/*
 * Lists the tables of one database connection and exports the checked ones to a MySQL-compatible
 * .sql file through MySqlDumpExportService. It then runs follow-up tools on that file: validate,
 * split, gzip, import guide, audit HTML, import scripts and split-part verification. Options()
 * turns the current control states into a new MySqlDumpOptions at each use, so preview and export
 * take whatever is set at click time. Most follow-up buttons work on whatever path is in the
 * output box if that file exists, even if no export ran in this session. The only state shared
 * between handlers is _cts, which links one running export to the Cancel button.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

public partial class MySqlDumpExportForm : Form
{
    private readonly IDatabaseProvider _provider;
    private readonly DatabaseConnectionInfo _connection;
    /// <summary>
    /// Set only while an export runs: created in btnExport_Click, disposed and set back to null in
    /// its finally block, and read by btnCancel_Click.
    /// </summary>
    private CancellationTokenSource? _cts;

    public MySqlDumpExportForm(IDatabaseProvider provider, DatabaseConnectionInfo connection)
    {
        _provider = provider;
        _connection = connection;
        InitializeComponent();
        Text = $"MySQL SQL Dump Center - {_connection.Kind} / {_connection.Name}";
        // Tables load when the form is first shown, not in the constructor. The async lambda
        // catches everything itself, because an exception escaping an async void handler would not
        // reach any caller.
        Shown += async (_, _) => { try { await LoadTablesAsync(); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "MySQL Dump"); } };
    }

    private async Task LoadTablesAsync()
    {
        var objects = await _provider.GetObjectsAsync(_connection);
        // Clearing first means a reload replaces the list rather than appending duplicates.
        lstTables.Items.Clear();
        // Any object whose type contains "table" in any case is listed. Names are sorted
        // by the default comparer, and every one starts checked.
        foreach (var table in objects.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).OrderBy(x => x))
            lstTables.Items.Add(table, true);
        lblSource.Text = $"Source: {_connection.Kind} / {_connection.Name} | {lstTables.Items.Count} table(s)";
    }

    /// <summary>
    /// Items were added as strings, so ToString gives the table name back. The order follows the
    /// list, which is sorted by name.
    /// </summary>
    private List<string> SelectedTables() => lstTables.CheckedItems.Cast<object>().Select(x => x.ToString()!).ToList();

    /// <summary>
    /// A fresh snapshot of every option control. InsertMode falls back to the enum's default if the
    /// combo text does not parse. MaxBlobBytes converts the KB box to bytes, e.g. 64 becomes 65536.
    /// The box maximum of 1048576 gives 1073741824, which still fits in an int, so the checked
    /// multiply does not throw.
    /// </summary>
    private MySqlDumpOptions Options() => new()
    {
        IncludeDropTable = chkDrop.Checked,
        IncludeCreateTable = chkCreate.Checked,
        IncludeData = chkData.Checked,
        IncludeIndexes = chkIndexes.Checked,
        IncludeForeignKeys = chkFks.Checked,
        DisableForeignKeyChecks = chkFkChecks.Checked,
        WrapInTransaction = chkTransaction.Checked,
        UseUtf8Mb4 = chkUtf8.Checked,
        IncludeCreateDatabase = chkDatabase.Checked,
        DatabaseName = txtDatabase.Text.Trim(),
        InsertBatchRows = (int)numBatch.Value,
        MaxRowsPerTable = (int)numMaxRows.Value,
        NormalizeUnicodeNfc = chkNfc.Checked,
        TrimTextValues = chkTrim.Checked,
        EmptyStringToNull = chkEmptyNull.Checked,
        InsertMode = Enum.TryParse<MySqlDumpInsertMode>(cboInsertMode.SelectedItem?.ToString(), out var mode) ? mode : default,
        AddIfNotExistsToCreateTable = chkIfNotExists.Checked,
        IncludeSessionSqlMode = chkSqlMode.Checked,
        IncludeTimeZoneUtc = chkUtc.Checked,
        IncludeTableLocks = chkLocks.Checked,
        IncludeAnalyzeTable = chkAnalyze.Checked,
        MaxTextLength = (int)numMaxText.Value,
        MaxBlobBytes = checked((int)numMaxBlobKb.Value * 1024)
    };

    private void btnBrowse_Click(object? sender, EventArgs e)
    {
        // Safe turns characters that are invalid in file names into underscores, so a connection
        // named "a:b" suggests "a_b_mysql.sql".
        using var dlg = new SaveFileDialog { Filter = "MySQL SQL dump (*.sql)|*.sql|All files (*.*)|*.*", FileName = Safe(_connection.Name) + "_mysql.sql" };
        if (dlg.ShowDialog(this) == DialogResult.OK) txtOutput.Text = dlg.FileName;
    }

    private void btnAll_Click(object? sender, EventArgs e) { for (var i = 0; i < lstTables.Items.Count; i++) lstTables.SetItemChecked(i, true); }
    private void btnNone_Click(object? sender, EventArgs e) { for (var i = 0; i < lstTables.Items.Count; i++) lstTables.SetItemChecked(i, false); }

    private async void btnPreview_Click(object? sender, EventArgs e)
    {
        // Only the first checked table is previewed. If nothing is checked, the click does
        // nothing.
        var table = SelectedTables().FirstOrDefault(); if (table is null) return;
        try
        {
            var meta = await _provider.GetTableMetadataAsync(_connection, table);
            txtLog.Text = new MySqlDumpExportService().PreviewCreateTable(table, meta, Options());
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "MySQL Dump Preview"); }
    }

    private async void btnExport_Click(object? sender, EventArgs e)
    {
        var tables = SelectedTables(); if (tables.Count == 0) { MessageBox.Show(this, "Select at least one table."); return; }
        // Without a path, the save dialog opens. If the user cancels it, the method returns before
        // any control or token is touched.
        if (string.IsNullOrWhiteSpace(txtOutput.Text)) { btnBrowse.PerformClick(); if (string.IsNullOrWhiteSpace(txtOutput.Text)) return; }
        _cts = new CancellationTokenSource();
        // The progress maximum assumes about two reported messages per table, e.g. 3 tables give 6
        // steps. Math.Max keeps it at least 1 when there are no tables.
        btnExport.Enabled = false; btnCancel.Enabled = true; progress.Value = 0; progress.Maximum = Math.Max(1, tables.Count * 2); txtLog.Clear();
        int step = 0;
        // Progress<T> created on the UI thread posts each message back to that thread, so the
        // lambda may touch controls. The Math.Min clamp keeps extra messages from pushing Value
        // past Maximum, which would throw.
        var reporter = new Progress<string>(m => { txtLog.AppendText($"[{DateTime.Now:HH:mm:ss}] {m}{Environment.NewLine}"); progress.Value = Math.Min(progress.Maximum, ++step); });
        try
        {
            // Options() is read once here, so changing controls during the export does not affect
            // it.
            await new MySqlDumpExportService().ExportAsync(_provider, _connection, tables, txtOutput.Text, Options(), reporter, _cts.Token);
            txtLog.AppendText("DONE: " + txtOutput.Text + Environment.NewLine);
            MessageBox.Show(this, "MySQL-compatible .sql dump created successfully.", "MySQL Dump");
        }
        catch (OperationCanceledException) { txtLog.AppendText("Cancelled." + Environment.NewLine); }
        catch (Exception ex) { txtLog.AppendText(ex + Environment.NewLine); MessageBox.Show(this, ex.Message, "MySQL Dump"); }
        finally { btnExport.Enabled = true; btnCancel.Enabled = false; _cts?.Dispose(); _cts = null; }
    }

    private async void btnAnalyze_Click(object? sender, EventArgs e)
    {
        var tables = SelectedTables(); if (tables.Count == 0) { MessageBox.Show(this, "Select at least one table."); return; }
        try
        {
            var analyzer = new MySqlCompatibilityAnalyzerService();
            var sb = new System.Text.StringBuilder();
            var totalScore = 0;
            // Metadata is fetched and analysed one table at a time. The first exception stops the
            // loop, and the partial report is not shown.
            foreach (var table in tables)
            {
                var meta = await _provider.GetTableMetadataAsync(_connection, table);
                var report = analyzer.Analyze(table, meta);
                totalScore += report.Score;
                sb.AppendLine($"{table}: compatibility {report.Score}/100");
                foreach (var issue in report.Issues) sb.AppendLine($"  [{issue.Severity}] {issue.ObjectName}: {issue.Message}");
            }
            sb.AppendLine();
            // Integer division truncates: scores 90 and 75 give 165 / 2 = 82.
            sb.AppendLine($"Average: {(tables.Count == 0 ? 0 : totalScore / tables.Count)}/100");
            txtLog.Text = sb.ToString();
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "MySQL Compatibility"); }
    }

    private async void btnValidate_Click(object? sender, EventArgs e)
    {
        if (!File.Exists(txtOutput.Text)) { MessageBox.Show(this, "Export or select an existing .sql file first."); return; }
        try
        {
            var result = await new MySqlDumpPostProcessorService().ValidateAsync(txtOutput.Text);
            txtLog.AppendText($"{Environment.NewLine}VALIDATION: valid={result.IsValid}, bytes={result.FileBytes:N0}, CREATE={result.CreateTableCount}, INSERT={result.InsertCount}, ALTER={result.AlterTableCount}, SHA256={result.Sha256}{Environment.NewLine}");
            foreach (var warning in result.Warnings) txtLog.AppendText("WARNING: " + warning + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Validate MySQL Dump"); }
    }

    private async void btnSplit_Click(object? sender, EventArgs e)
    {
        if (!File.Exists(txtOutput.Text)) { MessageBox.Show(this, "Export or select an existing .sql file first."); return; }
        using var dlg = new FolderBrowserDialog { Description = "Select folder for split SQL parts" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            // Parts are limited to 100 MiB, i.e. 104857600 bytes. The split result reports its
            // part files and a manifest path, which btnVerifyParts_Click can later check.
            var result = await new MySqlDumpPostProcessorService().SplitAsync(txtOutput.Text, dlg.SelectedPath, 100L * 1024 * 1024, false);
            txtLog.AppendText($"Split complete: {result.Files.Count} part(s). Manifest: {result.ManifestFile}{Environment.NewLine}");
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Split MySQL Dump"); }
    }

    private async void btnGzip_Click(object? sender, EventArgs e)
    {
        if (!File.Exists(txtOutput.Text)) { MessageBox.Show(this, "Export or select an existing .sql file first."); return; }
        try
        {
            var output = await new MySqlDumpPostProcessorService().GZipAsync(txtOutput.Text);
            txtLog.AppendText("GZip created: " + output + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "GZip MySQL Dump"); }
    }


    /// <summary>
    /// Only the structure switches and the insert mode come from the preset. All other controls,
    /// such as batch size, limits and text handling, keep their current values.
    /// </summary>
    private void btnApplyPreset_Click(object? sender, EventArgs e)
    {
        // The combo was filled from the same BuiltIns() names, so an exact name match finds the
        // chosen preset.
        var preset = MySqlDumpPresetService.BuiltIns().FirstOrDefault(x => x.Name == cboPreset.SelectedItem?.ToString());
        if (preset is null) return;
        var o = preset.Options;
        chkDrop.Checked = o.IncludeDropTable;
        chkCreate.Checked = o.IncludeCreateTable;
        chkData.Checked = o.IncludeData;
        chkIndexes.Checked = o.IncludeIndexes;
        chkFks.Checked = o.IncludeForeignKeys;
        chkIfNotExists.Checked = o.AddIfNotExistsToCreateTable;
        // The insert-mode combo holds the enum names, so setting SelectedItem to the name selects
        // the matching entry.
        cboInsertMode.SelectedItem = o.InsertMode.ToString();
        txtLog.AppendText("Applied preset: " + preset.Name + Environment.NewLine);
    }

    private async void btnImportGuide_Click(object? sender, EventArgs e)
    {
        if (!File.Exists(txtOutput.Text)) { MessageBox.Show(this, "Export or select an existing .sql file first."); return; }
        try
        {
            var service = new MySqlDumpImportGuideService();
            // Analysis and text building are separate calls on the same service instance, and the
            // text is built from the analysis result.
            var result = await service.AnalyzeAsync(txtOutput.Text);
            txtLog.AppendText(Environment.NewLine + service.BuildText(result) + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "MySQL Import Guide"); }
    }

    private async void btnAuditHtml_Click(object? sender, EventArgs e)
    {
        if (!File.Exists(txtOutput.Text)) { MessageBox.Show(this, "Export or select an existing .sql file first."); return; }
        // Only a file name is suggested, e.g. "dump.sql" gives "dump.audit.html". The folder is
        // whatever the dialog opens in.
        using var dlg = new SaveFileDialog { Filter = "HTML (*.html)|*.html", FileName = Path.GetFileNameWithoutExtension(txtOutput.Text) + ".audit.html" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            await new MySqlDumpAuditReportService().CreateHtmlAsync(txtOutput.Text, dlg.FileName);
            txtLog.AppendText("Audit HTML: " + dlg.FileName + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Audit HTML"); }
    }

    private async void btnImportBat_Click(object? sender, EventArgs e)
    {
        if (!File.Exists(txtOutput.Text)) { MessageBox.Show(this, "Export a .sql file first."); return; }
        // The script goes next to the dump, with the extension replaced: "dump.sql" becomes
        // "dump.import.bat". An existing file of that name is the service's concern. The database
        // name is passed as typed, not trimmed as in Options().
        var output = Path.ChangeExtension(txtOutput.Text, ".import.bat");
        try
        {
            await new MySqlDumpBatchScriptService().CreateWindowsImportBatAsync(txtOutput.Text, output, txtDatabase.Text);
            txtLog.AppendText("Windows import script: " + output + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Windows Import Script"); }
    }

    private async void btnImportSh_Click(object? sender, EventArgs e)
    {
        if (!File.Exists(txtOutput.Text)) { MessageBox.Show(this, "Export a .sql file first."); return; }
        // Same naming rule as the .bat handler: "dump.sql" becomes "dump.import.sh".
        var output = Path.ChangeExtension(txtOutput.Text, ".import.sh");
        try
        {
            await new MySqlDumpBatchScriptService().CreateLinuxImportShAsync(txtOutput.Text, output, txtDatabase.Text);
            txtLog.AppendText("Linux import script: " + output + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Linux Import Script"); }
    }

    private async void btnVerifyParts_Click(object? sender, EventArgs e)
    {
        using var dlg = new OpenFileDialog { Filter = "Split manifest (*.json)|*.json", Title = "Select split-manifest.json" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            var items = await new MySqlDumpPartVerifierService().VerifyManifestAsync(dlg.FileName);
            // A part counts as OK only when it both exists and matches its hash. Any other part
            // counts as FAIL, so OK plus FAIL always equals the part count.
            txtLog.AppendText($"PART VERIFY: {items.Count} part(s), OK={items.Count(x=>x.Exists&&x.HashMatches)}, FAIL={items.Count(x=>!x.Exists||!x.HashMatches)}{Environment.NewLine}");
            foreach (var item in items.Where(x=>!x.Exists||!x.HashMatches)) txtLog.AppendText($" - {item.File}: exists={item.Exists}, hash={item.HashMatches}{Environment.NewLine}");
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Verify Split Parts"); }
    }

    /// <summary>
    /// Does nothing when no export is running, because _cts is null then. When an export is
    /// running, an OperationCanceledException from it is logged as "Cancelled." by btnExport_Click.
    /// </summary>
    private void btnCancel_Click(object? sender, EventArgs e) { _cts?.Cancel(); }
    private static string Safe(string text) => string.Concat(text.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch));
}
