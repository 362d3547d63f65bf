/*
 * Runs one round trip through each of the SQLite, MariaDB and PostgreSQL providers: create,
 * insert, list objects, page, query, and read metadata, then save rows changed in a DataTable
 * through ApplyChangesAsync and read them back. A separate SQLite test checks that values come
 * back in the storage class SQLite actually holds them in.
 */
using System.Data;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Tests;

public class ProviderTests
{
    [Fact] public Task SqliteProvider() => RoundTrip(TestDatabases.Sqlite());
    [Fact] public Task MariaDbProvider() => RoundTrip(TestDatabases.MySql());
    [Fact] public Task PostgreSqlProvider() => RoundTrip(TestDatabases.Postgres());

    // DECIMAL(10,2) holding 5, 7 and 12.75 is stored as INTEGER, INTEGER and REAL: each value comes
    // back as stored, text stays typed for the table tab's filter, and an edited row saves.
    [Fact]
    public async Task SqliteValuesArriveAsStored()
    {
        var c = TestDatabases.Sqlite();
        var p = new DatabaseProviderFactory().Get(c.Kind);
        await p.ExecuteAsync(c, "CREATE TABLE m(id INTEGER PRIMARY KEY, amount DECIMAL(10,2), name TEXT); INSERT INTO m(amount, name) VALUES (5,'a'),(7,'b'),(12.75,'c')");
        var data = await p.GetTableDataAsync(c, "m");
        // SQLite keeps 5 and 7 as integers and 12.75 as a real despite the DECIMAL declaration, so
        // they arrive as long and double.
        Assert.Equal(new object[] { 5L, 7L, 12.75 }, data.Rows.Cast<DataRow>().Select(r => r["amount"]));
        Assert.Equal(typeof(string), data.Columns["name"]!.DataType);
        data.Rows[0]["amount"] = 5.5;
        // Changing one cell marks just that row as modified, so ApplyChangesAsync reports exactly
        // one update.
        Assert.Equal(1, (await p.ApplyChangesAsync(c, "m", data, await p.GetTableMetadataAsync(c, "m"))).Updated);
        Assert.Equal(new object[] { 5.5, 7L, 12.75 }, (await p.ExecuteQueryAsync(c, "SELECT amount FROM m ORDER BY id")).Rows.Cast<DataRow>().Select(r => r[0]));
    }

    static async Task RoundTrip(DatabaseConnectionInfo c)
    {
        var p = new DatabaseProviderFactory().Get(c.Kind);
        await p.ExecuteAsync(c, "CREATE TABLE people(id INT PRIMARY KEY, name VARCHAR(50) NULL)");
        var insert = await p.ExecuteAsync(c, "INSERT INTO people(id, name) VALUES (1,'ann'),(2,'bob'),(3,'cy')");
        Assert.Equal(3, insert.AffectedRows);

        Assert.Contains(await p.GetObjectsAsync(c), o => o.Name == "people" && o.Type == "table");
        // Called with 2 and 1, the method returns two of the three rows.
        var page = await p.GetTableDataAsync(c, "people", 2, 1);
        Assert.Equal(2, page.Rows.Count);
        var query = await p.ExecuteAsync(c, "SELECT name FROM people WHERE id = 2");
        Assert.Equal("bob", query.Table.Rows[0][0]);

        var meta = await p.GetTableMetadataAsync(c, "people");
        Assert.Equal(new[] { "id", "name" }, meta.Columns.Select(x => x.Name));
        Assert.True(meta.Columns[0].IsPrimaryKey);
        Assert.False(meta.Columns[1].IsPrimaryKey);

        var data = await p.GetTableDataAsync(c, "people");
        // Convert.ToInt32 keeps the lookup working whatever integer type a provider returns for
        // id.
        data.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["id"]) == 1)["name"] = "anne";
        data.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["id"]) == 3).Delete();
        data.Rows.Add(4, "dee");
        var saved = await p.ApplyChangesAsync(c, "people", data, meta);
        // One edited, one deleted and one added row give exactly one insert, one update and one
        // delete.
        Assert.Equal((1, 1, 1), (saved.Inserted, saved.Updated, saved.Deleted));

        var after = await p.ExecuteQueryAsync(c, "SELECT id, name FROM people ORDER BY id");
        Assert.Equal(new[] { "1:anne", "2:bob", "4:dee" }, after.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0]) + ":" + r[1]));
    }
}
