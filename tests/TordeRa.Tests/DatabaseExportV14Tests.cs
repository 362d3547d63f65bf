/*
 * Creates a three-row SQLite table and runs the export service once for each format, all into one
 * fresh temporary folder with a row limit of 2. It then checks the exact text of the delimited
 * files, the line count of NDJSON, a fragment of each SQL file and the single zip package.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Tests;

public class DatabaseExportV14Tests
{
    // As the export window calls it: the checked tables, a folder, the format text and the row limit.
    [Fact]
    public async Task ExportsEachFormat()
    {
        var c = TestDatabases.Sqlite();
        var p = new DatabaseProviderFactory().Get(c.Kind);
        await p.ExecuteAsync(c, "CREATE TABLE items(id INTEGER PRIMARY KEY, name TEXT NULL)");
        await p.ExecuteAsync(c, "INSERT INTO items VALUES (1,'a,b'),(2,NULL),(3,'Zoë')");
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var svc = new DatabaseExportV14Service();
        // With the limit of 2 only ids 1 and 2 are written and 'Zoë' is left out, so NDJSON has
        // two lines and the NULL name becomes an empty field.
        foreach (var format in new[] { "TSV", "NDJSON", "SCHEMA SQL", "SQL INSERT", "CSV", "PACKAGE ZIP" })
            await svc.ExportAsync(p, c, new[] { "items" }, folder, format, 2);

        // Line endings are normalized so the expected text holds whichever newline the writer
        // emits.
        Assert.Equal("id\tname\n1\ta,b\n2\t", File.ReadAllText(Path.Combine(folder, "items.tsv")).Replace("\r\n", "\n"));
        Assert.Equal("\"id\",\"name\"\n\"1\",\"a,b\"\n\"2\",\"\"\n", File.ReadAllText(Path.Combine(folder, "items.csv")).Replace("\r\n", "\n"));
        Assert.Equal(2, File.ReadAllLines(Path.Combine(folder, "items.ndjson")).Length);
        Assert.Contains("PRIMARY KEY (\"id\")", File.ReadAllText(Path.Combine(folder, "items.schema.sql")));
        Assert.Contains("INSERT INTO", File.ReadAllText(Path.Combine(folder, "items.sql")));
        Assert.Single(Directory.GetFiles(folder, "*_export_*.zip"));
    }
}
