/*
 * Keeps saved filters as an indented JSON list under local application data; every change reloads
 * the whole list, edits it and rewrites the file.
 */
using System.Text.Json;
namespace TordeRa.Services;
public sealed class SavedFilterService{
 private readonly string _path=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","saved-filters.json");
 /// <summary>
 /// A missing, unreadable or malformed file gives an empty list instead of an error.
 /// </summary>
 public List<SavedFilter> Load(){try{return !File.Exists(_path)?new():JsonSerializer.Deserialize<List<SavedFilter>>(File.ReadAllText(_path))??new();}catch{return new();}}
 /// <summary>
 /// A filter with the same connection, table and name is replaced and moves to the front.
 /// </summary>
 public void Save(SavedFilter f){var l=Load();l.RemoveAll(v=>v.Connection==f.Connection&&v.Table==f.Table&&v.Name==f.Name);l.Insert(0,f);Write(l);}
 public void Delete(SavedFilter f){var l=Load();l.RemoveAll(v=>v.Connection==f.Connection&&v.Table==f.Table&&v.Name==f.Name);Write(l);}
 /// <summary>
 /// A null argument matches any value; both null empties the list.
 /// </summary>
 public void Clear(string? connection=null,string? table=null){var l=Load();if(connection==null&&table==null)l.Clear();else l.RemoveAll(v=>(connection==null||v.Connection==connection)&&(table==null||v.Table==table));Write(l);}
 private void Write(List<SavedFilter> x){Directory.CreateDirectory(Path.GetDirectoryName(_path)!);File.WriteAllText(_path,JsonSerializer.Serialize(x,new JsonSerializerOptions{WriteIndented=true}));}
}
