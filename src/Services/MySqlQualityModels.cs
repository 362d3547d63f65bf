using System.Collections.Generic;

namespace TordeRa.Services;

/// <summary>
/// Record equality compares the Warnings and SuggestedCommands lists by reference, not by their
/// contents.
/// </summary>
public sealed record MySqlImportReadiness(
    bool Ready,
    long FileBytes,
    string? Sha256,
    IReadOnlyList<string> Warnings,
    IReadOnlyList<string> SuggestedCommands);

public sealed record MySqlDumpObjectInventory(
    long Tables,
    long Views,
    long Procedures,
    long Functions,
    long Triggers,
    long Events,
    IReadOnlyList<string> Names);

/// <summary>
/// HashMatches is stored as given, not computed from the two hash strings.
/// </summary>
public sealed record DumpPartVerification(
    string File,
    bool Exists,
    bool HashMatches,
    long Bytes,
    string ExpectedSha256,
    string ActualSha256);

public sealed record DumpCleanupPlan(int Files, long Bytes, IReadOnlyList<DumpRetentionCandidate> Candidates);

/// <summary>
/// Lines is the number of lines read; each finding names its 1-based line, its rule and the
/// trimmed line text.
/// </summary>
public sealed record SqlDumpDangerScanResult(long Lines, IReadOnlyList<SqlDumpDangerFinding> Findings);

public sealed record SqlDumpDangerFinding(long Line, string Rule, string Text);

/// <summary>
/// Each bag maps a charset or collation name to the number of lines naming it.
/// </summary>
public sealed record MySqlDumpCharsetScanResult(IReadOnlyDictionary<string, long> Charsets, IReadOnlyDictionary<string, long> Collations, long SetNamesLines);

public sealed record MySqlDumpCatalogItem(string File, long Bytes, DateTime Modified, string Sha256);

public sealed record MySqlCompatibilityIssue(string Severity, string ObjectName, string Message);

/// <summary>
/// Score runs from 0 to 100; each issue takes points off by its severity.
/// </summary>
public sealed record MySqlCompatibilityReport(string Table, int Score, IReadOnlyList<MySqlCompatibilityIssue> Issues);
