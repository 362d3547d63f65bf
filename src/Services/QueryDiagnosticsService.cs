using System.Text.RegularExpressions;

namespace TordeRa.Services;

/// <summary>
/// Reads a query's text without running it and lists what commonly makes a query slow or wrong.
/// Each finding starts with its level (WARN, INFO or OK) and names its statement by 1-based position.
/// </summary>
public static class QueryDiagnosticsService
{
    public static IReadOnlyList<string> Analyze(string sql)
    {
        var findings = new List<string>();
        var statements = SqlBatchService.SplitStatements(sql ?? string.Empty);
        if (statements.Count == 0) { findings.Add("INFO: No SQL statement to analyze."); return findings; }
        if (statements.Count > 1) findings.Add($"INFO: {statements.Count} statements; each is checked on its own.");
        for (int i = 0; i < statements.Count; i++)
        {
            // Comments are blanked first, so a commented-out WHERE does not count as present.
            var s = Regex.Replace(statements[i], @"--[^\n]*|/\*[\s\S]*?\*/", " ");
            var at = $"Statement {i + 1}";
            bool Has(string pattern) => Regex.IsMatch(s, pattern, RegexOptions.IgnoreCase);
            bool where = Has(@"\bWHERE\b");
            if (Has(@"^\s*(UPDATE|DELETE)\b") && !where) findings.Add($"WARN: {at}: UPDATE/DELETE without WHERE changes every row of the table.");
            if (Has(@"\bSELECT\s+(DISTINCT\s+)?\*")) findings.Add($"INFO: {at}: SELECT * reads every column; name only the columns needed.");
            if (Has(@"\bLIKE\s+N?'%")) findings.Add($"WARN: {at}: LIKE with a leading wildcard cannot use an index and scans the table.");
            if (Has(@"\bNOT\s+IN\s*\(\s*SELECT\b")) findings.Add($"WARN: {at}: NOT IN (SELECT ...) returns no rows when the subquery yields a NULL; NOT EXISTS avoids that.");
            if (Has(@"\bFROM\s+[\w.\[\]""`]+(\s+(AS\s+)?\w+)?\s*,") && !where) findings.Add($"WARN: {at}: tables listed with commas and no WHERE form a cross join.");
            if (Has(@"^\s*SELECT\b") && Has(@"\bORDER\s+BY\b") && !Has(@"\b(LIMIT|TOP|FETCH)\b")) findings.Add($"INFO: {at}: ORDER BY without LIMIT/TOP sorts the whole result.");
        }
        if (findings.Count == 0) findings.Add("OK: No common issue found.");
        return findings;
    }
}
