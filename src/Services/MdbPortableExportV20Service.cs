/*
 * Exports tables to a zip. For each table it writes a schema JSON file and an NDJSON file holding
 * up to rowLimit rows, then a manifest with per-table row counts and the length and SHA-256 of
 * each staged file. All files are staged in a fresh temp folder that finally tries to remove
 * whether the export succeeds or fails. The provider is taken from the factory by the connection's
 * kind.
 */
using System.Text;using System.Text.Json;using System.Security.Cryptography;using System.IO.Compression;using TordeRa.Core;using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MdbPortableExportV20Service
{
    private readonly DatabaseProviderFactory _f;public MdbPortableExportV20Service(DatabaseProviderFactory f)=>_f=f;
    public async Task<string> ExportAsync(DatabaseConnectionInfo c,IEnumerable<string> tables,string outputZip,int rowLimit,CancellationToken ct=default)
    {
        var p=_f.Get(c.Kind); var temp=Path.Combine(Path.GetTempPath(),"MTMDBV20_"+Guid.NewGuid().ToString("N")); Directory.CreateDirectory(temp);
        var files=new List<object>();
        try{
            foreach(var table in tables)
            {
                ct.ThrowIfCancellationRequested();
                var meta=await p.GetTableMetadataAsync(c,table,ct);
                var schemaFile=Safe(table)+".schema.json";
                await File.WriteAllTextAsync(Path.Combine(temp,schemaFile),JsonSerializer.Serialize(new{table,columns=meta.Columns,indexes=meta.Indexes,foreignKeys=meta.ForeignKeys},new JsonSerializerOptions{WriteIndented=true}),ct);
                // A rowLimit of zero or less is raised to 1, so every table is read with a
                // positive limit.
                var dt=await p.GetTableDataAsync(c,table,Math.Max(1,rowLimit),0,ct);
                var dataFile=Safe(table)+".ndjson";
                // UTF-8 without a byte order mark keeps each line plain JSON. The writer is
                // disposed at the end of each iteration, which flushes the file before the
                // manifest step reads and hashes it.
                using var w=new StreamWriter(Path.Combine(temp,dataFile),false,new UTF8Encoding(false));
                foreach(System.Data.DataRow row in dt.Rows)
                {
                    ct.ThrowIfCancellationRequested();
                    // Each row becomes one JSON object keyed by column name. A blob becomes an
                    // object holding base64 text and its hash, and DBNull becomes null.
                    var obj=dt.Columns.Cast<System.Data.DataColumn>().ToDictionary(x=>x.ColumnName,x=>JsonValue(row[x]));
                    await w.WriteLineAsync(JsonSerializer.Serialize(obj));
                }
                files.Add(new{table,schemaFile,dataFile,rows=dt.Rows.Count});
            }
            var manifestPath=Path.Combine(temp,"manifest.json");
            // Hashes every staged file except the manifest itself. This runs after all writers are
            // closed, so lengths and hashes match the final content.
            var manifestFiles=Directory.GetFiles(temp).Where(x=>!x.EndsWith("manifest.json",StringComparison.OrdinalIgnoreCase)).Select(x=>new{file=Path.GetFileName(x),length=new FileInfo(x).Length,sha256=Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(x)))}).ToList();
            await File.WriteAllTextAsync(manifestPath,JsonSerializer.Serialize(new{version="2.0",exportedAt=DateTimeOffset.Now,source=c.Name,kind=c.Kind.ToString(),tables=files,files=manifestFiles},new JsonSerializerOptions{WriteIndented=true}),ct);
            // An existing zip is deleted first because CreateFromDirectory throws when the
            // destination exists. Passing false keeps the temp folder name out of the entry paths.
            if(File.Exists(outputZip))File.Delete(outputZip); ZipFile.CreateFromDirectory(temp,outputZip,CompressionLevel.Optimal,false); return outputZip;
        }finally{try{Directory.Delete(temp,true);}catch{}}
    }
    private static object? JsonValue(object? v)=>v is byte[] b?new{type="blob",base64=Convert.ToBase64String(b),sha256=Convert.ToHexString(SHA256.HashData(b))}:v is DBNull?null:v;
    /// <summary>
    /// Whitespace also becomes '_', so a table named "Order Items" is written as
    /// Order_Items.schema.json and Order_Items.ndjson.
    /// </summary>
    private static string Safe(string s)=>string.Concat(s.Select(ch=>Path.GetInvalidFileNameChars().Contains(ch)||char.IsWhiteSpace(ch)?'_':ch));
}
