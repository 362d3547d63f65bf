using Microsoft.VisualBasic;
using TordeRa.Models;
using TordeRa.Providers;
using TordeRa.Services;
using System.Data;

namespace TordeRa.Forms;

/// <summary>
/// Main workspace form.
/// </summary>
public partial class MainForm : Form
{
    private async Task OpenTableTab(DatabaseConnectionInfo connection, string tableName)
    {
        // A table already open on the same connection gets focus instead of a second tab;
        // connection id and table name both compare case-insensitively, so "Users" and "users"
        // share one tab.
        var existing = tabWorkspace.TabPages.Cast<TabPage>().FirstOrDefault(page => page.Tag is TableTabState state &&
            string.Equals(state.Connection.Id, connection.Id, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(state.TableName, tableName, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            tabWorkspace.SelectedTab = existing;
            return;
        }

        var state = new TableTabState(connection, tableName);
        var page = new TabPage(tableName) { Tag = state };
        var panel = new Panel { Dock = DockStyle.Fill };
        var toolbar = new ToolStrip { Dock = DockStyle.Top };
        var prev = new ToolStripButton("◀ Prev");
        var next = new ToolStripButton("Next ▶");
        var refresh = new ToolStripButton("Refresh");
        var edit = new ToolStripButton("Edit");
        var addRow = new ToolStripButton("+ Row");
        var deleteRow = new ToolStripButton("Delete Row");
        var save = new ToolStripButton("Save");
        var reject = new ToolStripButton("Undo");
        var schema = new ToolStripButton("Schema");
        var csv = new ToolStripButton("Export CSV");
        var sql = new ToolStripButton("Export SQL");
        var copy = new ToolStripButton("Copy Name");
        var openQuery = new ToolStripButton("SELECT Query");
        var filter = new ToolStripTextBox { Width = 220, ToolTipText = "Filter rows currently loaded" };
        var pageLabel = new ToolStripLabel("Page 1");
        toolbar.Items.AddRange(new ToolStripItem[] { prev, next, refresh, new ToolStripSeparator(), edit, addRow, deleteRow, save, reject, new ToolStripSeparator(), pageLabel, new ToolStripSeparator(), new ToolStripLabel("Filter:"), filter, new ToolStripSeparator(), schema, csv, sql, copy, openQuery });
        var grid = CreateResultGrid();
        panel.Controls.Add(grid); panel.Controls.Add(toolbar); page.Controls.Add(panel); tabWorkspace.TabPages.Add(page); tabWorkspace.SelectedTab = page;
        state.Grid = grid; state.PageLabel = pageLabel;
        // Metadata is awaited after the tab is already shown, so the page appears before its
        // handlers are wired; clicks during this wait do nothing.
        var metadata = await _providerFactory.Get(connection.Kind).GetTableMetadataAsync(connection, tableName);
        state.Metadata = metadata;
        // Page never drops below zero, but Next has no upper bound, so a page past the last row
        // loads empty.
        prev.Click += async (_, _) => { if (state.Page > 0) { state.Page--; await LoadTablePageAsync(state); } };
        next.Click += async (_, _) => { state.Page++; await LoadTablePageAsync(state); };
        refresh.Click += async (_, _) => await LoadTablePageAsync(state);
        // Adding and deleting rows follow the read-only flag, so both are allowed only while
        // editing.
        edit.Click += (_, _) => { grid.ReadOnly = !grid.ReadOnly; grid.AllowUserToAddRows = !grid.ReadOnly; grid.AllowUserToDeleteRows = !grid.ReadOnly; edit.Text = grid.ReadOnly ? "Edit" : "Editing"; };
        // The new row copies the selected row's values, except columns whose "Key" extended
        // property is "PRI" (any case), which are left as DBNull. A missing source value also
        // becomes DBNull.
        addRow.Click += (_, _) => { if (grid.ReadOnly) { MessageBox.Show("Enable Edit first."); return; } if (grid.CurrentRow == null || grid.CurrentRow.IsNewRow) { MessageBox.Show("Select an existing row to copy structure from."); return; } var table = grid.DataSource as DataTable; if (table == null) return; var original = (grid.CurrentRow.DataBoundItem as DataRowView)?.Row; var row = table.NewRow(); foreach (DataColumn col in table.Columns) row[col.ColumnName] = col.ExtendedProperties.ContainsKey("Key") && string.Equals(col.ExtendedProperties["Key"]?.ToString(), "PRI", StringComparison.OrdinalIgnoreCase) ? DBNull.Value : original?[col.ColumnName] ?? DBNull.Value; table.Rows.Add(row); };
        // A bound row is only marked deleted, so saving can still see it and Undo can restore it;
        // an unbound row is removed outright.
        deleteRow.Click += (_, _) => { if (grid.ReadOnly || grid.CurrentRow == null || grid.CurrentRow.IsNewRow) { MessageBox.Show("Enable Edit and select a row first."); return; } var drv = grid.CurrentRow.DataBoundItem as DataRowView; if (MessageBox.Show("Delete selected row?", "Confirm", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK) { if (drv != null) drv.Row.Delete(); else if (grid.DataSource is DataTable dtd) dtd.Rows.RemoveAt(grid.CurrentRow.Index); } };
        save.Click += async (_, _) => await SaveTableChangesAsync(state);
        // RejectChanges reverts every pending add, edit and delete in the table, not just the
        // current row.
        reject.Click += (_, _) => { if (grid.DataSource is DataTable dt) { dt.RejectChanges(); SetStatus("Changes rejected"); } };
        schema.Click += async (_, _) => await OpenSchemaAsync(connection, tableName);
        csv.Click += (_, _) => ExportGrid(grid, tableName);
        sql.Click += (_, _) => ExportGridAsSql(grid, connection, tableName);
        copy.Click += (_, _) => Clipboard.SetText(tableName);
        openQuery.Click += (_, _) => CreateQueryTab(connection, BuildSelectSql(connection, tableName));
        // The filter only hides rows already loaded on the current page and does not query the
        // database.
        filter.TextChanged += (_, _) => ApplyGridFilter(grid, filter.Text);
        // The first page loads only after all handlers are attached.
        await LoadTablePageAsync(state);
    }

    private void CreateQueryTab(DatabaseConnectionInfo connection, string sql)
    {
        // The tab's Tag holds the connection itself rather than a TableTabState, so the open-table
        // lookup never matches query tabs.
        var page = new TabPage("Query") { Tag = connection };
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 3 };
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 45));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 55));
        var toolbar = new ToolStrip { Dock = DockStyle.Fill };
        var run = new ToolStripButton("Run SELECT F5");
        var runSelection = new ToolStripButton("Run Selection Ctrl+Enter");
        var format = new ToolStripButton("Format");
        var plan = new ToolStripButton("Explain");
        var cancel = new ToolStripButton("Cancel");
        var clear = new ToolStripButton("Clear");
        var save = new ToolStripButton("Save SQL");
        var open = new ToolStripButton("Open SQL");
        var history = new ToolStripDropDownButton("History");
        toolbar.Items.AddRange(new ToolStripItem[] { run, runSelection, format, plan, cancel, clear, new ToolStripSeparator(), save, open, history });
        var editor = new RichTextBox { Dock = DockStyle.Fill, Font = new Font("Consolas", 11), Text = sql };
        var resultGrid = CreateResultGrid();
        var resultInfo = new Label { Dock = DockStyle.Fill, Text = "Ready. SELECT runs automatically. Press F5 or Ctrl+Enter." };
        run.Click += async (_, _) => await RunQueryAsync(connection, editor, resultGrid, resultInfo, false);
        runSelection.Click += async (_, _) => await RunQueryAsync(connection, editor, resultGrid, resultInfo, true);
        editor.KeyDown += async (_, key) =>
        {
            // SuppressKeyPress keeps F5 and Ctrl+Enter from reaching the editor, so Ctrl+Enter
            // runs the query without adding a line break.
            if (key.KeyCode == Keys.F5) { key.SuppressKeyPress = true; await RunQueryAsync(connection, editor, resultGrid, resultInfo, false); }
            else if (key.KeyCode == Keys.Enter && key.Control) { key.SuppressKeyPress = true; await RunQueryAsync(connection, editor, resultGrid, resultInfo, true); }
        };
        // Every query tab shares one cancellation source, so Cancel stops whatever query started
        // most recently, even one in another tab.
        cancel.Click += (_, _) => _queryCts?.Cancel();
        format.Click += (_, _) => editor.Text = SqlTextService.FormatBasic(editor.Text);
        // Explain replaces the editor text with the wrapped statement rather than running it.
        plan.Click += (_, _) => editor.Text = SqlTextService.BuildExplain(connection.Kind, editor.Text);
        clear.Click += (_, _) => { resultGrid.DataSource = null; resultInfo.Text = "Cleared"; };
        save.Click += (_, _) => SaveSql(editor.Text);
        open.Click += (_, _) => OpenSql(editor);
        history.Click += (_, _) => PopulateHistory(history, editor);
        // Toolbar and editor fill rows 0 and 1 in add order; the grid goes to row 2 explicitly.
        // The info label sits on the page outside the layout.
        layout.Controls.Add(toolbar); layout.Controls.Add(editor); layout.Controls.Add(resultGrid, 0, 2); page.Controls.Add(layout); page.Controls.Add(resultInfo); tabWorkspace.TabPages.Add(page); tabWorkspace.SelectedTab = page;
    }

    private void PopulateHistory(ToolStripDropDownButton history, RichTextBox editor)
    {
        history.DropDownItems.Clear();
        // Only the first 25 stored entries are listed.
        foreach (var item in PersistenceService.LoadHistory().Take(25))
        {
            // Each menu item's click handler captures its own copy of the entry.
            var entry = item;
            // The label cuts SQL at 70 characters; Math.Min keeps shorter SQL from throwing on the
            // range.
            var menu = new ToolStripMenuItem($"{entry.Kind}: {entry.Sql[..Math.Min(70, entry.Sql.Length)]}");
            menu.Click += (_, _) => editor.Text = entry.Sql;
            history.DropDownItems.Add(menu);
        }
        // The placeholder item has no click handler, so picking it changes nothing.
        if (history.DropDownItems.Count == 0) history.DropDownItems.Add("No history");
    }

    private static void SaveSql(string sql)
    {
        using var dialog = new SaveFileDialog { Filter = "SQL files|*.sql|All files|*.*", FileName = "query.sql" };
        // Cancelling the dialog writes nothing; an existing file is overwritten entirely.
        if (dialog.ShowDialog() == DialogResult.OK) File.WriteAllText(dialog.FileName, sql);
    }

    private static void OpenSql(RichTextBox editor)
    {
        using var dialog = new OpenFileDialog { Filter = "SQL files|*.sql|All files|*.*" };
        if (dialog.ShowDialog() == DialogResult.OK) editor.Text = File.ReadAllText(dialog.FileName);
    }

    private static void ApplyGridFilter(DataGridView grid, string text)
    {
        // With no bound data there are no rows to filter.
        if (grid.DataSource is null) return;
        foreach (DataGridViewRow row in grid.Rows)
        {
            // A blank or whitespace filter shows every row. Otherwise a row stays visible if any
            // cell's text contains the filter, ignoring case; null cells match only the empty
            // string.
            var visible = string.IsNullOrWhiteSpace(text) || row.Cells.Cast<DataGridViewCell>().Any(cell => (cell.Value?.ToString() ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase));
            row.Visible = visible;
        }
    }
}
