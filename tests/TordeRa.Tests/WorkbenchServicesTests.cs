/*
 * Calls the workbench services directly, with in-memory tables, temporary SQLite databases or
 * plain strings, and checks what they return or persist. AppDataFile records one file under
 * LocalApplicationData/TordeRa when it is created and, on dispose, writes the saved bytes back or
 * deletes the file if it did not exist before. Tests that persist data create it with using before
 * doing anything else, so the file is restored after the test body. Theories cover the text
 * helpers case by case.
 */
using System.Data;
using System.IO.Compression;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Tests;

/// <summary>
/// The main window's workbench services, called as its menu handlers call them. Services that keep
/// files under the user's application data folder get that file put back as it was afterwards.
/// </summary>
public class WorkbenchServicesTests
{
    /// <summary>
    /// The constructor records the file's bytes or null, and Dispose either rewrites those bytes or
    /// deletes the file.
    /// </summary>
    sealed class AppDataFile : IDisposable
    {
        readonly string _path; readonly byte[]? _saved;
        public AppDataFile(string name) { _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", name); _saved = File.Exists(_path) ? File.ReadAllBytes(_path) : null; }
        public void Dispose() { if (_saved is null) File.Delete(_path); else File.WriteAllBytes(_path, _saved); }
    }

    /// <summary>
    /// One factory is shared by all tests, and each provider is fetched by connection kind.
    /// </summary>
    static readonly DatabaseProviderFactory Factory = new();

    [Fact]
    public void SavedWorkspaceRestoresItsTabs()
    {
        using var _ = new AppDataFile("workspace.json");
        var c = TestDatabases.Sqlite();
        var session = new WorkspaceSession { Connections = { c } };
        session.Tabs.Add(new WorkspaceTabSnapshot { ConnectionName = c.Name, Kind = c.Kind, Type = "Table", Title = "people", TableName = "people" });
        session.Tabs.Add(new WorkspaceTabSnapshot { ConnectionName = c.Name, Kind = c.Kind, Type = "Query", Title = "Query 2", Sql = "SELECT 1;" });
        new WorkspaceSessionService().Save(session);

        // A new service instance loads the session, so the tabs must come back from the saved
        // file, not from memory.
        var restored = new WorkspaceSessionService().Load()!;
        Assert.Equal(c.ConnectionString, restored.Connections.Single().ConnectionString);
        // Missing values print as empty, so the table tab reads "Table:people:" and the query tab
        // "Query::SELECT 1;".
        Assert.Equal(new[] { "Table:people:", "Query::SELECT 1;" }, restored.Tabs.Select(t => $"{t.Type}:{t.TableName}:{t.Sql}"));
        Assert.All(restored.Tabs, t => Assert.Equal((c.Name, DatabaseKind.SQLite), (t.ConnectionName, t.Kind)));
    }

    [Fact]
    public void QueryHistorySurvivesANewStart()
    {
        using var _ = new AppDataFile("settings.json");
        var settings = new SettingsService().Load();
        var history = settings.QueryHistory.ToList();
        // The query text includes a new GUID, so it cannot already be in the history, and finding
        // it first after a new load proves it was saved.
        var sql = "SELECT " + Guid.NewGuid().ToString("N") + ";";
        QueryHistoryService.Add(history, sql, 100);
        settings.QueryHistory = history.Take(100).ToList(); new SettingsService().Save(settings);
        Assert.Equal(sql, new SettingsService().Load().QueryHistory[0]);
    }

    [Fact]
    public void QueryHistoryMovesARepeatToTheFrontAndKeepsTheCap()
    {
        var history = new List<string> { "SELECT 2", "SELECT 1", "SELECT 0" };
        // The padded text is trimmed, matched to the existing "SELECT 1" and moved to the front
        // without making a duplicate.
        QueryHistoryService.Add(history, "  SELECT 1 \n", 100);
        Assert.Equal(new[] { "SELECT 1", "SELECT 2", "SELECT 0" }, history);
        // With a cap of 2, "SELECT 3" goes in front and the list is cut to two, which drops
        // "SELECT 2" and "SELECT 0".
        QueryHistoryService.Add(history, "SELECT 3", 2);
        Assert.Equal(new[] { "SELECT 3", "SELECT 1" }, history);
    }

