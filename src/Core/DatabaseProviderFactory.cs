/*
 * Maps each DatabaseKind to a single IDatabaseProvider, preloading five built-in providers at
 * construction; Get then resolves a kind to that shared instance.
 */
using TordeRa.Models;
using TordeRa.Providers;

namespace TordeRa.Core;

public sealed class DatabaseProviderFactory
{
    private readonly Dictionary<DatabaseKind, IDatabaseProvider> _providers = new();

    public DatabaseProviderFactory()
    {
        Register(new SqliteDatabaseProvider());
        Register(new AccessDatabaseProvider());
        Register(new SqlServerDatabaseProvider());
        Register(new MySqlDatabaseProvider());
        Register(new PostgreSqlDatabaseProvider());
    }

    /// <summary>
    /// Indexer assignment means a later provider with the same Kind replaces the earlier one
    /// instead of throwing.
    /// </summary>
    public void Register(IDatabaseProvider provider) => _providers[provider.Kind] = provider;

    public IDatabaseProvider Get(DatabaseKind kind)
    {
        if (!_providers.TryGetValue(kind, out var provider))
            throw new NotSupportedException($"Database kind '{kind}' is not supported.");
        return provider;
    }
}
