/*
 * Declares immutable records: a source-to-target database route with copy-method flags and notes,
 * and a named set of conversion options.
 */
using System.Data.Common;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// DirectCopy and MySqlSqlDump are independent flags; both may be set.
/// </summary>
public sealed record ConversionRoute(DatabaseKind Source, DatabaseKind Target, bool DirectCopy, bool MySqlSqlDump, string Notes);

/// <summary>
/// Positional record, so profiles with identical settings compare equal.
/// </summary>
public sealed record ConversionProfile(
    string Name,
    DatabaseConversionConflictMode ConflictMode,
    bool CreateMissingTables,
    bool DropAndRecreate,
    bool CopyData,
    bool CopyIndexes,
    bool CopyForeignKeys,
    bool PreservePrimaryKey,
    bool PreserveNullability,
    bool PreserveDefaults,
    bool VerifyRowCounts,
    bool VerifySampleChecksum,
    int BatchSize);
