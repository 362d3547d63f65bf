/*
 * Copies a chosen list of tables from one database to another, which may be of a different kind,
 * and returns a summary of counts, warnings and errors. ConvertAsync first drops or clears target
 * tables in reverse list order, then for each table reads source metadata, creates the table if
 * allowed, moves all rows, adds indexes and foreign keys, and optionally checks row counts and a
 * sample checksum. Row writes for one table run in a single transaction on a connection opened
 * directly for the target kind. Every row-level statement goes through InsertRowAsync,
 * RowExistsAsync or UpdateRowAsync with parameters, using positional "?" markers for Access. Each
 * table's failure is caught, recorded and either rethrown or skipped past according to
 * ContinueOnError.
 */
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using MySqlConnector;
using Npgsql;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public sealed class DatabaseConversionService
{
    /// <summary>
    /// Resolves a DatabaseKind to the provider that reads metadata, runs SQL and quotes identifiers
    /// for that kind.
    /// </summary>
    private readonly DatabaseProviderFactory _factory;

    public DatabaseConversionService(DatabaseProviderFactory factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// Tables are handled in list order, and each table runs its steps in a fixed order, so a later
    /// step such as verification sees the rows the data step just wrote.
    /// </summary>
    public async Task<DatabaseConversionSummary> ConvertAsync(
        DatabaseConnectionInfo source,
        DatabaseConnectionInfo target,
        IReadOnlyList<string> tables,
        DatabaseConversionOptions options,
        IProgress<DatabaseConversionProgress>? progress = null,
        CancellationToken ct = default)
    {
        var summary = new DatabaseConversionSummary();
        var sourceProvider = _factory.Get(source.Kind);
        var targetProvider = _factory.Get(target.Kind);
        // The target's object list is read once, and the name set built from it is kept current by
        // hand as tables are dropped and created.
        var targetObjects = await targetProvider.GetObjectsAsync(target, ct);
        // Any object whose Type contains "table" in any letter case counts, and lookups ignore
        // case, so "Orders" finds "ORDERS".
        var targetTableNames = new HashSet<string>(targetObjects.Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase)).Select(x => x.Name), StringComparer.OrdinalIgnoreCase);

        // This runs before any table is copied, so every drop and clear has already happened when
        // the first table's data arrives.
        await DropOrClearTargetAsync(targetProvider, target, tables, targetTableNames, options, progress, ct);

        int tableNo = 0;
        foreach (var table in tables)
        {
            // This is checked outside the try, so cancellation between tables escapes directly; a
            // cancellation raised inside a table's work goes through the catch and, with
            // ContinueOnError, is recorded there and then surfaces here at the next table, if any.
            ct.ThrowIfCancellationRequested();
            tableNo++;
            try
            {
                progress?.Report(new DatabaseConversionProgress(table, "Metadata", tableNo, tables.Count, "Reading source schema"));
                var metadata = await sourceProvider.GetTableMetadataAsync(source, table, ct);
                bool exists = targetTableNames.Contains(table);
                // A target table named in other letter case is written under its own spelling.
                string targetTable = targetTableNames.TryGetValue(table, out var spelled) ? spelled : table;

                if (!exists && (options.CreateMissingTables || options.DropAndRecreate))
                {
                    // The statement is built from the source metadata, but the table is created
                    // under the name as listed.
                    string create = BuildCreateTable(targetProvider, target.Kind, table, metadata, options);
                    progress?.Report(new DatabaseConversionProgress(table, "Schema", tableNo, tables.Count, "Creating destination table"));
                    await targetProvider.ExecuteAsync(target, create, ct);
                    // The new name is recorded so that a repeated entry in the list finds the
                    // table already created.
                    targetTableNames.Add(table);
                    exists = true;
                }

                // Reached when the table is missing and neither creation nor drop + recreate is on.
                // With ContinueOnError, this is counted as a failed table.
                if (!exists) throw new InvalidOperationException($"Destination table '{table}' does not exist and Create Missing Tables is disabled.");

                long copied = 0, sourceCount = 0;
                if (options.CopyData)
                {
                    progress?.Report(new DatabaseConversionProgress(table, "Data", tableNo, tables.Count, "Reading source data"));
                    // Every source column is read, and the columns are later inserted under their
                    // source names, so the target table must have columns of those same names.
                    var data = await sourceProvider.ExecuteQueryAsync(source, $"SELECT * FROM {sourceProvider.QuoteIdentifier(table)};", ct);
                    sourceCount = data.Rows.Count;
                    // BatchSize is used only as the progress step, clamped to at least 1; with 500
                    // and 1,200 rows, progress is reported at rows 500 and 1,000.
                    var transfer = await BulkTransferAsync(target, targetProvider, targetTable, data, metadata, options, Math.Max(1, options.BatchSize), progress, tableNo, tables.Count, ct);
                    copied = transfer.Inserted;
                    summary.RowsCopied += transfer.Inserted;
                    summary.RowsSkipped += transfer.Skipped;
                    summary.RowsUpdated += transfer.Updated;
                }

                if (options.CopyIndexes)
                {
                    progress?.Report(new DatabaseConversionProgress(table, "Indexes", tableNo, tables.Count, "Copying indexes (best effort)"));
                    // Index failures become warnings inside CopyIndexesAsync and do not fail the
                    // table.
                    await CopyIndexesAsync(target, targetProvider, targetTable, metadata, summary, ct);
                }
                if (options.CopyForeignKeys)
                {
                    progress?.Report(new DatabaseConversionProgress(table, "Relations", tableNo, tables.Count, "Copying foreign keys (best effort)"));
                    // Because the list runs parents first, a referenced parent has normally been
                    // created before its child's foreign keys are added here.
                    await CopyForeignKeysAsync(target, targetProvider, targetTable, metadata, summary, ct);
                }

                if (options.VerifyRowCounts && options.CopyData)
                {
                    progress?.Report(new DatabaseConversionProgress(table, "Verify", tableNo, tables.Count, "Verifying destination row count"));
                    long targetCount = await GetRowCountAsync(targetProvider, target, targetTable, ct);
                    summary.TablesVerified++;
                    // Operator precedence: this reads as (Append or ClearAndAppend) && counts
                    // differ. In the skip and update modes the counts can legitimately differ, so
                    // no mismatch is recorded there.
                    if (options.ConflictMode is DatabaseConversionConflictMode.Append or DatabaseConversionConflictMode.ClearAndAppend && targetCount != sourceCount)
                    {
                        summary.VerificationMismatches++;
                        summary.Warnings.Add($"{table}: source rows={sourceCount:N0}, target rows={targetCount:N0}.");
                        progress?.Report(new DatabaseConversionProgress(table, "Verify", tableNo, tables.Count, $"WARNING: source {sourceCount:N0} != target {targetCount:N0}", true));
                    }
                }
                if (options.VerifySampleChecksum && options.CopyData)
                {
                    progress?.Report(new DatabaseConversionProgress(table, "Checksum", tableNo, tables.Count, "Comparing deterministic sample checksum"));
                    // The sample size is held between 1 and 5000, so 0 becomes 1 and 10,000
                    // becomes 5,000.
                    int sampleRows = Math.Clamp(options.ChecksumSampleRows, 1, 5000);
                    string sourceHash = await GetSampleChecksumAsync(sourceProvider, source, table, metadata, sampleRows, ct);
                    // Target metadata is read afresh so that the target's own primary key decides
                    // the sample order.
                    var targetMetadata = await targetProvider.GetTableMetadataAsync(target, targetTable, ct);
                    string targetHash = await GetSampleChecksumAsync(targetProvider, target, targetTable, targetMetadata, sampleRows, ct);
                    summary.SampleChecksumVerified++;
                    if (!sourceHash.Equals(targetHash, StringComparison.OrdinalIgnoreCase))
                    {
                        summary.SampleChecksumMismatches++;
                        // Both hashes are 64-character hex strings, so the first 12 characters are
                        // always present.
                        summary.Warnings.Add($"{table}: sample checksum mismatch ({sourceHash[..12]} != {targetHash[..12]}).");
                    }
                }

                summary.TablesSucceeded++;
                progress?.Report(new DatabaseConversionProgress(table, "Done", tableNo, tables.Count, $"Completed; {copied:N0} row(s) copied"));
            }
            catch (Exception ex)
            {
                summary.TablesFailed++;
                summary.Errors.Add($"{table}: {ex.Message}");
                progress?.Report(new DatabaseConversionProgress(table, "Error", tableNo, tables.Count, ex.Message, true));
                // Without ContinueOnError, the first failing table ends the whole run and the
                // partial summary is not returned.
                if (!options.ContinueOnError) throw;
            }
        }
        return summary;
    }

    /// <summary>
    /// Drops (DropAndRecreate) or clears (Clear target rows, ClearAndAppend) the listed tables that
    /// the target has, before any is copied and last first: the list runs parents first, so a child
    /// goes before the parent its foreign key refers to. A dropped table is taken out of existing,
    /// so it is created again. The DELETE runs outside the copy transaction, so a later failed copy
    /// still leaves the table cleared.
    /// </summary>
    internal static async Task DropOrClearTargetAsync(IDatabaseProvider provider, DatabaseConnectionInfo target, IReadOnlyList<string> tables, HashSet<string> existing, DatabaseConversionOptions options, IProgress<DatabaseConversionProgress>? progress, CancellationToken ct)
    {
        // Nothing happens unless DropAndRecreate is on, or clearing is asked for by the flag or by
        // ClearAndAppend while CopyData is on; for example, ClearTargetBeforeCopy with CopyData
        // off clears nothing.
        if (!options.DropAndRecreate && !((options.ClearTargetBeforeCopy || options.ConflictMode == DatabaseConversionConflictMode.ClearAndAppend) && options.CopyData)) return;
        for (int i = tables.Count - 1; i >= 0; i--)
        {
            // The lookup yields the target's own spelling of the name, which is the one put in the
            // SQL.
            if (!existing.TryGetValue(tables[i], out var name)) continue;
            // The position reported counts down from the end of the list, following the loop.
            progress?.Report(new DatabaseConversionProgress(tables[i], options.DropAndRecreate ? "Schema" : "Data", i + 1, tables.Count, options.DropAndRecreate ? "Dropping destination table" : "Clearing destination rows"));
            await provider.ExecuteAsync(target, (options.DropAndRecreate ? "DROP TABLE " : "DELETE FROM ") + provider.QuoteIdentifier(name) + ";", ct);
            // The entry is removed by its listed name, so the set's case-insensitive comparer
            // matches it whatever spelling the target used.
            if (options.DropAndRecreate) existing.Remove(tables[i]);
        }
    }

    public string PreviewCreateTable(DatabaseConnectionInfo source, DatabaseConnectionInfo target, string table, TableMetadata metadata, bool preservePk = true)
    {
        // The preview always keeps NOT NULL and defaults; only the primary key follows the
        // caller's flag.
        var options = new DatabaseConversionOptions { PreservePrimaryKey = preservePk, PreserveNullability = true, PreserveDefaults = true };
        var provider = _factory.Get(target.Kind);
        return BuildCreateTable(provider, target.Kind, table, metadata, options);
    }

    public string BuildMappingReport(DatabaseConnectionInfo source, DatabaseConnectionInfo target, string table, TableMetadata metadata)
    {
        // The report opens with a header of table, source and target lines, followed by one line
        // per column in ordinal order and then index and foreign-key counts.
        var lines = new List<string> { $"Table: {table}", $"Source: {source.Kind} / {source.Name}", $"Target: {target.Kind} / {target.Name}", string.Empty, "Columns:" };
        foreach (var c in metadata.Columns.OrderBy(x => x.Ordinal))
        {
            lines.Add($"  {c.Name}: {DatabaseTypeMappingService.DescribeMapping(c.DataType, target.Kind)} | Nullable={c.IsNullable} | PK={c.IsPrimaryKey} | Default={c.DefaultValue ?? "<none>"}");
        }
        lines.Add(string.Empty);
        lines.Add($"Indexes: {metadata.Indexes.Count}");
        lines.Add($"Foreign keys: {metadata.ForeignKeys.Count}");
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// The result takes the form CREATE TABLE "t" ( col type NOT NULL DEFAULT x, ..., PRIMARY KEY
    /// (...) ); with one definition per line, using the target provider's quoting.
    /// </summary>
    private static string BuildCreateTable(IDatabaseProvider provider, DatabaseKind targetKind, string table, TableMetadata metadata, DatabaseConversionOptions options)
    {
        // A table without columns would give an empty column list, so it fails here instead.
        if (metadata.Columns.Count == 0) throw new InvalidOperationException("Source table has no readable columns.");
        var parts = new List<string>();
        foreach (var c in metadata.Columns.OrderBy(x => x.Ordinal))
        {
            // The third argument tells the type mapping whether the column is part of the primary
            // key.
            string typeText = DatabaseTypeMappingService.MapPreservingShape(c.DataType, targetKind, c.IsPrimaryKey);
            // Nullable columns get no NULL keyword and take the target's default nullability.
            string nullable = options.PreserveNullability && !c.IsNullable ? " NOT NULL" : string.Empty;
            string defaultText = options.PreserveDefaults ? NormalizeDefaultForTarget(c.DefaultValue, targetKind) : string.Empty;
            parts.Add($"{provider.QuoteIdentifier(c.Name)} {typeText}{nullable}{defaultText}");
        }
        var pkCols = metadata.Columns.Where(x => x.IsPrimaryKey).OrderBy(x => x.Ordinal).ToList();
        if (options.PreservePrimaryKey && pkCols.Count > 0)
        {
            // When a single key column maps to a type containing AUTO_INCREMENT, the separate
            // PRIMARY KEY clause is left out and the column's type text stands alone.
            bool alreadyAuto = pkCols.Count == 1 && DatabaseTypeMappingService.MapPreservingShape(pkCols[0].DataType, targetKind, true).Contains("AUTO_INCREMENT", StringComparison.OrdinalIgnoreCase);
            if (!alreadyAuto)
                parts.Add("PRIMARY KEY (" + string.Join(", ", pkCols.Select(x => provider.QuoteIdentifier(x.Name))) + ")");
        }
        return $"CREATE TABLE {provider.QuoteIdentifier(table)} ({Environment.NewLine}  {string.Join("," + Environment.NewLine + "  ", parts)}{Environment.NewLine});";
    }

    private static string NormalizeDefaultForTarget(string? defaultValue, DatabaseKind targetKind)
    {
        // Blank or whitespace-only defaults produce no DEFAULT clause at all.
        if (string.IsNullOrWhiteSpace(defaultValue)) return string.Empty;
        string d = defaultValue.Trim();
        // The default text is pasted into the CREATE TABLE as it stands, so any value holding a
        // statement separator or comment marker is dropped instead of copied.
        if (d.Contains(';') || d.Contains("--") || d.Contains("/*")) return string.Empty;
        // A sequence default (PostgreSQL SERIAL's nextval('t_id_seq'::regclass)) names a sequence
        // the target lacks, so it is not carried over.
        if (d.StartsWith("nextval(", StringComparison.OrdinalIgnoreCase)) return string.Empty;
        // Only the exact texts now(), getdate() and current_timestamp, matched in any case after
        // trimming, are rewritten; for example, getdate() for a PostgreSQL target becomes
        // CURRENT_TIMESTAMP, and an unlisted target kind keeps the text unchanged.
        if (d.Equals("now()", StringComparison.OrdinalIgnoreCase) || d.Equals("getdate()", StringComparison.OrdinalIgnoreCase) || d.Equals("current_timestamp", StringComparison.OrdinalIgnoreCase))
            d = targetKind switch { DatabaseKind.Access=>"Now()", DatabaseKind.SQLite=>"CURRENT_TIMESTAMP", DatabaseKind.MySql=>"CURRENT_TIMESTAMP", DatabaseKind.SqlServer=>"GETDATE()", DatabaseKind.PostgreSql=>"CURRENT_TIMESTAMP", _=>d };
        return " DEFAULT " + d;
    }

    /// <summary>
    /// Writes all rows of one table in one target transaction and returns how many were inserted,
    /// updated and skipped.
    /// </summary>
    private static async Task<RowTransferResult> BulkTransferAsync(DatabaseConnectionInfo target, IDatabaseProvider provider, string table, DataTable data, TableMetadata sourceMetadata, DatabaseConversionOptions options, int progressStep, IProgress<DatabaseConversionProgress>? progress, int tableNo, int totalTables, CancellationToken ct)
    {
        // An empty source returns zeros without opening a connection.
        if (data.Rows.Count == 0)
            return new RowTransferResult(0, 0, 0);

        // Key columns come from the source metadata in ordinal order and are then looked up by
        // name in both the DataRow and the target table.
        var pk = sourceMetadata.Columns.Where(x => x.IsPrimaryKey).OrderBy(x => x.Ordinal).Select(x => x.Name).ToArray();
        // The two primary-key conflict modes need a key to find existing rows, so a table without
        // one fails before anything is written.
        if (options.ConflictMode is DatabaseConversionConflictMode.UpdateExistingByPrimaryKey or DatabaseConversionConflictMode.SkipExistingByPrimaryKey && pk.Length == 0)
            throw new InvalidOperationException($"Table '{table}' has no readable primary key; PK conflict mode cannot be used safely.");

        // The connection is opened here instead of through the provider, so that every row
        // statement can share the one transaction.
        using var db = CreateConnection(target);
        await db.OpenAsync(ct);
        using var tx = await db.BeginTransactionAsync(ct);
        try
        {
            long inserted = 0, updated = 0, skipped = 0, processed = 0;
            // The column array is taken once and reused for every row, keeping the same column
            // order in each statement.
            var columns = data.Columns.Cast<DataColumn>().ToArray();
            foreach (DataRow row in data.Rows)
            {
                ct.ThrowIfCancellationRequested();
                bool exists = false;
                // Only the two primary-key modes look for an existing row, one SELECT COUNT per
                // row; in the Append modes exists stays false and every row is inserted.
                if (pk.Length > 0 && options.ConflictMode is DatabaseConversionConflictMode.UpdateExistingByPrimaryKey or DatabaseConversionConflictMode.SkipExistingByPrimaryKey)
                    exists = await RowExistsAsync(db, tx, target.Kind, provider, table, row, pk, ct);

                if (exists && options.ConflictMode == DatabaseConversionConflictMode.SkipExistingByPrimaryKey)
                    skipped++;
                else if (exists && options.ConflictMode == DatabaseConversionConflictMode.UpdateExistingByPrimaryKey)
                {
                    await UpdateRowAsync(db, tx, target.Kind, provider, table, row, columns, pk, options, ct);
                    updated++;
                }
                else
                {
                    await InsertRowAsync(db, tx, target.Kind, provider, table, row, columns, options, ct);
                    inserted++;
                }
                processed++;
                // Progress is reported every progressStep rows, and a final count that is not a
                // multiple of the step gets no separate report.
                if (processed % progressStep == 0)
                    progress?.Report(new DatabaseConversionProgress(table, "Data", tableNo, totalTables, $"Processed {processed:N0}/{data.Rows.Count:N0}; insert={inserted:N0}, update={updated:N0}, skip={skipped:N0}"));
            }
            // The commit happens only after every row succeeds, so a single failing row, an
            // oversized BLOB or a cancellation undoes all of this table's rows.
            await tx.CommitAsync(ct);
            return new RowTransferResult(inserted, updated, skipped);
        }
        catch
        {
            // A token that is already cancelled must not stop the rollback, so none is passed.
            await tx.RollbackAsync(CancellationToken.None);
            throw;
        }
    }

    /// <summary>
    /// Inserts one row, with every DataTable column in order, bound as parameters p0, p1 and so on.
    /// </summary>
    private static async Task InsertRowAsync(DbConnection db, DbTransaction? tx, DatabaseKind kind, IDatabaseProvider provider, string table, DataRow row, DataColumn[] columns, DatabaseConversionOptions options, CancellationToken ct)
    {
        using var cmd = db.CreateCommand();
        cmd.Transaction = tx;
        var placeholders = new List<string>();
        for (int i = 0; i < columns.Length; i++)
        {
            var p = cmd.CreateParameter();
            // Access takes names without @ and binds by position with "?", so the order in which
            // parameters are added is the order of the values.
            p.ParameterName = kind == DatabaseKind.Access ? $"p{i}" : $"@p{i}";
            placeholders.Add(kind == DatabaseKind.Access ? "?" : p.ParameterName);
            // Each value passes through the text and BLOB rules before it is bound.
            SetTransferValue(p, kind, NormalizeTransferValue(row[columns[i]], options, columns[i].ColumnName));
            cmd.Parameters.Add(p);
        }
        cmd.CommandText = $"INSERT INTO {provider.QuoteIdentifier(table)} ({string.Join(", ", columns.Select(c => provider.QuoteIdentifier(c.ColumnName)))}) VALUES ({string.Join(", ", placeholders)});";
        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// Returns whether the target already holds a row whose key columns equal this row's values,
    /// matched with AND over all key columns.
    /// </summary>
    private static async Task<bool> RowExistsAsync(DbConnection db, DbTransaction? tx, DatabaseKind kind, IDatabaseProvider provider, string table, DataRow row, string[] primaryKeys, CancellationToken ct)
    {
        using var cmd = db.CreateCommand();
        cmd.Transaction = tx;
        var where = new List<string>();
        for (int i = 0; i < primaryKeys.Length; i++)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = kind == DatabaseKind.Access ? $"k{i}" : $"@k{i}";
            string token = kind == DatabaseKind.Access ? "?" : p.ParameterName;
            where.Add(provider.QuoteIdentifier(primaryKeys[i]) + " = " + token);
            // Key values are bound as read, without the text normalization used for inserts, so a
            // trimmed or transformed key text is looked up under its untrimmed source value.
            p.Value = row[primaryKeys[i]];
            cmd.Parameters.Add(p);
        }
        cmd.CommandText = $"SELECT COUNT(*) FROM {provider.QuoteIdentifier(table)} WHERE {string.Join(" AND ", where)};";
        object? value = await cmd.ExecuteScalarAsync(ct);
        // COUNT comes back as different numeric types depending on the provider, so Convert
        // normalizes it; a null result counts as zero.
        return Convert.ToInt64(value ?? 0) > 0;
    }

    /// <summary>
    /// Sets every non-key column from the row, with the same normalization as an insert, and
    /// matches on all key columns.
    /// </summary>
    private static async Task UpdateRowAsync(DbConnection db, DbTransaction? tx, DatabaseKind kind, IDatabaseProvider provider, string table, DataRow row, DataColumn[] columns, string[] primaryKeys, DatabaseConversionOptions options, CancellationToken ct)
    {
        using var cmd = db.CreateCommand();
        cmd.Transaction = tx;
        // Key columns are recognized without regard to case, so a DataTable column "ID" is
        // excluded from SET when the key is named "id".
        var keySet = new HashSet<string>(primaryKeys, StringComparer.OrdinalIgnoreCase);
        var set = new List<string>();
        var where = new List<string>();
        int n = 0;
        // SET parameters are added before the key parameters, matching their textual order in the
        // statement, which positional "?" binding for Access depends on.
        foreach (var col in columns.Where(c => !keySet.Contains(c.ColumnName)))
        {
            var p = cmd.CreateParameter();
            p.ParameterName = kind == DatabaseKind.Access ? $"v{n}" : $"@v{n}";
            string token = kind == DatabaseKind.Access ? "?" : p.ParameterName;
            set.Add(provider.QuoteIdentifier(col.ColumnName) + " = " + token);
            SetTransferValue(p, kind, NormalizeTransferValue(row[col], options, col.ColumnName));
            cmd.Parameters.Add(p);
            n++;
        }
        for (int i = 0; i < primaryKeys.Length; i++)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = kind == DatabaseKind.Access ? $"k{i}" : $"@k{i}";
            string token = kind == DatabaseKind.Access ? "?" : p.ParameterName;
            where.Add(provider.QuoteIdentifier(primaryKeys[i]) + " = " + token);
            p.Value = row[primaryKeys[i]];
            cmd.Parameters.Add(p);
        }
        // When every column is a key column there is nothing to set, and no statement is run.
        if (set.Count == 0) return;
        cmd.CommandText = $"UPDATE {provider.QuoteIdentifier(table)} SET {string.Join(", ", set)} WHERE {string.Join(" AND ", where)};";
        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// PostgreSQL refuses a text or integer parameter for a column of another type (a SQLite date
    /// string for TIMESTAMP, 0/1 for BOOLEAN), so for it such values go as untyped text that the
    /// server reads as the column's type.
    /// </summary>
    private static void SetTransferValue(DbParameter p, DatabaseKind kind, object value)
    {
        p.Value = value;
        // Other value types, such as DateTime or decimal, keep normal typed binding for
        // PostgreSQL.
        if (kind == DatabaseKind.PostgreSql && p is NpgsqlParameter np && value is string or long or int or short)
        {
            // The invariant culture keeps the digits free of group separators; for example, a long
            // 1 goes as "1".
            np.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            np.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
        }
    }

    /// <summary>
    /// Prepares one value for writing and returns DBNull for null.
    /// </summary>
    private static object NormalizeTransferValue(object? value, DatabaseConversionOptions options, string column)
    {
        // Both null and DBNull come out as DBNull, so the parameter always has a value.
        if (value == null || value == DBNull.Value) return DBNull.Value;
        if (value is string s)
        {
            // The steps run in a fixed order: Unicode normalization, trimming, the column rule and
            // then the empty-to-null check.
            if (options.NormalizeUnicodeText) s = s.Normalize(NormalizationForm.FormC);
            if (options.TrimTextValues) s = s.Trim();
            // The rule's transform applies to its column only; Prefix and Suffix add the rule's
            // Replace text.
            if (options.ColumnRule is { } r && string.Equals(r.Column, column, StringComparison.OrdinalIgnoreCase))
                s = r.Transform switch { "Trim" => s.Trim(), "Upper" => s.ToUpperInvariant(), "Lower" => s.ToLowerInvariant(), "Replace" when !string.IsNullOrEmpty(r.Find) => s.Replace(r.Find, r.Replace ?? string.Empty), "Prefix" => r.Replace + s, "Suffix" => s + r.Replace, _ => s };
            // Because trimming runs first, "   " with both trim and empty-to-null on is stored as
            // NULL.
            if (options.EmptyStringToNull && s.Length == 0) return DBNull.Value;
            return s;
        }
        // A MaxBlobBytes of zero or less means no limit; going over the limit throws, which rolls
        // back the whole table.
        if (value is byte[] bytes && options.MaxBlobBytes > 0 && bytes.Length > options.MaxBlobBytes)
            throw new InvalidOperationException($"BLOB size {bytes.Length:N0} exceeds configured limit {options.MaxBlobBytes:N0} bytes.");
        return value;
    }

    /// <summary>
    /// Hashes up to `rows` rows of a table into a hex SHA-256 string that is comparable across
    /// database kinds.
    /// </summary>
    private static async Task<string> GetSampleChecksumAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, string table, TableMetadata metadata, int rows, CancellationToken ct)
    {
        string q = provider.QuoteIdentifier(table);
        // With a primary key, both sides read the same rows in the same order; without one, the
        // rows taken can differ between databases.
        string[] pk = metadata.Columns.Where(x => x.IsPrimaryKey).OrderBy(x => x.Ordinal).Select(x => provider.QuoteIdentifier(x.Name)).ToArray();
        string orderBy = pk.Length > 0 ? " ORDER BY " + string.Join(", ", pk) : string.Empty;
        // SQL Server and Access take TOP n, and the other kinds take LIMIT n.
        string sql = connection.Kind is DatabaseKind.SqlServer or DatabaseKind.Access ? $"SELECT TOP {rows} * FROM {q}{orderBy};" : $"SELECT * FROM {q}{orderBy} LIMIT {rows};";
        var dt = await provider.ExecuteQueryAsync(connection, sql, ct);
        var lines = new List<string>(dt.Rows.Count);
        foreach (DataRow row in dt.Rows)
            lines.Add(string.Join("\u001F", dt.Columns.Cast<DataColumn>().Select(c => CanonicalValue(row[c]))));
        // Without a key the order of the rows is not fixed, so the lines are sorted to make the
        // hash independent of it.
        if (pk.Length == 0) lines.Sort(StringComparer.Ordinal);
        using var sha = SHA256.Create();
        // The row lines are joined with newlines and hashed as UTF-8, giving 64 hex characters.
        return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", lines))));
    }

    /// <summary>
    /// Turns a value into text that does not depend on culture or provider, so that the same data
    /// read from two databases yields the same string.
    /// </summary>
    private static string CanonicalValue(object? value)
    {
        // NULL is written as a marker so that it differs from an empty string.
        if (value == null || value == DBNull.Value) return "<NULL>";
        return value switch
        {
            byte[] b => Convert.ToHexString(b),
            DateTime d => d.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
            // Fractional numbers by value, so 5.00 (DECIMAL) and 5 or 5.0000 on the other side agree.
            double or float or decimal => MdbReconcileV19Service.Number(value),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture) ?? string.Empty,
            _ => value.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// Opens an ADO.NET connection of the matching provider type with the connection string as
    /// given; any other kind throws NotSupportedException.
    /// </summary>
    private static DbConnection CreateConnection(DatabaseConnectionInfo c) => c.Kind switch
    {
        DatabaseKind.SQLite => new SqliteConnection(c.ConnectionString),
        DatabaseKind.Access => new OleDbConnection(c.ConnectionString),
        DatabaseKind.SqlServer => new SqlConnection(c.ConnectionString),
        DatabaseKind.MySql => new MySqlConnection(c.ConnectionString),
        DatabaseKind.PostgreSql => new NpgsqlConnection(c.ConnectionString),
        _ => throw new NotSupportedException($"Unsupported target provider: {c.Kind}")
    };

    /// <summary>
    /// Each index is created on its own, and its failure only adds a warning, so the remaining
    /// indexes are still tried.
    /// </summary>
    private static async Task CopyIndexesAsync(DatabaseConnectionInfo target, IDatabaseProvider provider, string table, TableMetadata metadata, DatabaseConversionSummary summary, CancellationToken ct)
    {
        // Unnamed indexes and names starting with "Primary" in any case, such as PrimaryKey, are
        // not created, leaving the key to CREATE TABLE.
        foreach (var idx in metadata.Indexes.Where(x => !string.IsNullOrWhiteSpace(x.Name) && !x.Name.StartsWith("Primary", StringComparison.OrdinalIgnoreCase)))
        {
            try
            {
                // Index columns are stored as one comma-separated string; empty entries are
                // dropped and the rest are trimmed before quoting.
                var cols = idx.Columns.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(provider.QuoteIdentifier).ToArray();
                if (cols.Length == 0) continue;
                string unique = idx.IsUnique ? "UNIQUE " : string.Empty;
                // Spaces in the index name become underscores, so "By Name" becomes "By_Name".
                string sql = $"CREATE {unique}INDEX {provider.QuoteIdentifier(SafeIndexName(idx.Name, table))} ON {provider.QuoteIdentifier(table)} ({string.Join(", ", cols)});";
                await provider.ExecuteAsync(target, sql, ct);
            }
            catch (Exception ex)
            {
                // The warning records the index's original name.
                summary.Warnings.Add($"{table}: index '{idx.Name}' was not copied: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Adds each foreign key with ALTER TABLE, one at a time, after the table has been filled.
    /// </summary>
    private static async Task CopyForeignKeysAsync(DatabaseConnectionInfo target, IDatabaseProvider provider, string table, TableMetadata metadata, DatabaseConversionSummary summary, CancellationToken ct)
    {
        foreach (var fk in metadata.ForeignKeys)
        {
            // A key missing its column, referenced table or referenced column is skipped without a
            // warning.
            if (string.IsNullOrWhiteSpace(fk.Column) || string.IsNullOrWhiteSpace(fk.ReferencedTable) || string.IsNullOrWhiteSpace(fk.ReferencedColumn)) continue;
            try
            {
                // An unnamed key gets FK_ followed by the table and column, so orders.customer_id
                // becomes FK_orders_customer_id.
                string name = string.IsNullOrWhiteSpace(fk.Name) ? $"FK_{table}_{fk.Column}" : fk.Name;
                string sql = $"ALTER TABLE {provider.QuoteIdentifier(table)} ADD CONSTRAINT {provider.QuoteIdentifier(name)} FOREIGN KEY ({provider.QuoteIdentifier(fk.Column)}) REFERENCES {provider.QuoteIdentifier(fk.ReferencedTable)} ({provider.QuoteIdentifier(fk.ReferencedColumn)});";
                await provider.ExecuteAsync(target, sql, ct);
            }
            catch (Exception ex)
            {
                summary.Warnings.Add($"{table}: foreign key '{fk.Name}' was not copied: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Returns zero when the query gives no row or column; otherwise it converts the first cell,
    /// whatever numeric type the provider returns.
    /// </summary>
    private static async Task<long> GetRowCountAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection, string table, CancellationToken ct)
    {
        var dt = await provider.ExecuteQueryAsync(connection, $"SELECT COUNT(*) AS C FROM {provider.QuoteIdentifier(table)};", ct);
        if (dt.Rows.Count == 0 || dt.Columns.Count == 0) return 0;
        return Convert.ToInt64(dt.Rows[0][0]);
    }

    private static string SafeIndexName(string name, string table) => string.IsNullOrWhiteSpace(name) ? $"IX_{table}" : name.Replace(' ', '_');
    /// <summary>
    /// Holds the per-table counts; ConvertAsync reads them by name into its summary totals.
    /// </summary>
    private sealed record RowTransferResult(long Inserted, long Updated, long Skipped);
}
