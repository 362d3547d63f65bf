using System.Data.Common;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public static class IntegrityCheckService
{
    public static async Task<List<IntegrityCheckResult>> RunAsync(IDatabaseProvider provider,DatabaseConnectionInfo connection,CancellationToken token=default)
    {
        var results=new List<IntegrityCheckResult>(); try{await provider.TestConnectionAsync(connection,token);results.Add(new(){Check="Connection",Status="OK",Details="Connection test succeeded"});}
        catch(Exception ex){results.Add(new(){Check="Connection",Status="FAIL",Details=ex.Message});return results;}
        try{var objects=await provider.GetObjectsAsync(connection,token);results.Add(new(){Check="Schema enumeration",Status="OK",Details=$"{objects.Count} objects found"});
            var tables=objects.Where(o=>o.Type.Equals("Table",StringComparison.OrdinalIgnoreCase)).ToList();var noPk=0;var broken=0;
            // Only the first 200 tables are inspected, so both counts cover at most 200 tables. If
            // a metadata call throws, that table counts as broken and the loop goes on. A table
            // with no columns counts as lacking a primary key, because All returns true on an
            // empty set.
            foreach(var t in tables.Take(200)){try{var m=await provider.GetTableMetadataAsync(connection,t.Name,token);if(m.Columns.All(c=>!c.IsPrimaryKey))noPk++;}catch{broken++;}}
            results.Add(new(){Check="Primary keys",Status=noPk==0?"OK":"WARN",Details=$"{noPk} table(s) without detected primary key"});
            results.Add(new(){Check="Metadata",Status=broken==0?"OK":"WARN",Details=$"{broken} table(s) could not be inspected"});
        }catch(Exception ex){results.Add(new(){Check="Schema enumeration",Status="FAIL",Details=ex.Message});}
        // Only the first cell of the first row is read. The check is OK only when that text is
        // "ok" in any case. Any other message, or an empty string when there are no rows, gives
        // WARN with the text as details.
        if(connection.Kind==DatabaseKind.SQLite){try{var dt=await provider.ExecuteQueryAsync(connection,"PRAGMA integrity_check;",token);var msg=dt.Rows.Count>0?Convert.ToString(dt.Rows[0][0])??"":"";results.Add(new(){Check="SQLite PRAGMA integrity_check",Status=string.Equals(msg,"ok",StringComparison.OrdinalIgnoreCase)?"OK":"WARN",Details=msg});}catch(Exception ex){results.Add(new(){Check="SQLite integrity",Status="FAIL",Details=ex.Message});}}
        return results;
    }
}
