/*
 * Builds and runs column-level change plans for Access tables: rename, type change through a
 * temporary shadow column, and text trim or blank-to-NULL cleanup. Each Build method reads the
 * table's metadata, checks the names, and returns an ordered list of steps, each with SQL, a risk
 * label and notes, without touching any data. ExecutePlanAsync runs those steps in order, and
 * ToScript renders them as text. Target types pass through NormalizeAccessType, which maps logical
 * type names to Access DDL types.
 */
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Safe column-wise transformations for MDB/Access tables.
/// - Type/cast operations use a shadow-column strategy, because Access/Jet does not support direct ALTER COLUMN for every type change.
/// - Data cleanup must operate per column, never across all columns.
/// </summary>
public sealed class AccessColumnTransformV19Service
{
    private readonly IDatabaseProvider _provider;
    private readonly AccessSchemaEditService _edit;

    public AccessColumnTransformV19Service(IDatabaseProvider provider)
    {
        if (provider.Kind != DatabaseKind.Access) throw new ArgumentException("Access provider required.");
        _provider = provider;
        _edit = new AccessSchemaEditService(provider);
    }

    /// <summary>
    /// Names are matched case-insensitively, and the plan fails up front if the old column is
    /// missing or the new name is already taken. The new column copies only the old column's
    /// normalized type and nullability, so its default value is not carried over.
    /// </summary>
    public async Task<List<MdbColumnTransformPlan>> BuildRenameColumnPlanAsync(DatabaseConnectionInfo c, string table, string oldColumn, string newColumn, CancellationToken ct = default)
    {
        AccessSchemaEditService.ValidateIdentifier(table, "table");
        AccessSchemaEditService.ValidateIdentifier(oldColumn, "oldColumn");
        AccessSchemaEditService.ValidateIdentifier(newColumn, "newColumn");
        var m = await _provider.GetTableMetadataAsync(c, table, ct);
        var col = m.Columns.FirstOrDefault(x => x.Name.Equals(oldColumn, StringComparison.OrdinalIgnoreCase)) ?? throw new InvalidOperationException($"Column '{oldColumn}' not found.");
        if (m.Columns.Any(x => x.Name.Equals(newColumn, StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException($"Column '{newColumn}' already exists.");

        var qTable = _provider.QuoteIdentifier(table); var qOld = _provider.QuoteIdentifier(oldColumn); var qNew = _provider.QuoteIdentifier(newColumn);
        var type = NormalizeAccessType(col.DataType);
        return new List<MdbColumnTransformPlan>
        {
            new(table, "ADD_RENAME_TARGET", newColumn, $"ALTER TABLE {qTable} ADD COLUMN {qNew} {type}{(col.IsNullable ? string.Empty : " NOT NULL")};", "Medium", "Creates target column first."),
            new(table, "COPY_DATA", newColumn, $"UPDATE {qTable} SET {qNew} = {qOld};", "Medium", "Copies values from old column."),
            new(table, "DROP_OLD", oldColumn, $"ALTER TABLE {qTable} DROP COLUMN {qOld};", "High", "May remove indexes/FKs/defaults attached to old column. Recreate them after review.")
        };
    }

    public async Task<List<MdbColumnTransformPlan>> BuildShadowAlterPlanAsync(DatabaseConnectionInfo c, string table, string column, string newType, bool nullable, CancellationToken ct = default)
    {
        AccessSchemaEditService.ValidateIdentifier(table, "table"); AccessSchemaEditService.ValidateIdentifier(column, "column");
        var m = await _provider.GetTableMetadataAsync(c, table, ct);
        var old = m.Columns.FirstOrDefault(x => x.Name.Equals(column, StringComparison.OrdinalIgnoreCase)) ?? throw new InvalidOperationException("Column not found.");
        // The shadow name is the column name plus a fixed suffix, so Price becomes Price__mtv19. A
        // leftover shadow column of that name blocks the plan.
        var shadow = column + "__mtv19";
        if (m.Columns.Any(x => x.Name.Equals(shadow, StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException($"Temporary column '{shadow}' already exists.");
        var qT = _provider.QuoteIdentifier(table); var qC = _provider.QuoteIdentifier(column); var qS = _provider.QuoteIdentifier(shadow);
        var normalized = NormalizeAccessType(newType);
        // DROP_ORIGINAL must come before ADD_FINAL so the name can be reused. COPY_BACK must
        // precede DROP_SHADOW, because by then the shadow holds the only copy of the values. The
        // old column's type appears only in the notes.
        return new List<MdbColumnTransformPlan>
        {
            new(table, "ADD_SHADOW", shadow, $"ALTER TABLE {qT} ADD COLUMN {qS} {normalized}{(nullable ? string.Empty : " NOT NULL")};", "Medium", "Original type: " + old.DataType),
            new(table, "COPY_TO_SHADOW", shadow, $"UPDATE {qT} SET {qS} = {qC};", "High", "Conversion can fail if existing values do not fit the new type."),
            new(table, "DROP_ORIGINAL", column, $"ALTER TABLE {qT} DROP COLUMN {qC};", "High", "Drops original column after copy; backup first."),
            new(table, "ADD_FINAL", column, $"ALTER TABLE {qT} ADD COLUMN {qC} {normalized}{(nullable ? string.Empty : " NOT NULL")};", "High", "Recreates original column name."),
            new(table, "COPY_BACK", column, $"UPDATE {qT} SET {qC} = {qS};", "High", "Copies transformed values back."),
            new(table, "DROP_SHADOW", shadow, $"ALTER TABLE {qT} DROP COLUMN {qS};", "Medium", "Removes temporary column.")
        };
    }

    /// <summary>
    /// Requested columns missing from the table are skipped silently, and duplicate names collapse
    /// to one. If both flags are false, the plan is empty.
    /// </summary>
    public async Task<List<MdbColumnTransformPlan>> BuildTextCleanupPlanAsync(DatabaseConnectionInfo c, string table, IEnumerable<string> columns, bool trim, bool emptyToNull, CancellationToken ct = default)
    {
        var meta = await _provider.GetTableMetadataAsync(c, table, ct);
        var existing = meta.Columns.Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var list = new List<MdbColumnTransformPlan>();
        foreach (var col in columns.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!existing.Contains(col)) continue;
            var qT = _provider.QuoteIdentifier(table); var qC = _provider.QuoteIdentifier(col);
            // For each column, the trim step comes before the blank step. Nz maps NULL to an empty
            // string, so the blank step's WHERE clause also matches rows that are already NULL.
            if (trim) list.Add(new(table, "TRIM_TEXT", col, $"UPDATE {qT} SET {qC}=Trim({qC}) WHERE {qC} IS NOT NULL;", "Medium", "Trims leading/trailing spaces."));
            if (emptyToNull) list.Add(new(table, "EMPTY_TO_NULL", col, $"UPDATE {qT} SET {qC}=NULL WHERE Trim(Nz({qC},''))='';", "Medium", "Converts blank text to NULL."));
        }
        return list;
    }

    /// <summary>
    /// Steps run one at a time in list order with no catch. The first failing step stops the run,
    /// and the steps before it stay applied, so the optional backup is the only way back.
    /// </summary>
    public async Task ExecutePlanAsync(DatabaseConnectionInfo c, IEnumerable<MdbColumnTransformPlan> plan, bool backupFirst, CancellationToken ct = default)
    {
        if (backupFirst) AccessSafetyBackupService.CreateBackup(c);
        foreach (var step in plan) { ct.ThrowIfCancellationRequested(); await _provider.ExecuteAsync(c, step.Sql, ct); }
    }

    /// <summary>
    /// Each step becomes a comment header with its operation, risk and notes above its SQL, with a
    /// blank line between steps.
    /// </summary>
    public static string ToScript(IEnumerable<MdbColumnTransformPlan> plan) =>
        string.Join(Environment.NewLine + Environment.NewLine, plan.Select(x => $"-- {x.Operation} | Risk={x.Risk} | {x.Notes}{Environment.NewLine}{x.Sql}"));

    private static string NormalizeAccessType(string type)
    {
        var logical = DatabaseTypeMappingService.LogicalType(type);
        // A type with an explicit size or precision, such as TEXT(50) or DECIMAL(10,2), passes
        // through unchanged. Only bare type names are mapped, and any logical type not listed
        // falls back to TEXT(255).
        if (type.Contains('(')) return type;
        return logical switch
        {
            "int" => "LONG",
            "real" => "DOUBLE",
            "decimal" => "DECIMAL(18,4)",
            "bool" => "YESNO",
            "datetime" => "DATETIME",
            "blob" => "LONGBINARY",
            "longtext" => "LONGTEXT",
            "guid" => "GUID",
            _ => "TEXT(255)"
        };
    }
}
