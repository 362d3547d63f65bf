/*
 * Shows metrics for one database connection in a read-only grid, loading them when the form is
 * first shown and again on each Refresh. LoadAsync gets the metric list from
 * DatabaseDashboardService.BuildAsync and binds it as the grid's data source, reporting progress
 * and failures in the status label and a message box. Copy Summary reads that same bound list back
 * and puts tab-separated rows on the clipboard.
 */
using TordeRa.Models;
using TordeRa.Services;
using System.Data;

namespace TordeRa.Forms;

public partial class DatabaseDashboardForm : Form
{
    private readonly Core.IDatabaseProvider _provider;

    private readonly DatabaseConnectionInfo _connection;
    public DatabaseDashboardForm(Core.IDatabaseProvider provider, DatabaseConnectionInfo connection)
    {
        InitializeComponent();
        _provider = provider;
        _connection = connection;
        Text = "Database Dashboard - " + connection.Name;
        Shown += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            lblStatus.Text = "Loading dashboard...";
            gridMetrics.DataSource = await DatabaseDashboardService.BuildAsync(_provider, _connection);
            lblStatus.Text = "Dashboard ready";
        }
        catch (Exception ex)
        {
            lblStatus.Text = "Failed";
            MessageBox.Show(this, ex.Message, "Database Dashboard");
        }
    }

    private async void btnRefresh_Click(object s, EventArgs e) => await LoadAsync();

    private void btnCopy_Click(object s, EventArgs e)
    {
        // Copying does nothing until a load has bound a DashboardMetric sequence to the grid.
        if (gridMetrics.DataSource is not IEnumerable<DashboardMetric> items) return;
        Clipboard.SetText(string.Join(Environment.NewLine, items.Select(x=>$"{x.Category}\t{x.Name}\t{x.Value}\t{x.Details}")));
    }
}
