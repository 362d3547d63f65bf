/*
 * Lets a user inspect and change the schema of an Access/MDB table through a database provider and
 * a schema-edit service built on it. Table names come from the provider's object list, and
 * choosing a table loads its columns, indexes and foreign keys into grids and a text summary. Most
 * schema-changing buttons go through RunAsync, which disables the form, runs one service call,
 * reloads the metadata and re-enables the form. Preview, audit and template buttons write SQL or
 * report text into the shared preview box instead of executing. Every handler reads the selected
 * table, the selected grid column and the text boxes at click time.
 */
using System.Data;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

public partial class AccessSchemaEditorForm : Form
{
    /// <summary>
    /// The provider lists objects, reads table metadata and quotes identifiers for the bulk
    /// preview. The service is built from this same provider in the constructor.
    /// </summary>
    private readonly IDatabaseProvider _provider;
    private readonly DatabaseConnectionInfo _connection;
    private readonly AccessSchemaEditService _service;

    public AccessSchemaEditorForm(IDatabaseProvider provider, DatabaseConnectionInfo connection)
    {
        _provider = provider;
        _connection = connection;
        _service = new AccessSchemaEditService(provider);
        InitializeComponent();
        // Presets can be added only after InitializeComponent has created cboType. The combo stays
        // editable, so any typed type text is also accepted by CurrentType.
        cboType.Items.AddRange(AccessSchemaEditService.TypePresets.Cast<object>().ToArray());
        // Tables load once the form is shown, so any error dialog appears over a visible owner.
        Shown += async (_, _) => await LoadTablesAsync();
    }

