namespace TordeRa.Models;

// Result rows of the tool windows. Their services fill them and the windows bind them to grids,
// so the property order is the column order shown.

/// <summary>One suggested index from the Index Advisor.</summary>
public sealed class IndexAdvice
{
    public string Table { get; set; } = string.Empty;
    public string Column { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public string SuggestedSql { get; set; } = string.Empty;
}

/// <summary>One check of the Database Integrity Check; Status is OK, WARN or FAIL.</summary>
public sealed class IntegrityCheckResult
{
    public string Check { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Details { get; set; } = string.Empty;
}

/// <summary>Rows sharing one key in the Duplicate Finder; Sample shows the first of them.</summary>
public sealed class DuplicateGroupInfo
{
    public string Key { get; set; } = string.Empty;
    public int Count { get; set; }
    public string Sample { get; set; } = string.Empty;
}

/// <summary>A source object in the Schema Sync Planner; Script is filled only when it is Missing in the target.</summary>
public sealed class SchemaSyncItem
{
    public string Status { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Script { get; set; } = string.Empty;
}

/// <summary>One kind of questionable value in one column, as the Data Cleanup Analyzer reports it.</summary>
public sealed class DataCleanupIssue
{
    public string Column { get; set; } = string.Empty;
    public string Issue { get; set; } = string.Empty;
    public int Count { get; set; }
    public string SuggestedAction { get; set; } = string.Empty;
}

/// <summary>A saved SQL text; SqlBookmarkService keeps the list as JSON.</summary>
public sealed class SqlBookmark
{
    public string Name { get; set; } = string.Empty;
    public string Sql { get; set; } = string.Empty;
    public DateTime UpdatedUtc { get; set; }
}

public sealed class ObjectSearchResult
{
    public string Type { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
}

/// <summary>A cell holding the searched text; RowNumber is the 1-based position in the rows read.</summary>
public sealed record DatabaseSearchHit(string Table, string Column, string Value, long RowNumber);

/// <summary>A foreign key leaving the analysed table (Outgoing) or pointing at it (Incoming).</summary>
public sealed record ForeignKeyImpactInfo(string Direction, string Table, string ForeignKey, string Column, string ReferencedTable, string ReferencedColumn);

public sealed class TableDiagnosticInfo
{
    public string Table { get; set; } = string.Empty;
    public long RowCount { get; set; }
    public int ColumnCount { get; set; }
    public int IndexCount { get; set; }
    public int ForeignKeyCount { get; set; }
    public string Health { get; set; } = string.Empty;
}

/// <summary>The object list of a connection at one time; Objects holds "Type|Name" entries.</summary>
public sealed class SchemaSnapshot
{
    public string ConnectionName { get; set; } = string.Empty;
    public DateTime CapturedAt { get; set; }
    public List<string> Objects { get; set; } = [];
}
