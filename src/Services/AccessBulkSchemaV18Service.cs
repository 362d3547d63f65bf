/*
 * Audits, exports and bulk-edits an Access database's schema one table at a time through an
 * IDatabaseProvider. Each operation takes its tables either from GetObjectsAsync, filtered to
 * types containing "table", or from the caller's list, and then reads each table's metadata. The
 * audit and the JSON export only read. The add-column path builds a plan and then executes it,
 * while the drop-column path only returns a script.
 */
using System.Text.Json;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Access/MDB bulk schema editing + audit/export. Operations are intentionally bounded to schema-safe actions.
/// For Access, execution is done per table. A full database-level MDB rewrite/migration to another engine
/// should use schema export + SQLite/MySQL/PostgreSQL migration for high-risk transitions.
/// </summary>
public sealed class AccessBulkSchemaV18Service
{
    private readonly IDatabaseProvider _provider;
    private readonly AccessSchemaEditService _edit;

    public AccessBulkSchemaV18Service(IDatabaseProvider provider)
    {
        // Non-Access providers are rejected here, so the methods below can build Access ALTER
        // TABLE syntax with the provider's quoting.
        if (provider.Kind != DatabaseKind.Access) throw new ArgumentException("Access provider required.");
        _provider = provider;
        _edit = new AccessSchemaEditService(provider);
    }

    /// <summary>
    /// Tables are visited in ascending name order. A metadata failure for one table becomes an
    /// Error/Metadata finding and the audit moves on to the next table.
    /// </summary>
    public async Task<List<MdbSchemaAuditItem>> AuditDatabaseAsync(DatabaseConnectionInfo c, CancellationToken ct = default)
    {
        var result = new List<MdbSchemaAuditItem>();
        var objects = await _provider.GetObjectsAsync(c, ct);
        foreach (var table in objects.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).OrderBy(x => x))
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var m = await _provider.GetTableMetadataAsync(c, table, ct);
                // These checks are independent, so a table with zero readable columns gets both
                // this Error and the missing-primary-key Warning.
                if (m.Columns.Count == 0) result.Add(new(table, "Error", "Schema", "No readable columns.", null));
                if (!m.Columns.Any(x => x.IsPrimaryKey)) result.Add(new(table, "Warning", "Primary Key", "Table has no readable primary key.", null));
                if (m.Columns.Count > 200) result.Add(new(table, "Warning", "Wide Table", $"Table has {m.Columns.Count} columns.", null));

                foreach (var col in m.Columns)
                {
                    var logical = DatabaseTypeMappingService.LogicalType(col.DataType);
                    // Primary key columns are excluded, and a whitespace-only default counts as
                    // having no default.
                    if (!col.IsNullable && string.IsNullOrWhiteSpace(col.DefaultValue) && !col.IsPrimaryKey)
                        result.Add(new(table, "Info", "NOT NULL", col.Name + " is NOT NULL without a default.", col.Name));
                    if (logical == "longtext")
                        result.Add(new(table, "Info", "Long Text", col.Name + " is long text/MEMO; verify MySQL/SQLite mapping.", col.Name));
                    if (logical == "blob")
                        result.Add(new(table, "Info", "BLOB", col.Name + " contains binary data; consider BLOB export/size guard.", col.Name));
                }

