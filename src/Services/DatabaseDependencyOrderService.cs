/*
 * Orders the selected tables so that each one comes after the selected tables it references
 * through foreign keys. It reads each table's metadata through the source provider, then emits the
 * tables layer by layer, breaking ties alphabetically.
 */
namespace TordeRa.Services;

using TordeRa.Core;
using TordeRa.Models;

public sealed class DatabaseDependencyOrderService
{
    private readonly DatabaseProviderFactory _factory;
    public DatabaseDependencyOrderService(DatabaseProviderFactory factory) => _factory = factory;

    public async Task<IReadOnlyList<string>> OrderAsync(DatabaseConnectionInfo source, IEnumerable<string> tables, CancellationToken ct = default)
    {
        // Names that differ only in case collapse into one entry, keeping the first spelling
        // given.
        HashSet<string> selected = new(tables, StringComparer.OrdinalIgnoreCase);
        Dictionary<string, HashSet<string>> deps = selected.ToDictionary(x => x, _ => new HashSet<string>(StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
        IDatabaseProvider p = _factory.Get(source.Kind);
        foreach (string t in selected)
        {
            ct.ThrowIfCancellationRequested();
            // If a table's metadata can't be read, it keeps no dependencies and is still placed in
            // the order.
            try
            {
                TableMetadata m = await p.GetTableMetadataAsync(source, t, ct);
                // Self-references and references to tables outside the selection are skipped, so
                // neither can block ordering.
                foreach (DatabaseForeignKeyInfo fk in m.ForeignKeys) if (selected.Contains(fk.ReferencedTable) && !fk.ReferencedTable.Equals(t, StringComparison.OrdinalIgnoreCase)) deps[t].Add(fk.ReferencedTable);
            }
            catch { }
        }
        var result = new List<string>();
        HashSet<string> remaining = new(selected, StringComparer.OrdinalIgnoreCase);
        while (remaining.Count > 0)
        {
            // A table is ready once none of its dependencies is still waiting. For example, if
            // Orders references Customers, the first pass yields Customers and the second yields
            // Orders.
            List<string> ready = remaining.Where(t => deps[t].All(d => !remaining.Contains(d))).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
            // With a cycle, no table is ready, so the rest are appended alphabetically and every
            // selected table still appears once.
            if (ready.Count == 0) { result.AddRange(remaining.OrderBy(x => x, StringComparer.OrdinalIgnoreCase)); break; }
            foreach (string t in ready) { result.Add(t); remaining.Remove(t); }
        }
        return result;
    }
}
