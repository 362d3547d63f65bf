/*
 * Reads the first rows of one table from a source and a target database and compares them cell by
 * cell, pairing rows by position and checking only the columns both sides share. The result gives
 * the table name, the number of rows compared, a count of differing cells and a list of readable
 * hints.
 */
using TordeRa.Core;
using TordeRa.Models;
using System.Data;
namespace TordeRa.Services;
public sealed class MigrationRowDiffHintService
{
    public async Task<RowDiffHint> CompareAsync(DatabaseProviderFactory factory, DatabaseConnectionInfo source, DatabaseConnectionInfo target, string table, int limit = 50, CancellationToken ct = default)
    {
        int take = Math.Max(1, limit);
        var s = await factory.Get(source.Kind).GetTableDataAsync(source, table, take, 0, ct);
        var t = await factory.Get(target.Kind).GetTableDataAsync(target, table, take, 0, ct);
        var common = s.Columns.Cast<DataColumn>().Select(x=>x.ColumnName).Where(x=>t.Columns.Contains(x)).ToArray();
        int rows = Math.Min(s.Rows.Count,t.Rows.Count); int diffs=0; var hints=new List<string>();
        // Values are compared as text, so 1 and "1" match. The diffs count keeps growing after the
        // list stops at 100 hints.
        for(int i=0;i<rows;i++) foreach(string c in common){string a=Value(s.Rows[i][c]); string b=Value(t.Rows[i][c]); if(a==b)continue; diffs++; if(hints.Count<100) hints.Add($"Row {i+1}, {c}: source={Clip(a)} | target={Clip(b)}");}
        // This note is added even when the hint list is already full, so the list can hold 101
        // entries.
        if(s.Rows.Count!=t.Rows.Count)hints.Add($"Sample row count differs: {s.Rows.Count} vs {t.Rows.Count}.");
        return new(table,rows,diffs,hints);
    }
    /// <summary>
    /// Null and DBNull both show as &lt;NULL&gt;. Clip keeps the first 80 characters, so a
    /// 100-character value becomes 80 characters plus an ellipsis.
    /// </summary>
    static string Value(object? v)=>v is null or DBNull?"<NULL>":Convert.ToString(v)??""; static string Clip(string s)=>s.Length<=80?s:s[..80]+"…";
}