    [Fact]
    public void AuditLogShowsEntriesNewestFirstAndClears()
    {
        using var _ = new AppDataFile("audit-log.jsonl");
        var log = new AuditLogService();
        log.Write(new AuditLogEntry { Action = "Connect", Connection = "a", Kind = DatabaseKind.SQLite, Details = "Connection opened" });
        log.Write(new AuditLogEntry { Action = "Query", Connection = "a", Kind = DatabaseKind.SQLite, Details = "SELECT 1", Success = false, DurationMs = 7 });
        // Load(1) returns one row, and it is the second entry written, which shows that the newest
        // entry comes first; Success and DurationMs come back as bool and long.
        var data = new AuditLogService().Load(1);
        Assert.Equal(1, data.Rows.Count);
        Assert.Equal(("Query", "SELECT 1", false, 7L), ((string)data.Rows[0]["Action"], (string)data.Rows[0]["Details"], (bool)data.Rows[0]["Success"], (long)data.Rows[0]["DurationMs"]));
        log.Clear();
        // After Clear, even a limit of 1500 returns no rows.
        Assert.Equal(0, log.Load(1500).Rows.Count);
    }

    // The converter's favorites and history files, when they cannot be read, are reported and
    // kept, not overwritten with the one new entry.
    [Fact]
    public void MigrationFavoritesAndHistoryKeepAnUnreadableFile()
    {
        using var favorites = new AppDataFile("migration-favorites.json");
        using var history = new AppDataFile("migration-history.json");
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa");
        Directory.CreateDirectory(dir);
        // Both files get the same truncated JSON, which cannot be parsed.
        foreach (var file in new[] { "migration-favorites.json", "migration-history.json" }) File.WriteAllText(Path.Combine(dir, file), "[{\"Name\":");
        Assert.ThrowsAny<Exception>(() => new MigrationFavoriteService().Save(new MigrationFavorite("f", Guid.NewGuid(), Guid.NewGuid(), new[] { "t" }, DateTimeOffset.UtcNow)));
        Assert.ThrowsAny<Exception>(() => new MigrationHistoryService().Append(new MigrationHistoryEntry(Guid.NewGuid(), DateTimeOffset.UtcNow, null, "a", DatabaseKind.SQLite, "b", DatabaseKind.SQLite, 1, 0, 1, 0, "Completed", "")));
        // Both files must still hold exactly the truncated text after the failed saves.
        Assert.All(new[] { "migration-favorites.json", "migration-history.json" }, file => Assert.Equal("[{\"Name\":", File.ReadAllText(Path.Combine(dir, file))));
    }

