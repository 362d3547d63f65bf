/*
 * Holds an audit summary: file count, total bytes, valid and invalid tallies, and the invalid file
 * names.
 */
using MySqlConnector;
using Npgsql;
using System.Data.Common;
using Microsoft.Data.Sqlite;

using System.Collections.Concurrent;

namespace TordeRa.Services;

/// <summary>
/// Record equality compares InvalidFiles by reference, not by the list's contents.
/// </summary>
public sealed record MySqlDumpFolderAudit(
    int Files,
    long TotalBytes,
    int Valid,
    int Invalid,
    IReadOnlyList<string> InvalidFiles);
