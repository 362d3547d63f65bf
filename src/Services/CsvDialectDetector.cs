/*
 * Guesses a CSV line's delimiter and whether the line looks like a header row.
 */
namespace TordeRa.Services;

/// <summary>
/// Ties keep the candidate order, so a line holding none of the candidates gives ','.
/// </summary>
public static class CsvDialectDetector{public static char DetectDelimiter(string line){var candidates=new[]{',',';','\t','|'};return candidates.OrderByDescending(c=>line.Count(x=>x==c)).First();}public static bool LooksLikeHeader(string line,char delimiter){var parts=line.Split(delimiter);return parts.All(x=>x.Trim().Length>0)&&parts.Distinct(StringComparer.OrdinalIgnoreCase).Count()==parts.Length;}}
