/*
 * Immutable record holding one column's row, null, empty-string and distinct-value counts.
 */
using System.Data.Common;

namespace TordeRa.Services;

public sealed record ColumnQuality(
    string Column,
    long Rows,
    long Nulls,
    long EmptyStrings,
    long DistinctValues);
