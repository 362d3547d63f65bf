/*
 * Edits the schema and data of an Access database by composing SQL text and passing each statement
 * to the injected provider's ExecuteAsync, one statement per call. Public operations run table and
 * column names through ValidateIdentifier and quote them with the provider's QuoteIdentifier. Type
 * names go through NormalizeType and defaults through NormalizeDefault, and free-form expressions
 * get a character check before they are inserted as text. Multi-step operations, such as renaming
 * a column or cloning a table with its keys, chain the single-statement methods in a fixed order.
 * Each step is its own ExecuteAsync call, so a failure partway leaves the earlier statements
 * already sent. The Build* methods return SQL text for previews without executing anything.
 */
using System.Runtime.CompilerServices;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public sealed class AccessSchemaEditService
{
    /// <summary>
    /// Every statement and every identifier quote goes through this provider; the constructor
    /// ensures its Kind is Access.
    /// </summary>
    private readonly IDatabaseProvider _provider;

    /// <summary>
    /// All 16 presets are trimmed, upper-case and start with a word NormalizeType allows, so each
    /// passes through it unchanged.
    /// </summary>
    public static IReadOnlyList<string> TypePresets { get; } = new[] { "TEXT(50)", "TEXT(100)", "TEXT(255)", "MEMO", "BYTE", "SHORT", "LONG", "COUNTER", "SINGLE", "DOUBLE", "DECIMAL(18,4)", "CURRENCY", "DATETIME", "YESNO", "LONGBINARY", "GUID" };

    public AccessSchemaEditService(IDatabaseProvider provider)
    {
        // Rejecting other kinds here means no method below needs to check the dialect again.
        if (provider.Kind != DatabaseKind.Access) throw new ArgumentException("Access provider required.");
        _provider = provider;
    }

    /// <summary>
    /// Same as the overload below with no default expression.
    /// </summary>
    public async Task AddColumnAsync(DatabaseConnectionInfo c, string table, string column, string accessType, bool nullable, CancellationToken ct = default)
        => await AddColumnAsync(c, table, column, accessType, nullable, null, ct);

    public async Task AddColumnAsync(DatabaseConnectionInfo c, string table, string column, string accessType, bool nullable, string? defaultExpression, CancellationToken ct = default)
    {
        ValidateIdentifier(table, nameof(table));
        ValidateIdentifier(column, nameof(column));
        // BuildAddColumnSql repeats the identifier checks and also normalizes the type and the
        // default, so an invalid type throws before anything is executed.
        var sql = BuildAddColumnSql(table, column, accessType, nullable, defaultExpression);
        await _provider.ExecuteAsync(c, sql, ct);
    }
    /// <summary>
    /// COUNTER is Access's autonumber type, so no nullability or default is added here, unlike the
    /// general AddColumnAsync path.
    /// </summary>
    public async Task AddAutoNumberColumnAsync(DatabaseConnectionInfo c, string table, string column, CancellationToken ct = default)
    { ValidateIdentifier(table, nameof(table)); ValidateIdentifier(column, nameof(column)); await _provider.ExecuteAsync(c, $"ALTER TABLE {_provider.QuoteIdentifier(table)} ADD COLUMN {_provider.QuoteIdentifier(column)} COUNTER;", ct); }

    public async Task AlterColumnAsync(DatabaseConnectionInfo c, string table, string column, string accessType, CancellationToken ct = default)
    {
        ValidateIdentifier(table, nameof(table)); ValidateIdentifier(column, nameof(column));
        // Only the type is emitted, so no NOT NULL clause is written; AlterColumnAdvancedAsync is
        // the variant that adds NOT NULL when nullable is false.
        await _provider.ExecuteAsync(c, $"ALTER TABLE {_provider.QuoteIdentifier(table)} ALTER COLUMN {_provider.QuoteIdentifier(column)} {NormalizeType(accessType)};", ct);
    }

    public async Task DropColumnAsync(DatabaseConnectionInfo c, string table, string column, CancellationToken ct = default)
    { ValidateIdentifier(table, nameof(table)); ValidateIdentifier(column, nameof(column)); await _provider.ExecuteAsync(c, $"ALTER TABLE {_provider.QuoteIdentifier(table)} DROP COLUMN {_provider.QuoteIdentifier(column)};", ct); }

    public async Task CreateIndexAsync(DatabaseConnectionInfo c, string table, string indexName, string columns, bool unique, CancellationToken ct = default)
    {
        ValidateIdentifier(table, nameof(table)); ValidateIdentifier(indexName, nameof(indexName));
        // ParseColumns splits the comma list and validates each name before it is quoted, so " Id
        // , Code" becomes the two quoted columns Id and Code.
        var cols = ParseColumns(columns).Select(_provider.QuoteIdentifier);
        // With unique set the statement reads CREATE UNIQUE INDEX; otherwise the prefix is empty
        // and it reads CREATE INDEX.
        await _provider.ExecuteAsync(c, $"CREATE {(unique ? "UNIQUE " : string.Empty)}INDEX {_provider.QuoteIdentifier(indexName)} ON {_provider.QuoteIdentifier(table)} ({string.Join(", ", cols)});", ct);
    }

    public async Task DropIndexAsync(DatabaseConnectionInfo c, string table, string indexName, CancellationToken ct = default)
    { ValidateIdentifier(table, nameof(table)); ValidateIdentifier(indexName, nameof(indexName)); await _provider.ExecuteAsync(c, $"DROP INDEX {_provider.QuoteIdentifier(indexName)} ON {_provider.QuoteIdentifier(table)};", ct); }

    public async Task AddPrimaryKeyAsync(DatabaseConnectionInfo c, string table, string constraintName, string columns, CancellationToken ct = default)
    {
        ValidateIdentifier(table, nameof(table)); ValidateIdentifier(constraintName, nameof(constraintName));
        // Key columns keep the order given in the list, which becomes the order of the composite
        // key.
        var cols = ParseColumns(columns).Select(_provider.QuoteIdentifier);
        await _provider.ExecuteAsync(c, $"ALTER TABLE {_provider.QuoteIdentifier(table)} ADD CONSTRAINT {_provider.QuoteIdentifier(constraintName)} PRIMARY KEY ({string.Join(", ", cols)});", ct);
    }

    public async Task AddForeignKeyAsync(DatabaseConnectionInfo c, string table, string constraintName, string column, string referencedTable, string referencedColumn, CancellationToken ct = default)
    {
        ValidateIdentifier(table, nameof(table)); ValidateIdentifier(constraintName, nameof(constraintName)); ValidateIdentifier(column, nameof(column)); ValidateIdentifier(referencedTable, nameof(referencedTable)); ValidateIdentifier(referencedColumn, nameof(referencedColumn));
        // Links exactly one local column to one referenced column; AddCompositeForeignKeyAsync
        // handles multi-column keys.
        var sql = $"ALTER TABLE {_provider.QuoteIdentifier(table)} ADD CONSTRAINT {_provider.QuoteIdentifier(constraintName)} FOREIGN KEY ({_provider.QuoteIdentifier(column)}) REFERENCES {_provider.QuoteIdentifier(referencedTable)} ({_provider.QuoteIdentifier(referencedColumn)});";
        await _provider.ExecuteAsync(c, sql, ct);
    }

    public async Task CreateTableAsync(DatabaseConnectionInfo c, string table, string columnDefinitions, CancellationToken ct = default)
    { ValidateIdentifier(table, nameof(table)); if (string.IsNullOrWhiteSpace(columnDefinitions)) throw new ArgumentException("Column definitions are required."); if (columnDefinitions.Contains(';') || columnDefinitions.Contains("--") || columnDefinitions.Contains("/*")) throw new ArgumentException("Unsafe column definition text."); await _provider.ExecuteAsync(c, $"CREATE TABLE {_provider.QuoteIdentifier(table)} ({columnDefinitions});", ct); }

    /// <summary>
    /// With copyData false the WHERE 1=0 filter matches no rows, so SELECT INTO creates the
    /// destination with the source's columns but no data. Keys and indexes are recreated separately
    /// in CloneTablePreservingSchemaAsync.
    /// </summary>
    public async Task CloneTableAsync(DatabaseConnectionInfo c, string sourceTable, string destinationTable, bool copyData, CancellationToken ct = default)
    { ValidateIdentifier(sourceTable, nameof(sourceTable)); ValidateIdentifier(destinationTable, nameof(destinationTable)); var suffix = copyData ? string.Empty : " WHERE 1=0"; await _provider.ExecuteAsync(c, $"SELECT * INTO {_provider.QuoteIdentifier(destinationTable)} FROM {_provider.QuoteIdentifier(sourceTable)}{suffix};", ct); }

    /// <summary>
    /// DELETE removes every row but keeps the table, its columns and indexes; DropTableAsync
    /// removes the table itself.
    /// </summary>
    public async Task EmptyTableAsync(DatabaseConnectionInfo c, string table, CancellationToken ct = default)
    { ValidateIdentifier(table, nameof(table)); await _provider.ExecuteAsync(c, "DELETE FROM " + _provider.QuoteIdentifier(table) + ";", ct); }

    public async Task DropTableAsync(DatabaseConnectionInfo c, string table, CancellationToken ct = default)
    { ValidateIdentifier(table, nameof(table)); await _provider.ExecuteAsync(c, "DROP TABLE " + _provider.QuoteIdentifier(table) + ";", ct); }

    public async Task RenameColumnByCopyAsync(DatabaseConnectionInfo c, string table, string oldColumn, string newColumn, string accessType, bool nullable, CancellationToken ct = default)
    {
        ValidateIdentifier(table, nameof(table)); ValidateIdentifier(oldColumn, nameof(oldColumn)); ValidateIdentifier(newColumn, nameof(newColumn));
        // The new column is added and filled before the old one is dropped, so if the copy fails
        // the original data is still in place.
        await AddColumnAsync(c, table, newColumn, accessType, nullable, null, ct);
        await _provider.ExecuteAsync(c, $"UPDATE {_provider.QuoteIdentifier(table)} SET {_provider.QuoteIdentifier(newColumn)} = {_provider.QuoteIdentifier(oldColumn)};", ct);
        // The new column takes the caller's type, so values in oldColumn that don't convert make
        // the UPDATE fail and leave both columns present.
        await DropColumnAsync(c, table, oldColumn, ct);
    }

    public async Task BulkAddColumnsAsync(DatabaseConnectionInfo c, string table, IEnumerable<AccessColumnDefinition> columns, CancellationToken ct = default)
    {
        // An empty sequence sends no statements. Each column is a separate ALTER TABLE, so a
        // failure stops the loop with the earlier columns already added.
        foreach (var col in columns)
        {
            // Cancellation is checked between columns, so a cancelled run stops before the next
            // statement rather than partway through one.
            ct.ThrowIfCancellationRequested();
            if (col.AutoNumber) await AddAutoNumberColumnAsync(c, table, col.Name, ct);
            else await AddColumnAsync(c, table, col.Name, col.Type, col.Nullable, col.DefaultExpression, ct);
        }
    }

    public string BuildAlterColumnSql(string table, string column, string accessType, bool nullable)
    {
        ValidateIdentifier(table, nameof(table)); ValidateIdentifier(column, nameof(column));
        // For example ("Orders", "Qty", "long", false) yields ALTER TABLE with quoted Orders,
        // ALTER COLUMN with quoted Qty, then LONG NOT NULL.
        return $"ALTER TABLE {_provider.QuoteIdentifier(table)} ALTER COLUMN {_provider.QuoteIdentifier(column)} {NormalizeType(accessType)}{(nullable ? string.Empty : " NOT NULL")};";
    }

    /// <summary>
    /// Executes exactly the text BuildAlterColumnSql returns, so the preview and the executed
    /// statement can't differ.
    /// </summary>
    public async Task AlterColumnAdvancedAsync(DatabaseConnectionInfo c, string table, string column, string accessType, bool nullable, CancellationToken ct = default)
        => await _provider.ExecuteAsync(c, BuildAlterColumnSql(table, column, accessType, nullable), ct);

    public async Task CopyColumnDataAsync(DatabaseConnectionInfo c, string table, string sourceColumn, string targetColumn, bool onlyWhenTargetNull, CancellationToken ct = default)
    {
        ValidateIdentifier(table, nameof(table)); ValidateIdentifier(sourceColumn, nameof(sourceColumn)); ValidateIdentifier(targetColumn, nameof(targetColumn));
        // With onlyWhenTargetNull set, rows that already have a target value keep it; otherwise
        // every row's target is overwritten.
        var where = onlyWhenTargetNull ? " WHERE " + _provider.QuoteIdentifier(targetColumn) + " IS NULL" : string.Empty;
        await _provider.ExecuteAsync(c, $"UPDATE {_provider.QuoteIdentifier(table)} SET {_provider.QuoteIdentifier(targetColumn)} = {_provider.QuoteIdentifier(sourceColumn)}{where};", ct);
    }

    public async Task FillNullsAsync(DatabaseConnectionInfo c, string table, string column, string expression, CancellationToken ct = default)
    {
        ValidateIdentifier(table, nameof(table)); ValidateIdentifier(column, nameof(column));
        if (string.IsNullOrWhiteSpace(expression) || expression.Contains(';') || expression.Contains("--") || expression.Contains("/*")) throw new ArgumentException("Unsafe fill expression.");
        // Only rows whose column IS NULL are updated, so a fill of 0 leaves existing values alone.
        await _provider.ExecuteAsync(c, $"UPDATE {_provider.QuoteIdentifier(table)} SET {_provider.QuoteIdentifier(column)} = {expression} WHERE {_provider.QuoteIdentifier(column)} IS NULL;", ct);
    }

    public async Task DropConstraintAsync(DatabaseConnectionInfo c, string table, string constraintName, CancellationToken ct = default)
    { ValidateIdentifier(table, nameof(table)); ValidateIdentifier(constraintName, nameof(constraintName)); await _provider.ExecuteAsync(c, $"ALTER TABLE {_provider.QuoteIdentifier(table)} DROP CONSTRAINT {_provider.QuoteIdentifier(constraintName)};", ct); }

    public async Task AddCompositeForeignKeyAsync(DatabaseConnectionInfo c, string table, string constraintName, string localColumns, string referencedTable, string referencedColumns, CancellationToken ct = default)
    {
        // Local and referenced column names are validated inside ParseColumns, so only the table
        // and constraint names are checked here.
        ValidateIdentifier(table, nameof(table)); ValidateIdentifier(constraintName, nameof(constraintName)); ValidateIdentifier(referencedTable, nameof(referencedTable));
        var locals = ParseColumns(localColumns).Select(_provider.QuoteIdentifier).ToArray();
        var refs = ParseColumns(referencedColumns).Select(_provider.QuoteIdentifier).ToArray();
        // Columns pair by position: locals "A,B" with refs "X,Y" map A to X and B to Y. A count
        // mismatch throws before any SQL runs.
        if (locals.Length != refs.Length) throw new ArgumentException("Local and referenced column counts must match.");
        var sql = $"ALTER TABLE {_provider.QuoteIdentifier(table)} ADD CONSTRAINT {_provider.QuoteIdentifier(constraintName)} FOREIGN KEY ({string.Join(", ", locals)}) REFERENCES {_provider.QuoteIdentifier(referencedTable)} ({string.Join(", ", refs)});";
        await _provider.ExecuteAsync(c, sql, ct);
    }

    public async Task CloneTablePreservingSchemaAsync(DatabaseConnectionInfo c, string sourceTable, string destinationTable, bool copyData, CancellationToken ct = default)
    {
        ValidateIdentifier(sourceTable, nameof(sourceTable)); ValidateIdentifier(destinationTable, nameof(destinationTable));
        // The source metadata is read before the clone, so a failed read throws before the
        // destination table is created.
        var metadata = await _provider.GetTableMetadataAsync(c, sourceTable, ct);
        await CloneTableAsync(c, sourceTable, destinationTable, copyData, ct);
        // Key columns are sorted by Ordinal and joined with commas for AddPrimaryKeyAsync, so
        // OrderId (1) and LineNo (2) give "OrderId,LineNo".
        var pk = metadata.Columns.Where(x => x.IsPrimaryKey).OrderBy(x => x.Ordinal).Select(x => x.Name).ToArray();
        var errors = new List<string>();
        // The key is named "PK_" plus the destination table, so cloning Orders into Orders2 gives
        // PK_Orders2. A failure here is noted and the clone goes on without the key.
        if (pk.Length > 0) { try { await AddPrimaryKeyAsync(c, destinationTable, "PK_" + destinationTable, string.Join(",", pk), ct); } catch (Exception ex) when (ex is not OperationCanceledException) { errors.Add("primary key: " + ex.Message); } }
        // Unnamed indexes are skipped. Each failed index or foreign key is noted on its own, so the
        // rest are still attempted, and the notes are thrown together at the end. Foreign key names
        // are database-wide in Access, so each gets the destination table appended.
        foreach (var ix in metadata.Indexes.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
        {
            // The index keeps its source name, passed through SafeConstraintName, and the same
            // column list and uniqueness flag.
            try { await CreateIndexAsync(c, destinationTable, SafeConstraintName(ix.Name, destinationTable), ix.Columns, ix.IsUnique, ct); } catch (Exception ex) when (ex is not OperationCanceledException) { errors.Add("index " + ix.Name + ": " + ex.Message); }
        }
        // Each entry has one column and one referenced column, so each one becomes a single-column
        // foreign key on the destination.
        foreach (var fk in metadata.ForeignKeys)
        {
            // For example FK "FK Cust" cloned into Orders2 becomes "FK_Cust_Orders2", with the
            // space replaced by an underscore.
            try { await AddForeignKeyAsync(c, destinationTable, SafeConstraintName(fk.Name + "_" + destinationTable, destinationTable), fk.Column, fk.ReferencedTable, fk.ReferencedColumn, ct); } catch (Exception ex) when (ex is not OperationCanceledException) { errors.Add("foreign key " + fk.Name + ": " + ex.Message); }
        }
        // The destination table already exists when this throws. Cancellation is not caught above,
        // so it aborts the remaining steps without this summary.
        if (errors.Count > 0) throw new InvalidOperationException($"Table {destinationTable} was created, but these were not recreated: {string.Join("; ", errors)}");
    }

    public async Task RenameTableByCloneAsync(DatabaseConnectionInfo c, string oldTable, string newTable, bool dropOld, CancellationToken ct = default)
    {
        // The clone always copies the data. The old table is dropped only after the clone returns
        // with every key, index and foreign key recreated, and only when dropOld is set.
        await CloneTablePreservingSchemaAsync(c, oldTable, newTable, true, ct);
        if (dropOld) await DropTableAsync(c, oldTable, ct);
    }

    public string BuildColumnMigrationPlan(string table, string column, string accessType, bool nullable, string? defaultExpression, string? fillNullExpression)
    {
        // Returns text only; the first line is a SQL comment header followed by the same ALTER
        // that AlterColumnAdvancedAsync would run.
        var list = new List<string> { "-- Access column migration preview", BuildAlterColumnSql(table, column, accessType, nullable) };
        // The default is written only as a comment line, not as executable SQL.
        if (!string.IsNullOrWhiteSpace(defaultExpression)) list.Add("-- Desired default for future rows: " + defaultExpression + " (provider/version dependent for existing column)");
        // The fill UPDATE comes after the ALTER in the plan, so it runs against the column's new
        // type.
        if (!string.IsNullOrWhiteSpace(fillNullExpression)) list.Add($"UPDATE {_provider.QuoteIdentifier(table)} SET {_provider.QuoteIdentifier(column)} = {fillNullExpression} WHERE {_provider.QuoteIdentifier(column)} IS NULL;");
        return string.Join(Environment.NewLine, list);
    }

    /// <summary>
    /// Maps every character that is not a letter, digit or underscore to '_', and falls back to
    /// "IX_" plus the table name when the source is blank. For example "IX Order-Date" becomes
    /// "IX_Order_Date".
    /// </summary>
    private static string SafeConstraintName(string? source, string table)
    {
        var baseName = string.IsNullOrWhiteSpace(source) ? "IX_" + table : source;
        return new string(baseName.Select(ch => char.IsLetterOrDigit(ch) || ch == '_' ? ch : '_').ToArray());
    }

    public string BuildAddColumnSql(string table, string column, string accessType, bool nullable, string? defaultExpression)
    {
        ValidateIdentifier(table, nameof(table)); ValidateIdentifier(column, nameof(column));
        // NormalizeDefault returns either an empty string or text with a leading space, so it
        // appends directly after the type and optional NOT NULL.
        var defaultSql = NormalizeDefault(defaultExpression);
        // For example ("Orders", "Qty", "long", false, "0") yields ADD COLUMN with quoted Qty,
        // then LONG NOT NULL DEFAULT 0.
        return $"ALTER TABLE {_provider.QuoteIdentifier(table)} ADD COLUMN {_provider.QuoteIdentifier(column)} {NormalizeType(accessType)}{(nullable ? string.Empty : " NOT NULL")}{defaultSql};";
    }

    public string BuildRenameColumnPreview(string table, string oldColumn, string newColumn, string accessType, bool nullable)
    {
        // The statements mirror RenameColumnByCopyAsync step for step: add the new column, copy
        // the data, then drop the old column.
        var add = BuildAddColumnSql(table, newColumn, accessType, nullable, null);
        return string.Join(Environment.NewLine,
            "-- Access/ACE has inconsistent support for direct RENAME COLUMN.",
            "-- Safe migration strategy: add new column, copy data, then drop old column.",
            add,
            $"UPDATE {_provider.QuoteIdentifier(table)} SET {_provider.QuoteIdentifier(newColumn)} = {_provider.QuoteIdentifier(oldColumn)};",
            $"ALTER TABLE {_provider.QuoteIdentifier(table)} DROP COLUMN {_provider.QuoteIdentifier(oldColumn)};");
    }

    public string BuildRenameTablePreview(string oldTable, string newTable)
    {
        // Unlike RenameTableByCloneAsync, this preview has no key, index or foreign-key statements
        // and always includes the DROP.
        ValidateIdentifier(oldTable, nameof(oldTable)); ValidateIdentifier(newTable, nameof(newTable));
        return string.Join(Environment.NewLine,
            "-- Access table rename is provider/version sensitive.",
            "-- Preview-only portable strategy (indexes/relations must be recreated separately):",
            $"SELECT * INTO {_provider.QuoteIdentifier(newTable)} FROM {_provider.QuoteIdentifier(oldTable)};",
            "DROP TABLE " + _provider.QuoteIdentifier(oldTable) + ";");
    }

    public static string NormalizeType(string? input)
    {
        // Null, blank or padded input is trimmed and upper-cased first, so " text(50) " becomes
        // "TEXT(50)" and null becomes "TEXT(255)".
        var s = (input ?? string.Empty).Trim().ToUpperInvariant();
        if (string.IsNullOrWhiteSpace(s)) return "TEXT(255)";
        var allowed = new[] { "TEXT", "VARCHAR", "CHAR", "MEMO", "LONG", "INTEGER", "SHORT", "BYTE", "COUNTER", "AUTOINCREMENT", "DOUBLE", "SINGLE", "DECIMAL", "CURRENCY", "DATETIME", "DATE", "YESNO", "BIT", "LONGBINARY", "BINARY", "GUID" };
        // This is a prefix test, so size suffixes such as "DECIMAL(18,4)" pass, and "LONGBINARY"
        // and "DATETIME" also match the shorter "LONG" and "DATE".
        if (!allowed.Any(x => s.StartsWith(x, StringComparison.Ordinal))) throw new ArgumentException("Unsupported/unsafe Access type. Use TEXT(255), MEMO, LONG, COUNTER, DOUBLE, DECIMAL(18,4), DATETIME, YESNO, LONGBINARY, GUID...");
        if (s.Contains(';') || s.Contains("--") || s.Contains("/*")) throw new ArgumentException("Invalid type expression.");
        return s;
    }

    public static string NormalizeDefault(string? expression)
    {
        // No default gives an empty string, which adds nothing to the column SQL.
        if (string.IsNullOrWhiteSpace(expression)) return string.Empty;
        var v = expression.Trim();
        if (v.Contains(';') || v.Contains("--") || v.Contains("/*")) throw new ArgumentException("Unsafe default expression.");
        // For example "  0 " becomes " DEFAULT 0".
        return " DEFAULT " + v;
    }

    public static void ValidateIdentifier(string identifier, string paramName)
    {
        // Only blank names and NUL, CR or LF characters are rejected here; other characters are
        // left for the provider's quoting.
        if (string.IsNullOrWhiteSpace(identifier)) throw new ArgumentException("Identifier is required.", paramName);
        if (identifier.IndexOfAny(['\0', '\r', '\n']) >= 0) throw new ArgumentException("Identifier contains invalid characters.", paramName);
    }

    private static IReadOnlyList<string> ParseColumns(string columns)
    {
        // Empty pieces are dropped and pieces are trimmed, so "Id,, Name " yields Id and Name,
        // while ", ," yields nothing and throws below.
        var cols = columns.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (cols.Length == 0) throw new ArgumentException("At least one column is required.");
        // Validation errors report the parameter name "columns", not the individual column.
        foreach (var c in cols) ValidateIdentifier(c, nameof(columns));
        return cols;
    }
}
