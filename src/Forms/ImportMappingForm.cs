/*
 * Lets the user load a delimited file, pair each of its columns with one of the target columns
 * passed to the constructor, and preview the reshaped table without writing anything. Opening a
 * file fills the mapping grid with one row per source column set to "(skip)", then runs the name
 * auto-match. Previewing builds a source-to-target dictionary from the grid and shows the result
 * of ImportMappingService.Map. Copying sends that preview to the clipboard as tab-separated text.
 */
using System.Data;
using TordeRa.Services;

namespace TordeRa.Forms;

public partial class ImportMappingForm : Form
{
    private readonly List<string> _target;
    private DataTable? _source;

    public ImportMappingForm(IEnumerable<string> targetColumns)
    {
        _target = targetColumns.ToList();
        InitializeComponent();
        BuildMapGrid();
    }

    private void BuildMapGrid()
    {
        mapGrid.Columns.Clear();
        mapGrid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Source", HeaderText = "Source Column", ReadOnly = true });
        var target = new DataGridViewComboBoxColumn { Name = "Target", HeaderText = "Target Column" };
        target.Items.Add("(skip)");
        foreach (string c in _target) target.Items.Add(c);
        mapGrid.Columns.Add(target);
    }

    private void btnOpen_Click(object sender, EventArgs e)
    {
        using var ofd = new OpenFileDialog { Filter = "Delimited files (*.csv;*.tsv;*.txt)|*.csv;*.tsv;*.txt|All files (*.*)|*.*" };
        if (ofd.ShowDialog(this) != DialogResult.OK) return;
        // Only a ".tsv" extension, in any case, selects tab; ".csv", ".txt" and any other file use
        // comma.
        char delimiter = Path.GetExtension(ofd.FileName).Equals(".tsv", StringComparison.OrdinalIgnoreCase) ? '\t' : ',';
        _source = DelimitedImportService.Read(ofd.FileName, delimiter);
        mapGrid.Rows.Clear();
        foreach (DataColumn c in _source.Columns) mapGrid.Rows.Add(c.ColumnName, "(skip)");
        // Runs the auto-match right after loading, so columns whose names match a target start
        // already mapped.
        btnAuto_Click(sender, e);
        lbl.Text = $"Loaded {_source.Rows.Count} row(s), {_source.Columns.Count} source column(s)";
    }

    private void btnAuto_Click(object sender, EventArgs e)
    {
        foreach (DataGridViewRow row in mapGrid.Rows)
        {
            string src = row.Cells[0].Value?.ToString() ?? "";
            // Matches whole names ignoring case, so "email" maps to "Email"; rows with no match
            // keep their current choice.
            string? match = _target.FirstOrDefault(t => string.Equals(t, src, StringComparison.OrdinalIgnoreCase));
            if (match != null) row.Cells[1].Value = match;
        }
    }

    private void btnPreview_Click(object sender, EventArgs e)
    {
        // Does nothing until a file has been opened.
        if (_source == null) return;
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (DataGridViewRow row in mapGrid.Rows)
        {
            string? source = row.Cells[0].Value?.ToString();
            string? target = row.Cells[1].Value?.ToString();
            // Keys ignore case, so a later source name differing only by case overwrites the
            // earlier entry.
            if (!string.IsNullOrWhiteSpace(source) && !string.IsNullOrWhiteSpace(target) && target != "(skip)")
                map[source] = target;
        }
        // Target names are de-duplicated ignoring case, so a target chosen for two sources is
        // passed once.
        var mapped = ImportMappingService.Map(_source, map, map.Values.Distinct(StringComparer.OrdinalIgnoreCase).ToList());
        previewGrid.DataSource = mapped;
        lbl.Text = $"Previewed {map.Count} mapped column(s). Nothing has been written to the database.";
    }

    private void btnCopy_Click(object sender, EventArgs e)
    {
        // Does nothing until a preview has been shown.
        if (previewGrid.DataSource is not DataTable dt) return;
        var lines = new List<string> { string.Join("\t", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) };
        foreach (DataRow row in dt.Rows) lines.Add(string.Join("\t", row.ItemArray.Select(v => v?.ToString() ?? "")));
        Clipboard.SetText(string.Join(Environment.NewLine, lines));
    }
}
