/*
 * Creates a rollback zip for an Access database file containing a schema snapshot, a byte copy of
 * the file and a manifest. The manifest records the original path, the copy's name and the copy's
 * SHA-256. The connection kind and the file's existence are checked before any temp folder is
 * made, and the staging folder is removed in finally.
 */
using System.Security.Cryptography;using System.IO.Compression;using TordeRa.Core;using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MdbRollbackPackageV19Service
{
    public async Task<string> CreateAsync(IDatabaseProvider accessProvider,DatabaseConnectionInfo c,string outputZip,CancellationToken ct=default)
    {
        if(c.Kind!=DatabaseKind.Access)throw new ArgumentException("Access connection required.");
        var file=c.FilePath; if(string.IsNullOrWhiteSpace(file)||!File.Exists(file))throw new InvalidOperationException("Cannot resolve MDB/ACCDB file path.");
        var temp=Path.Combine(Path.GetTempPath(),"MTMDBRollback_"+Guid.NewGuid().ToString("N")); Directory.CreateDirectory(temp);
        try
        {
            // The snapshot is taken through the passed provider and saved into the staging folder,
            // so it ends up in the zip.
            var snapPath=Path.Combine(temp,"schema_snapshot.json"); await new MdbSchemaSnapshotV19Service(accessProvider).SaveAsync(c,snapPath,ct);
            var backup=Path.Combine(temp,Path.GetFileName(file)); File.Copy(file,backup,true);
            // The hash is computed over the staged copy rather than the original, so it identifies
            // exactly the bytes stored in the zip.
            var manifest=new{version="1.9",createdAt=DateTimeOffset.Now,originalCatalog=file,backupFile=Path.GetFileName(backup),sha256=Convert.ToHexString(SHA256.HashData(await File.ReadAllBytesAsync(backup,ct))),schemaSnapshot="schema_snapshot.json"};
            await File.WriteAllTextAsync(Path.Combine(temp,"manifest.json"),System.Text.Json.JsonSerializer.Serialize(manifest,new System.Text.Json.JsonSerializerOptions{WriteIndented=true}),ct);
            // An existing output is deleted first because CreateFromDirectory refuses an existing
            // destination.
            if(File.Exists(outputZip))File.Delete(outputZip);
            ZipFile.CreateFromDirectory(temp,outputZip,CompressionLevel.Optimal,false);
            return outputZip;
        }finally{try{Directory.Delete(temp,true);}catch{}}
    }
}
