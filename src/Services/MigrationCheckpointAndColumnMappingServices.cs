/*
 * Saves and reloads migration checkpoints as indented JSON, compares a checkpoint's table lists
 * with the tables present now to decide what to resume, and compares column names between matching
 * source and target tables. The compatibility report runs that column audit for each requested
 * table and writes the results as one HTML page. Every set comparison ignores case, and each name
 * list is sorted before it is returned. A checkpoint written by SaveAsync is what LoadAsync reads
 * back and Analyze takes as input.
 */
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public sealed class MigrationCheckpointService
{
    public async Task<string> SaveAsync(IEnumerable<string> completed, IEnumerable<string> pending, string? notes, string file, CancellationToken ct = default)
    {
        // Names differing only in case are merged, keeping the first spelling seen; the two lists
        // are not checked against each other, so a table can appear in both.
        var cp = new MigrationCheckpoint(DateTimeOffset.UtcNow, completed.Distinct(StringComparer.OrdinalIgnoreCase).ToArray(), pending.Distinct(StringComparer.OrdinalIgnoreCase).ToArray(), notes);
        // Any existing file at this path is overwritten.
        await File.WriteAllTextAsync(file, JsonSerializer.Serialize(cp, new JsonSerializerOptions { WriteIndented = true }), ct);
        return file;
    }
    /// <summary>
    /// A file holding the JSON literal null deserializes to null and raises InvalidDataException;
    /// malformed JSON fails inside the serializer instead.
    /// </summary>
    public async Task<MigrationCheckpoint> LoadAsync(string file, CancellationToken ct = default) => JsonSerializer.Deserialize<MigrationCheckpoint>(await File.ReadAllTextAsync(file, ct)) ?? throw new InvalidDataException("Invalid migration checkpoint.");
}

public sealed class MigrationCheckpointResumeService
{
    /// <summary>
    /// Example: completed {A}, pending {B, C}, current {A, B, D} gives resume [B], missing [C] with
    /// its own warning, and added [D] reported through one count warning; completed tables that
    /// have since disappeared are not reported.
    /// </summary>
    public MigrationResumeAnalysis Analyze(MigrationCheckpoint checkpoint, IEnumerable<string> currentTables)
    {
        var current = currentTables.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var completed = checkpoint.CompletedTables.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var pending = checkpoint.PendingTables.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var missing = pending.Where(x => !current.Contains(x)).OrderBy(x => x).ToArray();
        var resume = pending.Where(current.Contains).OrderBy(x => x).ToArray();
        var added = current.Where(x => !completed.Contains(x) && !pending.Contains(x)).OrderBy(x => x).ToArray();
        var warnings = new List<string>();
        warnings.AddRange(missing.Select(x => "Checkpoint table is no longer available: " + x));
        if (added.Length > 0) warnings.Add($"{added.Length} current table(s) were not present in the checkpoint.");
        return new MigrationResumeAnalysis(completed.Count, pending.Count, missing.Length, added.Length, resume, warnings);
    }
}

public sealed class MigrationColumnMappingAuditService
{
    /// <summary>
    /// The same table name is looked up on both sides, and an error from either metadata call
    /// reaches the caller unchanged.
    /// </summary>
    public async Task<ColumnMappingAudit> AuditAsync(DatabaseProviderFactory factory, DatabaseConnectionInfo source, DatabaseConnectionInfo target, string table, CancellationToken ct = default)
    {
        var sm = await factory.Get(source.Kind).GetTableMetadataAsync(source, table, ct);
        var tm = await factory.Get(target.Kind).GetTableMetadataAsync(target, table, ct);
        var s = sm.Columns.Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var t = tm.Columns.Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var missing = s.Where(x => !t.Contains(x)).OrderBy(x => x).ToArray();
        var extra = t.Where(x => !s.Contains(x)).OrderBy(x => x).ToArray();
        var warnings = new List<string>();
        warnings.AddRange(missing.Select(x => "Missing in target: " + x));
        warnings.AddRange(extra.Select(x => "Extra in target: " + x));
        // Example: source {Id, Name} and target {id, Email} give one exact match (Id), one missing
        // (Name) and one extra (Email).
        return new ColumnMappingAudit(table, s.Count, t.Count, s.Count(t.Contains), missing.Length, extra.Length, warnings);
    }
}

public sealed class MigrationCompatibilityReportService
{
    public async Task<string> BuildHtmlAsync(DatabaseProviderFactory factory, DatabaseConnectionInfo source, DatabaseConnectionInfo target, IReadOnlyList<string> tables, string file, CancellationToken ct = default)
    {
        var audit = new MigrationColumnMappingAuditService();
        var rows = new StringBuilder();
        foreach (var table in tables)
        {
            // Cancellation is checked once before each table is audited.
            ct.ThrowIfCancellationRequested();
            // A table whose audit throws becomes a single row whose message cell spans the five
            // count columns, so the remaining tables are still reported.
            try
            {
                var r = await audit.AuditAsync(factory, source, target, table, ct);
                rows.Append("<tr><td>").Append(H(table)).Append("</td><td>").Append(r.SourceColumns).Append("</td><td>").Append(r.TargetColumns).Append("</td><td>").Append(r.ExactMatches).Append("</td><td>").Append(r.MissingInTarget).Append("</td><td>").Append(r.ExtraInTarget).Append("</td></tr>");
            }
            catch (Exception ex) { rows.Append("<tr><td>").Append(H(table)).Append("</td><td colspan=\"5\">").Append(H(ex.Message)).Append("</td></tr>"); }
        }
        // Every table name, connection name, kind and error message passes through H before it is
        // inserted into the markup.
        var html = new StringBuilder().Append("<!doctype html><html><head><meta charset=\"utf-8\"><title>Migration Compatibility</title><style>body{font-family:Segoe UI;max-width:1100px;margin:30px auto}table{border-collapse:collapse;width:100%}td,th{border:1px solid #bbb;padding:8px}</style></head><body><h1>Migration Compatibility Report</h1><p>").Append(H(source.Kind.ToString())).Append(" / ").Append(H(source.Name)).Append(" -&gt; ").Append(H(target.Kind.ToString())).Append(" / ").Append(H(target.Name)).Append("</p><table><tr><th>Table</th><th>Source cols</th><th>Target cols</th><th>Matches</th><th>Missing</th><th>Extra</th></tr>").Append(rows).Append("</table></body></html>").ToString();
        // Written as UTF-8 without a byte order mark, matching the charset declared in the page
        // head.
        await File.WriteAllTextAsync(file, html, new UTF8Encoding(false), ct);
        return file;
    }
    /// <summary>
    /// Null becomes an empty string, so missing names produce empty cells rather than an exception.
    /// </summary>
    internal static string H(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);
}
