/*
 * Writes a DataTable as CSV in UTF-8 with a byte-order mark, header row first.
 */
using System.Text;

namespace TordeRa.Services;

/// <summary>
/// Rows in the Deleted state are skipped, and an existing file is replaced.
/// </summary>
public static class CsvExportService{public static void Export(System.Data.DataTable table,string path){using var w=new StreamWriter(path,false,new UTF8Encoding(true));w.WriteLine(string.Join(",",table.Columns.Cast<System.Data.DataColumn>().Select(c=>Csv(c.ColumnName))));foreach(System.Data.DataRow r in table.Rows)if(r.RowState!=System.Data.DataRowState.Deleted)w.WriteLine(string.Join(",",r.ItemArray.Select(v=>Csv(v))));}
/// <summary>
/// Every field is quoted and inner quotes are doubled; null and DBNull both give an empty quoted
/// field.
/// </summary>
internal static string Csv(object? v){var s=v==null||v==DBNull.Value?"":Convert.ToString(v)??"";return "\""+s.Replace("\"","\"\"")+"\"";}}
