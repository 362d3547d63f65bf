/*
 * Holds one column's profile as an immutable record; the counts are ints, while min, max and
 * sample are strings.
 */
namespace TordeRa.Models;

public sealed record ColumnProfileInfo(
    string Column,
    string DataType,
    int Rows,
    int Nulls,
    int Distinct,
    string Min,
    string Max,
    double AverageTextLength,
    string Sample);
