/*
 * Works on one table's schema as the provider's metadata reports it. ExportAsync writes the
 * columns, indexes and foreign keys to an indented JSON template, and Load reads such a file back.
 * AuditAsync turns the same metadata into a text report of findings. BuildMissingColumnPlanAsync
 * compares a loaded template with the live table and returns reviewable ALTER TABLE text, with
 * each name checked by AccessSchemaEditService and quoted by the provider.
 */
using System.Text.Json;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Saves one table's schema as a JSON template, audits a table's schema, and drafts the ADD COLUMN
/// statements that bring a table up to a template. Nothing here executes SQL.
/// </summary>
public sealed class AccessSchemaTemplateService
{
    private readonly IDatabaseProvider _provider;

    public AccessSchemaTemplateService(IDatabaseProvider provider) => _provider = provider;

    public async Task ExportAsync(DatabaseConnectionInfo c, string table, string path, CancellationToken ct = default)
    {
        var m = await _provider.GetTableMetadataAsync(c, table, ct);
        // A null default is stored as an empty string, so every template column carries a string
        // default.
        var columns = m.Columns.OrderBy(x => x.Ordinal)
            .Select(x => new AccessSchemaTemplateColumn(x.Name, x.DataType, x.IsNullable, x.IsPrimaryKey, x.DefaultValue ?? string.Empty, x.Ordinal)).ToList();
        var template = new AccessSchemaTemplate(table, columns, m.Indexes.ToList(), m.ForeignKeys.ToList());
        await File.WriteAllTextAsync(path, JsonSerializer.Serialize(template, new JsonSerializerOptions { WriteIndented = true }), ct);
    }

    /// <summary>
    /// A file holding the JSON literal null raises InvalidOperationException; read and parse errors
    /// pass through unchanged.
    /// </summary>
    public AccessSchemaTemplate Load(string path)
        => JsonSerializer.Deserialize<AccessSchemaTemplate>(File.ReadAllText(path)) ?? throw new InvalidOperationException("Invalid schema template: " + path);

    /// <summary>
    /// One line per finding, ending with the number of findings.
    /// </summary>
    public async Task<string> AuditAsync(DatabaseConnectionInfo c, string table, CancellationToken ct = default)
    {
        var m = await _provider.GetTableMetadataAsync(c, table, ct);
        var findings = new List<string>();
        if (!m.Columns.Any(x => x.IsPrimaryKey)) findings.Add("WARNING  Table has no primary key.");
        foreach (var col in m.Columns.OrderBy(x => x.Ordinal))
        {
            if (!col.IsNullable && !col.IsPrimaryKey && string.IsNullOrWhiteSpace(col.DefaultValue))
                findings.Add($"INFO     {col.Name} is NOT NULL without a default.");
            var logical = DatabaseTypeMappingService.LogicalType(col.DataType);
            if (logical == "blob") findings.Add($"INFO     {col.Name} holds binary data.");
            if (logical == "longtext") findings.Add($"INFO     {col.Name} is long text/MEMO.");
        }
        var names = new HashSet<string>(m.Columns.Select(x => x.Name), StringComparer.OrdinalIgnoreCase);
        // Index column lists are split on commas and trimmed, so "Id, Name" and "Id,Name" both
        // yield Id and Name, checked against the table's columns ignoring case.
        foreach (var ix in m.Indexes)
            foreach (var col in ix.Columns.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Where(x => !names.Contains(x)))
                findings.Add($"WARNING  Index {ix.Name} names unknown column {col}.");
        // The object list is fetched only when foreign keys exist. A referenced table counts as
        // present when any object whose type contains "table" (ignoring case) has that name.
        if (m.ForeignKeys.Count > 0)
        {
            var tables = (await _provider.GetObjectsAsync(c, ct)).Where(x => x.Type.Contains("table", StringComparison.OrdinalIgnoreCase))
                .Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var fk in m.ForeignKeys.Where(x => !tables.Contains(x.ReferencedTable)))
                findings.Add($"WARNING  Foreign key {fk.Name} references missing table {fk.ReferencedTable}.");
        }
        var lines = new List<string> { $"-- Schema audit: {table} ({m.Columns.Count} column(s), {m.Indexes.Count} index(es), {m.ForeignKeys.Count} FK(s))" };
        lines.AddRange(findings);
        // The count covers findings only, not the header line; for example, a table with no
        // primary key and one unknown index column reports 2.
        lines.Add($"-- {findings.Count} finding(s)");
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Template columns the table lacks (by name, ignoring case) become ADD COLUMN statements in the
    /// template's column order, with the template's type, nullability and default.
    /// </summary>
    public async Task<string> BuildMissingColumnPlanAsync(DatabaseConnectionInfo c, string table, AccessSchemaTemplate template, CancellationToken ct = default)
    {
        // The table name is validated before any metadata call and before it is quoted into the
        // generated SQL.
        AccessSchemaEditService.ValidateIdentifier(table, nameof(table));
        var m = await _provider.GetTableMetadataAsync(c, table, ct);
        var existing = new HashSet<string>(m.Columns.Select(x => x.Name), StringComparer.OrdinalIgnoreCase);
        var lines = new List<string> { $"-- Columns of template {template.Table} missing from {table}. Review before execution." };
        foreach (var col in template.Columns.OrderBy(x => x.Ordinal).Where(x => !existing.Contains(x.Name)))
        {
            AccessSchemaEditService.ValidateIdentifier(col.Name, "column");
            // NOT NULL is added only for non-nullable template columns. For example, a nullable
            // template column gives just the normalized type plus the normalized default.
            lines.Add($"ALTER TABLE {_provider.QuoteIdentifier(table)} ADD COLUMN {_provider.QuoteIdentifier(col.Name)} {AccessSchemaEditService.NormalizeType(col.DataType)}{(col.Nullable ? string.Empty : " NOT NULL")}{AccessSchemaEditService.NormalizeDefault(col.DefaultValue)};");
        }
        // A count of 1 means only the header was added, so no template column was missing.
        if (lines.Count == 1) lines.Add("-- No missing columns.");
        return string.Join(Environment.NewLine, lines);
    }
}
