/*
 * Four independent services inspect MySQL dump files. One turns a validation pass into an
 * import-readiness report with warnings and suggested import commands. One writes an HTML index of
 * a scanned folder, one counts CREATE statements line by line, and one rechecks split parts
 * against SHA-256 hashes listed in a JSON manifest. They share no state, and the readiness and
 * index services create a fresh helper service on each call.
 */
using Microsoft.Data.Sqlite;
using TordeRa.Models;
using System.Net;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
namespace TordeRa.Services;

public sealed class MySqlDumpImportGuideService
{
    /// <summary>
    /// Readiness mirrors only validation.IsValid; warnings added here are advisory and never change
    /// it. The validation warnings are copied into a new list so that more can be appended.
    /// </summary>
    public async Task<MySqlImportReadiness> AnalyzeAsync(string sqlFile, DatabaseConnectionInfo? target = null, CancellationToken ct = default)
    {
        var validation = await new MySqlDumpPostProcessorService().ValidateAsync(sqlFile, ct);
        var warnings = validation.Warnings.ToList();
        if (Path.GetExtension(sqlFile).Equals(".gz", StringComparison.OrdinalIgnoreCase)) warnings.Add("Compressed .gz dump must be decompressed or imported with a compatible pipeline.");
        // The threshold is 536,870,912 bytes (512 MiB), and a file must exceed it to get the
        // warning.
        if (validation.FileBytes > 512L * 1024 * 1024) warnings.Add("Large dump: prefer mysql CLI or split the dump into smaller parts.");
        if (validation.InsertCount == 0) warnings.Add("No INSERT/REPLACE statements detected; this may be a schema-only dump.");
        var commands = new List<string>();
        var db = target?.Name?.Trim();
        // If the trimmed target name is null or blank, the command leaves out the database
        // argument.
        if (!string.IsNullOrWhiteSpace(db)) commands.Add("mysql --default-character-set=utf8mb4 -u USER -p " + QuoteShell(db) + " < " + QuoteShell(sqlFile)); else commands.Add("mysql --default-character-set=utf8mb4 -u USER -p < " + QuoteShell(sqlFile));
        commands.Add("In phpMyAdmin: Import -> Choose file -> Character set UTF-8 -> SQL -> Import.");
        commands.Add("In MySQL Workbench: Server -> Data Import or open the SQL script and execute it.");
        return new MySqlImportReadiness(validation.IsValid, validation.FileBytes, validation.Sha256, warnings, commands);
    }
    /// <summary>
    /// The warnings section is omitted when there are none, while the import-options section is
    /// always written.
    /// </summary>
    public string BuildText(MySqlImportReadiness r) { var b = new StringBuilder(); b.AppendLine($"Ready: {r.Ready}"); b.AppendLine($"File bytes: {r.FileBytes:N0}"); b.AppendLine($"SHA-256: {r.Sha256}"); if (r.Warnings.Count > 0) { b.AppendLine("Warnings:"); foreach (var x in r.Warnings) b.AppendLine(" - " + x); } b.AppendLine("Import options:"); foreach (var h in r.SuggestedCommands) b.AppendLine(" - " + h); return b.ToString(); }
    /// <summary>
    /// Wraps the value in double quotes and backslash-escapes any embedded quote, so a"b becomes
    /// "a\"b".
    /// </summary>
    static string QuoteShell(string value) => "\"" + value.Replace("\"", "\\\"", StringComparison.Ordinal) + "\"";
}

public sealed class MySqlDumpIndexHtmlService
{
    /// <summary>
    /// Rows follow the order returned by the catalog scan. The page is written as UTF-8 without a
    /// byte-order mark, and the output path is returned unchanged.
    /// </summary>
    public async Task<string> BuildAsync(string folder, string output, CancellationToken ct = default)
    {
        var items = await new MySqlDumpCatalogService().ScanAsync(folder, ct);
        var b = new StringBuilder(); b.Append("<!doctype html><html><head><meta charset=\"utf-8\"><title>MySQL Dump Index</title><style>body{font-family:Segoe UI,Arial;max-width:1200px;margin:30px auto}table{border-collapse:collapse;width:100%}td,th{border:1px solid #bbb;padding:8px}code{font-size:11px}</style></head><body><h1>MySQL Dump Index</h1><p>Folder: ").Append(H(folder)).Append(" | Files: ").Append(items.Count).Append(" | Generated UTC: ").Append(DateTimeOffset.UtcNow.ToString("O")).Append("</p><table><tr><th>File</th><th>Bytes</th><th>Modified</th><th>SHA-256</th></tr>");
        foreach (var x in items) b.Append("<tr><td>").Append(H(Path.GetFileName(x.File))).Append("</td><td>").Append(x.Bytes.ToString("N0")).Append("</td><td>").Append(x.Modified.ToString("O")).Append("</td><td><code>").Append(H(x.Sha256)).Append("</code></td></tr>");
        b.Append("</table></body></html>"); await File.WriteAllTextAsync(output, b.ToString(), new UTF8Encoding(false), ct); return output;
    }
    /// <summary>
    /// Null becomes an empty string before encoding, so a missing hash renders as an empty cell.
    /// </summary>
    internal static string H(string value) => WebUtility.HtmlEncode(value ?? string.Empty);
}

