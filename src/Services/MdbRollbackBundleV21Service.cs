/*
 * Builds a rollback zip holding a portable export of the given tables, a copy of the database file
 * when the source is an Access file that exists, and a manifest listing each of those files with
 * its length and SHA-256. Verify opens such a zip and checks the manifest's file list against the
 * entries. Creation stages files in a fresh temp folder that finally tries to remove, ignoring
 * errors.
 */
using System.Text.Json;using System.Security.Cryptography;using System.IO.Compression;using TordeRa.Core;using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MdbRollbackBundleV21Service
{
    private readonly DatabaseProviderFactory _f;public MdbRollbackBundleV21Service(DatabaseProviderFactory f)=>_f=f;
    public async Task<string> CreateAsync(DatabaseConnectionInfo source,IEnumerable<string> tables,string outputZip,int rows,CancellationToken ct=default)
    {
        var temp=Path.Combine(Path.GetTempPath(),"MTMDBV21ROLLBACK_"+Guid.NewGuid().ToString("N")); Directory.CreateDirectory(temp);
        try
        {
            var portable=Path.Combine(temp,"portable_tables.zip");
            // The export zip is written inside the staging folder so it is hashed and bundled like
            // the other files. A rows value below 1 becomes 1.
            await new MdbPortableExportV20Service(_f).ExportAsync(source,tables,portable,Math.Max(1,rows),ct);
            string? dbCopy=null;
            // The file list is built after the export and the copy finish but before the manifest
            // is written, so the manifest does not list itself.
            if(source.Kind==DatabaseKind.Access && !string.IsNullOrWhiteSpace(source.FilePath)&&File.Exists(source.FilePath!)){dbCopy=Path.Combine(temp,Path.GetFileName(source.FilePath!));File.Copy(source.FilePath!,dbCopy,true);}            var files=Directory.GetFiles(temp).Select(x=>new{file=Path.GetFileName(x),length=new FileInfo(x).Length,sha256=Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(x)))}).ToList();
            // includedDatabaseCopy tells a reader whether a database file is among the listed
            // files.
            await File.WriteAllTextAsync(Path.Combine(temp,"rollback_manifest.json"),JsonSerializer.Serialize(new{version="2.1",createdAt=DateTimeOffset.Now,source=source.Name,kind=source.Kind.ToString(),tables=tables.ToList(),includedDatabaseCopy=dbCopy!=null,files},new JsonSerializerOptions{WriteIndented=true}),ct);
            // An existing zip is removed first because CreateFromDirectory throws when the
            // destination exists.
            if(File.Exists(outputZip))File.Delete(outputZip); ZipFile.CreateFromDirectory(temp,outputZip,CompressionLevel.Optimal,false); return outputZip;
        }finally{try{Directory.Delete(temp,true);}catch{}}
    }
    /// <summary>
    /// Checks that the manifest entry exists and that every file it lists is in the bundle with the
    /// listed SHA-256 (compared ignoring case); returns the verdict followed by the manifest text.
    /// </summary>
    public string Verify(string zipPath){using var z=ZipFile.OpenRead(zipPath);var manifest=z.GetEntry("rollback_manifest.json"); if(manifest==null)return "Invalid rollback package: rollback_manifest.json missing."; using var r=new StreamReader(manifest.Open());var text=r.ReadToEnd();var bad=new List<string>();using var doc=JsonDocument.Parse(text);
        // Each listed entry is hashed straight from its zip stream. Missing and changed entries
        // are all collected, so the verdict names every one of them. Entries in the zip that the
        // manifest does not list are not checked.
        foreach(var f in doc.RootElement.GetProperty("files").EnumerateArray()){var name=f.GetProperty("file").GetString()??"";var e=z.GetEntry(name);if(e==null){bad.Add(name+" missing");continue;}using var s=e.Open();using var sha=SHA256.Create();if(!string.Equals(Convert.ToHexString(sha.ComputeHash(s)),f.GetProperty("sha256").GetString(),StringComparison.OrdinalIgnoreCase))bad.Add(name+" changed (SHA-256 differs)");}
        // The verdict line and the full manifest text are separated by CRLF.
        return (bad.Count==0?"Rollback package OK.":"Invalid rollback package: "+string.Join(", ",bad)+".")+"\r\n"+text;}
}
