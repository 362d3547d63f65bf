/*
 * Checks, splits and gzips MySQL SQL dump files. ValidateAsync hashes a dump with SHA-256, then
 * rereads the same stream line by line to count statements and collect warnings. SplitAsync
 * streams a dump into numbered part files, optionally gzipped, and cuts only at statement ends. It
 * repeats the dump's opening statements in every later part and writes a JSON manifest with each
 * part's size and SHA-256. GZipAsync compresses one file next to the original, and the methods
 * share no state.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.IO.Compression;

namespace TordeRa.Services;

public sealed class MySqlDumpPostProcessorService
{
    /// <summary>
    /// Counts go by line prefix, so a multi-line INSERT counts once, and only lines starting with
    /// the keyword (after trimming) are counted.
    /// </summary>
    public async Task<MySqlDumpValidationResult> ValidateAsync(string file, CancellationToken ct = default)
    {
        if (!File.Exists(file)) throw new FileNotFoundException("SQL dump not found.", file);
        var warnings = new List<string>();
        int create = 0, insert = 0, alter = 0, line = 0;
        bool fkOff = false, fkOn = false;
        int start = 0, commit = 0;
        using var sha = SHA256.Create();
        using var shaStream = File.OpenRead(file);
        var hash = Convert.ToHexString(await sha.ComputeHashAsync(shaStream, ct));
        // Rewinding after hashing lets the reader reuse the stream; without it the reader would
        // start at the end and count nothing.
        shaStream.Position = 0;
        // Encoding detection is on, so a byte-order mark overrides UTF-8, and leaveOpen keeps
        // shaStream owned by its own using.
        using var reader = new StreamReader(shaStream, Encoding.UTF8, true, 65536, true);
        while (await reader.ReadLineAsync(ct) is { } currentLine)
        {
            ct.ThrowIfCancellationRequested();
            line++;
            var trimmed = currentLine.Trim();
            if (trimmed.StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase)) create++;
            if (trimmed.StartsWith("INSERT INTO", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("INSERT IGNORE INTO", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("REPLACE INTO", StringComparison.OrdinalIgnoreCase)) insert++;
            if (trimmed.StartsWith("ALTER TABLE", StringComparison.OrdinalIgnoreCase)) alter++;
            if (trimmed.Contains("FOREIGN_KEY_CHECKS=0", StringComparison.OrdinalIgnoreCase)) fkOff = true;
            if (trimmed.Contains("FOREIGN_KEY_CHECKS=1", StringComparison.OrdinalIgnoreCase)) fkOn = true;
            // Matching is exact on the trimmed line, so "START TRANSACTION" without the semicolon
            // or with a trailing comment is not counted.
            if (trimmed.Equals("START TRANSACTION;", StringComparison.OrdinalIgnoreCase)) start++;
            if (trimmed.Equals("COMMIT;", StringComparison.OrdinalIgnoreCase)) commit++;
            if (trimmed.Contains('\0')) warnings.Add($"Line {line}: contains NUL character.");
            // The limit is in characters, not bytes.
            if (trimmed.Length > 16_000_000) warnings.Add($"Line {line}: very large SQL line ({trimmed.Length:N0} chars).");
        }
        if (fkOff && !fkOn) warnings.Add("FOREIGN_KEY_CHECKS is disabled but never re-enabled.");
        // For example, START=2 and COMMIT=1 gives one warning.
        if (start != commit) warnings.Add($"Transaction markers differ: START={start}, COMMIT={commit}.");
        if (create == 0) warnings.Add("No CREATE TABLE statement found (data-only dump may be intentional).");
        // An empty file also fails the CREATE TABLE check above, so it always yields at least two
        // warnings.
        if (new FileInfo(file).Length == 0) warnings.Add("Dump file is empty.");
        // A result is valid only with zero warnings, so a data-only dump is reported invalid
        // because of the CREATE TABLE warning.
        return new MySqlDumpValidationResult(warnings.Count == 0, new FileInfo(file).Length, create, insert, alter, warnings.Count, warnings, hash);
    }

    public async Task<MySqlDumpSplitResult> SplitAsync(string inputFile, string outputDirectory, long maxPartBytes, bool gzipParts, CancellationToken ct = default)
    {
        if (!File.Exists(inputFile)) throw new FileNotFoundException("SQL dump not found.", inputFile);
        // The limit is compared against uncompressed UTF-8 bytes, so gzipped parts end up smaller
        // than maxPartBytes on disk.
        if (maxPartBytes < 1_048_576) throw new ArgumentOutOfRangeException(nameof(maxPartBytes), "Part size must be at least 1 MB.");
        Directory.CreateDirectory(outputDirectory);
        var files = new List<string>();
        int part = 1; StreamWriter? writer = null; Stream? output = null; long approxBytes = 0;
        // The dump's opening SET, START TRANSACTION and USE statements start every later part too,
        // and a part that leaves the dump's transaction open commits it, so each part loads by itself.
        var prologue = new List<string>(); var inPrologue = true;
        // Closes the current part and opens the next, sharing writer, output, part and approxBytes
        // with the loop. The file is named before part is incremented, so the first part is
        // part001.
        async Task OpenPartAsync()
        {
            // COMMIT is added only when the prologue opened a transaction, and only when closing
            // an existing part.
            if (writer != null && prologue.Contains("START TRANSACTION;", StringComparer.OrdinalIgnoreCase)) await writer.WriteLineAsync("COMMIT;");
            if (writer != null) { await writer.FlushAsync(ct); writer.Dispose(); }
            output?.Dispose();
            var ext = gzipParts ? ".sql.gz" : ".sql";
            var path = Path.Combine(outputDirectory, $"{Path.GetFileNameWithoutExtension(inputFile)}.part{part:000}{ext}");
            output = gzipParts ? new GZipStream(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None), CompressionLevel.Optimal) : new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
            writer = new StreamWriter(output, new UTF8Encoding(false), 65536, true);
            files.Add(path); part++; approxBytes = 0;
            await writer.WriteLineAsync($"-- MT MultiDB Manager split part {part-1:000}");
            // After the increment, part > 2 means the second or later part. The first part already
            // holds the original prologue lines, and later parts get whatever prologue was
            // gathered so far.
            foreach (var l in part > 2 ? prologue : new List<string>()) await writer.WriteLineAsync(l);
        }
        await OpenPartAsync();
        // A failure or cancellation closes the open part, so its file is not left locked.
        try
        {
            using var reader = new StreamReader(inputFile, Encoding.UTF8, true, 65536);
            var statement = new List<string>(); long bytes = 0;
            while (await reader.ReadLineAsync(ct) is { } line)
            {
                ct.ThrowIfCancellationRequested();
                // The +1 stands for the line break.
                statement.Add(line); bytes += Encoding.UTF8.GetByteCount(line) + 1;
                // Lines are gathered up to the one ending in ';' (with the comments before it), so a
                // part ends at a statement's end and a multi-line INSERT is never cut.
                if (!line.TrimEnd().EndsWith(";") && !reader.EndOfStream) continue;
                var last = line.Trim();
                // Only the statement's last line is tested. SET, START TRANSACTION; and USE
                // statements join the prologue, CREATE DATABASE passes without ending it, and the
                // first other statement ends prologue collection for good.
                if (inPrologue) { if (System.Text.RegularExpressions.Regex.IsMatch(last, "^(SET |START TRANSACTION;|USE )", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) prologue.Add(last); else if (!last.StartsWith("CREATE DATABASE", StringComparison.OrdinalIgnoreCase)) inPrologue = false; }
                // The approxBytes > 0 guard puts a statement longer than maxPartBytes into the current
                // part alone instead of opening empty parts, so every part holds at least one statement.
                if (approxBytes > 0 && approxBytes + bytes > maxPartBytes) await OpenPartAsync();
                foreach (var l in statement) await writer!.WriteLineAsync(l);
                approxBytes += bytes; statement.Clear(); bytes = 0;
            }
        }
        catch { output?.Dispose(); throw; }
        // The final part is closed without a COMMIT, since the dump's own closing statements are
        // copied into it.
        if (writer != null) { await writer.FlushAsync(ct); writer.Dispose(); }
        output?.Dispose();
        // Sizes and hashes are read after every part is closed, so they match the finished files;
        // index starts at 1 like the file names.
        var manifest = new { version = "TordeRa.MySqlDumpSplit.v1", sourceFile = Path.GetFileName(inputFile), createdUtc = DateTimeOffset.UtcNow, maxPartBytes, gzipParts, parts = files.Select((f, i) => new { index = i + 1, file = Path.GetFileName(f), bytes = new FileInfo(f).Length, sha256 = Sha256(f) }).ToArray() };
        var manifestFile = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(inputFile) + ".split-manifest.json");
        await File.WriteAllTextAsync(manifestFile, JsonSerializer.Serialize(manifest, new JsonSerializerOptions { WriteIndented = true }), new UTF8Encoding(false), ct);
        // Reports the input size next to the summed part sizes.
        return new MySqlDumpSplitResult(files, manifestFile, new FileInfo(inputFile).Length, files.Sum(f => new FileInfo(f).Length));
    }

    /// <summary>
    /// Writes inputFile plus ".gz", replacing any existing file. The gzip stream is disposed before
    /// its file stream, which writes the gzip footer before the file closes.
    /// </summary>
    public async Task<string> GZipAsync(string inputFile, CancellationToken ct = default)
    {
        var outputFile = inputFile + ".gz";
        using var input = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, true);
        using var output = new FileStream(outputFile, FileMode.Create, FileAccess.Write, FileShare.None, 65536, true);
        using var gzip = new GZipStream(output, CompressionLevel.Optimal);
        await input.CopyToAsync(gzip, 65536, ct);
        return outputFile;
    }

    /// <summary>
    /// A synchronous hash used for the manifest entries.
    /// </summary>
    private static string Sha256(string file)
    {
        using var sha = SHA256.Create(); using var stream = File.OpenRead(file);
        return Convert.ToHexString(sha.ComputeHash(stream));
    }
}
