/*
 * Counts the .sql files in one folder, totals their size, and runs each through the dump
 * validator, collecting the paths of those that fail.
 */
using System.IO;

namespace TordeRa.Services;
public sealed class MySqlDumpFolderAuditService
{
    /// <summary>
    /// A missing folder gives all-zero results, and subfolders are not searched. An exception from
    /// the validator marks that file invalid, but cancellation still propagates.
    /// </summary>
    public async Task<MySqlDumpFolderAudit> AuditAsync(string folder, CancellationToken ct = default)
    {
        var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.sql") : Array.Empty<string>();
        long bytes = 0; int valid = 0, invalid = 0; var bad = new List<string>();
        var validator = new MySqlDumpPostProcessorService();
        foreach (var file in files)
        {
            ct.ThrowIfCancellationRequested();
            bytes += new FileInfo(file).Length;
            try
            {
                var r = await validator.ValidateAsync(file, ct);
                if (r.IsValid) valid++; else { invalid++; bad.Add(file); }
            }
            catch (Exception ex) when (ex is not OperationCanceledException) { invalid++; bad.Add(file); }
        }
        return new MySqlDumpFolderAudit(files.Length, bytes, valid, invalid, bad);
    }
}
