/*
 * Enumerates the supported database engines, conflict modes for database conversion, and insert
 * styles for MySQL dumps.
 */
namespace TordeRa.Models;

public enum DatabaseKind
{
    SQLite,
    Access,
    SqlServer,
    MySql,
    PostgreSql
}

public enum DatabaseConversionConflictMode
{
    Append,
    ClearAndAppend,
    SkipExistingByPrimaryKey,
    UpdateExistingByPrimaryKey
}

public enum MySqlDumpInsertMode
{
    Insert,
    InsertIgnore,
    Replace,
    Upsert
}
