/*
 * Immutable records holding a schema action's details, a left-versus-right row comparison summary,
 * and the insert, update and delete counts from saving changes.
 */
using TordeRa.Models;
using System.Data.Common;

namespace TordeRa.Models;

public sealed record MdbV21SchemaAction(string Table, string Operation, string Sql, string Risk, string Notes);
public sealed record ResultCompareSummary(int LeftRows, int RightRows, int OnlyLeft, int OnlyRight, int Matching, string KeyDescription);
public sealed record SaveChangesResult(int Inserted, int Updated, int Deleted)
{
    /// <summary>
    /// Recomputed on each read, so 2 inserted, 3 updated and 1 deleted give 6.
    /// </summary>
    public int Total => Inserted + Updated + Deleted;
    public override string ToString() => $"Inserted: {Inserted}, Updated: {Updated}, Deleted: {Deleted}";
}
