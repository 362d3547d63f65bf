/*
 * Searches the database of one connection for the entered text through DatabaseSearchService,
 * showing the hits in a grid and their count in a label. Each search gets a new
 * CancellationTokenSource, and the Cancel button signals the current one.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

public partial class GlobalSearchForm : Form
{
    private readonly IDatabaseProvider _provider;
    private readonly DatabaseConnectionInfo _connection;
    private readonly DatabaseSearchService _service = new();
    private CancellationTokenSource? _cts;

    public GlobalSearchForm(IDatabaseProvider provider, DatabaseConnectionInfo connection)
    {
        _provider = provider;
        _connection = connection;
        InitializeComponent();
        Text = $"{Text} - {connection.Name}";
    }

    private async void btnSearch_Click(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtSearch.Text)) return;
        // Cancellation arrives as OperationCanceledException and is shown in the label, not as an
        // error. The finally block enables Search again after every outcome.
        try
        {
            // Any earlier token is signalled before it is replaced, so _cts always belongs to the
            // latest search.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            btnSearch.Enabled = false;
            lblInfo.Text = "Searching...";
            var hits = await _service.SearchAsync(_provider, _connection, txtSearch.Text, 50, 1000, _cts.Token);
            gridResults.DataSource = hits.ToList();
            lblInfo.Text = $"{hits.Count} hit(s)";
        }
        catch (OperationCanceledException) { lblInfo.Text = "Cancelled"; }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Search failed"); }
        finally { btnSearch.Enabled = true; }
    }

    private void btnCancel_Click(object? sender, EventArgs e) => _cts?.Cancel();
}
