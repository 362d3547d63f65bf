/*
 * Writes a DataTable to a file as a JSON array of objects, one per row and keyed by column name,
 * with DBNull written as null.
 */
using System.Data;
using System.Text.Json;

namespace TordeRa.Services;

public static class JsonExportService
{
    public static void Export(DataTable table,string path,bool indented=true)
    {
        var rows=table.Rows.Cast<DataRow>().Select(r=>table.Columns.Cast<DataColumn>().ToDictionary(c=>c.ColumnName,c=>r[c] is DBNull?null:r[c]));
        File.WriteAllText(path,JsonSerializer.Serialize(rows,new JsonSerializerOptions{WriteIndented=indented}));
    }
}
