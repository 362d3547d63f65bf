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
        // A table already open on the same connection gets focus instead of a second tab; the
        // table name compares case-insensitively, so "Users" and "users" share one tab.
        var existing = tabWorkspace.TabPages.Cast<TabPage>().FirstOrDefault(page => page.Tag is TableTabState state &&
            state.Connection.Id == connection.Id &&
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
        // Mono reports a ToolStripTextBox's preferred width as 0; the hosted box's minimum width keeps it visible.
        var filter = new ToolStripTextBox { Width = 220, ToolTipText = "Filter rows currently loaded", TextBox = { MinimumSize = new Size(220, 0) } };
        var pageLabel = new ToolStripLabel("Page 1");
        toolbar.Items.AddRange(new ToolStripItem[] { prev, next, refresh, new ToolStripSeparator(), edit, addRow, deleteRow, save, reject, new ToolStripSeparator(), pageLabel, new ToolStripSeparator(), new ToolStripLabel("Filter:"), filter, new ToolStripSeparator(), schema, csv, sql, copy, openQuery });
        var grid = CreateResultGrid();
        panel.Controls.Add(grid); panel.Controls.Add(toolbar); page.Controls.Add(panel); tabWorkspace.TabPages.Add(page); tabWorkspace.SelectedTab = page;
        state.Grid = grid; state.PageLabel = pageLabel;
        // Metadata is awaited after the tab is already shown, so the page appears before its
        // handlers are wired; clicks during this wait do nothing.
        state.Metadata = await _providerFactory.Get(connection.Kind).GetTableMetadataAsync(connection, tableName);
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
        // an unbound row is removed outright. The current cell is cleared first: Mono's grid keeps
        // a stale current cell on a deleted last row and then throws on the next move or reload.
        deleteRow.Click += (_, _) => { if (grid.ReadOnly || grid.CurrentRow == null || grid.CurrentRow.IsNewRow) { MessageBox.Show("Enable Edit and select a row first."); return; } var drv = grid.CurrentRow.DataBoundItem as DataRowView; if (MessageBox.Show("Delete selected row?", "Confirm", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK) { if (drv != null) { grid.CurrentCell = null; drv.Row.Delete(); } else if (grid.DataSource is DataTable dtd) dtd.Rows.RemoveAt(grid.CurrentRow.Index); } };
        save.Click += async (_, _) => await SaveTableChangesAsync(state);
        // RejectChanges reverts every pending add, edit and delete in the table, not just the
        // current row. The new-row line is dropped meanwhile: Mono's grid would leave its current
        // cell on it and throw on the next move.
        reject.Click += (_, _) => { if (grid.DataSource is DataTable dt) { grid.AllowUserToAddRows = false; dt.RejectChanges(); grid.AllowUserToAddRows = !grid.ReadOnly; SetStatus("Changes rejected"); } };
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
}
