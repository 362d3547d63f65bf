/*
 * Filters table name lists and returns them sorted.
 */
namespace TordeRa.Services;
/// <summary>
/// Filter keeps every name when the search is blank and sorts case-insensitively. SelectByPrefix
/// treats a null prefix as empty and sorts with the default comparer.
/// </summary>
public static class MigrationTableSelectionService{public static IReadOnlyList<string> Filter(IEnumerable<string> tables,string search)=>tables.Where(x=>string.IsNullOrWhiteSpace(search)||x.Contains(search.Trim(),StringComparison.OrdinalIgnoreCase)).OrderBy(x=>x,StringComparer.OrdinalIgnoreCase).ToArray();public static IReadOnlyList<string> SelectByPrefix(IEnumerable<string> tables,string prefix)=>tables.Where(x=>x.StartsWith(prefix??"",StringComparison.OrdinalIgnoreCase)).OrderBy(x=>x).ToArray();}
