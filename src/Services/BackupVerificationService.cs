using System.IO.Compression;
using System.Text;
using Microsoft.Data.Sqlite;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Checks that a backup file can be used: it exists, is not empty and opens as what its extension
/// says. A SQLite file must pass PRAGMA integrity_check, a ZIP must have entries that all read to
/// the end, an Access file must carry the Jet/ACE signature, a .sql script at least one statement; a
/// .bak is checked by its header (SQL Server TAPE or SQLite), and it and any other file must read to the end.
/// </summary>
public static class BackupVerificationService
{
    public static BackupVerificationResult Verify(string path)
    {
        var ext = Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return new(false, 0, null, ext, false, "File not found.");
        var info = new FileInfo(path);
        if (info.Length == 0) return new(true, 0, info.LastWriteTime, ext, false, "The file is empty.");
        try
        {
            var message = ext switch
            {
                ".db" or ".sqlite" or ".sqlite3" => VerifySqlite(path),
                ".zip" => VerifyZip(path),
                ".mdb" or ".accdb" => VerifyAccess(path),
                ".bak" => VerifyBak(path),
                ".sql" => VerifySql(path),
                _ => VerifyReadable(path)
            };
            return new(true, info.Length, info.LastWriteTime, ext, true, message);
        }
        catch (Exception ex)
        {
            return new(true, info.Length, info.LastWriteTime, ext, false, "Verification failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Opened read-only without pooling, so the check neither changes the backup nor keeps it locked.
    /// </summary>
    private static string VerifySqlite(string path)
    {
        using var db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
        db.Open();
        using var cmd = db.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table';";
        var tables = Convert.ToInt64(cmd.ExecuteScalar());
        cmd.CommandText = "PRAGMA integrity_check;";
        var lines = new List<string>();
        using (var r = cmd.ExecuteReader()) while (r.Read()) lines.Add(r.GetString(0));
        if (lines.Count != 1 || !lines[0].Equals("ok", StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("SQLite integrity_check: " + string.Join("; ", lines.Take(5)));
        return $"SQLite database opened; integrity_check ok; {tables} table(s).";
    }

    private static string VerifyZip(string path)
    {
        using var zip = ZipFile.OpenRead(path);
        if (zip.Entries.Count == 0) throw new InvalidDataException("The ZIP archive has no entries.");
        long bytes = 0;
        var buffer = new byte[81920];
        // Every entry is decompressed to its end, which finds truncated or damaged data.
        foreach (var e in zip.Entries) { using var s = e.Open(); int n; while ((n = s.Read(buffer, 0, buffer.Length)) > 0) bytes += n; }
        return $"ZIP archive read; {zip.Entries.Count} entr(y/ies), {bytes:N0} bytes uncompressed.";
    }

    /// <summary>
    /// The Access engine cannot be assumed, so the file's own signature at offset 4 is checked.
    /// </summary>
    private static string VerifyAccess(string path)
    {
        var head = Encoding.ASCII.GetString(ReadHead(path, 19));
        if (head.Length < 19 || !(head.Substring(4) == "Standard Jet DB" || head.Substring(4) == "Standard ACE DB")) throw new InvalidDataException("No Jet/ACE database signature found.");
        return $"Access database signature found ({head.Substring(4)}).";
    }

    /// <summary>
    /// A native SQL Server backup starts with the tape header "TAPE"; a .bak that is a copy of a
    /// SQLite file is checked as SQLite.
    /// </summary>
    private static string VerifyBak(string path)
    {
        var head = Encoding.ASCII.GetString(ReadHead(path, 16));
        if (head == "SQLite format 3\0") return VerifySqlite(path);
        if (head.StartsWith("TAPE", StringComparison.Ordinal)) return "SQL Server backup header (TAPE) found. " + VerifyReadable(path);
        return "No SQL Server or SQLite header found. " + VerifyReadable(path);
    }

    private static string VerifySql(string path)
    {
        var count = SqlBatchService.SplitStatements(File.ReadAllText(path)).Count;
        if (count == 0) throw new InvalidDataException("The SQL script holds no statement.");
        return $"SQL script read; {count} statement(s).";
    }

    private static string VerifyReadable(string path)
    {
        using var s = File.OpenRead(path);
        var buffer = new byte[81920]; long bytes = 0; int n;
        while ((n = s.Read(buffer, 0, buffer.Length)) > 0) bytes += n;
        return $"File read to the end ({bytes:N0} bytes).";
    }

    private static byte[] ReadHead(string path, int count)
    {
        using var s = File.OpenRead(path);
        var buffer = new byte[count];
        int read = 0, n;
        while (read < count && (n = s.Read(buffer, read, count - read)) > 0) read += n;
        return buffer.Take(read).ToArray();
    }
}
