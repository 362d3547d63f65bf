/*
 * A Windows Forms window for schema and data work on an Access connection. It lists tables from
 * the source connection, saves and compares schema snapshots, and builds column rename,
 * shadow-alter and text-cleanup plans, then runs the last plan. It can also write a rollback ZIP,
 * reconcile source against target, and show the migration journal. Most long-running handlers go
 * through Busy, which allows one operation at a time and shares one cancellation source with the
 * Cancel button. Plan builders store their steps in _lastPlan for the execute handler to consume.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
using System.Drawing;
using System.Windows.Forms;

namespace TordeRa.Forms;

public class MdbMigrationCenterV19Form : Form
{
    private readonly DatabaseProviderFactory _factory;
    private readonly List<DatabaseConnectionInfo> _connections;
    /// <summary>
    /// Non-null only while a Busy operation runs, so it doubles as the busy flag and is what the
    /// Cancel button signals.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Steps from the most recent plan build; an empty list makes the execute handler refuse to
    /// run.
    /// </summary>
    private List<MdbColumnTransformPlan> _lastPlan = new();
    private MdbSchemaSnapshotV19? _currentSnapshot;
    private System.ComponentModel.IContainer? components;

    private ComboBox cboAccess = null!, cboSource = null!, cboTarget = null!;
    private CheckedListBox lstTables = null!;
    private TextBox txtOldColumn = null!, txtNewColumn = null!, txtType = null!, txtColumns = null!, txtOutput = null!;
    private CheckBox chkNullable = null!, chkTrim = null!, chkEmptyNull = null!;
    private NumericUpDown numSample = null!;
    private Button btnReload = null!, btnSnapshot = null!, btnDiffSnapshot = null!, btnRenamePlan = null!, btnAlterPlan = null!, btnCleanupPlan = null!;
    private Button btnExecutePlan = null!, btnRollbackPackage = null!, btnReconcile = null!, btnJournal = null!, btnSaveOutput = null!, btnOpenV18 = null!, btnCancel = null!;

    public MdbMigrationCenterV19Form(DatabaseProviderFactory factory, IEnumerable<DatabaseConnectionInfo> connections)
    {
        _factory = factory;
        _connections = connections.ToList();
        InitializeComponent();
        Bind();
    }

    /// <summary>
    /// Each combo gets its own list copy, because WinForms controls bound to the same list object
    /// share one binding position and would move their selections together.
    /// </summary>
    private void Bind()
    {
        cboSource.DataSource = _connections.ToList();
        cboTarget.DataSource = _connections.ToList();
        cboAccess.DataSource = _connections.Where(x => x.Kind == DatabaseKind.Access).ToList();
        // Defaults the target to the second connection so source and target differ whenever at
        // least two connections exist.
        if (cboTarget.Items.Count > 1) cboTarget.SelectedIndex = 1;
        // A plan belongs to the MDB it was built from, so picking another MDB discards it.
        cboAccess.SelectedIndexChanged += (_, _) => _lastPlan = new();
    }

    /// <summary>
    /// Throws rather than returning null, so callers inside Busy turn a missing selection into a
    /// message box.
    /// </summary>
    private DatabaseConnectionInfo AccessConnection() => cboAccess.SelectedItem as DatabaseConnectionInfo ?? throw new InvalidOperationException("Open/select an MDB/ACCDB connection first.");
    private IReadOnlyList<string> Tables() => lstTables.CheckedItems.Cast<object>().Select(x => x.ToString()!).ToList();

    /// <summary>
    /// Reads objects through the provider for the source connection's kind and does not use Busy,
    /// so it cannot be cancelled. The list is cleared only after the fetch succeeds, so on error
    /// the previous tables stay shown.
    /// </summary>
    private async Task LoadTables()
    {
        if (cboSource.SelectedItem is not DatabaseConnectionInfo c) return;
        IReadOnlyList<DatabaseObjectInfo> objs;
        try { objs = await _factory.Get(c.Kind).GetObjectsAsync(c); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "MDB Migration Center v1.9"); txtOutput.AppendText(Environment.NewLine + "ERROR: " + ex); return; }
        lstTables.Items.Clear();
        // Keeps objects whose Type contains "table" in any case, sorted by name and added already
        // checked.
        foreach (var t in objs.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).OrderBy(x => x)) lstTables.Items.Add(t, true);
    }

    private async void cboSource_SelectedIndexChanged(object? s, EventArgs e) { await LoadTables(); }
    private async void btnReload_Click(object? s, EventArgs e) { await LoadTables(); }

    /// <summary>
    /// Prefers the highlighted row, then the first checked table, else throws. For example, with
    /// "Orders" highlighted and "Customers" checked, the result is "Orders".
    /// </summary>
    private string SelectedTable() => lstTables.SelectedItem?.ToString() ?? Tables().FirstOrDefault() ?? throw new InvalidOperationException("Select a table first.");

    private async void btnSnapshot_Click(object? s, EventArgs e)
    {
        using SaveFileDialog d = new() { Filter = "MDB Schema Snapshot (*.json)|*.json", FileName = "mdb_schema_snapshot_v19.json" };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        // The file dialog runs before Busy, so a cancelled dialog never starts an operation or
        // shows the wait cursor.
        await Busy(async ct =>
        {
            var c = AccessConnection();
            var svc = new MdbSchemaSnapshotV19Service(_factory.Get(DatabaseKind.Access));
            _currentSnapshot = await svc.CaptureAsync(c, ct);
            await File.WriteAllTextAsync(d.FileName, System.Text.Json.JsonSerializer.Serialize(_currentSnapshot, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }), ct);
            Output("Snapshot saved: " + d.FileName);
        });
    }

    private async void btnDiffSnapshot_Click(object? s, EventArgs e)
    {
        using OpenFileDialog d = new() { Filter = "MDB Schema Snapshot (*.json)|*.json" };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        await Busy(async ct =>
        {
            var c = AccessConnection();
            var svc = new MdbSchemaSnapshotV19Service(_factory.Get(DatabaseKind.Access));
            // Compares the saved snapshot against a fresh capture of the current MDB; rollback
            // SQL, when present, goes on its own indented line under its diff row.
            var old = svc.Load(d.FileName);
            var now = await svc.CaptureAsync(c, ct);
            var diff = svc.Diff(old, now);
            Output(diff.Count == 0 ? "No schema differences." : string.Join(Environment.NewLine, diff.Select(x => $"{x.State,-8} | {x.Table,-24} | {x.Category,-8} | {x.Detail}" + (string.IsNullOrWhiteSpace(x.RollbackSql) ? string.Empty : Environment.NewLine + "  rollback: " + x.RollbackSql))));
        });
    }

    private async void btnRenamePlan_Click(object? s, EventArgs e)
    {
        await Busy(async ct =>
        {
            var c = AccessConnection();
            // The assignment follows the await, so if building fails _lastPlan keeps the plan from
            // before.
            _lastPlan = await new AccessColumnTransformV19Service(_factory.Get(DatabaseKind.Access)).BuildRenameColumnPlanAsync(c, SelectedTable(), txtOldColumn.Text, txtNewColumn.Text, ct);
            Output(AccessColumnTransformV19Service.ToScript(_lastPlan));
        });
    }

    private async void btnAlterPlan_Click(object? s, EventArgs e)
    {
        await Busy(async ct =>
        {
            var c = AccessConnection();
            // Uses the old-column box as the column to alter, with the type text (default
            // TEXT(255)) and the Nullable box.
            _lastPlan = await new AccessColumnTransformV19Service(_factory.Get(DatabaseKind.Access)).BuildShadowAlterPlanAsync(c, SelectedTable(), txtOldColumn.Text, txtType.Text, chkNullable.Checked, ct);
            Output(AccessColumnTransformV19Service.ToScript(_lastPlan));
        });
    }

    private async void btnCleanupPlan_Click(object? s, EventArgs e)
    {
        await Busy(async ct =>
        {
            var c = AccessConnection();
            // Splits on commas, trimming and dropping blanks; "a, b,,c" becomes a, b and c.
            var cols = txtColumns.Text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            _lastPlan = await new AccessColumnTransformV19Service(_factory.Get(DatabaseKind.Access)).BuildTextCleanupPlanAsync(c, SelectedTable(), cols, chkTrim.Checked, chkEmptyNull.Checked, ct);
            Output(AccessColumnTransformV19Service.ToScript(_lastPlan));
        });
    }

    private async void btnExecutePlan_Click(object? s, EventArgs e)
    {
        // Checked before the confirmation prompt so an empty plan never asks for confirmation.
        if (_lastPlan.Count == 0) { MessageBox.Show(this, "Build a plan first."); return; }
        if (MessageBox.Show(this, "This will change the MDB schema/data. A safety backup will be created first. Continue?", "Execute MDB Plan", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        await Busy(async ct =>
        {
            var c = AccessConnection();
            await new AccessColumnTransformV19Service(_factory.Get(DatabaseKind.Access)).ExecutePlanAsync(c, _lastPlan, true, ct);
            // The journal entry is written only after ExecutePlanAsync returns; if execution
            // throws, Busy reports the error and nothing is journaled. _lastPlan is left in place
            // after a run.
            await new MdbMigrationJournalV19Service().AppendAsync(new MdbMigrationJournalEntry(DateTimeOffset.Now, "MDB_PLAN", c.Name, c.Name, SelectedTable(), "SUCCESS", $"{_lastPlan.Count} step(s)"), ct);
            Output("Plan executed successfully. Refresh the connection metadata.");
        });
    }

    private async void btnRollbackPackage_Click(object? s, EventArgs e)
    {
        using SaveFileDialog d = new() { Filter = "Rollback Package ZIP (*.zip)|*.zip", FileName = "mdb_rollback_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip" };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        await Busy(async ct =>
        {
            var c = AccessConnection();
            var path = await new MdbRollbackPackageV19Service().CreateAsync(_factory.Get(DatabaseKind.Access), c, d.FileName, ct);
            Output("Rollback package created: " + path);
        });
    }

    private async void btnReconcile_Click(object? s, EventArgs e)
    {
        await Busy(async ct =>
        {
            // Throwing here, rather than returning, lets Busy show the message like any other
            // failure.
            if (cboSource.SelectedItem is not DatabaseConnectionInfo src || cboTarget.SelectedItem is not DatabaseConnectionInfo dst) throw new InvalidOperationException("Select source and target.");
            // Compares only the checked tables; the sample count comes from numSample, limited to
            // 10 to 10000 with a default of 500.
            var rows = await new MdbReconcileV19Service(_factory).CompareAsync(src, dst, Tables(), (int)numSample.Value, ct);
            Output(string.Join(Environment.NewLine, rows.Select(x => $"{x.Status,-18} | {x.Table,-24} | rows {x.SourceRows}->{x.TargetRows} | missing target={x.MissingOnTarget}, target-only={x.MissingOnSource}, different={x.DifferentSampleRows} | {string.Join("; ", x.Messages)}")));
        });
    }

    private void btnJournal_Click(object? s, EventArgs e)
    {
        // Runs synchronously on the UI thread, outside Busy, passing 500 to Read.
        var rows = new MdbMigrationJournalV19Service().Read(500);
        Output(rows.Count == 0 ? "Migration journal is empty." : string.Join(Environment.NewLine, rows.Select(x => $"{x.Time:yyyy-MM-dd HH:mm:ss} | {x.Status,-8} | {x.Operation,-14} | {x.Table,-24} | {x.Message}")));
    }

    private void btnSaveOutput_Click(object? s, EventArgs e)
    {
        using SaveFileDialog d = new() { Filter = "Text (*.txt)|*.txt|SQL (*.sql)|*.sql|All files (*.*)|*.*", FileName = "mdb_v19_output.txt" };
        // Write errors are caught here, because this handler does not use Busy.
        if (d.ShowDialog(this) == DialogResult.OK) { try { File.WriteAllText(d.FileName, txtOutput.Text); MessageBox.Show(this, "Saved: " + d.FileName); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "MDB Migration Center v1.9"); } }
    }

    private void btnOpenV18_Click(object? s, EventArgs e)
    {
        using MdbMigrationCenterV18Form f = new(_factory, _connections); f.ShowDialog(this);
    }

    /// <summary>
    /// Only signals the token; work stops where the running action observes it.
    /// </summary>
    private void btnCancel_Click(object? s, EventArgs e) { _cts?.Cancel(); }
    /// <summary>
    /// Replaces the whole output, unlike the error and cancel paths, which append.
    /// </summary>
    private void Output(string text) => txtOutput.Text = text;

    /// <summary>
    /// A second call while an operation runs returns at once with no message. The finally block
    /// disposes and clears the source so the next action can start, and it disables Cancel again.
    /// </summary>
    private async Task Busy(Func<CancellationToken, Task> action)
    {
        if (_cts is not null) return;
        _cts = new CancellationTokenSource(); btnCancel.Enabled = true; UseWaitCursor = true;
        try { await action(_cts.Token); }
        catch (OperationCanceledException) { txtOutput.AppendText(Environment.NewLine + "CANCELLED"); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "MDB Migration Center v1.9"); txtOutput.AppendText(Environment.NewLine + "ERROR: " + ex); }
        finally { _cts.Dispose(); _cts = null; btnCancel.Enabled = false; UseWaitCursor = false; }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout in code. The top row alternates 72-pixel label columns with three equal
    /// field columns. The Fill split is added before the Top bar, so the bar takes its strip first
    /// and the split fills the rest. Handlers are attached last, after every control exists.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        Text = "MDB Migration Center v1.9 - Schema Transform / Reconcile"; StartPosition = FormStartPosition.CenterParent; Size = new Size(1320, 850); MinimumSize = new Size(1100, 720);
        TableLayoutPanel top = new() { Dock = DockStyle.Top, Height = 76, ColumnCount = 6, Padding = new Padding(8) }; for (int i=0;i<6;i++) top.ColumnStyles.Add(i%2==0? new ColumnStyle(SizeType.Absolute,72): new ColumnStyle(SizeType.Percent,33.33f));
        top.Controls.Add(new Label { Text="MDB", AutoSize=true },0,0); cboAccess=new ComboBox{Dock=DockStyle.Fill,DropDownStyle=ComboBoxStyle.DropDownList}; top.Controls.Add(cboAccess,1,0);
        top.Controls.Add(new Label { Text="Source", AutoSize=true },2,0); cboSource=new ComboBox{Dock=DockStyle.Fill,DropDownStyle=ComboBoxStyle.DropDownList}; top.Controls.Add(cboSource,3,0);
        top.Controls.Add(new Label { Text="Target", AutoSize=true },4,0); cboTarget=new ComboBox{Dock=DockStyle.Fill,DropDownStyle=ComboBoxStyle.DropDownList}; top.Controls.Add(cboTarget,5,0);
        SplitContainer split = new() { Dock=DockStyle.Fill, Orientation=Orientation.Vertical, Size=new Size(1290,740), Panel1MinSize=410, Panel2MinSize=520, SplitterDistance=500 };
        lstTables=new CheckedListBox{Dock=DockStyle.Fill,CheckOnClick=true};
        FlowLayoutPanel flow=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=330,FlowDirection=FlowDirection.TopDown,WrapContents=true,AutoScroll=true,Padding=new Padding(8)};
        btnReload=new Button{Text="Reload Tables",AutoSize=true}; btnSnapshot=new Button{Text="Save Schema Snapshot",AutoSize=true}; btnDiffSnapshot=new Button{Text="Diff Against Snapshot",AutoSize=true};
        txtOldColumn=new TextBox{Width=180,PlaceholderText="Old/current column"}; txtNewColumn=new TextBox{Width=180,PlaceholderText="New column name"}; txtType=new TextBox{Width=180,Text="TEXT(255)"};
        chkNullable=new CheckBox{Text="Nullable",Checked=true,AutoSize=true}; btnRenamePlan=new Button{Text="Build Safe Rename Plan",AutoSize=true}; btnAlterPlan=new Button{Text="Build Shadow Alter Plan",AutoSize=true};
        txtColumns=new TextBox{Width=180,PlaceholderText="Text columns: a,b,c"}; chkTrim=new CheckBox{Text="Trim text",Checked=true,AutoSize=true}; chkEmptyNull=new CheckBox{Text="Empty -> NULL",AutoSize=true};
        btnCleanupPlan=new Button{Text="Build Text Cleanup Plan",AutoSize=true}; btnExecutePlan=new Button{Text="Execute Last Plan + Backup",AutoSize=true}; btnRollbackPackage=new Button{Text="Create Rollback Package",AutoSize=true};
        numSample=new NumericUpDown{Minimum=10,Maximum=10000,Value=500,Width=90}; btnReconcile=new Button{Text="Reconcile Source -> Target",AutoSize=true}; btnJournal=new Button{Text="View Migration Journal",AutoSize=true}; btnSaveOutput=new Button{Text="Save Output / Plan",AutoSize=true}; btnOpenV18=new Button{Text="Open v1.8 Migration Tools",AutoSize=true}; btnCancel=new Button{Text="Cancel",Enabled=false,AutoSize=true};
        flow.Controls.AddRange(new Control[]{btnReload,btnSnapshot,btnDiffSnapshot,new Label{Text="Column transforms",AutoSize=true},txtOldColumn,txtNewColumn,txtType,chkNullable,btnRenamePlan,btnAlterPlan,new Label{Text="Text cleanup",AutoSize=true},txtColumns,chkTrim,chkEmptyNull,btnCleanupPlan,btnExecutePlan,btnRollbackPackage,new Label{Text="Reconcile sample rows",AutoSize=true},numSample,btnReconcile,btnJournal,btnSaveOutput,btnOpenV18,btnCancel});
        split.Panel1.Controls.Add(lstTables); split.Panel1.Controls.Add(flow); txtOutput=new TextBox{Dock=DockStyle.Fill,Multiline=true,ScrollBars=ScrollBars.Both,WordWrap=false,Font=new Font("Consolas",9)}; split.Panel2.Controls.Add(txtOutput);
        Controls.Add(split); Controls.Add(top);
        cboSource.SelectedIndexChanged += cboSource_SelectedIndexChanged; btnReload.Click += btnReload_Click; btnSnapshot.Click += btnSnapshot_Click; btnDiffSnapshot.Click += btnDiffSnapshot_Click;
        btnRenamePlan.Click += btnRenamePlan_Click; btnAlterPlan.Click += btnAlterPlan_Click; btnCleanupPlan.Click += btnCleanupPlan_Click; btnExecutePlan.Click += btnExecutePlan_Click; btnRollbackPackage.Click += btnRollbackPackage_Click;
        btnReconcile.Click += btnReconcile_Click; btnJournal.Click += btnJournal_Click; btnSaveOutput.Click += btnSaveOutput_Click; btnOpenV18.Click += btnOpenV18_Click; btnCancel.Click += btnCancel_Click;
    }
}
