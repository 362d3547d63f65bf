/*
 * Saves a WorkspaceSession as indented JSON to workspace.json under the local application data
 * folder and reads it back.
 */
using System.Text.Json;using TordeRa.Models;
namespace TordeRa.Services;
/// <summary>
/// GetSessionPath builds the same path as _path without needing an instance.
/// </summary>
public sealed class WorkspaceSessionService{private readonly string _path=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","workspace.json");public static string GetSessionPath()=>Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TordeRa","workspace.json");public string FilePath=>_path;
 /// <summary>
 /// The folder is created first because WriteAllText fails on a missing directory; an existing file
 /// is overwritten.
 /// </summary>
 public void Save(WorkspaceSession session){Directory.CreateDirectory(Path.GetDirectoryName(_path)!);File.WriteAllText(_path,JsonSerializer.Serialize(session,new JsonSerializerOptions{WriteIndented=true}));}
 /// <summary>
 /// A missing file and any read or parse error both yield null.
 /// </summary>
 public WorkspaceSession? Load(){try{return File.Exists(_path)?JsonSerializer.Deserialize<WorkspaceSession>(File.ReadAllText(_path)):null;}catch{return null;}}
}
