/*
 * A Windows Forms window that runs Access schema tools and source-to-target migration tasks over a
 * given set of database connections. Three dropdowns pick an Access database, a source and a
 * target. The tables checked in the list, which is loaded from the source, feed most of the
 * actions. Each button handler wraps its work in Busy, which lets only one operation run at a
 * time, passes it a token that the Cancel button trips, and reports failures in a message box and
 * the output box. Validation results are kept in a field so they can be saved later without
 * running validation again.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

public class MdbMigrationCenterV18Form : Form
{
    private readonly DatabaseProviderFactory _factory;
    private readonly List<DatabaseConnectionInfo> _connections;
    /// <summary>
    /// This field is non-null only while Busy is running an operation, so it serves both as the
    /// busy flag and as the source that Cancel trips.
    /// </summary>
    private CancellationTokenSource? _cts;
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Only a successful validation run replaces this list, and saving reads from it. An empty list
    /// means no validation has finished yet.
    /// </summary>
    private List<ConversionTableValidationV18> _lastValidation = new();

    /// <summary>
    /// The controls are created in InitializeComponent, so null! only keeps the nullable warnings
    /// quiet until the constructor calls it.
    /// </summary>
    private ComboBox cboSource = null!;
    private ComboBox cboTarget = null!;
    private ComboBox cboAccess = null!;
    private CheckedListBox lstTables = null!;
    private TextBox txtColumn = null!, txtType = null!, txtDefault = null!, txtOutput = null!;
    private CheckBox chkNullable = null!, chkBackup = null!, chkSkipExisting = null!;
    private NumericUpDown numBlobMb = null!;
    private Button btnReload = null!;
    private Button btnAudit = null!, btnExportSchema = null!, btnBulkPlan = null!, btnBulkRun = null!, btnBlobExport = null!, btnRepairPlan = null!;
    private Button btnValidate = null!, btnSaveValidation = null!, btnIncrementalPlan = null!, btnIncrementalSync = null!, btnCancel = null!;
    private ProgressBar progress = null!;

    public MdbMigrationCenterV18Form(DatabaseProviderFactory factory, IEnumerable<DatabaseConnectionInfo> connections)
    {
        _factory = factory;
        _connections = connections.ToList();
        InitializeComponent();
        Bind();
    }

    private void Bind()
    {
        // Each combo box gets its own copy of the list. If two boxes used the same list instance
        // as their DataSource, they would share one binding position, and picking an item in one
        // would move the other. Event handlers are already attached by this point, so binding the
        // source box triggers the first table load.
        cboSource.DataSource = _connections.ToList();
        cboTarget.DataSource = _connections.ToList();
        cboAccess.DataSource = _connections.Where(x => x.Kind == DatabaseKind.Access).ToList();
        // When there are at least two connections, the target starts on the second one so that
        // source and target differ. With one connection, both boxes show it.
        if (cboTarget.Items.Count > 1) cboTarget.SelectedIndex = 1;
    }

    /// <summary>
    /// Returns the checked names in list order, which is alphabetical after LoadTables. It returns
    /// an empty list when nothing is checked.
    /// </summary>
    private IReadOnlyList<string> Tables() => lstTables.CheckedItems.Cast<object>().Select(x => x.ToString()!).ToList();

    private async Task LoadTables()
    {
        // With no source selected, the current table list stays as it is.
        if (cboSource.SelectedItem is not DatabaseConnectionInfo c) return;
        IReadOnlyList<DatabaseObjectInfo> objs;
        // LoadTables does not go through Busy, so it can run during another operation and cannot
        // be cancelled. On failure the old list is kept, not cleared.
        try { objs = await _factory.Get(c.Kind).GetObjectsAsync(c); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "MDB Migration Center"); txtOutput.AppendText(Environment.NewLine + "ERROR: " + ex); return; }
        lstTables.Items.Clear();
        // Keeps objects whose type contains "table" in any letter case and sorts them by name.
        // Every table starts checked, so actions cover all tables unless the user unchecks some.
        foreach (var t in objs.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).OrderBy(x => x))
            lstTables.Items.Add(t, true);
    }

    private async void btnReload_Click(object? s, EventArgs e) => await LoadTables();
    private async void cboSource_SelectedIndexChanged(object? s, EventArgs e) => await LoadTables();

    /// <summary>
    /// Throwing here inside a Busy lambda sends this message to the message box and the output box.
    /// </summary>
    private DatabaseConnectionInfo AccessConnection() => cboAccess.SelectedItem as DatabaseConnectionInfo
        ?? throw new InvalidOperationException("Open/select an MDB/ACCDB connection first.");

    private AccessColumnDefinition ColumnDef() => new(txtColumn.Text, txtType.Text, chkNullable.Checked, txtDefault.Text, false);

    private async void btnAudit_Click(object? s, EventArgs e)
    {
        await Busy(async ct =>
        {
            var c = AccessConnection();
            var rows = await new AccessBulkSchemaV18Service(_factory.Get(DatabaseKind.Access)).AuditDatabaseAsync(c, ct);
            // The fixed-width padding lines up the columns in the monospaced output box.
            txtOutput.Text = string.Join(Environment.NewLine, rows.Select(x => $"{x.Severity,-8} | {x.Table,-24} | {x.Category,-14} | {x.Message}"));
        });
    }

    private async void btnExportSchema_Click(object? s, EventArgs e)
    {
        // The dialog is shown before Busy, so cancelling it runs nothing. The lambda is awaited
        // before the using block disposes the dialog, so d.FileName can still be read inside it.
        using var d = new SaveFileDialog { Filter = "JSON (*.json)|*.json", FileName = "mdb_schema.json" };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        await Busy(async ct =>
        {
            var c = AccessConnection();
            await new AccessBulkSchemaV18Service(_factory.Get(DatabaseKind.Access)).ExportDatabaseSchemaJsonAsync(c, d.FileName, ct);
            txtOutput.Text = "Schema JSON exported: " + d.FileName;
        });
    }

    private async void btnBulkPlan_Click(object? s, EventArgs e)
    {
        await Busy(async ct =>
        {
            var c = AccessConnection();
            var tables = Tables();
            // The bulk edit runs against the Access connection, but the table names come from the
            // list loaded from Source, which is why Source has to point at the same MDB.
            if (tables.Count == 0) throw new InvalidOperationException("Select tables in Source list. Set Source to the same MDB when using bulk schema edit.");
            var plan = await new AccessBulkSchemaV18Service(_factory.Get(DatabaseKind.Access)).BuildBulkAddPlanAsync(c, tables, ColumnDef(), chkSkipExisting.Checked, ct);
            txtOutput.Text = string.Join(Environment.NewLine, plan.Select(x => $"-- {x.Table}: {(x.Exists ? "EXISTS" : "MISSING")}{Environment.NewLine}{x.Sql}"));
        });
    }

    private async void btnBulkRun_Click(object? s, EventArgs e)
    {
        // Confirmation happens before Busy, so answering No starts no operation. Unlike the
        // preview, this path does not reject an empty table selection.
        if (MessageBox.Show(this, "Bulk ALTER TABLE can change many MDB tables. Continue?", "MDB Bulk Edit", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        await Busy(async ct =>
        {
            var c = AccessConnection();
            var r = await new AccessBulkSchemaV18Service(_factory.Get(DatabaseKind.Access)).ExecuteBulkAddAsync(c, Tables(), ColumnDef(), chkBackup.Checked, chkSkipExisting.Checked, ct);
            txtOutput.Text = $"Success={r.Item1}, Skipped={r.Item2}{Environment.NewLine}" + string.Join(Environment.NewLine, r.Item3);
        });
    }

    private async void btnBlobExport_Click(object? s, EventArgs e)
    {
        // BLOB export reads from the Source connection, not the MDB box. It returns silently when
        // no source is selected.
        if (cboSource.SelectedItem is not DatabaseConnectionInfo c) return;
        using var d = new FolderBrowserDialog();
        if (d.ShowDialog(this) != DialogResult.OK) return;
        await Busy(async ct =>
        {
            var p = _factory.Get(c.Kind);
            var all = new List<BlobExportManifestItem>();
            // Tables are exported one after another. An exception in any table ends the loop in
            // Busy's catch, so the count line is not written.
            foreach (var t in Tables())
            {
                // The spinner value is in megabytes and is converted to bytes, so 100 becomes
                // 104,857,600. The label states that 0 means unlimited. The spinner goes up to 4096,
                // past int, so the product is taken in decimal and capped at int.MaxValue, which no
                // byte array exceeds.
                var rows = await new BlobExportV18Service().ExportAsync(p, c, t, d.SelectedPath, (int)Math.Min(numBlobMb.Value * 1024 * 1024, int.MaxValue), ct);
                all.AddRange(rows);
            }
            txtOutput.Text = $"Exported {all.Count} BLOB file(s) to {d.SelectedPath}";
        });
    }

    private async void btnRepairPlan_Click(object? s, EventArgs e)
    {
        await Busy(async ct =>
        {
            if (cboSource.SelectedItem is not DatabaseConnectionInfo a || cboTarget.SelectedItem is not DatabaseConnectionInfo b) throw new InvalidOperationException("Select source and target.");
            // The connection checks run inside Busy, so a missing source or target is reported
            // like any other failure.
            txtOutput.Text = await new SchemaRepairPlannerV18Service(_factory).BuildPlanAsync(a, b, Tables(), true, true, ct);
        });
    }

    private async void btnValidate_Click(object? s, EventArgs e)
    {
        await Busy(async ct =>
        {
            if (cboSource.SelectedItem is not DatabaseConnectionInfo a || cboTarget.SelectedItem is not DatabaseConnectionInfo b) throw new InvalidOperationException("Select source and target.");
            _lastValidation = await new ConversionValidationReportV18Service(_factory).AnalyzeAsync(a, b, Tables(), ct);
            // The score prints with one decimal in a six-character field, so 87.5 shows as "
            // 87.5%".
            txtOutput.Text = string.Join(Environment.NewLine, _lastValidation.Select(x => $"{x.Table,-24} {(x.SchemaCompatible ? "PASS" : "CHECK"),-6} {x.CompatibilityScore,6:0.0}% rows {x.SourceRows}->{x.TargetRows} | {string.Join("; ", x.Messages)}"));
        });
    }

    private async void btnSaveValidation_Click(object? s, EventArgs e)
    {
        // This check runs before the save dialog opens, so nothing is asked when there is nothing
        // to save.
        if (_lastValidation.Count == 0) { MessageBox.Show(this, "Run validation first."); return; }
        using var d = new SaveFileDialog { Filter = "HTML (*.html)|*.html|JSON (*.json)|*.json", FileName = "conversion_validation.html" };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        // The token is ignored, so a save cannot be cancelled, but Busy still blocks other
        // operations until it finishes.
        await Busy(async _ =>
        {
            var svc = new ConversionValidationReportV18Service(_factory);
            // Only a .json extension, in any letter case, gives JSON. Any other name, including
            // one without an extension, is saved as HTML.
            if (Path.GetExtension(d.FileName).Equals(".json", StringComparison.OrdinalIgnoreCase)) await svc.SaveJsonAsync(d.FileName, _lastValidation);
            else await svc.SaveHtmlAsync(d.FileName, _lastValidation);
            txtOutput.Text = "Saved: " + d.FileName;
        });
    }

    private async void btnIncrementalPlan_Click(object? s, EventArgs e)
    {
        await Busy(async ct =>
        {
            if (cboSource.SelectedItem is not DatabaseConnectionInfo a || cboTarget.SelectedItem is not DatabaseConnectionInfo b) throw new InvalidOperationException("Select source and target.");
            var plan = await new IncrementalSyncV18Service(_factory).BuildPlanAsync(a, b, Tables(), ct);
            txtOutput.Text = string.Join(Environment.NewLine, plan.Select(x => $"{x.Table}: PK=[{string.Join(",", x.PrimaryKeys)}] rows {x.SourceRows}->{x.TargetRows} | {x.Notes}"));
        });
    }

    private async void btnIncrementalSync_Click(object? s, EventArgs e)
    {
        if (MessageBox.Show(this, "Incremental sync will INSERT/UPDATE target rows by primary key. Continue?", "Incremental Sync", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        await Busy(async ct =>
        {
            if (cboSource.SelectedItem is not DatabaseConnectionInfo a || cboTarget.SelectedItem is not DatabaseConnectionInfo b) throw new InvalidOperationException("Select source and target.");
            // These sync options are fixed here and cannot be changed from the window.
            var o = new DatabaseConversionOptions { CreateMissingTables = true, CopyIndexes = false, CopyForeignKeys = false, PreservePrimaryKey = true, PreserveNullability = true, PreserveDefaults = true, VerifySampleChecksum = true, ContinueOnError = true, BatchSize = 250, RetryCount = 2, EnableResumeCheckpoint = true, NormalizeUnicodeText = true, ValidateSchemaAfterCopy = true };
            // Progress<T> created on the UI thread runs its callback there, so each report can
            // append straight to the output box. The log is appended to rather than replaced.
            var rep = new Progress<DatabaseConversionProgress>(x => txtOutput.AppendText($"{x.Table} | {x.Stage} | {x.Message}{Environment.NewLine}"));
            var sum = await new IncrementalSyncV18Service(_factory).SyncAsync(a, b, Tables(), o, rep, ct);
            txtOutput.AppendText($"DONE inserted={sum.RowsCopied}, updated={sum.RowsUpdated}, skipped={sum.RowsSkipped}, failed={sum.TablesFailed}{Environment.NewLine}");
        });
    }

    /// <summary>
    /// Does nothing when idle. Cancellation only takes effect where the awaited service checks the
    /// token.
    /// </summary>
    private void btnCancel_Click(object? s, EventArgs e) => _cts?.Cancel();

    private async Task Busy(Func<CancellationToken, Task> action)
    {
        // A click while another operation runs is ignored, not queued.
        if (_cts != null) return;
        _cts = new CancellationTokenSource();
        btnCancel.Enabled = true;
        UseWaitCursor = true;
        // The awaits resume on the UI thread, so the lambdas can update controls directly. A
        // cancellation only appends CANCELLED, while other errors also show a message box. The
        // finally block resets the busy state in every case.
        try { await action(_cts.Token); }
        catch (OperationCanceledException) { txtOutput.AppendText(Environment.NewLine + "CANCELLED"); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "MDB Migration Center"); txtOutput.AppendText(Environment.NewLine + "ERROR: " + ex); }
        finally { _cts.Dispose(); _cts = null; btnCancel.Enabled = false; UseWaitCursor = false; }
    }

    protected override void Dispose(bool disposing)
    {
        // Disposes the designer container before the base class disposes the form and its child
        // controls.
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout in code. Docked controls added later are laid out first, so the Fill split
    /// is added before the bottom progress bar and the top panel, and the table list before the
    /// bottom action panel.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.Text = "MDB Migration Center v1.8";
        this.StartPosition = FormStartPosition.CenterParent;
        this.Size = new System.Drawing.Size(1240, 820);
        this.MinimumSize = new System.Drawing.Size(1050, 700);

        var top = new TableLayoutPanel { Dock = DockStyle.Top, Height = 105, ColumnCount = 6, Padding = new Padding(8) };
        for (int i = 0; i < 6; i++) top.ColumnStyles.Add(i % 2 == 0 ? new ColumnStyle(SizeType.Absolute, 72F) : new ColumnStyle(SizeType.Percent, 33.33F));
        top.Controls.Add(new Label { Text = "MDB", AutoSize = true }, 0, 0);
        cboAccess = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        top.Controls.Add(cboAccess, 1, 0);
        top.Controls.Add(new Label { Text = "Source", AutoSize = true }, 2, 0);
        cboSource = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        top.Controls.Add(cboSource, 3, 0);
        top.Controls.Add(new Label { Text = "Target", AutoSize = true }, 4, 0);
        cboTarget = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        top.Controls.Add(cboTarget, 5, 0);
        btnReload = new Button { Text = "Reload Tables", AutoSize = true };
        top.Controls.Add(btnReload, 1, 1);

        var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, Size = new System.Drawing.Size(1210, 650), Panel1MinSize = 360, Panel2MinSize = 520, SplitterDistance = 430 };
        lstTables = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
var actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 275, FlowDirection = FlowDirection.TopDown, WrapContents = true, Padding = new Padding(8), AutoScroll = true };
        txtColumn = new TextBox { Width = 170, PlaceholderText = "Column name" };
        txtType = new TextBox { Width = 170, Text = "TEXT(255)" };
        txtDefault = new TextBox { Width = 170, PlaceholderText = "Default expression" };
        chkNullable = new CheckBox { Text = "Nullable", Checked = true, AutoSize = true };
        chkBackup = new CheckBox { Text = "Backup MDB before bulk edit", Checked = true, AutoSize = true };
        chkSkipExisting = new CheckBox { Text = "Skip existing columns", Checked = true, AutoSize = true };
        numBlobMb = new NumericUpDown { Minimum = 0, Maximum = 4096, Value = 100, Width = 80 };
        btnBulkPlan = new Button { Text = "Preview Bulk ADD", AutoSize = true };
        btnBulkRun = new Button { Text = "Execute Bulk ADD", AutoSize = true };
        btnAudit = new Button { Text = "Audit MDB Schema", AutoSize = true };
        btnExportSchema = new Button { Text = "Export MDB Schema JSON", AutoSize = true };
        btnBlobExport = new Button { Text = "Export BLOBs", AutoSize = true };
        btnRepairPlan = new Button { Text = "Build Schema Repair Plan", AutoSize = true };
        btnValidate = new Button { Text = "Validate Source -> Target", AutoSize = true };
        btnSaveValidation = new Button { Text = "Save Validation HTML", AutoSize = true };
        btnIncrementalPlan = new Button { Text = "Incremental Sync Plan", AutoSize = true };
        btnIncrementalSync = new Button { Text = "Run PK Incremental Sync", AutoSize = true };
        btnCancel = new Button { Text = "Cancel", Enabled = false, AutoSize = true };
        actions.Controls.AddRange(new Control[] { new Label { Text = "Bulk column", AutoSize = true }, txtColumn, txtType, txtDefault, chkNullable, chkBackup, chkSkipExisting, btnBulkPlan, btnBulkRun, btnAudit, btnExportSchema, new Label { Text = "Max BLOB MB (0=unlimited)", AutoSize = true }, numBlobMb, btnBlobExport, btnRepairPlan, btnValidate, btnSaveValidation, btnIncrementalPlan, btnIncrementalSync, btnCancel });
        split.Panel1.Controls.Add(lstTables);
        split.Panel1.Controls.Add(actions);
        this.txtOutput = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, Font = new System.Drawing.Font("Consolas", 9F), WordWrap = false };
        split.Panel2.Controls.Add(txtOutput);
        progress = new ProgressBar { Dock = DockStyle.Bottom, Height = 22 };
        Controls.Add(split); Controls.Add(progress); Controls.Add(top);

        btnReload.Click += btnReload_Click; cboSource.SelectedIndexChanged += cboSource_SelectedIndexChanged;
        btnAudit.Click += btnAudit_Click; btnExportSchema.Click += btnExportSchema_Click; btnBulkPlan.Click += btnBulkPlan_Click; btnBulkRun.Click += btnBulkRun_Click;
        btnBlobExport.Click += btnBlobExport_Click; btnRepairPlan.Click += btnRepairPlan_Click; btnValidate.Click += btnValidate_Click; btnSaveValidation.Click += btnSaveValidation_Click;
        btnIncrementalPlan.Click += btnIncrementalPlan_Click; btnIncrementalSync.Click += btnIncrementalSync_Click; btnCancel.Click += btnCancel_Click;
    }
}
