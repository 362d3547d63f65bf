/*
 * Lists a connection's objects whose name or type contains the trimmed search term, ignoring case.
 * A null or empty term matches everything, and the results are sorted by type and then by name.
 */
using TordeRa.Core;
using TordeRa.Models;
namespace TordeRa.Services;
public static class DatabaseObjectFinderService
{
    public static async Task<List<ObjectSearchResult>> SearchAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, string term)
    {
        var objects = await provider.GetObjectsAsync(connection);
        term = (term ?? string.Empty).Trim();
        return objects.Where(x => term.Length == 0 || x.Name.Contains(term, StringComparison.OrdinalIgnoreCase) || x.Type.Contains(term, StringComparison.OrdinalIgnoreCase))
            .OrderBy(x => x.Type).ThenBy(x => x.Name).Select(x => new ObjectSearchResult { Type = x.Type, Name = x.Name, Detail = x.Type + ": " + x.Name }).ToList();
    }
}
