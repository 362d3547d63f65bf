/*
 * Builds a small schema or query and runs it through the services behind the snapshot and
 * parameter menus, then checks the result. The snapshot must script a table before the view that
 * reads it and must leave indexes out. Parameter detection must not read a PostgreSQL :: cast as a
 * parameter.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Tests;

/// <summary>
/// Generate Migration Snapshot and the SQL Parameter Runner through the services their menu
/// handlers call.
/// </summary>
public class SchemaSnapshotJobTests
{
    [Fact]
    public async Task MigrationSnapshotScriptsTablesThenViews()
    {
        var c = TestDatabases.Sqlite();
        var p = new DatabaseProviderFactory().Get(DatabaseKind.SQLite);
        await p.ExecuteAsync(c, "CREATE TABLE people(id INTEGER PRIMARY KEY, name TEXT); CREATE VIEW v_people AS SELECT name FROM people; CREATE INDEX ix_name ON people(name);");
        var sql = await MigrationScriptService.BuildSnapshotAsync(p, c);
        // table > 0 rules out both a missing statement (-1) and one at the very start, and the
        // view must appear after the table.
        var table = sql.IndexOf("CREATE TABLE people(id INTEGER PRIMARY KEY, name TEXT)", StringComparison.Ordinal);
        Assert.True(table > 0 && sql.IndexOf("CREATE VIEW v_people", StringComparison.Ordinal) > table, sql);
        Assert.DoesNotContain("ix_name", sql);
    }

    [Fact]
    public async Task ParameterRunnerSkipsPostgreSqlCasts()
    {
        var sql = "SELECT '5'::int + :n AS total, :n::text AS label";
        Assert.Equal(new[] { ":n" }, SqlParameterService.Detect(sql));
        // Filling :n with 2 should give '5'::int + 2 = 7 and 2::text = '2' on the PostgreSQL
        // server.
        var filled = SqlParameterService.ApplyLiteralPreview(sql, SqlParameterService.Detect(sql).ToDictionary(k => k, _ => "2"));
        var c = TestDatabases.Postgres();
        var row = (await new DatabaseProviderFactory().Get(DatabaseKind.PostgreSql).ExecuteQueryAsync(c, filled)).Rows[0];
        Assert.Equal((7, "2"), (Convert.ToInt32(row["total"]), (string)row["label"]));
    }
}
