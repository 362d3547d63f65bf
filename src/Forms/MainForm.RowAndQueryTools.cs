/*
 * Row and query helpers for the main form. They open runner, console and history dialogs, count
 * pending DataTable changes, build a WHERE clause from the current grid row, export selected rows
 * to CSV, and open DELETE and UPDATE templates. Editors and grids are always looked up from the
 * selected workspace tab. Connections come from the selected tree node, with the active connection
 * as fallback.
 */
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

public partial class MainForm
{
    private DatabaseConnectionInfo? ActiveConnectionV11() => GetConnectionFromNode(treeConnections.SelectedNode) ?? _activeConnection;
    private RichTextBox? ActiveEditor() => FindEditor(tabWorkspace.SelectedTab);

    private void menuMultiResult_Click(object sender, EventArgs e)
    {
        var c = ActiveConnectionV11();
        if (c == null) { MessageBox.Show(this, "Open/select a connection first.", "Multi-Result Runner"); return; }
        // This dialog gets the whole editor text, even when part of it is selected.
        using var frm = new MultiResultRunnerForm(_providerFactory.Get(c.Kind), c, ActiveEditor()?.Text ?? string.Empty);
        frm.ShowDialog(this);
    }
    private void menuTransactionConsole_Click(object sender, EventArgs e)
    {
        var c = ActiveConnectionV11();
        if (c == null) { MessageBox.Show(this, "Open/select a connection first.", "Transaction Console"); return; }
        var editor = ActiveEditor();
        // A whitespace-only selection counts as no selection, so the whole editor text is used
        // instead.
        var sql = editor == null || string.IsNullOrWhiteSpace(editor.SelectedText) ? editor?.Text ?? string.Empty : editor.SelectedText;
        using var frm = new TransactionConsoleForm(c.Kind, sql);
        // A new query tab is opened only when the console closes with OK and has produced some
        // SQL.
        if (frm.ShowDialog(this) == DialogResult.OK && frm.GeneratedSql.Length > 0) CreateQueryTab(c, frm.GeneratedSql);
    }
    private void menuSchemaHistory_Click(object sender, EventArgs e)
    {
        var c = ActiveConnectionV11();
        if (c == null) { MessageBox.Show(this, "Open/select a connection first.", "Schema History"); return; }
        using var frm = new SchemaHistoryForm(_providerFactory.Get(c.Kind), c);
        frm.ShowDialog(this);
    }
    private void menuQueryDiagnostics_Click(object sender, EventArgs e)
    {
        var editor = ActiveEditor();
        if (editor == null) { MessageBox.Show(this, "Open a query tab first.", "Query Diagnostics"); return; }
        using var frm = new QueryDiagnosticsForm(editor.SelectedText.Length > 0 ? editor.SelectedText : editor.Text);
        frm.ShowDialog(this);
    }
    private void menuPendingChanges_Click(object sender, EventArgs e)
    {
        var grid = FindGrid(tabWorkspace.SelectedTab);
        // The pattern match requires the grid's data source to be a DataTable itself; any other
        // source gets the message.
        if (grid?.DataSource is not DataTable dt) { MessageBox.Show(this, "Open an editable table tab first.", "Pending Changes"); return; }
        // Counts come from RowState, so Unchanged and Detached rows are left out; for example 2
        // added and 1 deleted give a total of 3 and a warning icon.
        int added = dt.Rows.Cast<DataRow>().Count(r => r.RowState == DataRowState.Added);
        int mod = dt.Rows.Cast<DataRow>().Count(r => r.RowState == DataRowState.Modified);
        int del = dt.Rows.Cast<DataRow>().Count(r => r.RowState == DataRowState.Deleted);
        MessageBox.Show(this, $"Added: {added}\nModified: {mod}\nDeleted: {del}\n\nTotal pending: {added + mod + del}", "Pending Changes", MessageBoxButtons.OK, added + mod + del > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
    }
    private void menuCopyWhere_Click(object sender, EventArgs e)
    {
        var grid = FindGrid(tabWorkspace.SelectedTab);
        if (grid?.CurrentRow == null) { MessageBox.Show(this, "Select a row first.", "Copy WHERE"); return; }
        var clauses = new List<string>();
        var conn = GetTabConnection(tabWorkspace.SelectedTab!) ?? ActiveConnectionV11();
        // With no connection, names fall back to square brackets, so "Name" becomes "[Name]".
        Func<string, string> quote = conn == null ? x => $"[{x}]" : _providerFactory.Get(conn.Kind).QuoteIdentifier;
        foreach (DataGridViewCell cell in grid.CurrentRow.Cells)
        {
            if (cell.OwningColumn == null) continue;
            // The bound DataPropertyName is preferred, and the column's Name is used when the
            // column is unbound.
            var col = cell.OwningColumn.DataPropertyName.Length > 0 ? cell.OwningColumn.DataPropertyName : cell.OwningColumn.Name;
            var value = cell.Value;
            // Nulls become IS NULL. Strings and DateTimes are quoted with single quotes doubled,
            // so O'Brien becomes 'O''Brien', and the FFFFFFF format drops trailing zero fractions.
            // Any other value is written as its ToString text.
            if (value == null || value == DBNull.Value) clauses.Add($"{quote(col)} IS NULL");
            else if (value is string || value is DateTime) clauses.Add($"{quote(col)} = '{(value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF") : value.ToString())!.Replace("'", "''")}'");
            else clauses.Add($"{quote(col)} = {value}");
        }
        // Names are quoted for the tab's connection kind. If every cell was skipped, the result is
        // "WHERE " followed by nothing.
        var where = "WHERE " + string.Join(" AND ", clauses);
        Clipboard.SetText(where);
        SetStatus("WHERE clause copied from selected row");
    }
    private void menuExportSelectedRows_Click(object sender, EventArgs e)
    {
        var grid = FindGrid(tabWorkspace.SelectedTab);
        // SelectedRows holds only rows selected as whole rows, so a selection of single cells gets
        // the message.
        if (grid == null || grid.SelectedRows.Count == 0) { MessageBox.Show(this, "Select one or more full rows first.", "Export Selected Rows"); return; }
        using var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "selected_rows.csv" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // UTF8Encoding(true) writes a byte-order mark, and false as the second argument overwrites
        // any existing file.
        using var w = new StreamWriter(dlg.FileName, false, new UTF8Encoding(true));
        // Only visible columns are exported, in the order of the Columns collection.
        var cols = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).ToList();
        w.WriteLine(string.Join(",", cols.Select(c => CsvCell(c.HeaderText))));
        // Rows are sorted by Index so the file follows grid order, whatever order the selection
        // collection holds them in.
        foreach (DataGridViewRow row in grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index))
            w.WriteLine(string.Join(",", cols.Select(c => CsvCell(row.Cells[c.Index].Value?.ToString() ?? ""))));
        SetStatus($"Exported {grid.SelectedRows.Count} selected row(s)");
    }
    /// <summary>
    /// Every field is quoted and inner quotes are doubled, so He said "hi" becomes "He said
    /// ""hi""".
    /// </summary>
    private static string CsvCell(string s) => '"' + s.Replace("\"", "\"\"") + '"';
    private void menuConnectionSnapshot_Click(object sender, EventArgs e)
    {
        // With no connection this returns silently, unlike the other handlers.
        var c = ActiveConnectionV11(); if (c == null) return;
        var provider = _providerFactory.Get(c.Kind);
        // A null FilePath is shown as "(server connection)", and the capture time uses the
        // round-trip "O" format.
        var snapshot = $"Name: {c.Name}\r\nProvider: {provider.DisplayName}\r\nKind: {c.Kind}\r\nRead-only lock: {c.ReadOnly}\r\nFile: {c.FilePath ?? "(server connection)"}\r\nCaptured: {DateTime.Now:O}";
        Clipboard.SetText(snapshot);
        MessageBox.Show(this, snapshot, "Connection Snapshot");
    }
    private void menuSafeDeleteTemplate_Click(object sender, EventArgs e)
    {
        var item = SelectedTable(); if (item == null) { MessageBox.Show(this, "Select a table first.", "Safe DELETE Template"); return; }
        var provider = _providerFactory.Get(item.Connection.Kind);
        // The placeholder predicate 1 = 0 matches no rows, so the template deletes nothing until
        // it is replaced.
        var sql = "-- REVIEW WHERE CLAUSE BEFORE RUNNING\r\nDELETE FROM " + provider.QuoteIdentifier(item.Object.Name) + "\r\nWHERE /* primary-key predicate */ 1 = 0;";
        CreateQueryTab(item.Connection, sql);
    }
    private void menuSafeUpdateTemplate_Click(object sender, EventArgs e)
    {
        var item = SelectedTable(); if (item == null) { MessageBox.Show(this, "Select a table first.", "Safe UPDATE Template"); return; }
        var provider = _providerFactory.Get(item.Connection.Kind);
        // As in the DELETE template, 1 = 0 keeps the UPDATE from touching any rows.
        var sql = "-- REVIEW SET + WHERE BEFORE RUNNING\r\nUPDATE " + provider.QuoteIdentifier(item.Object.Name) + "\r\nSET /* column = value */\r\nWHERE /* primary-key predicate */ 1 = 0;";
        CreateQueryTab(item.Connection, sql);
    }
    private void menuSessionRecovery_Click(object sender, EventArgs e)
    {
        var path = WorkspaceSessionService.GetSessionPath();
        var exists = File.Exists(path);
        // This only reports whether the snapshot file exists and when it was last written; it
        // restores nothing.
        MessageBox.Show(this, exists ? $"Workspace recovery snapshot exists.\n\n{path}\nLast write: {File.GetLastWriteTime(path):g}" : "No workspace recovery snapshot exists yet.", "Session Recovery");
    }
    private async void menuImportMapping_Click(object sender, EventArgs e)
    {
        var item = SelectedTable(); if (item == null) { MessageBox.Show(this, "Select a target table first.", "Import Mapping"); return; }
        try
        {
            var meta = await _providerFactory.Get(item.Connection.Kind).GetTableMetadataAsync(item.Connection, item.Object.Name);
            // The mapping form receives only the target table's column names.
            using var frm = new ImportMappingForm(meta.Columns.Select(c => c.Name));
            frm.ShowDialog(this);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Import Mapping"); }
    }
}