                // An index shape is its comma-split, trimmed column list rejoined and compared
                // case-insensitively. "A, B" and "a,B" fall into one group and raise a warning,
                // while "B,A" counts as a different shape.
                var duplicateIndexes = m.Indexes.GroupBy(x => string.Join(",", x.Columns.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)), StringComparer.OrdinalIgnoreCase)
                    .Where(g => g.Count() > 1);
                foreach (var g in duplicateIndexes) result.Add(new(table, "Warning", "Index", "Duplicate index shape: " + g.Key, null));
                foreach (var fk in m.ForeignKeys.Where(x => string.IsNullOrWhiteSpace(x.ReferencedTable) || string.IsNullOrWhiteSpace(x.ReferencedColumn)))
                    result.Add(new(table, "Warning", "Foreign Key", "Incomplete FK metadata: " + fk.Name, null));
            }
            catch (Exception ex)
            {
                result.Add(new(table, "Error", "Metadata", ex.Message, null));
            }
        }
        return result;
    }

    /// <summary>
    /// There is no per-table error handling here, unlike the audit, so one failing metadata read
    /// aborts the export before any file is written.
    /// </summary>
    public async Task ExportDatabaseSchemaJsonAsync(DatabaseConnectionInfo c, string path, CancellationToken ct = default)
    {
        var objects = await _provider.GetObjectsAsync(c, ct);
        var tables = new List<object>();
        foreach (var table in objects.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).OrderBy(x => x))
        {
            var m = await _provider.GetTableMetadataAsync(c, table, ct);
            tables.Add(new { name = table, columns = m.Columns, indexes = m.Indexes, foreignKeys = m.ForeignKeys });
        }
        // The document holds fixed version and source fields, the connection name, a local
        // timestamp with offset and the per-table metadata. WriteAllTextAsync replaces any file
        // already at path.
        var doc = new { version = "1.8", sourceProvider = "Access", databaseName = c.Name, createdAt = DateTimeOffset.Now, tables };
        await System.IO.File.WriteAllTextAsync(path, JsonSerializer.Serialize(doc, new JsonSerializerOptions { WriteIndented = true }), ct);
    }

    /// <summary>
    /// Builds one item per distinct table name, matched case-insensitively with the first spelling
    /// kept, and executes nothing. The final flag is false only when the column already exists and
    /// skipExisting is true.
    /// </summary>
    public async Task<List<MdbBulkColumnPlanItem>> BuildBulkAddPlanAsync(DatabaseConnectionInfo c, IEnumerable<string> tables, AccessColumnDefinition column, bool skipExisting = true, CancellationToken ct = default)
    {
        var plan = new List<MdbBulkColumnPlanItem>();
        foreach (var table in tables.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            ct.ThrowIfCancellationRequested();
            var m = await _provider.GetTableMetadataAsync(c, table, ct);
            var exists = m.Columns.Any(x => x.Name.Equals(column.Name, StringComparison.OrdinalIgnoreCase));
            // AutoNumber columns become COUNTER and ignore Type, Nullable and DefaultExpression.
            // All other columns use the SQL built by the edit service.
            var sql = column.AutoNumber
                ? $"ALTER TABLE {_provider.QuoteIdentifier(table)} ADD COLUMN {_provider.QuoteIdentifier(column.Name)} COUNTER;"
                : _edit.BuildAddColumnSql(table, column.Name, column.Type, column.Nullable, column.DefaultExpression);
            plan.Add(new MdbBulkColumnPlanItem(table, column.Name, sql, exists, !exists || !skipExisting));
        }
        return plan;
    }

    /// <summary>
    /// The optional backup is taken before any metadata is read. Each item then runs on its own.
    /// Example: with three tables, where one already has the column and one ALTER fails, the result
    /// is (1, 1, ["table: message"]).
    /// </summary>
    public async Task<(int applied, int skipped, List<string> errors)> ExecuteBulkAddAsync(DatabaseConnectionInfo c, IEnumerable<string> tables, AccessColumnDefinition column, bool backupFirst = true, bool skipExisting = true, CancellationToken ct = default)
    {
        if (backupFirst) AccessSafetyBackupService.CreateBackup(c);
        var plan = await BuildBulkAddPlanAsync(c, tables, column, skipExisting, ct);
        int ok = 0, skip = 0;
        var errors = new List<string>();
        foreach (var item in plan)
        {
            ct.ThrowIfCancellationRequested();
            // When skipExisting is false, the ADD for an existing column is still attempted, and
            // any provider error from it lands in errors.
            if (item.Exists && skipExisting) { skip++; continue; }
            try { await _provider.ExecuteAsync(c, item.Sql, ct); ok++; }
            catch (Exception ex) { errors.Add(item.Table + ": " + ex.Message); }
        }
        return (ok, skip, errors);
    }

    /// <summary>
    /// Only the column name is validated here; table names are just quoted.
    /// </summary>
    public async Task<string> BuildDropColumnPlanAsync(DatabaseConnectionInfo c, IEnumerable<string> tables, string column, CancellationToken ct = default)
    {
        AccessSchemaEditService.ValidateIdentifier(column, "column");
        var lines = new List<string> { "-- MDB bulk DROP COLUMN preview. Review dependencies before execution." };
        foreach (var table in tables.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var m = await _provider.GetTableMetadataAsync(c, table, ct);
            // Tables without the column are left out with no note, so the result can be only the
            // header line.
            if (m.Columns.Any(x => x.Name.Equals(column, StringComparison.OrdinalIgnoreCase)))
                lines.Add($"ALTER TABLE {_provider.QuoteIdentifier(table)} DROP COLUMN {_provider.QuoteIdentifier(column)};");
        }
        return string.Join(Environment.NewLine, lines);
    }
}
