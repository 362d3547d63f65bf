/*
 * Lists the columns of a given DataTable as checkboxes, with the first one checked, and shows the
 * duplicate groups found over the checked columns in a grid.
 */
using System.Data;
using TordeRa.Services;
namespace TordeRa.Forms;
public partial class DuplicateFinderForm : Form {
    private readonly DataTable _table; public DuplicateFinderForm(DataTable table) { InitializeComponent(); _table = table; foreach (DataColumn c in table.Columns) lst.Items.Add(c.ColumnName); if (lst.Items.Count>0) lst.SetItemChecked(0,true); btnFind.Click += (_,_)=>FindNow(); }
    /// <summary>
    /// The title shows the grid's row count as the group count.
    /// </summary>
    private void FindNow(){ var cols = lst.CheckedItems.Cast<string>().ToList(); grid.DataSource = DuplicateFinderService.Find(_table, cols, true).ToList(); Text = $"Duplicate Finder - {grid.Rows.Count} groups"; }
}
