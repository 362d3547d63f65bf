/*
 * Captures an Access database's tables, columns, indexes and foreign keys as a snapshot, saves it
 * as indented JSON, reads it back, and compares two snapshots. SaveAsync captures live metadata
 * before writing; Load restores a saved snapshot for Diff. The constructor rejects non-Access
 * providers.
 */
using System.Text.Json; using TordeRa.Core; using TordeRa.Models; namespace TordeRa.Services; public sealed class MdbSchemaSnapshotV19Service{ private readonly IDatabaseProvider _provider; public MdbSchemaSnapshotV19Service(IDatabaseProvider provider){ if(provider.Kind!=DatabaseKind.Access) throw new ArgumentException("Access provider required."); _provider=provider; }
 /// <summary>
 /// Objects whose Type contains "table" in any case are read one by one in name order, columns
 /// sorted by Ordinal. An index is marked primary only when its name contains "primary". The
 /// snapshot is stamped "1.9", local time and connection name.
 /// </summary>
 public async Task<MdbSchemaSnapshotV19> CaptureAsync(DatabaseConnectionInfo c, CancellationToken ct=default){ var objs=await _provider.GetObjectsAsync(c,ct); var tables=new List<MdbSnapshotTable>(); foreach(var name in objs.Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name).OrderBy(x=>x)){ var m=await _provider.GetTableMetadataAsync(c,name,ct); tables.Add(new MdbSnapshotTable(name,m.Columns.OrderBy(x=>x.Ordinal).Select(x=>new MdbSnapshotColumn(x.Name,x.DataType,x.IsNullable,x.IsPrimaryKey,x.Ordinal,x.DefaultValue)).ToList(),m.Indexes.Select(x=>new MdbSnapshotIndex(x.Name,x.Columns,x.IsUnique,x.Name.Contains("primary",StringComparison.OrdinalIgnoreCase))).ToList(),m.ForeignKeys.Select(x=>new MdbSnapshotForeignKey(x.Name,x.Column,x.ReferencedTable,x.ReferencedColumn)).ToList()));} return new MdbSchemaSnapshotV19("1.9",DateTimeOffset.Now,c.Name,tables); }
 /// <summary>
 /// Capture completes before writing, and an existing file at path is overwritten.
 /// </summary>
 public async Task SaveAsync(DatabaseConnectionInfo c,string path,CancellationToken ct=default)=>await System.IO.File.WriteAllTextAsync(path,JsonSerializer.Serialize(await CaptureAsync(c,ct),new JsonSerializerOptions{WriteIndented=true}),ct);
 /// <summary>
 /// A JSON null document throws InvalidDataException; malformed JSON throws from the serializer.
 /// </summary>
 public MdbSchemaSnapshotV19 Load(string path)=>JsonSerializer.Deserialize<MdbSchemaSnapshotV19>(File.ReadAllText(path)) ?? throw new InvalidDataException("Invalid snapshot.");
 /// <summary>
 /// Tables and columns match by name ignoring case; two names differing only in case within one
 /// snapshot make ToDictionary throw. Order is removed tables, added tables, then per shared table
 /// removed, added and changed columns, then indexes. The last two fields carry a change note and a
 /// statement or note to revert it. Columns change on data type, nullability or primary-key flag
 /// only. Indexes compare as Name|Columns|Unique strings, so one turning non-unique shows as
 /// removed plus added. Foreign keys are not compared.
 /// </summary>
 public List<MdbSchemaDiffItem> Diff(MdbSchemaSnapshotV19 baseline,MdbSchemaSnapshotV19 current){ var r=new List<MdbSchemaDiffItem>(); var oldTables=baseline.Tables.ToDictionary(x=>x.Name,StringComparer.OrdinalIgnoreCase); var newTables=current.Tables.ToDictionary(x=>x.Name,StringComparer.OrdinalIgnoreCase); foreach(var t in baseline.Tables.Where(x=>!newTables.ContainsKey(x.Name))) r.Add(new(t.Name,"Table","Removed","Table removed since snapshot.",null,$"-- Restore table '{t.Name}' from backup/package.")); foreach(var t in current.Tables.Where(x=>!oldTables.ContainsKey(x.Name))) r.Add(new(t.Name,"Table","Added","Table added since snapshot.",$"-- New table '{t.Name}' detected.",$"DROP TABLE [{t.Name.Replace("]","]]")}];")); foreach(var tn in oldTables.Keys.Intersect(newTables.Keys,StringComparer.OrdinalIgnoreCase)){ var o=oldTables[tn]; var n=newTables[tn]; var oc=o.Columns.ToDictionary(x=>x.Name,StringComparer.OrdinalIgnoreCase); var nc=n.Columns.ToDictionary(x=>x.Name,StringComparer.OrdinalIgnoreCase); foreach(var x in o.Columns.Where(x=>!nc.ContainsKey(x.Name))) r.Add(new(tn,"Column","Removed",x.Name,null,$"ALTER TABLE [{tn}] ADD COLUMN [{x.Name}] {x.DataType};")); foreach(var x in n.Columns.Where(x=>!oc.ContainsKey(x.Name))) r.Add(new(tn,"Column","Added",x.Name,$"-- Added [{x.Name}] {x.DataType}",$"ALTER TABLE [{tn}] DROP COLUMN [{x.Name}];")); foreach(var cn in oc.Keys.Intersect(nc.Keys,StringComparer.OrdinalIgnoreCase)){var oldCol=oc[cn];var newCol=nc[cn]; if(!string.Equals(oldCol.DataType,newCol.DataType,StringComparison.OrdinalIgnoreCase)||oldCol.Nullable!=newCol.Nullable||oldCol.PrimaryKey!=newCol.PrimaryKey) r.Add(new(tn,"Column","Changed",$"{cn}: {oldCol.DataType}/{oldCol.Nullable}/{oldCol.PrimaryKey} -> {newCol.DataType}/{newCol.Nullable}/{newCol.PrimaryKey}",null,null));} var oi=o.Indexes.Select(x=>x.Name+"|"+x.Columns+"|"+x.Unique).ToHashSet(StringComparer.OrdinalIgnoreCase); var ni=n.Indexes.Select(x=>x.Name+"|"+x.Columns+"|"+x.Unique).ToHashSet(StringComparer.OrdinalIgnoreCase); foreach(var x in oi.Except(ni,StringComparer.OrdinalIgnoreCase)) r.Add(new(tn,"Index","Removed",x,null,null)); foreach(var x in ni.Except(oi,StringComparer.OrdinalIgnoreCase)) r.Add(new(tn,"Index","Added",x,null,null));} return r; }
}
