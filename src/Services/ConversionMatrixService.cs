/*
 * Enumerates every ordered pair of distinct DatabaseKind values as a conversion route and renders
 * those routes as a Markdown table.
 */
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>変換マトリクスをコード化した値集合。</summary>
public static class ConversionMatrixService
{
    /// <summary>
    /// With n kinds this yields n×(n−1) routes, e.g. 3 kinds give 6; all are direct-copy, and only
    /// MySQL targets get the dump flag.
    /// </summary>
    public static IReadOnlyList<ConversionRoute> AllRoutes() =>
        Enum.GetValues<DatabaseKind>().SelectMany(source => Enum.GetValues<DatabaseKind>()
            .Where(target => source != target)
            .Select(target => new ConversionRoute(
                source,
                target,
                DirectCopy: true,
                MySqlSqlDump: target == DatabaseKind.MySql,
                target == DatabaseKind.MySql ? "Direct conversion supported; MySQL-compatible .sql dump is also available." : "Direct provider-to-provider conversion through DatabaseConversionService."))).ToArray();

    public static string BuildMarkdown()
    {
        var rows = new List<string> { "| Source | Target | Direct | MySQL .sql |", "|---|---|---:|---:|" };
        // A route without the dump prints "-" rather than "No".
        rows.AddRange(AllRoutes().Select(r => $"| {r.Source} | {r.Target} | {(r.DirectCopy ? "Yes" : "No")} | {(r.MySqlSqlDump ? "Yes" : "-")} |"));
        return string.Join(Environment.NewLine, rows);
    }
}
