/*
 * Lists the foreign keys that touch one table by reading metadata for every table-like object in
 * turn.
 */
using TordeRa.Core;
using TordeRa.Models;
using System.Threading;
namespace TordeRa.Services;
public static class ForeignKeyImpactService
{
    public static async Task<List<ForeignKeyImpactInfo>> AnalyzeAsync(IDatabaseProvider provider, DatabaseConnectionInfo c, string target, CancellationToken token = default)
    {
        var result=new List<ForeignKeyImpactInfo>();
        var objs=await provider.GetObjectsAsync(c,token);
        // Any object type containing "table", ignoring case, is scanned.
        foreach(var o in objs.Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase))) { var m=await provider.GetTableMetadataAsync(c,o.Name,token);
            // Keys declared on the target are Outgoing; keys in any table that point at the target
            // are Incoming, so a self-reference on the target adds both.
            foreach(var fk in m.ForeignKeys){ if(o.Name.Equals(target,StringComparison.OrdinalIgnoreCase)) result.Add(new("Outgoing",o.Name,fk.Name,fk.Column,fk.ReferencedTable,fk.ReferencedColumn)); if(fk.ReferencedTable.Equals(target,StringComparison.OrdinalIgnoreCase)) result.Add(new("Incoming",o.Name,fk.Name,fk.Column,fk.ReferencedTable,fk.ReferencedColumn)); } }
        return result;
    }
}
