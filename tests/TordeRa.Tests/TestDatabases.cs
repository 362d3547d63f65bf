/*
 * Gives each test its own database. SQLite gets a path to a new file under the temp folder. MySQL
 * and PostgreSQL first connect to the configured server, create a freshly named database there,
 * and then return connection info aimed at it. Server strings come from environment variables,
 * with local defaults when those are unset.
 */
using MySqlConnector;
using Npgsql;
using TordeRa.Models;

namespace TordeRa.Tests;

/// <summary>
/// Connections for tests: a new SQLite file, or a new database on the MariaDB and PostgreSQL
/// servers that .ci/run starts (connection strings from TORDERA_MYSQL and TORDERA_POSTGRES).
/// </summary>
public static class TestDatabases
{
    public static string MySqlServer => Environment.GetEnvironmentVariable("TORDERA_MYSQL") ?? "Server=127.0.0.1;Port=3306;Database=tordera_test;User ID=tordera;Password=tordera";
    public static string PostgresServer => Environment.GetEnvironmentVariable("TORDERA_POSTGRES") ?? "Host=127.0.0.1;Port=5432;Database=tordera_test;Username=tordera;Password=tordera";

    /// <summary>
    /// A 't' plus the first 12 of a GUID's 32 hex digits gives a random name that begins with a
    /// letter.
    /// </summary>
    static string NewName() => "t" + Guid.NewGuid().ToString("N").Substring(0, 12);

    public static DatabaseConnectionInfo Sqlite()
    {
        var path = Path.Combine(Path.GetTempPath(), NewName() + ".db");
        // Only a path is chosen here, and nothing is written to disk.
        return new DatabaseConnectionInfo { Name = Path.GetFileName(path), Kind = DatabaseKind.SQLite, FilePath = path, ConnectionString = "Data Source=" + path };
    }

    public static DatabaseConnectionInfo MySql()
    {
        var name = NewName();
        using (var db = new MySqlConnection(MySqlServer))
        {
            db.Open();
            using var cmd = new MySqlCommand($"CREATE DATABASE `{name}` CHARACTER SET utf8mb4", db);
            cmd.ExecuteNonQuery();
        }
        // The server connection is already disposed here; the builder keeps host and credentials
        // and switches Database to the new name.
        var b = new MySqlConnectionStringBuilder(MySqlServer) { Database = name };
        return new DatabaseConnectionInfo { Name = name, Kind = DatabaseKind.MySql, ConnectionString = b.ConnectionString };
    }

    public static DatabaseConnectionInfo Postgres()
    {
        var name = NewName();
        using (var db = new NpgsqlConnection(PostgresServer))
        {
            db.Open();
            using var cmd = new NpgsqlCommand($"CREATE DATABASE \"{name}\"", db);
            cmd.ExecuteNonQuery();
        }
        // Same pattern as MySql: the server string is reused with only the Database key changed.
        var b = new NpgsqlConnectionStringBuilder(PostgresServer) { Database = name };
        return new DatabaseConnectionInfo { Name = name, Kind = DatabaseKind.PostgreSql, ConnectionString = b.ConnectionString };
    }
}