public sealed class MySqlDumpObjectInventoryService
{
    /// <summary>
    /// Each line is trimmed and tested in a fixed else-if order, so a line counts at most once and
    /// CREATE TABLE wins first. Because &amp;&amp; binds tighter than ||, a line such as "CREATE
    /// ALGORITHM=UNDEFINED VIEW v AS" still counts as a view. Only tables get a shortened name, and
    /// the other kinds store the whole line.
    /// </summary>
    public async Task<MySqlDumpObjectInventory> ScanAsync(string file, CancellationToken ct = default)
    {
        if (!File.Exists(file)) throw new FileNotFoundException("SQL dump not found.", file);
        long tables=0,views=0,procs=0,funcs=0,trg=0,events=0; var names=new List<string>();
        using var reader=new StreamReader(file, Encoding.UTF8, true, 65536);
        while(!reader.EndOfStream){ct.ThrowIfCancellationRequested(); var line=(await reader.ReadLineAsync()??"").Trim(); if(line.StartsWith("CREATE TABLE",StringComparison.OrdinalIgnoreCase)) {tables++; names.Add("TABLE "+Extract(line,"CREATE TABLE"));} else if(line.StartsWith("CREATE VIEW",StringComparison.OrdinalIgnoreCase) || line.Contains(" VIEW ",StringComparison.OrdinalIgnoreCase) && line.StartsWith("CREATE",StringComparison.OrdinalIgnoreCase)) {views++; names.Add("VIEW "+line);} else if(line.StartsWith("CREATE PROCEDURE",StringComparison.OrdinalIgnoreCase)) {procs++; names.Add("PROCEDURE "+line);} else if(line.StartsWith("CREATE FUNCTION",StringComparison.OrdinalIgnoreCase)) {funcs++; names.Add("FUNCTION "+line);} else if(line.StartsWith("CREATE TRIGGER",StringComparison.OrdinalIgnoreCase)) {trg++; names.Add("TRIGGER "+line);} else if(line.StartsWith("CREATE EVENT",StringComparison.OrdinalIgnoreCase)){events++; names.Add("EVENT "+line);} }
        // Counts cover every match, but the name list is cut to its first 500 entries.
        return new(tables,views,procs,funcs,trg,events,names.Take(500).ToArray());
    }
    /// <summary>
    /// "CREATE TABLE `users` (" yields "`users` (". A line no longer than the prefix yields an
    /// empty string.
    /// </summary>
    private static string Extract(string line,string prefix)=>line.Length>prefix.Length?line[prefix.Length..].Trim().TrimEnd(';'):"";
}

public sealed class MySqlDumpPartVerifierService
{
    /// <summary>
    /// Each part path is resolved against the manifest's folder. A missing file is reported as
    /// absent and unmatched, with length 0 and an empty actual hash. Hex comparison ignores case
    /// because Convert.ToHexString returns uppercase.
    /// </summary>
    public async Task<IReadOnlyList<DumpPartVerification>> VerifyManifestAsync(string manifestFile, CancellationToken ct = default)
    {
        using var doc=JsonDocument.Parse(await File.ReadAllTextAsync(manifestFile,ct)); var baseDir=Path.GetDirectoryName(manifestFile)!; var list=new List<DumpPartVerification>();
        foreach(var p in doc.RootElement.GetProperty("parts").EnumerateArray()){ct.ThrowIfCancellationRequested();var name=p.GetProperty("file").GetString()??"";var expected=p.GetProperty("sha256").GetString()??"";var path=Path.Combine(baseDir,name);if(!File.Exists(path)){list.Add(new(name,false,false,0,expected,""));continue;}using var fs=File.OpenRead(path);using var sha=SHA256.Create();string actual=Convert.ToHexString(await sha.ComputeHashAsync(fs,ct));list.Add(new(name,true,string.Equals(expected,actual,StringComparison.OrdinalIgnoreCase),new FileInfo(path).Length,expected,actual));}
        return list;
    }
}