    [Fact]
    public async Task BackupCopyOpensWithTheSameRows()
    {
        var c = TestDatabases.Sqlite(); var p = Factory.Get(c.Kind);
        await p.ExecuteAsync(c, "CREATE TABLE people(id INTEGER PRIMARY KEY, name TEXT); INSERT INTO people VALUES (1,'ann'),(2,'bob');");
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // The zip is extracted into the same folder, so the copy sits there under the original
        // file name.
        var zip = new BackupService().BackupFileDatabase(c, folder, createZip: true);
        ZipFile.ExtractToDirectory(zip, folder);
        var copy = Path.Combine(folder, Path.GetFileName(c.FilePath)!);
        var rows = await p.ExecuteQueryAsync(new DatabaseConnectionInfo { Kind = c.Kind, FilePath = copy, ConnectionString = "Data Source=" + copy }, "SELECT id, name FROM people ORDER BY id");
        Assert.Equal(new[] { "1:ann", "2:bob" }, rows.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]));
        // A database info taken fresh from TestDatabases.Sqlite(), with nothing run on it yet, is
        // expected to make the backup throw FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => new BackupService().BackupFileDatabase(TestDatabases.Sqlite(), folder, createZip: true));
    }

    /// <summary>
    /// DELETE or UPDATE without WHERE, DROP and TRUNCATE count as destructive in any case, even
    /// after a comment or in a later statement. Keywords inside a string literal or comment do not
    /// count, and neither does ON DELETE in a table definition.
    /// </summary>
    [Theory]
    [InlineData("DELETE FROM people", true)]
    [InlineData("UPDATE people SET name = 'x'", true)]
    [InlineData("-- cleanup\nDROP TABLE people", true)]
    [InlineData("truncate people", true)]
    [InlineData("SELECT 1; delete from people;", true)]
    [InlineData("DELETE FROM people WHERE id = 1", false)]
    [InlineData("UPDATE people SET name = 'x' WHERE id = 1; SELECT * FROM people", false)]
    [InlineData("SELECT 'DROP TABLE people' AS note -- delete everything", false)]
    [InlineData("CREATE TABLE child(id INT REFERENCES people(id) ON DELETE CASCADE)", false)]
    public void DestructiveSqlNeedsConfirmation(string sql, bool destructive) => Assert.Equal(destructive, QuerySafetyService.IsDestructive(sql));

    [Theory]
    [InlineData("SELECT 1", 1)]
    [InlineData("SELECT 1; SELECT 2;", 2)]
    [InlineData("SELECT 'a;b'; SELECT \"c;d\" FROM t", 2)]
    [InlineData("SELECT 1 -- one; two\n; /* x; y */ SELECT 2", 2)]
    [InlineData("SELECT 1; -- done;\n/* end */", 1)]
    [InlineData("  ;; ", 0)]
    public void CountStatementsIgnoresSemicolonsInStringsAndComments(string sql, int count) => Assert.Equal(count, QueryTabToolsService.CountStatements(sql));

    [Fact]
    public void CommentUncommentAndNormalizeQueryText()
    {
        var sql = "SELECT id,\n\n    name\nFROM people";
        var commented = QueryTabToolsService.CommentSelection(sql);
        // "-- " goes after each line's leading indentation and blank lines stay as they are, so
        // UncommentSelection can restore the exact text.
        Assert.Equal("-- SELECT id,\n\n    -- name\n-- FROM people", commented);
        Assert.Equal(sql, QueryTabToolsService.UncommentSelection(commented));
        // The whole text is trimmed, and each line loses trailing whitespace and collapses inner
        // runs of spaces and tabs. Indentation and the text inside quotes are kept, and blank or
        // whitespace-only lines shrink to a single blank line.
        Assert.Equal("SELECT id, 'a  b'\n    FROM people\n\nWHERE id = 1;", QueryTabToolsService.NormalizeWhitespace("\n SELECT   id,\t'a  b'  \n    FROM  people\n\n \n\nWHERE id =   1;  \n"));
    }

    [Fact]
    public async Task ProfileGoesIntoThePlanHistory()
    {
        using var _ = new AppDataFile("query-plan-history.json");
        var c = TestDatabases.Sqlite(); var p = Factory.Get(c.Kind);
        await p.ExecuteAsync(c, "CREATE TABLE people(id INTEGER PRIMARY KEY, name TEXT); INSERT INTO people VALUES (1,'ann'),(2,'bob');");
        var profile = await QueryProfilerService.RunAsync(p, c, "SELECT name FROM people WHERE id > 0;");
        // The SELECT returns 2 rows and 1 column, and its plan mentions the table.
        Assert.Equal((2, 1), (profile.Rows, profile.Columns));
        Assert.Contains("people", profile.Plan);
        var insert = await QueryProfilerService.RunAsync(p, c, "INSERT INTO people(name) VALUES ('cy')");
        // The INSERT reports 1 affected row and no plan.
        Assert.Equal((1, ""), (insert.Rows, insert.Plan));
        var history = new QueryPlanHistoryService();
        // Both runs are recorded in the plan history, newest first.
        Assert.Equal(new[] { insert.Sql, profile.Sql }, history.Load().Take(2).Select(x => x.Sql));
        history.Clear();
        Assert.Empty(history.Load());
    }

    [Fact]
    public void MaskedCopyMasksEmailsAndOtherValues()
    {
        var dt = new DataTable();
        dt.Columns.Add("email", typeof(string));
        dt.Rows.Add("ann@x.org"); dt.Rows.Add("@team"); dt.Rows.Add("secret");
        Assert.Equal(new object[] { "a***@x.org", "***@team", "se****" }, DataMaskingService.CreateMaskedCopy(dt).Rows.Cast<DataRow>().Select(r => r[0]));
    }

    [Fact]
    public void ResultStatisticsPerColumn()
    {
        var dt = new DataTable();
        dt.Columns.Add("n", typeof(int)); dt.Columns.Add("s", typeof(string));
        dt.Rows.Add(10, "b"); dt.Rows.Add(2, "a"); dt.Rows.Add(DBNull.Value, "b");
        var stats = ResultStatisticsService.Build(dt).Rows;
        // For n (10, 2, NULL): 2 values, 1 null, Min "2" and Max "10" by number, not by text; the
        // sum is 12 and the average 12 / 2 = 6, over non-null values only.
        Assert.Equal((2, 1, 2, "2", "10", 12.0, 6.0), ((int)stats[0]["Values"], (int)stats[0]["Nulls"], (int)stats[0]["Distinct"], (string)stats[0]["Min"], (string)stats[0]["Max"], (double)stats[0]["Sum"], (double)stats[0]["Average"]));
        // For s: 3 values, 2 distinct, Min "a", Max "b", and no Sum for a text column.
        Assert.Equal((3, 0, 2, "a", "b", true), ((int)stats[1]["Values"], (int)stats[1]["Nulls"], (int)stats[1]["Distinct"], (string)stats[1]["Min"], (string)stats[1]["Max"], stats[1].IsNull("Sum")));
    }

    [Fact]
    public async Task RelationshipsAndDependenciesFollowForeignKeysAndViews()
    {
        var c = TestDatabases.Sqlite(); var p = Factory.Get(c.Kind);
        await p.ExecuteAsync(c, "CREATE TABLE people(id INT PRIMARY KEY, name TEXT); CREATE TABLE orders(id INT PRIMARY KEY, person_id INT REFERENCES people(id));");
        await p.ExecuteAsync(c, "CREATE VIEW order_people AS SELECT o.id, p.name FROM orders o JOIN people p ON p.id = o.person_id");

        var fk = Assert.Single(await RelationshipExplorerService.LoadAsync(p, c));
        Assert.Equal(("orders", "person_id", "people", "id"), (fk.Table, fk.Column, fk.ReferencedTable, fk.ReferencedColumn));
        var links = await ObjectDependencyService.ScanAsync(p, c);
        // Links come from both the foreign key and the view's joins, sorted by length and then by
        // text so the order is fixed.
        Assert.Equal(new[] { "orders>people", "order_people>orders", "order_people>people" }, links.Select(x => x.Object + ">" + x.DependsOn).OrderBy(x => x.Length).ThenBy(x => x));
    }

    [Fact]
    public void ScratchpadSavesTheQueryAsAFile()
    {
        // Save returns the path it wrote, and the finally block deletes it even if an assertion
        // fails.
        var path = QueryScratchpadService.Save($"query_{Guid.NewGuid():N}", "SELECT 1;");
        try { Assert.Equal("SELECT 1;", File.ReadAllText(path)); Assert.EndsWith(".sql", path); }
        finally { File.Delete(path); }
    }

    [Fact]
    public void RecoverySnapshotsSaveListAndDelete()
    {
        using var _ = new AppDataFile("query-recovery-v13.json");
        QueryRecoveryV13Service.Save("Query 1", "db", "SELECT 1");
        QueryRecoveryV13Service.Save("Query 2", "db", "SELECT 2");
        var items = QueryRecoveryV13Service.Load();
        // Load lists the newest snapshot first, so items[0] is "SELECT 2".
        Assert.Equal(new[] { "SELECT 2", "SELECT 1" }, items.Take(2).Select(x => x.Sql));
        QueryRecoveryV13Service.Delete(items[0].Id);
        // Deleting by Id removes only that snapshot, which leaves "SELECT 1" at the front.
        Assert.Equal("SELECT 1", QueryRecoveryV13Service.Load()[0].Sql);
    }
}
