/*
 * Copies an Access database file into a backup folder under a timestamped name and returns the
 * copy's path. The schema services call it before running changes when backupFirst is set.
 */
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Creates a physical safety copy before destructive operations when a local MDB/ACCDB file is available.
/// </summary>
public static class AccessSafetyBackupService
{
    public static string CreateBackup(DatabaseConnectionInfo connection, string? destinationFolder = null)
    {
        if (connection.Kind != DatabaseKind.Access) throw new ArgumentException("Access connection required.");
        var source = connection.FilePath;
        if (string.IsNullOrWhiteSpace(source) || !File.Exists(source)) throw new FileNotFoundException("The MDB/ACCDB source file is not available.", source);
        destinationFolder ??= Path.Combine(Path.GetDirectoryName(source)!, "MTMultiDB_Backups");
        Directory.CreateDirectory(destinationFolder);
        // The timestamp has one-second resolution and File.Copy refuses to overwrite, so a second
        // backup of the same file within the same second throws IOException.
        var name = Path.GetFileNameWithoutExtension(source) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(source);
        var target = Path.Combine(destinationFolder, name);
        File.Copy(source, target, overwrite: false);
        return target;
    }
}
