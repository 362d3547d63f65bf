using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public static class BatchExportService
{
    /// <summary>
    /// Writes one file per table into the folder, named after the table with characters invalid in
    /// file names turned into '_', as JSON or CSV. Each file holds at most limit rows. Cancellation
    /// is checked before each table, so files already written stay. Returns the number of files.
    /// </summary>
    public static async Task<int> ExportTablesAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, IReadOnlyList<string> tables, string folder, bool json, int limit, CancellationToken ct = default)
    {
        Directory.CreateDirectory(folder);
        int count = 0;
        foreach (var table in tables)
        {
            ct.ThrowIfCancellationRequested();
            var data = await provider.GetTableDataAsync(connection, table, limit, 0, ct);
            var safe = string.Concat(table.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch));
            var path = Path.Combine(folder, safe + (json ? ".json" : ".csv"));
            if (json) JsonExportService.Export(data, path); else CsvExportService.Export(data, path);
            count++;
        }
        return count;
    }
}
