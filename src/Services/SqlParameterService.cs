using System.Text.RegularExpressions;

namespace TordeRa.Services;

public static class SqlParameterService
{
    /// <summary>
    /// The lookbehinds skip "@@" system names and PostgreSQL "::" casts; names that differ only in
    /// case are reported once.
    /// </summary>
    public static IReadOnlyList<string> Detect(string sql)=>Regex.Matches(sql,@"(?<!@)@[A-Za-z_][A-Za-z0-9_]*|(?<!:):[A-Za-z_][A-Za-z0-9_]*").Select(m=>m.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    public static string ApplyLiteralPreview(string sql,IReadOnlyDictionary<string,string> values)
    {
        // Longer keys go first, so ":id" does not replace part of ":idx".
        foreach(var kv in values.OrderByDescending(x=>x.Key.Length))
        {
            var val=kv.Value;
            // Numeric text is inserted bare, "NULL" unquoted, and anything else quoted with single
            // quotes doubled; the literal is inserted as it is, so "$1" in a value stays "$1".
            var literal=decimal.TryParse(val,out _)?val:(val.Equals("NULL",StringComparison.OrdinalIgnoreCase)?"NULL":"'"+val.Replace("'","''")+"'");
            sql=Regex.Replace(sql,@"(?<![A-Za-z0-9_])"+Regex.Escape(kv.Key)+@"(?![A-Za-z0-9_])",_=>literal,RegexOptions.IgnoreCase);
        }
        return sql;
    }
}
