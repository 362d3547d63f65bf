using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public static class QueryProfilerService
{
    /// <summary>
    /// Runs the SQL once and times it. Rows counts the returned rows, or the affected rows when the
    /// statement returns none. A single SELECT on SQLite, MySQL or PostgreSQL is then explained
    /// (SqlTextService.BuildExplain) for the plan. The profile is added to the query-plan history.
    /// </summary>
    public static async Task<QueryProfile> RunAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, string sql)
    {
        var watch = Stopwatch.StartNew();
        var result = await provider.ExecuteAsync(connection, sql);
        watch.Stop();
        var rows = result.Table.Columns.Count > 0 ? result.Table.Rows.Count : result.AffectedRows;
        var plan = string.Empty;
        var statements = SqlBatchService.SplitStatements(sql);
        if (connection.Kind is DatabaseKind.SQLite or DatabaseKind.MySql or DatabaseKind.PostgreSql && statements.Count == 1 && Regex.IsMatch(statements[0], @"^\s*SELECT\b", RegexOptions.IgnoreCase))
        {
            var explain = await provider.ExecuteQueryAsync(connection, SqlTextService.BuildExplain(connection.Kind, statements[0]));
            plan = string.Join(Environment.NewLine, explain.Rows.Cast<DataRow>().Select(r => string.Join(" | ", r.ItemArray.Select(v => Convert.ToString(v)))));
        }
        var profile = new QueryProfile(DateTime.UtcNow, connection.Name, connection.Kind, watch.ElapsedMilliseconds, rows, result.Table.Columns.Count, plan, sql);
        new QueryPlanHistoryService().Add(profile);
        return profile;
    }
}
