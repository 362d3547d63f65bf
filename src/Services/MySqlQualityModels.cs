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
