/*
 * Lets a user pick a source and a target connection, check tables from the source, set copy
 * options, and then run a conversion or one of many preview, verify and report actions. The
 * constructor copies the connections, builds the controls and wires their handlers, then binds
 * both combo boxes; choosing a source calls LoadTablesAsync, which refills the checked table list.
 * Most handlers follow one pattern: read the selected source and target, SelectedTables and often
 * CurrentOptions, hand them to a service, and write the result to the preview box or the log.
 * Shared state is the connection list, which grows when a new target file is created, the
 * cancellation source, which exists only while a conversion runs, and the error list that a
 * finished conversion leaves for the retry-plan button.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

public partial class DatabaseConversionForm : Form
{
    /// <summary>
    /// Resolves a provider for a DatabaseKind through Get; it is used directly here and also passed
    /// on to several services.
    /// </summary>
    private readonly DatabaseProviderFactory _factory;
    /// <summary>
    /// The form's own list, built with ToList, so connections added by the New SQLite and New MDB
    /// buttons change only this list and not the caller's sequence.
    /// </summary>
    private readonly List<DatabaseConnectionInfo> _connections;
    /// <summary>
    /// Set at the start of btnConvert_Click and disposed and reset to null in its finally block, so
    /// it is non-null only while a conversion is running.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Errors from the latest conversion that returned a summary; it is cleared and refilled only
    /// then, so a cancelled or failed run keeps the previous errors.
    /// </summary>
    private readonly List<string> _lastConversionErrors = new();

    /// <summary>
    /// InitializeComponent must run before BindConnections, because binding assigns the combo boxes
    /// it creates, and the handlers are already wired by then, so selection changes made while
    /// binding reach cboSource_SelectedIndexChanged and load the tables.
    /// </summary>
    public DatabaseConversionForm(DatabaseProviderFactory factory, IEnumerable<DatabaseConnectionInfo> connections)
    {
        _factory = factory;
        _connections = connections.ToList();
        InitializeComponent();
        BindConnections();
    }

    /// <summary>
    /// Rebinds both combo boxes to the current connection list and puts back the earlier selections
    /// by matching Id, so it can be called again after a connection is added.
    /// </summary>
    private void BindConnections()
    {
        // The Ids are read before the data sources are cleared; on the first call nothing is
        // selected yet, so both are null.
        var sourceId = (cboSource.SelectedItem as DatabaseConnectionInfo)?.Id;
        var targetId = (cboTarget.SelectedItem as DatabaseConnectionInfo)?.Id;
        // Setting DataSource to null first drops the old binding, so the new list is bound from
        // scratch even when it holds the same connections.
        cboSource.DataSource = null;
        cboTarget.DataSource = null;
        // Each box gets its own copy of the list, so the two boxes don't share one bound list and
        // one current position and can select different connections.
        cboSource.DataSource = _connections.ToList();
        cboTarget.DataSource = _connections.ToList();
        // FirstOrDefault looks the Id up in the new list; if that connection is gone, SelectedItem
        // is set to null and no earlier choice is restored.
        if (sourceId is not null) cboSource.SelectedItem = _connections.FirstOrDefault(x => x.Id == sourceId);
        if (targetId is not null) cboTarget.SelectedItem = _connections.FirstOrDefault(x => x.Id == targetId);
        // When nothing was restored for the target (binding alone selects the first connection)
        // and at least two connections exist, the second one is selected, so source and target
        // don't both start on the first connection.
        if ((targetId is null || cboTarget.SelectedIndex < 0) && _connections.Count > 1) cboTarget.SelectedIndex = 1;
    }

    /// <summary>
    /// Asks the provider for the source kind for all objects of the source connection, keeps those
    /// whose Type contains "table" in any letter case, and lists their names sorted and checked. A
    /// type of "BASE TABLE" or "Table" passes the filter. Returns without change when no source is
    /// selected.
    /// </summary>
    private async Task LoadTablesAsync()
    {
        var conn = cboSource.SelectedItem as DatabaseConnectionInfo;
        if (conn is null) return;
        try
        {
            var objects = await _factory.Get(conn.Kind).GetObjectsAsync(conn);
            // The list is cleared only after the await succeeds, so when GetObjectsAsync throws,
            // the previous table list and checks stay as they were.
            lstTables.Items.Clear();
            // Add(item, true) checks every table, so a fresh load selects all tables by default.
            foreach (var item in objects.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).OrderBy(x => x))
                lstTables.Items.Add(item, true);
            // The target kind shows as "?" when no target is selected; the count is the number of
            // tables just listed.
            lblRoute.Text = $"{conn.Kind} -> {(cboTarget.SelectedItem as DatabaseConnectionInfo)?.Kind.ToString() ?? "?"} | {lstTables.Items.Count} table(s)";
        }
        catch (Exception ex)
        {
            // The message box shows only the exception message; the route label is left unchanged.
            MessageBox.Show(this, ex.Message, "Load Tables");
        }
    }

    /// <summary>
    /// Changing the source always reloads the table list; LoadTablesAsync catches its own errors
    /// after its null check.
    /// </summary>
    private async void cboSource_SelectedIndexChanged(object? sender, EventArgs e) => await LoadTablesAsync();
    /// <summary>
    /// A target change only rewrites the route label, dropping the table count, and does not reload
    /// tables, since the list always comes from the source.
    /// </summary>
    private async void cboTarget_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is DatabaseConnectionInfo source && cboTarget.SelectedItem is DatabaseConnectionInfo target)
            lblRoute.Text = $"{source.Kind} -> {target.Kind}";
        await Task.CompletedTask;
    }
    /// <summary>
    /// Reloads from the currently selected source, for example after tables were added outside this
    /// form.
    /// </summary>
    private async void btnReload_Click(object? sender, EventArgs e) => await LoadTablesAsync();

    /// <summary>
    /// Creates an empty SQLite file at the chosen path and adds it as a new target connection.
    /// Cancelling the dialog leaves everything unchanged.
    /// </summary>
    private void btnNewSqlite_Click(object? sender, EventArgs e)
    {
        using var dlg = new SaveFileDialog { Filter = "SQLite database (*.db)|*.db|SQLite (*.sqlite)|*.sqlite", FileName = "converted.db" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // Opening and then disposing a Microsoft.Data.Sqlite connection creates the file on disk,
        // so the target exists before it is registered.
        using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + dlg.FileName)) { connection.Open(); }
        // The display name is just the file name, while FilePath and the connection string carry
        // the full path.
        AddTargetConnection(new DatabaseConnectionInfo { Name = Path.GetFileName(dlg.FileName), Kind = DatabaseKind.SQLite, FilePath = dlg.FileName, ConnectionString = "Data Source=" + dlg.FileName });
    }

    /// <summary>
    /// Creating the Access file is left to AccessDatabaseFileService.Create; when it throws, an
    /// error box is shown and no connection is added.
    /// </summary>
    private void btnNewAccess_Click(object? sender, EventArgs e)
    {
        using var dlg = new SaveFileDialog { Filter = "Access MDB (*.mdb)|*.mdb|Access ACCDB (*.accdb)|*.accdb", FileName = "converted.mdb" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            var conn = AccessDatabaseFileService.Create(dlg.FileName);
            AddTargetConnection(conn);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Create Access Database", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    /// <summary>
    /// Appends the connection, rebinds both boxes, then selects the new connection as target. The
    /// select must come after BindConnections, which would otherwise restore the earlier target;
    /// Last() finds the new item because the rebound lists hold the same object references.
    /// </summary>
    private void AddTargetConnection(DatabaseConnectionInfo connection)
    {
        _connections.Add(connection);
        BindConnections();
        cboTarget.SelectedItem = _connections.Last();
    }

    /// <summary>
    /// Returns the checked names in list order; an item whose ToString gives null becomes an empty
    /// string.
    /// </summary>
    private List<string> SelectedTables() => lstTables.CheckedItems.Cast<object>().Select(x => x.ToString() ?? "").ToList();

    /// <summary>
    /// Builds a new options object from the controls on each call, so a conversion that has started
    /// keeps the values read at that moment even if the user changes a box later.
    /// </summary>
    private DatabaseConversionOptions CurrentOptions() => new()
    {
        CreateMissingTables = chkCreate.Checked,
        DropAndRecreate = chkRecreate.Checked,
        ClearTargetBeforeCopy = chkClearTarget.Checked,
        CopyData = chkData.Checked,
        CopyIndexes = chkIndexes.Checked,
        CopyForeignKeys = chkForeignKeys.Checked,
        PreservePrimaryKey = chkPk.Checked,
        PreserveNullability = chkNullability.Checked,
        PreserveDefaults = chkDefaults.Checked,
        VerifyRowCounts = chkVerify.Checked,
        VerifySampleChecksum = chkChecksum.Checked,
        ChecksumSampleRows = (int)numChecksumRows.Value,
        ConflictMode = Enum.TryParse<DatabaseConversionConflictMode>(cboConflict.Text, out var mode) ? mode : default,
        ContinueOnError = chkContinue.Checked,
        BatchSize = (int)numBatch.Value,
        RetryCount = (int)numRetry.Value,
        OrderTablesByForeignKeys = chkDependencyOrder.Checked,
        EnableResumeCheckpoint = chkResume.Checked,
        NormalizeUnicodeText = chkNormalizeText.Checked,
        TrimTextValues = chkTrimText.Checked,
        EmptyStringToNull = chkEmptyToNull.Checked,
        MaxBlobBytes = (int)numBlobLimitMb.Value * 1024 * 1024,
        ValidateSchemaAfterCopy = chkValidateSchema.Checked
    };

    /// <summary>
    /// Does nothing without both connections and at least one checked table. It runs the analysis
    /// and then builds a repair script for missing columns with the same inputs, and shows the text
    /// report followed by the script in the preview box.
    /// </summary>
    private async void btnPreflight_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            UseWaitCursor = true;
            var preflight = new DatabaseConversionPreflightService(_factory);
            var items = await preflight.AnalyzeAsync(source, target, tables);
            var repair = await preflight.BuildMissingColumnRepairScriptAsync(source, target, tables);
            txtPreview.Text = DatabaseConversionPreflightService.BuildTextReport(items) + Environment.NewLine + repair;
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Conversion Preflight");
        }
        finally { UseWaitCursor = false; }
    }

    /// <summary>
    /// Saves a profile named from the source kind, the target kind and the local time as
    /// yyyyMMdd-HHmmss; with nothing selected the kind parts are empty.
    /// </summary>
    private void btnSaveProfile_Click(object? sender, EventArgs e)
    {
        var name = $"{(cboSource.SelectedItem as DatabaseConnectionInfo)?.Kind}-{(cboTarget.SelectedItem as DatabaseConnectionInfo)?.Kind}-{DateTime.Now:yyyyMMdd-HHmmss}";
        var options = CurrentOptions();
        // Only some options go into the profile: conflict mode, the create, drop and copy flags,
        // the preserve flags, both verification flags and BatchSize. Clear-target,
        // continue-on-error, retries, checksum rows, dependency order, resume, text handling, BLOB
        // limit and schema validation are not stored.
        ConversionProfileService.Save(new ConversionProfile(name, options.ConflictMode, options.CreateMissingTables, options.DropAndRecreate, options.CopyData, options.CopyIndexes, options.CopyForeignKeys, options.PreservePrimaryKey, options.PreserveNullability, options.PreserveDefaults, options.VerifyRowCounts, options.VerifySampleChecksum, options.BatchSize));
        MessageBox.Show(this, "Conversion profile saved.");
    }

    /// <summary>
    /// Builds a mapping report and a CREATE preview for at most the first 50 checked tables,
    /// fetching source metadata one table at a time. The primary key flag is read from chkPk
    /// directly rather than from CurrentOptions.
    /// </summary>
    private async void btnPreview_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var svc = new DatabaseConversionService(_factory);
            var sb = new System.Text.StringBuilder();
            foreach (var tableName in tables.Take(50))
            {
                var metadata = await _factory.Get(source.Kind).GetTableMetadataAsync(source, tableName);
                sb.AppendLine("-- ========================================");
                sb.AppendLine(svc.BuildMappingReport(source, target, tableName, metadata));
                sb.AppendLine("-- CREATE PREVIEW");
                sb.AppendLine(svc.PreviewCreateTable(source, target, tableName, metadata, chkPk.Checked));
                sb.AppendLine();
            }
            // The preview text is set only after the loop ends, so an exception on any table shows
            // an error and leaves the earlier preview text in place.
            txtPreview.Text = sb.ToString();
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Preview"); }
    }

    /// <summary>
    /// Runs the conversion after four guards: both connections selected, different Ids, at least
    /// one checked table, and a Yes answer when drop-and-recreate or clear-target is on. Any guard
    /// that fails returns before any state is changed.
    /// </summary>
    private async void btnConvert_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        if (source.Id == target.Id) { MessageBox.Show(this, "Source and target must be different."); return; }
        var tables = SelectedTables();
        if (tables.Count == 0) { MessageBox.Show(this, "Select at least one table."); return; }
        var options = CurrentOptions();
        if ((options.DropAndRecreate || options.ClearTargetBeforeCopy) && MessageBox.Show(this, "Destructive target option is enabled (DROP/DELETE). Existing target data can be destroyed. Continue?", "Danger", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            return;
        // From here on the cancellation source, the button states and the log belong to this run,
        // and the finally block below resets them.
        _cts = new CancellationTokenSource();
        btnConvert.Enabled = false;
        btnCancel.Enabled = true;
        txtLog.Clear();
        // The bar counts tables: its maximum is the number of checked tables, and Math.Max keeps
        // it at least 1.
        progress.Maximum = Math.Max(1, tables.Count);

        // Progress<T> is created on the UI thread, so its callback runs there and can write to
        // txtLog and the bar directly.
        var reporter = new Progress<DatabaseConversionProgress>(x =>
        {
            txtLog.AppendText($"[{DateTime.Now:HH:mm:ss}] {x.Table} | {x.Stage} | {x.Message}{Environment.NewLine}");
            // Current is clamped to the bar's range; with 5 tables, a Current of 7 shows as 5 and
            // a negative value as 0.
            progress.Value = Math.Min(progress.Maximum, Math.Max(0, x.Current));
        });

        try
        {
            // The start time is taken before ConvertAsync so that the history entry covers the
            // whole run.
            var startedUtc = DateTimeOffset.UtcNow;
            var svc = new DatabaseConversionAdvancedRunner(_factory);
            var summary = await svc.ConvertAsync(source, target, tables, options, reporter, _cts.Token);
            // History is appended only when ConvertAsync returns. A cancelled or failed run leaves
            // no history entry. The status is CompletedWithErrors whenever any table failed, and
            // at most 5 warnings are stored. A history file that cannot be read or written is
            // logged and left as it is, and the run is still reported.
            try { new MigrationHistoryService().Append(new MigrationHistoryEntry(Guid.NewGuid(), startedUtc, DateTimeOffset.UtcNow, source.Name, source.Kind, target.Name, target.Kind, tables.Count, summary.RowsCopied, summary.TablesSucceeded, summary.TablesFailed, summary.TablesFailed == 0 ? "Completed" : "CompletedWithErrors", string.Join("; ", summary.Warnings.Take(5)))); }
            catch (Exception ex) { txtLog.AppendText("History not saved: " + ex.Message + Environment.NewLine); }
            // Row counts are formatted with N0 digit grouping, so 12345 prints as "12,345" in a
            // culture that uses commas.
            txtLog.AppendText(Environment.NewLine + $"DONE: {summary.TablesSucceeded} succeeded, {summary.TablesFailed} failed, inserted={summary.RowsCopied:N0}, updated={summary.RowsUpdated:N0}, skipped={summary.RowsSkipped:N0}, row-verified={summary.TablesVerified}, row-mismatch={summary.VerificationMismatches}, checksum-mismatch={summary.SampleChecksumMismatches}, retried={summary.TablesRetried}, resumed-skip={summary.TablesSkippedByCheckpoint}, schema-warnings={summary.SchemaValidationWarnings}." + Environment.NewLine);

            if (summary.Warnings.Count > 0)
            {
                txtLog.AppendText("WARNINGS:" + Environment.NewLine);
                foreach (var warning in summary.Warnings) txtLog.AppendText(" - " + warning + Environment.NewLine);
            }

            // The error list is replaced only here, after a summary came back, so the retry plan
            // always reflects the most recent finished run.
            _lastConversionErrors.Clear();
            _lastConversionErrors.AddRange(summary.Errors);
            if (summary.Errors.Count > 0)
            {
                txtLog.AppendText("ERRORS:" + Environment.NewLine);
                foreach (var error in summary.Errors) txtLog.AppendText(" - " + error + Environment.NewLine);
            }

            MessageBox.Show(this,
                $"Conversion finished.{Environment.NewLine}Succeeded: {summary.TablesSucceeded}{Environment.NewLine}Failed: {summary.TablesFailed}{Environment.NewLine}Inserted: {summary.RowsCopied:N0}{Environment.NewLine}Updated: {summary.RowsUpdated:N0}{Environment.NewLine}Skipped: {summary.RowsSkipped:N0}{Environment.NewLine}Verified: {summary.TablesVerified}{Environment.NewLine}Mismatches: {summary.VerificationMismatches}",
                "Database Converter");
        }
        catch (OperationCanceledException)
        {
            // A cancelled run writes only this line; the history and _lastConversionErrors stay as
            // they were.
            txtLog.AppendText("CANCELLED" + Environment.NewLine);
        }
        catch (Exception ex)
        {
            // The log receives the full exception text, including its stack trace, while the
            // message box shows only the message.
            txtLog.AppendText("FATAL: " + ex + Environment.NewLine);
            MessageBox.Show(this, ex.Message, "Conversion failed");
        }
        finally
        {
            // The finally block restores the buttons and drops the cancellation source, so a later
            // Cancel click finds _cts null and does nothing.
            btnConvert.Enabled = true;
            btnCancel.Enabled = false;
            _cts?.Dispose();
            _cts = null;
        }
    }

    /// <summary>
    /// Only requests cancellation; the running conversion ends once it observes the token, and
    /// btnConvert_Click then logs CANCELLED.
    /// </summary>
    private void btnCancel_Click(object? sender, EventArgs e) => _cts?.Cancel();

    /// <summary>
    /// Saves a migration plan built from the source connection, the target kind and the checked
    /// tables; an empty selection is not rejected here.
    /// </summary>
    private void btnSavePlan_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target)
            return;

        var tables = lstTables.CheckedItems.Cast<object>().Select(x => x.ToString() ?? "").ToArray();
        using var dlg = new SaveFileDialog { Filter = "Migration plan (*.migration.json)|*.migration.json", FileName = "migration-plan.migration.json" };
        if (dlg.ShowDialog(this) != DialogResult.OK)
            return;

        var plan = new MigrationPlanService().Create(source, target.Kind, tables);
        // The save is waited on with GetAwaiter().GetResult(), so the log line is written only
        // after the file has been saved.
        new MigrationPlanService().SaveAsync(plan, dlg.FileName).GetAwaiter().GetResult();
        txtLog.AppendText("Saved migration plan: " + dlg.FileName + Environment.NewLine);
    }

    /// <summary>
    /// Checks exactly the listed tables whose names appear as a SourceTable in the loaded plan,
    /// comparing without regard to case, and unchecks all others. With a plan of "Orders" and a
    /// list of "ORDERS" and "Customers", only ORDERS ends up checked.
    /// </summary>
    private async void btnLoadPlan_Click(object? sender, EventArgs e)
    {
        using var dlg = new OpenFileDialog { Filter = "Migration plan (*.migration.json)|*.migration.json" };
        if (dlg.ShowDialog(this) != DialogResult.OK)
            return;
        try
        {
            var plan = await new MigrationPlanService().LoadAsync(dlg.FileName);
            var names = plan.Tables.Select(x => x.SourceTable).ToHashSet(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < lstTables.Items.Count; i++)
                lstTables.SetItemChecked(i, names.Contains(lstTables.Items[i]?.ToString() ?? string.Empty));
            // The count shown is the plan's table count, which includes plan tables that are not
            // in the current list and were therefore not checked.
            txtLog.AppendText($"Loaded plan: {plan.Name}; tables={plan.Tables.Count}{Environment.NewLine}");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Load Migration Plan");
        }
    }

    /// <summary>
    /// Compares row counts for each checked table, using the provider for each side's kind, and
    /// logs a match total followed by one line per table.
    /// </summary>
    private async void btnVerifyRows_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target)
            return;
        var tables = lstTables.CheckedItems.Cast<object>().Select(x => x.ToString() ?? "").ToArray();
        if (tables.Length == 0)
        {
            MessageBox.Show(this, "Select tables first.");
            return;
        }
        try
        {
            var verifier = new MigrationRowCountVerifierService();
            var results = await verifier.VerifyAsync(_factory.Get(source.Kind), source, _factory.Get(target.Kind), target, tables);
            txtLog.AppendText($"ROW COUNT VERIFY: match={results.Count(x => x.Match)}/{results.Count}{Environment.NewLine}");
            foreach (var r in results)
                txtLog.AppendText($"{r.Table}: source={r.SourceRows:N0}, target={r.TargetRows:N0}, diff={r.Difference:N0}, match={r.Match}{Environment.NewLine}");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Verify Row Counts");
        }
    }

    /// <summary>
    /// Suggests MySQL-friendly names from table names alone, needing no connection; when nothing is
    /// checked, it uses every listed table.
    /// </summary>
    private void btnSanitizeNames_Click(object? sender, EventArgs e)
    {
        var service = new MigrationNameSanitizerService();
        var names = lstTables.CheckedItems.Cast<object>().Select(x => x.ToString() ?? "").ToArray();
        if (names.Length == 0) names = lstTables.Items.Cast<object>().Select(x => x.ToString() ?? "").ToArray();
        txtPreview.Clear();
        foreach (var name in names)
        {
            var item = service.SanitizeForMySql(name);
            txtPreview.AppendText($"{item.Original} -> {item.Suggested}{(item.Changed ? "  [CHANGE]" : "")}{Environment.NewLine}");
        }
    }

    /// <summary>
    /// Writes an HTML dry-run report for the checked tables to the chosen file; the tables are
    /// checked before the dialog opens, so an empty selection never shows it.
    /// </summary>
    private async void btnDryRunHtml_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target)
            return;
        var tables = SelectedTables();
        if (tables.Count == 0)
        {
            MessageBox.Show(this, "Select tables first.");
            return;
        }
        using var dlg = new SaveFileDialog { Filter = "HTML (*.html)|*.html", FileName = "migration-dry-run.html" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            await new MigrationDryRunReportService(_factory).BuildHtmlAsync(source, target, tables, dlg.FileName);
            txtLog.AppendText("Dry run report: " + dlg.FileName + Environment.NewLine);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Dry Run");
        }
    }

    /// <summary>
    /// Runs on the UI thread without awaiting; the checklist receives the selected tables, even if
    /// none are checked, and the current options.
    /// </summary>
    private void btnSafety_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var svc = new MigrationSafetyChecklistService();
        txtPreview.Text = svc.BuildText(svc.Build(source, target, SelectedTables(), CurrentOptions()));
    }

    /// <summary>
    /// Works from table names alone, with no connection, and shows the planner's text for the
    /// checked tables.
    /// </summary>
    private void btnBatchPlan_Click(object? sender, EventArgs e)
    {
        var tables = SelectedTables();
        if (tables.Count == 0) { MessageBox.Show(this, "Select tables first."); return; }
        var batches = new MigrationBatchPlannerService().Build(tables, 10);
        txtPreview.Text = new MigrationBatchPlannerService().BuildText(batches);
    }

    /// <summary>
    /// Shows the match and mismatch counts first, then every message from the validation on its own
    /// line.
    /// </summary>
    private async void btnValidationSummary_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var result = await new MigrationValidationSummaryService().ValidateAsync(_factory, source, target, tables);
            txtPreview.Text = $"Tables: {result.Tables}{Environment.NewLine}Row count matches: {result.RowCountMatches}{Environment.NewLine}Mismatches: {result.RowCountMismatches}{Environment.NewLine}" + string.Join(Environment.NewLine, result.Messages);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Validate Migration"); }
    }

    /// <summary>
    /// Exports the stored migration history to CSV; it needs no connection or table selection.
    /// </summary>
    private void btnExportHistory_Click(object? sender, EventArgs e)
    {
        using var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "migration-history.csv" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try { new MigrationHistoryService().ExportCsv(dlg.FileName); txtLog.AppendText("History CSV: " + dlg.FileName + Environment.NewLine); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Export History"); }
    }

    /// <summary>
    /// The favorite stores the connection Ids, not their names, and is named from both names and
    /// the local time to the minute. The log line is skipped when the save throws, because the
    /// catch returns.
    /// </summary>
    private void btnSaveFavorite_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var name = $"{source.Name} -> {target.Name} [{DateTime.Now:yyyy-MM-dd HHmm}]";
        try { new MigrationFavoriteService().Save(new MigrationFavorite(name, source.Id, target.Id, SelectedTables(), DateTimeOffset.UtcNow)); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Save Favorite"); return; }
        txtLog.AppendText("Saved favorite: " + name + Environment.NewLine);
    }

    private async void btnSchemaQuick_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var rows = await new MigrationSchemaQuickCompareService().CompareAsync(_factory, source, target, tables);
            txtPreview.Text = string.Join(Environment.NewLine, rows.Select(x => $"{x.Table}: source={x.SourceColumns}, target={x.TargetColumns}, missing={x.MissingInTarget}, extra={x.ExtraInTarget}, match={x.Match}"));
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Quick Schema Compare"); }
    }

    /// <summary>
    /// Works only after a conversion in this form has returned errors; _lastConversionErrors is the
    /// only input, so the current table selection plays no part.
    /// </summary>
    private async void btnRetryPlan_Click(object? sender, EventArgs e)
    {
        if (_lastConversionErrors.Count == 0)
        {
            MessageBox.Show(this, "No conversion errors are available from the current session.");
            return;
        }
        using var dlg = new SaveFileDialog { Filter = "Retry plan (*.retry.json)|*.retry.json", FileName = "migration-retry.retry.json" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            var service = new MigrationRetryPlanService();
            await service.SaveAsync(service.FromErrors(_lastConversionErrors), dlg.FileName);
            txtLog.AppendText("Retry plan: " + dlg.FileName + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Save Retry Plan"); }
    }

    /// <summary>
    /// Creates a manifest for the checked tables, which are checked before the dialog opens, and
    /// saves it to the chosen file.
    /// </summary>
    private async void btnManifest_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) { MessageBox.Show(this, "Select tables first."); return; }
        using var dlg = new SaveFileDialog { Filter = "Migration manifest (*.manifest.json)|*.manifest.json", FileName = "migration.manifest.json" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            var service = new MigrationManifestService();
            await service.SaveAsync(service.Create(source, target, tables), dlg.FileName);
            txtLog.AppendText("Migration manifest: " + dlg.FileName + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Migration Manifest"); }
    }

    /// <summary>
    /// Needs only a source. It analyses at most the first 10 checked tables, passing 2000 to the
    /// service, and lists only columns that have nulls or empty strings.
    /// </summary>
    private async void btnDataQuality_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source) return;
        var tables = SelectedTables();
        if (tables.Count == 0) { MessageBox.Show(this, "Select tables first."); return; }
        try
        {
            var provider = _factory.Get(source.Kind);
            var service = new MigrationDataQualityService();
            // Output is appended per table, so when a later table throws, the lines for earlier
            // tables stay visible.
            txtPreview.Clear();
            foreach (var table in tables.Take(10))
            {
                var q = await service.AnalyzeAsync(provider, source, table, 2000);
                txtPreview.AppendText($"[{q.Table}] sample rows={q.Rows}{Environment.NewLine}");
                foreach (var c in q.Columns.Where(x => x.Nulls > 0 || x.EmptyStrings > 0))
                    txtPreview.AppendText($"  {c.Column}: null={c.Nulls}, empty={c.EmptyStrings}, distinct={c.DistinctValues}{Environment.NewLine}");
            }
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Data Quality"); }
    }

    /// <summary>
    /// Computed on the UI thread from the number of checked tables and the two verification flags
    /// in the current options; the two false arguments are passed as they stand.
    /// </summary>
    private void btnReadiness_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var options = CurrentOptions();
        var score = new MigrationReadinessScoreService().Calculate(source, target, SelectedTables().Count, false, false, options.VerifyRowCounts, options.VerifySampleChecksum);
        txtPreview.Text = $"Readiness: {score.Score}/100  Grade {score.Grade}{Environment.NewLine}" + string.Join(Environment.NewLine, score.Findings.Select(x => " - " + x));
    }

    /// <summary>
    /// Scores every checked table in turn from the source alone; an exception stops the loop, and
    /// lines already written stay.
    /// </summary>
    private async void btnTableRisk_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var provider = _factory.Get(source.Kind);
            var svc = new MigrationTableRiskService();
            txtPreview.Clear();
            foreach (var table in tables)
            {
                var r = await svc.AnalyzeAsync(provider, source, table);
                txtPreview.AppendText($"{r.Table}: {r.Score}/100 {r.Level} | {string.Join("; ", r.Reasons)}{Environment.NewLine}");
            }
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Table Risk"); }
    }

    /// <summary>
    /// Checks a manifest file on its own and shows its validity, table count and both fingerprints;
    /// no connection is used.
    /// </summary>
    private async void btnVerifyManifest_Click(object? sender, EventArgs e)
    {
        using var dlg = new OpenFileDialog { Filter = "Migration manifest (*.manifest.json)|*.manifest.json" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            var result = await new MigrationManifestVerifierService().VerifyAsync(dlg.FileName);
            txtPreview.Text = $"Manifest valid: {result.Valid}{Environment.NewLine}Tables: {result.TableCount}{Environment.NewLine}Expected: {result.ExpectedFingerprint}{Environment.NewLine}Actual:   {result.ActualFingerprint}";
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Verify Manifest"); }
    }

    /// <summary>
    /// Audits each checked table against the target and prints the warnings for each table beneath
    /// its count line.
    /// </summary>
    private async void btnMappingAudit_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var svc = new MigrationColumnMappingAuditService();
            txtPreview.Clear();
            foreach (var table in tables)
            {
                var r = await svc.AuditAsync(_factory, source, target, table);
                txtPreview.AppendText($"{table}: source={r.SourceColumns}, target={r.TargetColumns}, exact={r.ExactMatches}, missing={r.MissingInTarget}, extra={r.ExtraInTarget}{Environment.NewLine}");
                foreach (var w in r.Warnings) txtPreview.AppendText("  - " + w + Environment.NewLine);
            }
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Column Mapping Audit"); }
    }

    /// <summary>
    /// Adds up each table's estimated bytes in a long; the total line is written after the loop, so
    /// an exception leaves the per-table lines without a total.
    /// </summary>
    private async void btnSizeEstimate_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var svc = new MigrationSizeEstimateService();
            var provider = _factory.Get(source.Kind);
            long total = 0;
            txtPreview.Clear();
            foreach (var table in tables)
            {
                var r = await svc.EstimateAsync(provider, source, table, 1000);
                total += r.EstimatedBytes;
                txtPreview.AppendText($"{table}: rows≈{r.EstimatedRows:N0}, bytes≈{r.EstimatedBytes:N0}{Environment.NewLine}");
            }
            txtPreview.AppendText($"TOTAL ESTIMATED BYTES: {total:N0}{Environment.NewLine}");
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Migration Size Estimate"); }
    }

    /// <summary>
    /// Writes a checkpoint with no completed tables, treating every checked table as pending.
    /// </summary>
    private async void btnSaveCheckpoint_Click(object? sender, EventArgs e)
    {
        var pending = SelectedTables();
        if (pending.Count == 0) { MessageBox.Show(this, "Select pending tables first."); return; }
        using var dlg = new SaveFileDialog { Filter = "Migration checkpoint (*.checkpoint.json)|*.checkpoint.json", FileName = "migration.checkpoint.json" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            await new MigrationCheckpointService().SaveAsync(Array.Empty<string>(), pending, "Manual checkpoint from Database Converter", dlg.FileName);
            txtLog.AppendText("Checkpoint: " + dlg.FileName + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Save Checkpoint"); }
    }

    /// <summary>
    /// Compares the loaded checkpoint with every listed table, checked or not, then checks exactly
    /// the tables the analysis says can be resumed, without regard to case, and unchecks the rest.
    /// </summary>
    private async void btnLoadCheckpoint_Click(object? sender, EventArgs e)
    {
        using var dlg = new OpenFileDialog { Filter = "Migration checkpoint (*.checkpoint.json)|*.checkpoint.json" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            var cp = await new MigrationCheckpointService().LoadAsync(dlg.FileName);
            var current = lstTables.Items.Cast<object>().Select(x => x.ToString() ?? "").ToArray();
            var analysis = new MigrationCheckpointResumeService().Analyze(cp, current);
            var resume = analysis.ResumeTables.ToHashSet(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < lstTables.Items.Count; i++)
                lstTables.SetItemChecked(i, resume.Contains(lstTables.Items[i]?.ToString() ?? ""));
            txtPreview.Text = $"Completed: {analysis.Completed}{Environment.NewLine}Pending: {analysis.Pending}{Environment.NewLine}Resume available: {analysis.ResumeTables.Count}{Environment.NewLine}Missing: {analysis.MissingFromCurrent}{Environment.NewLine}Newly selected/current: {analysis.NewlySelected}{Environment.NewLine}" + string.Join(Environment.NewLine, analysis.Warnings);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Load Checkpoint"); }
    }

    /// <summary>
    /// Orders the checked tables from the source metadata alone and numbers them from 1; warnings
    /// are added only when there are any.
    /// </summary>
    private async void btnDependencyPlan_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var plan = await new MigrationDependencyPlannerService().BuildAsync(_factory.Get(source.Kind), source, tables);
            txtPreview.Text = "Recommended table order:" + Environment.NewLine + string.Join(Environment.NewLine, plan.OrderedTables.Select((x, i) => $"{i + 1}. {x}"));
            if (plan.Warnings.Count > 0) txtPreview.AppendText(Environment.NewLine + Environment.NewLine + "Warnings:" + Environment.NewLine + string.Join(Environment.NewLine, plan.Warnings));
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Dependency Plan"); }
    }

    /// <summary>
    /// Writes an HTML compatibility report for the checked tables; the selection is checked before
    /// the file dialog opens.
    /// </summary>
    private async void btnCompatibilityHtml_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        using var dlg = new SaveFileDialog { Filter = "HTML (*.html)|*.html", FileName = "migration-compatibility.html" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            await new MigrationCompatibilityReportService().BuildHtmlAsync(_factory, source, target, tables, dlg.FileName);
            txtLog.AppendText("Compatibility report: " + dlg.FileName + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Compatibility HTML"); }
    }

    /// <summary>
    /// Built on the UI thread from the selection and current options; steps are numbered from 1,
    /// and warnings are added only when present.
    /// </summary>
    private void btnExecutionPreview_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var preview = new MigrationExecutionPreviewService().Build(source, target, SelectedTables(), CurrentOptions());
        txtPreview.Text = $"SOURCE: {preview.Source}{Environment.NewLine}TARGET: {preview.Target}{Environment.NewLine}TABLES: {preview.Tables}{Environment.NewLine}{Environment.NewLine}STEPS:{Environment.NewLine}" + string.Join(Environment.NewLine, preview.Steps.Select((x, i) => $"{i + 1}. {x}"));
        if (preview.Warnings.Count > 0) txtPreview.AppendText(Environment.NewLine + Environment.NewLine + "WARNINGS:" + Environment.NewLine + string.Join(Environment.NewLine, preview.Warnings));
    }

    /// <summary>
    /// Compares row and column counts for each checked table in turn; the output is built per
    /// table, as in the other comparison handlers.
    /// </summary>
    private async void btnTableStats_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var svc = new MigrationTableStatisticsCompareService();
            txtPreview.Clear();
            foreach (var table in tables)
            {
                var r = await svc.CompareAsync(_factory, source, target, table);
                txtPreview.AppendText($"{r.Table}: rows {r.SourceRows:N0}/{r.TargetRows:N0} match={r.RowMatch}; columns {r.SourceColumns}/{r.TargetColumns} match={r.ColumnCountMatch}{Environment.NewLine}");
            }
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Table Stats Compare"); }
    }

    /// <summary>
    /// Saves the trimmed preview text as a note; when the preview is empty, a line built from both
    /// selected items and the checked-table count is saved instead. The label string is passed as
    /// it stands.
    /// </summary>
    private void btnSaveSessionNote_Click(object? sender, EventArgs e)
    {
        var text = txtPreview.Text.Trim();
        if (text.Length == 0) text = "Source=" + cboSource.SelectedItem + "; Target=" + cboTarget.SelectedItem + "; Tables=" + SelectedTables().Count;
        new MigrationSessionNotesService().Add("Database Converter v3.4", text);
        txtLog.AppendText("Session note saved." + Environment.NewLine);
    }

    /// <summary>
    /// Shows the drift totals first, then one line per drift item with its table, kind and detail.
    /// </summary>
    private async void btnSchemaDrift_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var report = await new MigrationSchemaDriftService().CompareAsync(_factory, source, target, tables);
            txtPreview.Text = $"Tables checked: {report.TablesChecked}{Environment.NewLine}Drift items: {report.Items.Count}{Environment.NewLine}Has drift: {report.HasDrift}{Environment.NewLine}{Environment.NewLine}" + string.Join(Environment.NewLine, report.Items.Select(x => $"{x.Table} | {x.Kind} | {x.Detail}"));
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Schema Drift"); }
    }

    /// <summary>
    /// Compares row samples for each checked table, passing 100 to the service, and prints the
    /// counts and whether the sample matched.
    /// </summary>
    private async void btnRowSampleCompare_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var svc = new MigrationRowSampleCompareService();
            txtPreview.Clear();
            foreach (var table in tables)
            {
                var r = await svc.CompareAsync(_factory, source, target, table, 100);
                txtPreview.AppendText($"{r.Table}: rows={r.SourceRows}/{r.TargetRows}, sample match={r.Match}{Environment.NewLine}");
            }
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Row Sample Compare"); }
    }

    /// <summary>
    /// Exports an HTML runbook that also receives the current options, so unchecked boxes are
    /// reflected in it.
    /// </summary>
    private async void btnRunbook_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        using var dlg = new SaveFileDialog { Filter = "HTML (*.html)|*.html", FileName = "migration-runbook.html" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            await new MigrationRunbookService().BuildHtmlAsync(source, target, tables, CurrentOptions(), dlg.FileName);
            txtLog.AppendText("Migration runbook: " + dlg.FileName + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Export Runbook"); }
    }

    /// <summary>
    /// Shows the number of checked columns and the findings, with one line per finding giving
    /// level, table.column, both types and a note.
    /// </summary>
    private async void btnTypeCompatibility_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var report = await new MigrationTypeCompatibilityService().AnalyzeAsync(_factory, source, target, tables);
            txtPreview.Text = $"Checked columns: {report.CheckedColumns}{Environment.NewLine}Type findings: {report.Items.Count}{Environment.NewLine}{Environment.NewLine}" + string.Join(Environment.NewLine, report.Items.Select(x => $"{x.Level} | {x.Table}.{x.Column} | {x.SourceType} -> {x.TargetType} | {x.Note}"));
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Type Compatibility"); }
    }

    /// <summary>
    /// Looks at no more than the first 10 checked tables, passes 50 to the service, and prints at
    /// most 20 hints per table.
    /// </summary>
    private async void btnRowDiffHints_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        try
        {
            var svc = new MigrationRowDiffHintService();
            txtPreview.Clear();
            foreach (var table in tables.Take(10))
            {
                var result = await svc.CompareAsync(_factory, source, target, table, 50);
                txtPreview.AppendText($"[{result.Table}] compared={result.ComparedRows}, differing cells={result.DifferingCells}{Environment.NewLine}");
                foreach (var hint in result.Hints.Take(20)) txtPreview.AppendText("  " + hint + Environment.NewLine);
            }
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Row Diff Hints"); }
    }

    /// <summary>
    /// Builds a ZIP audit package from the selection and current options; the log line is written
    /// only after BuildAsync completes.
    /// </summary>
    private async void btnAuditPackage_Click(object? sender, EventArgs e)
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo source || cboTarget.SelectedItem is not DatabaseConnectionInfo target) return;
        var tables = SelectedTables();
        if (tables.Count == 0) return;
        using var dlg = new SaveFileDialog { Filter = "ZIP (*.zip)|*.zip", FileName = "migration-audit-package.zip" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            await new MigrationAuditPackageService().BuildAsync(source, target, tables, CurrentOptions(), dlg.FileName);
            txtLog.AppendText("Audit package: " + dlg.FileName + Environment.NewLine);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Audit Package"); }
    }
}
