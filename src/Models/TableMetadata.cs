/*
 * Plain data returned by the provider: named objects with their type, index and foreign key
 * descriptions, one table's column, index and foreign key lists, and a query's result table with
 * affected rows, elapsed time and message.
 */
namespace TordeRa.Models;

public sealed record DatabaseObjectInfo(string Name, string Type);

/// <summary>
/// Columns holds the column list joined with ", " or ",".
/// </summary>
public sealed record DatabaseIndexInfo(string Name, bool IsUnique, string Columns);

public sealed record DatabaseForeignKeyInfo(string Name, string Column, string ReferencedTable, string ReferencedColumn);

public sealed class TableMetadata
{
    public List<DatabaseColumnInfo> Columns { get; set; } = [];
    public List<DatabaseIndexInfo> Indexes { get; set; } = [];
    public List<DatabaseForeignKeyInfo> ForeignKeys { get; set; } = [];
}

public sealed class QueryExecutionResult
{
    public System.Data.DataTable Table { get; set; } = new();
    public int AffectedRows { get; set; }
    public TimeSpan Elapsed { get; set; }
    public string Message { get; set; } = string.Empty;
}
