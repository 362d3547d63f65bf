namespace TordeRa.Services;

/// <summary>
/// The query history of the main window, newest first; the window keeps it in AppSettings.QueryHistory.
/// </summary>
public static class QueryHistoryService
{
    /// <summary>
    /// The SQL is stored trimmed and moved to the front; an earlier copy of the same text is removed,
    /// so running a query again does not list it twice. Entries past maxItems are dropped.
    /// </summary>
    public static void Add(List<string> history, string sql, int maxItems)
    {
        var text = sql.Trim();
        if (text.Length == 0) return;
        history.RemoveAll(x => string.Equals(x.Trim(), text, StringComparison.Ordinal));
        history.Insert(0, text);
        if (history.Count > maxItems) history.RemoveRange(maxItems, history.Count - maxItems);
    }
}
