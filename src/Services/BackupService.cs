using System.IO.Compression;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Copies a file database (SQLite, Access) into a folder, as the file itself or packed in a ZIP.
/// </summary>
public sealed class BackupService
{
    /// <summary>
    /// The copy is named like the Backup File Database dialog suggests: "Sales.db" becomes
    /// "Sales_backup_20250101_093000.db", or that name with ".zip" holding "Sales.db". The source is
    /// read with sharing open, so a database the program holds open can still be copied. Server
    /// connections have no file and fail here; a second backup within the same second fails rather
    /// than overwrite the first.
    /// </summary>
    public string BackupFileDatabase(DatabaseConnectionInfo connection, string destinationFolder, bool createZip = false)
    {
        var source = connection.FilePath;
        if (string.IsNullOrWhiteSpace(source) || !File.Exists(source)) throw new FileNotFoundException("Only a file database (SQLite or Access) with an existing file can be backed up.", source);
        Directory.CreateDirectory(destinationFolder);
        var baseName = Path.GetFileNameWithoutExtension(source) + "_backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
        using var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        if (!createZip)
        {
            var copy = Path.Combine(destinationFolder, baseName + Path.GetExtension(source));
            using var output = new FileStream(copy, FileMode.CreateNew);
            input.CopyTo(output);
            return copy;
        }
        var zipPath = Path.Combine(destinationFolder, baseName + ".zip");
        using (var zip = new ZipArchive(new FileStream(zipPath, FileMode.CreateNew), ZipArchiveMode.Create))
        using (var entry = zip.CreateEntry(Path.GetFileName(source), CompressionLevel.Optimal).Open())
            input.CopyTo(entry);
        return zipPath;
    }
}
