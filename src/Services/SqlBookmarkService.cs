/*
 * Stores SqlBookmark entries as indented JSON in bookmarks.json under local application data. A
 * missing file, null content or any exception loads an empty list, and Save creates the folder and
 * overwrites the file.
 */
using System.IO;
using System.Text.Json;
using TordeRa.Models;

namespace TordeRa.Services;

public sealed class SqlBookmarkService
{
    private readonly string _path=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","bookmarks.json");
    public List<SqlBookmark> Load(){try{return !File.Exists(_path)?new():JsonSerializer.Deserialize<List<SqlBookmark>>(File.ReadAllText(_path))??new();}catch{return new();}}
    public void Save(IEnumerable<SqlBookmark> items){Directory.CreateDirectory(Path.GetDirectoryName(_path)!);File.WriteAllText(_path,JsonSerializer.Serialize(items,new JsonSerializerOptions{WriteIndented=true}));}
}
