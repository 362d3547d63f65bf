/*
 * Reads a delimited text file into a table whose columns all hold strings. Read takes the first
 * line as headers and every later line as a row, and Parse splits each line on the delimiter while
 * honouring double-quoted fields.
 */
using System.Data;
using System.Text;

namespace TordeRa.Services;

public static class DelimitedImportService
{
    public static DataTable Read(string path, char delimiter = ',')
    {
        var lines = File.ReadAllLines(path, Encoding.UTF8);
        var table = new DataTable();
        // An empty file yields a table with no columns and no rows.
        if (lines.Length == 0) return table;
        var headers = Parse(lines[0], delimiter);
        // Blank header names get a position-based name such as Column3, and a name already taken
        // gets a number, so a repeated "name" becomes "name_2".
        foreach (var h in headers)
        {
            var name = string.IsNullOrWhiteSpace(h) ? $"Column{table.Columns.Count + 1}" : h;
            var unique = name;
            for (int n = 2; table.Columns.Contains(unique); n++) unique = $"{name}_{n}";
            table.Columns.Add(unique);
        }
        for (int i = 1; i < lines.Length; i++)
        {
            var values = Parse(lines[i], delimiter);
            var row = table.NewRow();
            // Values beyond the header count are dropped, and missing trailing values become empty
            // strings.
            for (int c = 0; c < table.Columns.Count; c++) row[c] = c < values.Count ? values[c] : "";
            table.Rows.Add(row);
        }
        return table;
    }

    /// <summary>
    /// A quote toggles quoted mode, so delimiters inside quotes are kept; a doubled quote inside
    /// quotes adds one literal quote. For example, a,"b,c","say ""hi""" gives a, b,c and say "hi".
    /// </summary>
    private static List<string> Parse(string line, char d)
    {
        List<string> parts = new();
        StringBuilder cur = new();
        bool q = false;
        for (int i = 0; i < line.Length; i++)
        {
            char ch = line[i];
            if (ch == '"')
            {
                if (q && i + 1 < line.Length && line[i + 1] == '"') { cur.Append('"'); i++; }
                else q = !q;
            }
            else if (ch == d && !q) { parts.Add(cur.ToString()); cur.Clear(); }
            else cur.Append(ch);
        }
        // The last field is added after the loop, so a blank line yields one empty value and
        // becomes a row of empty strings.
        parts.Add(cur.ToString());
        return parts;
    }
}
