/*
 * Suggests single-column indexes from column names alone. It collects every column already named
 * in any index, then emits CREATE INDEX SQL for each other non-key column that looks like an id or
 * a date/time.
 */
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public static class IndexAdvisorService
{
    public static IReadOnlyList<IndexAdvice> Analyze(IDatabaseProvider provider, string table, TableMetadata meta)
    {
        // A column that appears anywhere in any index counts as covered, even as a later column of
        // a composite index.
        var existing = new HashSet<string>(meta.Indexes.SelectMany(i => (i.Columns ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)), StringComparer.OrdinalIgnoreCase);
        var result = new List<IndexAdvice>();
        foreach (var c in meta.Columns)
        {
            // The Id suffix is checked first, so CustomerId counts as a relationship key and
            // OrderDate as a range column.
            string reason = c.Name.EndsWith("Id", StringComparison.OrdinalIgnoreCase) ? "Likely relationship/filter key" : c.Name.Contains("Date", StringComparison.OrdinalIgnoreCase) || c.Name.Contains("Time", StringComparison.OrdinalIgnoreCase) ? "Likely range/sort column" : string.Empty;
            if (reason.Length == 0 || c.IsPrimaryKey || existing.Contains(c.Name)) continue;
            // Spaces become underscores, so table "Order Lines" and column ProductId give
            // IX_Order_Lines_ProductId before the provider quotes it.
            var idx = ("IX_" + table + "_" + c.Name).Replace(" ", "_");
            result.Add(new IndexAdvice { Table = table, Column = c.Name, Reason = reason, SuggestedSql = $"CREATE INDEX {provider.QuoteIdentifier(idx)} ON {provider.QuoteIdentifier(table)} ({provider.QuoteIdentifier(c.Name)});" });
        }
        return result;
    }
}
