/*
 * Holds one table's validation outcome as an immutable record: table name, pass flag and messages.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using MySqlConnector;
using Npgsql;
using System.Data.Common;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace TordeRa.Services;

/// <summary>
/// Messages is a mutable List, so entries can still be added after construction.
/// </summary>
public sealed record ConversionValidationResult(string Table, bool Passed, List<string> Messages);
