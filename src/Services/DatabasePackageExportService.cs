/*
 * Builds a zip package of a connection's tables and views. The contents are every CREATE script in
 * schema.sql, optional JSON row data for each table, and a manifest.json, all staged in a
 * GUID-named temp folder that the finally block deletes. A failure on one object is recorded
 * instead of stopping the run: a failed script becomes a SQL comment, and a failed data read
 * becomes a .error.txt file.
 */
using System.IO.Compression;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public static class DatabasePackageExportService
{
    public static async Task ExportAsync(IDatabaseProvider p, DatabaseConnectionInfo c, string zipPath, bool includeData, int rowLimit, IProgress<PackageExportProgress>? progress = null, CancellationToken ct = default)
    {
        var temp = Path.Combine(Path.GetTempPath(), "MTMultiDBPkg_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(temp);
        try
        {
            var objs = await p.GetObjectsAsync(c, ct);
            // Only objects whose type is Table or View, ignoring case, are packaged. Views get a
            // script but never data.
            var selected = objs.Where(x => x.Type.Equals("Table", StringComparison.OrdinalIgnoreCase) || x.Type.Equals("View", StringComparison.OrdinalIgnoreCase)).ToList();
            var n = 0;
            var schema = new System.Text.StringBuilder();
            // MySQL checks foreign keys on CREATE TABLE, and the tables come in name order.
            if (c.Kind == DatabaseKind.MySql) schema.AppendLine("SET FOREIGN_KEY_CHECKS=0;");
            foreach (var o in selected)
            {
                ct.ThrowIfCancellationRequested();
                // SQL Server scripts are separated by GO lines, and other kinds get a blank line
                // between scripts.
                try { schema.AppendLine(await p.GetCreateScriptAsync(c,o.Name,o.Type,ct)).AppendLine(c.Kind==DatabaseKind.SqlServer?"GO":""); }
                catch(Exception ex){ schema.AppendLine($"-- {o.Type} {o.Name}: {ex.Message}"); }

                if(includeData && o.Type.Equals("Table", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        var dt = await p.GetTableDataAsync(c,o.Name,rowLimit,0,ct);
                        var json = System.Text.Json.JsonSerializer.Serialize(dt.Rows.Cast<System.Data.DataRow>().Select(r=>dt.Columns.Cast<System.Data.DataColumn>().ToDictionary(col=>col.ColumnName,col=>r[col] is DBNull?null:r[col])), new System.Text.Json.JsonSerializerOptions{WriteIndented=true});
                        await File.WriteAllTextAsync(Path.Combine(temp,Safe(o.Name)+".json"), json, System.Text.Encoding.UTF8, ct);
                    }
                    catch(Exception ex){ await File.WriteAllTextAsync(Path.Combine(temp,Safe(o.Name)+".error.txt"), ex.ToString(), ct); }
                }
                // The pre-increment makes the first report read 1 of the total, and the last one
                // reads total of total.
                progress?.Report(new PackageExportProgress(++n, selected.Count, o.Name));
            }
            // This restores the foreign-key checks that were switched off before the scripts.
            if (c.Kind == DatabaseKind.MySql) schema.AppendLine("SET FOREIGN_KEY_CHECKS=1;");
            await File.WriteAllTextAsync(Path.Combine(temp,"schema.sql"),schema.ToString(),System.Text.Encoding.UTF8,ct);
            var manifest = new { package="MT MultiDB Package", version="1.3", created=DateTime.UtcNow, connection=c.Name, provider=p.DisplayName, includeData, rowLimit, objects=selected.Count };
            await File.WriteAllTextAsync(Path.Combine(temp,"manifest.json"), System.Text.Json.JsonSerializer.Serialize(manifest,new System.Text.Json.JsonSerializerOptions{WriteIndented=true}), System.Text.Encoding.UTF8,ct);
            // Any existing zip is removed first, because CreateFromDirectory will not overwrite a
            // file.
            if(File.Exists(zipPath)) File.Delete(zipPath);
            ZipFile.CreateFromDirectory(temp, zipPath, CompressionLevel.Optimal, false);
        }
        finally { try{Directory.Delete(temp,true);}catch{} }
    }
    /// <summary>
    /// This replaces invalid file-name characters with '_', just as the export service's Sanitize
    /// does.
    /// </summary>
    private static string Safe(string n)=>string.Concat(n.Select(ch=>System.IO.Path.GetInvalidFileNameChars().Contains(ch)?'_':ch));
}
