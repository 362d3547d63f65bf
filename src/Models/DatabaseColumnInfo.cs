/*
 * An immutable column description; DefaultValue is optional and null when omitted.
 */
namespace TordeRa.Models;

public sealed record DatabaseColumnInfo(
    string Name,
    string DataType,
    bool IsNullable,
    bool IsPrimaryKey,
    int Ordinal,
    string? DefaultValue = null);
