using System.Text.RegularExpressions;

namespace TordeRa.Services;

/// <summary>
/// Text tools of the query tab. Lines are split on "\n" with any "\r" kept on its line, so the
/// text keeps its own line endings.
/// </summary>
public static class QueryTabToolsService
{
    /// <summary>
    /// Puts "-- " before every line that is not blank, after its indentation.
    /// </summary>
    public static string CommentSelection(string sql) => string.Join("\n", sql.Split('\n').Select(line => line.Trim().Length == 0 ? line : Regex.Replace(line, @"^(\s*)", "$1-- ")));

    /// <summary>
    /// Takes the first "--" (and one space after it) off each line that starts with one after its
    /// indentation, so commenting then uncommenting gives the text back.
    /// </summary>
    public static string UncommentSelection(string sql) => string.Join("\n", sql.Split('\n').Select(line => Regex.Replace(line, @"^(\s*)-- ?", "$1")));

    /// <summary>
    /// Runs of spaces and tabs between words become one space, trailing white space is dropped,
    /// blank lines in a row become one and the text is trimmed. Indentation and quoted text stay as
    /// they are.
    /// </summary>
    public static string NormalizeWhitespace(string sql)
    {
        var text = Regex.Replace(sql, @"'(?:[^']|'')*'|""(?:[^""]|"""")*""|(?<=\S)[ \t]+", m => m.Value[0] is '\'' or '"' ? m.Value : " ");
        text = Regex.Replace(text, @"[ \t]+(?=\r?\n|$)", "");
        text = Regex.Replace(text, @"(\r?\n){3,}", m => m.Groups[1].Value + m.Groups[1].Value);
        return text.Trim();
    }

    /// <summary>
    /// Statements as SqlBatchService splits them, so a ';' inside quotes or comments does not count;
    /// a piece holding only comments is not a statement.
    /// </summary>
    public static int CountStatements(string sql) => SqlBatchService.SplitStatements(sql).Count(s => Regex.Replace(s, @"--[^\n]*|/\*[\s\S]*?\*/", "").Trim().Length > 0);
}
