/*
 * Exercises the MDB tooling services against throwaway databases from TestDatabases and fresh temp
 * folders. The tests cover four areas: profile and rule stores round-tripped through JSON, an
 * Access schema template exported and compared with a narrower table, BLOB columns exported to
 * files and then verified and restored through their manifest, and zip bundles whose entries and
 * manifests are opened and read. Every test builds its own database or unique name, so the only
 * thing they share is the provider factory. The two store tests delete their entry in a finally
 * block and then check that it is gone.
 */
using System.Data;
using System.IO.Compression;
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Tests;

public class MdbToolsTests
{
    /// <summary>
    /// One factory serves every test; Get(kind) hands back the provider that runs SQL against a
    /// connection of that kind.
    /// </summary>
    static readonly DatabaseProviderFactory Factory = new();

    /// <summary>
    /// Each call creates a new empty folder under the temp path, named with a fresh GUID, so
    /// exports from different tests or runs never collide; nothing removes these folders.
    /// </summary>
    static string TempDir() { var d = Path.Combine(Path.GetTempPath(), "mdbt" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }

    [Fact]
    public void V20ProfileSavesAndLoadsBack()
    {
        var svc = new MdbMigrationProfileV20Service();
        // The GUID-based name keeps this profile apart from any other the store already lists, so
        // the Contains check can only match this save.
        var name = "t" + Guid.NewGuid().ToString("N");
        var p = new MdbV20MigrationProfile { Name = name, SourceConnectionId = Guid.NewGuid(), TargetConnectionId = Guid.NewGuid(), Tables = ["a", "b"], NormalizeUnicode = true, TrimText = true, EmptyToNull = false, MaxBlobMb = 5, EnableResume = true, ContinueOnError = true, BatchSize = 250 };
        try
        {
            svc.Save(p);
            Assert.Contains(name, svc.Names());
            var back = svc.Load(name)!;
            // Comparing the JSON text of the original and the loaded copy checks every serialised
            // property in one assertion, including the table list and the numeric options.
            Assert.Equal(System.Text.Json.JsonSerializer.Serialize(p), System.Text.Json.JsonSerializer.Serialize(back));
            // The test never sets UpdatedAt, so a non-default value here must have come through
            // Save and Load.
            Assert.NotEqual(default, back.UpdatedAt);
        }
        finally { svc.Delete(name); }
        // After Delete, Load on the unknown name returns null rather than throwing.
        Assert.Null(svc.Load(name));
    }

    [Fact]
    public void V21RuleSavesAndLoadsBack()
    {
        var svc = new MdbMigrationRulesV21Service();
        var name = "t" + Guid.NewGuid().ToString("N");
        var r = new MdbV21MigrationRule { Name = name, SourceConnectionId = Guid.NewGuid(), TargetConnectionId = Guid.NewGuid(), Tables = ["orders"], Column = "code", Transform = "Replace", Find = "a", Replace = "b", NormalizeUnicode = true, BatchSize = 500, MaxBlobMb = 0, ContinueOnError = true, EnableResume = true, DetectDeletes = true };
        try
        {
            svc.Save(r);
            Assert.Contains(name, svc.Names());
            Assert.Equal(System.Text.Json.JsonSerializer.Serialize(r), System.Text.Json.JsonSerializer.Serialize(svc.Load(name)));
            // A whitespace-only name is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => svc.Save(new MdbV21MigrationRule { Name = " " }));
        }
        finally { svc.Delete(name); }
        Assert.Null(svc.Load(name));
    }

    [Fact]
    public async Task SchemaTemplatePlansMissingColumnsAndAuditFlagsTable()
    {
        var c = TestDatabases.Sqlite();
        var p = Factory.Get(c.Kind);
        // full_t has a key, a NOT NULL column with a default, a memo and a binary column; SQLite
        // accepts these Access type names as declared types.
        await p.ExecuteAsync(c, "CREATE TABLE full_t(id LONG PRIMARY KEY, code TEXT(50) NOT NULL DEFAULT 'x', note MEMO, pic LONGBINARY)");
        // part_t lacks three of full_t's columns, has no primary key and has a NOT NULL column
        // without a default, so it trips both the plan and the audit.
        await p.ExecuteAsync(c, "CREATE TABLE part_t(id LONG, extra LONG NOT NULL)");
        var svc = new AccessSchemaTemplateService(p);
        var file = Path.Combine(TempDir(), "full_t.mdb-schema.json");
        await svc.ExportAsync(c, "full_t", file);
        var template = svc.Load(file);
        // The template keeps the source columns in declaration order.
        Assert.Equal(new[] { "id", "code", "note", "pic" }, template.Columns.Select(x => x.Name));

        var plan = await svc.BuildMissingColumnPlanAsync(c, "part_t", template);
        // The plan is free text, so only its ALTER lines are compared; id is absent because part_t
        // already has it, which leaves code, note and pic.
        var adds = plan.Split('\n').Select(x => x.Trim()).Where(x => x.StartsWith("ALTER")).ToList();
        Assert.Equal(new[] { "ALTER TABLE \"part_t\" ADD COLUMN \"code\" TEXT(50) NOT NULL DEFAULT 'x';", "ALTER TABLE \"part_t\" ADD COLUMN \"note\" MEMO;", "ALTER TABLE \"part_t\" ADD COLUMN \"pic\" LONGBINARY;" }, adds);
        // Planning against the table the template came from finds nothing to add.
        Assert.Contains("No missing columns", await svc.BuildMissingColumnPlanAsync(c, "full_t", template));

        var audit = await svc.AuditAsync(c, "part_t");
        Assert.Contains("no primary key", audit);
        Assert.Contains("extra is NOT NULL without a default", audit);
        // full_t's only NOT NULL column has a default, so its audit mentions NOT NULL nowhere.
        Assert.DoesNotContain("NOT NULL", await svc.AuditAsync(c, "full_t"));
    }

    [Theory]
    [InlineData(DatabaseKind.SQLite)]
    [InlineData(DatabaseKind.MySql)]
    public async Task BlobExportVerifiesAndRestores(DatabaseKind kind)
    {
        var c = kind == DatabaseKind.SQLite ? TestDatabases.Sqlite() : TestDatabases.MySql();
        var p = Factory.Get(c.Kind);
        await p.ExecuteAsync(c, "CREATE TABLE pics(id INT PRIMARY KEY, img BLOB NULL)");
        // Row 3 has a NULL image, which the export must skip.
        await p.ExecuteAsync(c, "INSERT INTO pics(id, img) VALUES (1, X'0102'), (2, X'FF0010'), (3, NULL)");
        var dir = TempDir();
        var items = await new BlobExportV18Service().ExportAsync(p, c, "pics", dir);
        // Each exported item pairs the key value with a file named table_column_key.bin; only rows
        // 1 and 2 appear.
        Assert.Equal(new[] { "1:pics_img_1.bin", "2:pics_img_2.bin" }, items.Select(x => x.Key + ":" + x.FileName));
        Assert.Equal(new byte[] { 0xFF, 0x00, 0x10 }, File.ReadAllBytes(Path.Combine(dir, "pics_img_2.bin")));
        // Values over maxBytes are left out.
        Assert.Single(await new BlobExportV18Service().ExportAsync(p, c, "pics", TempDir(), 2));

        // The manifest sits beside the .bin files, and verify and restore both work from it.
        var manifest = Path.Combine(dir, "pics_blob_manifest.json");
        var restore = new MdbBlobRestoreV20Service(p);
        Assert.Equal("BLOB manifest verify: OK=2, bad hash=0, missing=0", await restore.VerifyV18ManifestAsync(manifest));
        await p.ExecuteAsync(c, "UPDATE pics SET img = NULL");
        // Restore matches manifest keys against the id column and returns the number of rows
        // written back, here 2.
        Assert.Equal(2, await restore.RestoreV18ManifestAsync(c, manifest, "id", false));
        var rows = await p.ExecuteQueryAsync(c, "SELECT img FROM pics ORDER BY id");
        Assert.Equal(new byte[] { 1, 2 }, (byte[])rows.Rows[0][0]);
        // Row 3 has no manifest entry, so it stays NULL.
        Assert.Equal(DBNull.Value, rows.Rows[2][0]);

        // Overwriting file 1 breaks its hash and deleting file 2 makes it missing, which gives
        // OK=0, bad hash=1, missing=1; restore then throws instead of returning a count.
        File.WriteAllBytes(Path.Combine(dir, "pics_img_1.bin"), new byte[] { 9 });
        File.Delete(Path.Combine(dir, "pics_img_2.bin"));
        Assert.Equal("BLOB manifest verify: OK=0, bad hash=1, missing=1", await restore.VerifyV18ManifestAsync(manifest));
        await Assert.ThrowsAsync<InvalidOperationException>(() => restore.RestoreV18ManifestAsync(c, manifest, "id", false));
    }

    [Fact]
    public async Task ConnectionHealthReportsHealthyAndFailed()
    {
        var ok = await ConnectionHealthService.CheckAsync(Factory, TestDatabases.Sqlite());
        Assert.Equal("Healthy", ok.Status);
        // The path runs through folders that do not exist, so opening the database fails;
        // CheckAsync reports Failed with a message instead of throwing.
        var bad = new DatabaseConnectionInfo { Name = "bad", Kind = DatabaseKind.SQLite, ConnectionString = "Data Source=" + Path.Combine(TempDir(), "no", "such", "x.db") };
        var failed = await ConnectionHealthService.CheckAsync(Factory, bad);
        Assert.Equal(("bad", DatabaseKind.SQLite, "Failed"), (failed.Name, failed.Kind, failed.Status));
        Assert.NotEmpty(failed.Message);
    }

    /// <summary>
    /// Shared fixture for the bundle tests: items mixes text, NULL and a one-byte BLOB across three
    /// rows, and the second table's name holds a space, bracket-quoted as SQLite allows.
    /// </summary>
    static async Task<DatabaseConnectionInfo> TwoTables()
    {
        var c = TestDatabases.Sqlite();
        var p = Factory.Get(c.Kind);
        await p.ExecuteAsync(c, "CREATE TABLE items(id INTEGER PRIMARY KEY, name TEXT, data BLOB)");
        await p.ExecuteAsync(c, "INSERT INTO items VALUES (1, 'ann', X'0A'), (2, NULL, NULL), (3, 'cy', NULL)");
        await p.ExecuteAsync(c, "CREATE TABLE [odd name](k TEXT)");
        return c;
    }

    [Fact]
    public async Task PortableExportWritesSchemaRowsAndManifest()
    {
        var c = await TwoTables();
        var zip = Path.Combine(TempDir(), "bundle.zip");
        // With 2 as the last argument, items.ndjson gets two of the three rows, and the manifest
        // records "rows": 2.
        await new MdbPortableExportV20Service(Factory).ExportAsync(c, ["items", "odd name"], zip, 2);
        using var z = ZipFile.OpenRead(zip);
        // Each table gets a data entry and a schema entry; the space in "odd name" becomes an
        // underscore in the entry names.
        Assert.Equal(new[] { "items.ndjson", "items.schema.json", "manifest.json", "odd_name.ndjson", "odd_name.schema.json" }, z.Entries.Select(x => x.FullName).OrderBy(x => x));
        using var r = new StreamReader(z.GetEntry("items.ndjson")!.Open());
        var lines = r.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(2, lines.Length);
        // Row 1's BLOB is written as a base64 field; the byte 0x0A encodes as "Cg==".
        Assert.Contains("\"base64\":\"Cg==\"", lines[0]);
        Assert.Contains("\"name\":null", lines[1]);
        using var m = new StreamReader(z.GetEntry("manifest.json")!.Open());
        var manifest = m.ReadToEnd();
        Assert.Contains("\"rows\": 2", manifest);
        // The manifest lists the files beside it but not itself.
        Assert.DoesNotContain("\"file\": \"manifest.json\"", manifest);
    }

    [Fact]
    public async Task RollbackBundleCreatesAndVerifies()
    {
        var c = await TwoTables();
        var dir = TempDir();
        var svc = new MdbRollbackBundleV21Service(Factory);
        // CreateAsync returns the path of the zip it wrote, which is then opened directly.
        var zip = await svc.CreateAsync(c, ["items"], Path.Combine(dir, "rb.zip"), 10);
        using (var z = ZipFile.OpenRead(zip))
            Assert.Equal(new[] { "portable_tables.zip", "rollback_manifest.json" }, z.Entries.Select(x => x.FullName).OrderBy(x => x));
        var verified = svc.Verify(zip);
        Assert.StartsWith("Rollback package OK.", verified);
        // No database copy is included here, and Verify's report echoes that manifest field.
        Assert.Contains("\"includedDatabaseCopy\": false", verified);
        // A replaced part, then a removed one, is reported against the manifest's SHA-256.
        using (var z = ZipFile.Open(zip, ZipArchiveMode.Update)) { z.GetEntry("portable_tables.zip")!.Delete(); z.CreateEntry("portable_tables.zip"); }
        // An empty entry under the same name no longer matches the recorded hash and is reported
        // as changed; with the entry deleted, the report says missing.
        Assert.StartsWith("Invalid rollback package: portable_tables.zip changed", svc.Verify(zip));
        using (var z = ZipFile.Open(zip, ZipArchiveMode.Update)) z.GetEntry("portable_tables.zip")!.Delete();
        Assert.StartsWith("Invalid rollback package: portable_tables.zip missing", svc.Verify(zip));

        var bad = Path.Combine(dir, "bad.zip");
        using (var z = ZipFile.Open(bad, ZipArchiveMode.Create)) z.CreateEntry("other.txt");
        // A zip with no rollback manifest is rejected outright.
        Assert.StartsWith("Invalid rollback package", svc.Verify(bad));
    }
}
