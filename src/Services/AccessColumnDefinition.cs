/*
 * Holds one column's settings as a record with value-based equality.
 */
namespace TordeRa.Services;

/// <summary>
/// Only Name and Type are required; otherwise the column is nullable, has no default and is not
/// autonumbered.
/// </summary>
public sealed record AccessColumnDefinition(
    string Name,
    string Type,
    bool Nullable = true,
    string? DefaultExpression = null,
    bool AutoNumber = false);
