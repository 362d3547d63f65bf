namespace TordeRa.Services;

/// <summary>
/// Saved scratch queries: one .sql file each in the scratchpad folder beside the settings file.
/// </summary>
public static class QueryScratchpadService
{
    private static string Dir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordeRa", "scratchpad");

    /// <summary>
    /// Characters a file name may not hold become '_'; a file of the same name is overwritten.
    /// Returns the full path written.
    /// </summary>
    public static string Save(string name, string sql)
    {
        Directory.CreateDirectory(Dir);
        var safe = string.Concat(name.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch));
        var path = Path.Combine(Dir, safe + ".sql");
        File.WriteAllText(path, sql);
        return path;
    }
}
