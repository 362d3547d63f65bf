/*
 * Loads one page of table rows through the provider after forcing the page size and offset into
 * range.
 */
using TordeRa.Core;
using TordeRa.Models;
using System.Data;

namespace TordeRa.Services;

public static class DataSamplingService
{
    public static async Task<DataTable> LoadSampleAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, string table, int sampleSize, int offset, CancellationToken token = default)
    {
        // A size of 0 becomes 1 and 10000 becomes 5000; a negative offset becomes 0.
        sampleSize = Math.Clamp(sampleSize, 1, 5000);
        offset = Math.Max(0, offset);
        return await provider.GetTableDataAsync(connection, table, sampleSize, offset, token);
    }
}
