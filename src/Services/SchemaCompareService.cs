/*
 * Fetches the object lists of two connections, which may be of different database kinds, and
 * returns a table marking each object as only left, only right, or in both.
 */
using System.Data;
using TordeRa.Core;
using TordeRa.Models;
namespace TordeRa.Services;
public static class SchemaCompareService{
 /// <summary>
 /// Matching uses a trimmed, lower-cased type|name key, so case and outer spaces are ignored and
 /// duplicates keep their first object. Rows follow key order. Both means the name exists on each
 /// side, not that definitions match.
 /// </summary>
 public static async Task<DataTable> CompareAsync(DatabaseProviderFactory factory,DatabaseConnectionInfo left,DatabaseConnectionInfo right,CancellationToken token=default){var lo=await factory.Get(left.Kind).GetObjectsAsync(left,token);var ro=await factory.Get(right.Kind).GetObjectsAsync(right,token);var t=new DataTable("SchemaDiff");t.Columns.Add("Status");t.Columns.Add("Type");t.Columns.Add("Object");t.Columns.Add("Left");t.Columns.Add("Right");var lm=lo.GroupBy(x=>Key(x.Type,x.Name)).ToDictionary(g=>g.Key,g=>g.First());var rm=ro.GroupBy(x=>Key(x.Type,x.Name)).ToDictionary(g=>g.Key,g=>g.First());foreach(var k in lm.Keys.Union(rm.Keys).OrderBy(x=>x)){bool hasL=lm.TryGetValue(k,out var a),hasR=rm.TryGetValue(k,out var b);var type=(a??b!).Type;var name=(a??b!).Name;if(!hasL)t.Rows.Add("Only Right",type,name,"",right.Name);else if(!hasR)t.Rows.Add("Only Left",type,name,left.Name,"");else t.Rows.Add("Both",type,name,left.Name,right.Name);}return t;}
 private static string Key(string type,string name)=>type.Trim().ToLowerInvariant()+"|"+name.Trim().ToLowerInvariant();
}