    private async Task LoadTablesAsync()
    {
        try
        {
            // The current choice is saved before rebinding, because replacing DataSource resets
            // the selection. It is restored only if that table still exists, so after a drop the
            // first item is selected instead.
            var selected = cboTable.SelectedItem?.ToString();
            var objects = await _provider.GetObjectsAsync(_connection);
            // The type match is a case-insensitive substring test. Any object whose type text
            // contains "table" is kept, for example both "TABLE" and "SYSTEM TABLE".
            var tables = objects.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).OrderBy(x => x).ToList();
            // Binding a new list can change the selection and raise SelectedIndexChanged, which
            // reloads the metadata for the new current table.
            cboTable.DataSource = tables;
            if (!string.IsNullOrWhiteSpace(selected) && tables.Contains(selected)) cboTable.SelectedItem = selected;
            lblStatus.Text = $"{tables.Count} table(s) loaded";
        }
        catch (Exception ex) { ShowError(ex); }
    }

    private async Task LoadMetadataAsync()
    {
        // With no selection this returns quietly, whereas CurrentTable throws.
        if (cboTable.SelectedItem is not string table) return;
        try
        {
            var metadata = await _provider.GetTableMetadataAsync(_connection, table);
            // The projection fixes the grid's column order as Ordinal, Name, and so on.
            // SelectedColumn depends on this, because it reads the column name from cell 1.
            gridColumns.DataSource = metadata.Columns.Select(x => new { x.Ordinal, x.Name, x.DataType, x.IsNullable, x.IsPrimaryKey, x.DefaultValue }).ToList();
            // btnDropIndex_Click reads cell 0 of this grid as the index name, so it relies on the
            // property order of the index items.
            gridIndexes.DataSource = metadata.Indexes.ToList();
            gridRelations.DataSource = metadata.ForeignKeys.ToList();
            txtSchemaSummary.Text = BuildSummary(table, metadata);
            lblStatus.Text = $"{metadata.Columns.Count} column(s), {metadata.Indexes.Count} index(es), {metadata.ForeignKeys.Count} FK(s)";
        }
        catch (Exception ex) { ShowError(ex); }
    }

    private void btnBackupMdb_Click(object? sender, EventArgs e)
    {
        try
        {
            // The backup runs synchronously and outside RunAsync, so no metadata reload follows.
            // The returned path is shown both in the status bar and in a dialog.
            var backupPath = AccessSafetyBackupService.CreateBackup(_connection);
            lblStatus.Text = "Backup created: " + backupPath;
            MessageBox.Show(this, backupPath, "MDB/ACCDB Safety Backup");
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
    }

    private async void cboTable_SelectedIndexChanged(object? sender, EventArgs e) => await LoadMetadataAsync();
    /// <summary>
    /// The table list is refreshed first, so the metadata reload uses the possibly restored
    /// selection.
    /// </summary>
    private async void btnRefresh_Click(object? sender, EventArgs e) { await LoadTablesAsync(); await LoadMetadataAsync(); }

    /// <summary>
    /// The column name and default are passed exactly as typed, without trimming. Only the rename
    /// handler trims its input.
    /// </summary>
    private async void btnAdd_Click(object? sender, EventArgs e) => await RunAsync(() => _service.AddColumnAsync(_connection, CurrentTable(), txtColumn.Text, CurrentType(), chkNullable.Checked, txtDefault.Text));
    private async void btnAutoNumber_Click(object? sender, EventArgs e) => await RunAsync(() => _service.AddAutoNumberColumnAsync(_connection, CurrentTable(), txtColumn.Text));
    /// <summary>
    /// Alter acts on the grid's selected row, not on txtColumn. With no row selected it does
    /// nothing.
    /// </summary>
    private async void btnAlter_Click(object? sender, EventArgs e) { var c = SelectedColumn(); if (c is null) return; await RunAsync(() => _service.AlterColumnAsync(_connection, CurrentTable(), c, CurrentType())); }
    private async void btnRenameColumn_Click(object? sender, EventArgs e)
    {
        var oldColumn = SelectedColumn();
        if (oldColumn is null) return;
        var newColumn = txtColumn.Text.Trim();
        if (string.IsNullOrWhiteSpace(newColumn)) { MessageBox.Show(this, "Enter the new column name in Column name."); return; }
        // The preview is built from the same arguments the rename will use. If building it throws,
        // the rename is not run.
        try { txtSqlPreview.Text = _service.BuildRenameColumnPreview(CurrentTable(), oldColumn, newColumn, CurrentType(), chkNullable.Checked); } catch (Exception ex) { ShowError(ex); return; }
        if (MessageBox.Show(this, "Access column rename will use ADD + COPY + DROP and can affect indexes/relations. Execute now?", "Rename column", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        await RunAsync(() => _service.RenameColumnByCopyAsync(_connection, CurrentTable(), oldColumn, newColumn, CurrentType(), chkNullable.Checked));
    }
    /// <summary>
    /// CurrentTable is called inside the lambda, so a missing table selection is reported by
    /// RunAsync's catch.
    /// </summary>
    private async void btnDrop_Click(object? sender, EventArgs e) { var c = SelectedColumn(); if (c is null) return; if (MessageBox.Show(this, "Drop column '" + c + "'? This destroys data.", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return; await RunAsync(() => _service.DropColumnAsync(_connection, CurrentTable(), c)); }
    private async void btnCreateIndex_Click(object? sender, EventArgs e) => await RunAsync(() => _service.CreateIndexAsync(_connection, CurrentTable(), txtIndexName.Text, txtIndexColumns.Text, chkUnique.Checked));
    private async void btnDropIndex_Click(object? sender, EventArgs e) { var i = gridIndexes.CurrentRow?.Cells[0].Value?.ToString(); if (string.IsNullOrWhiteSpace(i)) return; if (MessageBox.Show(this, "Drop index '" + i + "'?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return; await RunAsync(() => _service.DropIndexAsync(_connection, CurrentTable(), i)); }
    /// <summary>
    /// The key name is derived from the table: for "Orders" it is "PK_Orders".
    /// </summary>
    private async void btnAddPk_Click(object? sender, EventArgs e) => await RunAsync(() => _service.AddPrimaryKeyAsync(_connection, CurrentTable(), "PK_" + CurrentTable(), txtPkColumns.Text));
    private async void btnAddFk_Click(object? sender, EventArgs e) => await RunAsync(() => _service.AddForeignKeyAsync(_connection, CurrentTable(), txtFkName.Text, txtFkColumn.Text, txtRefTable.Text, txtRefColumn.Text));
    /// <summary>
    /// The table list is reloaded inside the action, so RunAsync's metadata reload sees the
    /// refreshed combo.
    /// </summary>
    private async void btnCreateTable_Click(object? sender, EventArgs e) => await RunAsync(async () => { await _service.CreateTableAsync(_connection, txtNewTable.Text, txtNewTableColumns.Text); await LoadTablesAsync(); });
    private async void btnCloneTable_Click(object? sender, EventArgs e) => await RunAsync(async () => { await _service.CloneTableAsync(_connection, CurrentTable(), txtNewTable.Text, chkCloneData.Checked); await LoadTablesAsync(); });
    private void btnRenameTablePreview_Click(object? sender, EventArgs e) { try { txtSqlPreview.Text = _service.BuildRenameTablePreview(CurrentTable(), txtNewTable.Text); } catch (Exception ex) { ShowError(ex); } }
    /// <summary>
    /// CurrentTable is called here outside RunAsync, to build the prompt. The surrounding try turns
    /// the no-table exception into an error message.
    /// </summary>
    private async void btnEmptyTable_Click(object? sender, EventArgs e) { try { if (MessageBox.Show(this, "Delete ALL rows from '" + CurrentTable() + "'?", "Danger", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return; await RunAsync(() => _service.EmptyTableAsync(_connection, CurrentTable())); } catch (Exception ex) { ShowError(ex); } }
    private async void btnDropTable_Click(object? sender, EventArgs e) { try { if (MessageBox.Show(this, "DROP table '" + CurrentTable() + "' permanently?", "Danger", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return; await RunAsync(async () => { await _service.DropTableAsync(_connection, CurrentTable()); await LoadTablesAsync(); }); } catch (Exception ex) { ShowError(ex); } }

    private async void btnBulkAdd_Click(object? sender, EventArgs e)
    {
        try
        {
            // Parse errors such as FormatException are raised here and reported by the outer catch
            // before any prompt appears.
            var definitions = ParseBulkColumns(txtBulkColumns.Text);
            if (definitions.Count == 0) { MessageBox.Show(this, "Enter at least one column definition."); return; }
            if (MessageBox.Show(this, $"Add {definitions.Count} column(s) to '{CurrentTable()}'?", "Bulk Add Columns", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            await RunAsync(() => _service.BulkAddColumnsAsync(_connection, CurrentTable(), definitions));
        }
        catch (Exception ex) { ShowError(ex); }
    }

    private void btnBulkPreview_Click(object? sender, EventArgs e)
    {
        try
        {
            var definitions = ParseBulkColumns(txtBulkColumns.Text);
            // AutoNumber rows become a COUNTER statement and ignore type, nullability and default.
            // All other rows use BuildAddColumnSql. For example, "Id|LONG|false||true" previews as
            // ALTER TABLE … ADD COLUMN … COUNTER;.
            txtSqlPreview.Text = string.Join(Environment.NewLine, definitions.Select(x => x.AutoNumber
                ? $"ALTER TABLE {_provider.QuoteIdentifier(CurrentTable())} ADD COLUMN {_provider.QuoteIdentifier(x.Name)} COUNTER;"
                : _service.BuildAddColumnSql(CurrentTable(), x.Name, x.Type, x.Nullable, x.DefaultExpression)));
        }
        catch (Exception ex) { ShowError(ex); }
    }

    private void btnCopyPreview_Click(object? sender, EventArgs e)
    {
        // Clipboard.SetText throws on an empty string, so the copy happens only when there is
        // preview text.
        if (!string.IsNullOrWhiteSpace(txtSqlPreview.Text)) Clipboard.SetText(txtSqlPreview.Text);
    }


    private async void btnAlterAdvanced_Click(object? sender, EventArgs e)
    {
        var column = SelectedColumn(); if (column is null) return;
        // The plan text includes the default and the fill expression, but the call executed
        // afterward receives only the type and nullability.
        try { txtSqlPreview.Text = _service.BuildColumnMigrationPlan(CurrentTable(), column, CurrentType(), chkNullable.Checked, txtDefault.Text, txtAdvancedExpression.Text); } catch (Exception ex) { ShowError(ex); return; }
        await RunAsync(() => _service.AlterColumnAdvancedAsync(_connection, CurrentTable(), column, CurrentType(), chkNullable.Checked));
    }

    private async void btnFillNulls_Click(object? sender, EventArgs e)
    {
        var column = SelectedColumn(); if (column is null) return;
        // A fill expression is required before filling. The selected grid column is the target.
        if (string.IsNullOrWhiteSpace(txtAdvancedExpression.Text)) { MessageBox.Show(this, "Enter a fill expression first."); return; }
        await RunAsync(() => _service.FillNullsAsync(_connection, CurrentTable(), column, txtAdvancedExpression.Text));
    }

    private async void btnCopyColumn_Click(object? sender, EventArgs e)
    {
        var target = SelectedColumn(); if (target is null || string.IsNullOrWhiteSpace(txtSourceColumn.Text)) return;
        await RunAsync(() => _service.CopyColumnDataAsync(_connection, CurrentTable(), txtSourceColumn.Text, target, true));
    }

    private async void btnDropConstraint_Click(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtConstraintName.Text)) return;
        if (MessageBox.Show(this, "Drop constraint '" + txtConstraintName.Text + "'?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        await RunAsync(() => _service.DropConstraintAsync(_connection, CurrentTable(), txtConstraintName.Text));
    }

    private async void btnCloneSchema_Click(object? sender, EventArgs e)
    {
        // The destination name and the clone-data option both come from the Table Tools tab.
        if (string.IsNullOrWhiteSpace(txtNewTable.Text)) { MessageBox.Show(this, "Enter destination table name in Table Tools first."); return; }
        await RunAsync(async () => { await _service.CloneTablePreservingSchemaAsync(_connection, CurrentTable(), txtNewTable.Text, chkCloneData.Checked); await LoadTablesAsync(); });
    }

    private async void btnRenameTableExecute_Click(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtNewTable.Text)) { MessageBox.Show(this, "Enter new table name in Table Tools first."); return; }
        // The checkbox is read once, so the value the user confirmed is the one passed to the
        // service. Only the destructive path asks for confirmation.
        var destructive = chkDropOldAfterRename.Checked;
        if (destructive && MessageBox.Show(this, "The old table will be DROPPED after the clone succeeds. Incoming relationships from other tables may require manual repair. Continue?", "Danger", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        await RunAsync(async () => { await _service.RenameTableByCloneAsync(_connection, CurrentTable(), txtNewTable.Text, destructive); await LoadTablesAsync(); });
    }

    private async void btnAuditSchema_Click(object? sender, EventArgs e)
    {
        try
        {
            // A new template service is created on each click, so no audit state is kept between
            // clicks.
            var service = new AccessSchemaTemplateService(_provider);
            txtSqlPreview.Text = await service.AuditAsync(_connection, CurrentTable());
        }
        catch (Exception ex) { ShowError(ex); }
    }

    private async void btnExportTemplate_Click(object? sender, EventArgs e)
    {
        // The selection is checked before the dialog opens, so the default file name can use the
        // table name. For "Orders" it is "Orders.mdb-schema.json".
        if (cboTable.SelectedItem is not string table) { ShowError(new InvalidOperationException("Select a table.")); return; }
        using var dialog = new SaveFileDialog { Filter = "MDB schema template (*.json)|*.json", FileName = table + ".mdb-schema.json" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            await new AccessSchemaTemplateService(_provider).ExportAsync(_connection, CurrentTable(), dialog.FileName);
            lblStatus.Text = "Schema template exported";
        }
        catch (Exception ex) { ShowError(ex); }
    }

    private async void btnLoadTemplatePlan_Click(object? sender, EventArgs e)
    {
        using var dialog = new OpenFileDialog { Filter = "MDB schema template (*.json)|*.json|JSON (*.json)|*.json" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            var svc = new AccessSchemaTemplateService(_provider);
            // The template is loaded synchronously, and the plan is then built by comparing it
            // against the current table.
            var template = svc.Load(dialog.FileName);
            txtSqlPreview.Text = await svc.BuildMissingColumnPlanAsync(_connection, CurrentTable(), template);
        }
        catch (Exception ex) { ShowError(ex); }
    }

    /// <summary>
    /// Throws when no table is selected. Every caller runs this inside RunAsync or a try, so the
    /// exception becomes an error message.
    /// </summary>
    private string CurrentTable() => cboTable.SelectedItem as string ?? throw new InvalidOperationException("Select a table.");
    /// <summary>
    /// An empty type falls back to TEXT(255), the same text the designer puts in cboType.
    /// </summary>
    private string CurrentType() => string.IsNullOrWhiteSpace(cboType.Text) ? "TEXT(255)" : cboType.Text;
    /// <summary>
    /// Cell 1 is Name because of the projection in LoadMetadataAsync. A null current row or an
    /// empty value yields null, and the handlers then return without acting.
    /// </summary>
    private string? SelectedColumn() => gridColumns.CurrentRow?.Cells[1].Value?.ToString();

    private static List<AccessColumnDefinition> ParseBulkColumns(string text)
    {
        var definitions = new List<AccessColumnDefinition>();
        // Blank lines are dropped here, and lines holding only whitespace are dropped after
        // trimming.
        foreach (var rawLine in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            var line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            var parts = line.Split('|');
            // A line needs at least a name and a type. "Code" alone throws, while "Code|TEXT(50)"
            // gives a nullable column with no default.
            if (parts.Length < 2) throw new FormatException("Invalid line: " + line + ". Format: name|type|nullable|default|autonumber");
            // Nullability defaults to true. Only the word "false", in any case, makes a column
            // non-nullable.
            bool nullable = parts.Length < 3 || !parts[2].Trim().Equals("false", StringComparison.OrdinalIgnoreCase);
            // An empty default field becomes null. For "Code|TEXT(50)|true||false" the default is
            // null and autonumber is false.
            string? def = parts.Length >= 4 && parts[3].Trim().Length > 0 ? parts[3].Trim() : null;
            bool auto = parts.Length >= 5 && parts[4].Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
            definitions.Add(new AccessColumnDefinition(parts[0].Trim(), parts[1].Trim(), nullable, def, auto));
        }
        return definitions;
    }
    private static string BuildSummary(string table, TableMetadata metadata)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"TABLE {table}");
        sb.AppendLine(new string('-', 70));
        // Ordinal is right-aligned in width 3, and the name and type are left-aligned in widths 24
        // and 18. Longer values are not cut; they push the following fields right.
        foreach (var c in metadata.Columns.OrderBy(x => x.Ordinal))
            sb.AppendLine($"{c.Ordinal,3}  {c.Name,-24} {c.DataType,-18} NULL={c.IsNullable,-5} PK={c.IsPrimaryKey,-5} DEFAULT={c.DefaultValue}");
        sb.AppendLine().AppendLine("INDEXES");
        foreach (var i in metadata.Indexes) sb.AppendLine($"{i.Name} | Unique={i.IsUnique} | {i.Columns}");
        sb.AppendLine().AppendLine("FOREIGN KEYS");
        foreach (var f in metadata.ForeignKeys) sb.AppendLine($"{f.Name}: {f.Column} -> {f.ReferencedTable}.{f.ReferencedColumn}");
        return sb.ToString();
    }
    private async Task RunAsync(Func<Task> action)
    {
        // Disabling the form stops further clicks while the action runs. The metadata reload and
        // the success text follow only if the action completes without throwing. The success text
        // replaces the status that LoadMetadataAsync sets.
        try { Enabled = false; await action(); await LoadMetadataAsync(); lblStatus.Text = "Schema updated successfully"; }
        catch (Exception ex) { ShowError(ex); }
        finally { Enabled = true; }
    }
    /// <summary>
    /// The error message goes to the status bar as well as a modal dialog, so it stays visible
    /// after the dialog is closed.
    /// </summary>
    private void ShowError(Exception ex) { lblStatus.Text = "ERROR: " + ex.Message; MessageBox.Show(this, ex.Message, "Access / MDB Schema Editor", MessageBoxButtons.OK, MessageBoxIcon.Error); }
}
