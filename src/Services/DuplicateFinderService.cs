/*
 * Groups table rows by the joined values of chosen columns and returns each group with more than
 * one row, largest first, with a sample from its first row.
 */
using TordeRa.Models;
using System.Data;

namespace TordeRa.Services;

public static class DuplicateFinderService
{
    public static IReadOnlyList<DuplicateGroupInfo> Find(DataTable table, IReadOnlyList<string> columns, bool ignoreNulls = true)
    {
        // Each listed name must be a column of the table, since indexing a DataRow by an unknown
        // name throws.
        if (columns.Count == 0) return Array.Empty<DuplicateGroupInfo>();
        // With ignoreNulls, a row is skipped only when every key column is null. Keys compare
        // ignoring case, so rows (Ann, Lee) and (ANN, lee) share the key "Ann | Lee".
        return table.Rows.Cast<DataRow>()
            .Where(r => !ignoreNulls || columns.Any(c => r[c] is not DBNull))
            .GroupBy(r => string.Join(" | ", columns.Select(c => r[c] is DBNull ? "<NULL>" : Convert.ToString(r[c]) ?? "")), StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .OrderByDescending(g => g.Count())
            .Select(g => new DuplicateGroupInfo { Key = g.Key, Count = g.Count(), Sample = string.Join("; ", columns.Select(c => $"{c}={g.First()[c]}")) })
            .ToList();
    }
}
