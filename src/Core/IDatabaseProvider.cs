/*
 * Defines the contract each database engine implements: testing a connection, listing objects,
 * reading table rows, running SQL, fetching table metadata and create scripts, and saving edited
 * rows. Every operation receives the connection details on each call rather than holding them, and
 * Kind is the key the factory registers a provider under.
 */
using System.Data;
using TordeRa.Models;

namespace TordeRa.Core;

public interface IDatabaseProvider
{
    DatabaseKind Kind { get; }
    string DisplayName { get; }
    Task TestConnectionAsync(DatabaseConnectionInfo connection, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<DatabaseObjectInfo>> GetObjectsAsync(DatabaseConnectionInfo connection, CancellationToken cancellationToken = default);
    /// <summary>
    /// Callers that omit limit and offset pass 500 and 0.
    /// </summary>
    Task<DataTable> GetTableDataAsync(DatabaseConnectionInfo connection, string tableName, int limit = 500, int offset = 0, CancellationToken cancellationToken = default);
    Task<QueryExecutionResult> ExecuteAsync(DatabaseConnectionInfo connection, string sql, CancellationToken cancellationToken = default);
    Task<DataTable> ExecuteQueryAsync(DatabaseConnectionInfo connection, string sql, CancellationToken cancellationToken = default);
    Task<TableMetadata> GetTableMetadataAsync(DatabaseConnectionInfo connection, string tableName, CancellationToken cancellationToken = default);
    Task<SaveChangesResult> ApplyChangesAsync(DatabaseConnectionInfo connection, string tableName, DataTable changes, TableMetadata metadata, CancellationToken cancellationToken = default);
    Task<string> GetCreateScriptAsync(DatabaseConnectionInfo connection, string objectName, string objectType, CancellationToken cancellationToken = default);
    string QuoteIdentifier(string identifier);
}
