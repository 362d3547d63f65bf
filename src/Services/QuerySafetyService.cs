using System.Text.RegularExpressions;

namespace TordeRa.Services;

public static class QuerySafetyService
{
    // Quoted strings, quoted identifiers and comments; they are blanked before looking at the
    // statements, so a ';' or a keyword inside them counts for nothing.
    private static readonly Regex Hidden = new(@"'(?:[^']|'')*'|""(?:[^""]|"""")*""|`[^`]*`|--[^\n]*|/\*[\s\S]*?\*/", RegexOptions.Compiled);

    /// <summary>
    /// True when any statement is a DROP or TRUNCATE, or a DELETE or UPDATE without a WHERE clause,
    /// i.e. one that removes objects or changes every row of a table.
    /// </summary>
    public static bool IsDestructive(string sql)
    {
        var text = Hidden.Replace(sql, m => m.Value[0] is '\'' or '"' or '`' ? "x" : " ");
        foreach (var statement in text.Split(';'))
        {
            var first = Regex.Match(statement, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
            if (first is "DROP" or "TRUNCATE") return true;
            if (first is "DELETE" or "UPDATE" && !Regex.IsMatch(statement, @"\bWHERE\b", RegexOptions.IgnoreCase)) return true;
        }
        return false;
    }
}
