using System.Data;
using TordeRa.Models;

namespace TordeRa.Services;

public static class ResultSetCompareService
{
    /// <summary>
    /// With a key column, rows are paired by the key's text: a key on one side only counts as Only
    /// Left or Only Right, and a pair counts as Matching when all its values agree, otherwise it is
    /// listed as Changed. Without a key, whole rows are compared as multisets of their values, so a
    /// row repeated twice on the left and once on the right leaves one Only Left. The table lists
    /// every row that is not matching; a key repeated on one side pairs its first row.
    /// </summary>
    public static (ResultCompareSummary, DataTable) Compare(DataTable left, DataTable right, string? keyColumn)
    {
        var diff = new DataTable("ResultDiff");
        diff.Columns.Add("Status"); diff.Columns.Add("Key"); diff.Columns.Add("Left"); diff.Columns.Add("Right");
        int onlyLeft = 0, onlyRight = 0, matching = 0;
        if (keyColumn != null)
        {
            if (!left.Columns.Contains(keyColumn) || !right.Columns.Contains(keyColumn)) throw new ArgumentException($"Key column '{keyColumn}' must exist in both results.");
            var l = left.Rows.Cast<DataRow>().GroupBy(r => Convert.ToString(r[keyColumn]) ?? "").ToDictionary(g => g.Key, g => g.First());
            var r = right.Rows.Cast<DataRow>().GroupBy(x => Convert.ToString(x[keyColumn]) ?? "").ToDictionary(g => g.Key, g => g.First());
            foreach (var key in l.Keys.Union(r.Keys).OrderBy(x => x, StringComparer.Ordinal))
            {
                bool hasL = l.TryGetValue(key, out var lr), hasR = r.TryGetValue(key, out var rr);
                if (!hasR) { onlyLeft++; diff.Rows.Add("Only Left", key, RowText(lr!), ""); }
                else if (!hasL) { onlyRight++; diff.Rows.Add("Only Right", key, "", RowText(rr!)); }
                else if (RowText(lr!) == RowText(rr!)) matching++;
                else diff.Rows.Add("Changed", key, RowText(lr!), RowText(rr!));
            }
        }
        else
        {
            var l = left.Rows.Cast<DataRow>().Select(RowText).GroupBy(x => x).ToDictionary(g => g.Key, g => g.Count());
            var r = right.Rows.Cast<DataRow>().Select(RowText).GroupBy(x => x).ToDictionary(g => g.Key, g => g.Count());
            foreach (var text in l.Keys.Union(r.Keys).OrderBy(x => x, StringComparer.Ordinal))
            {
                l.TryGetValue(text, out var lc); r.TryGetValue(text, out var rc);
                matching += Math.Min(lc, rc);
                for (int i = rc; i < lc; i++) { onlyLeft++; diff.Rows.Add("Only Left", "", text, ""); }
                for (int i = lc; i < rc; i++) { onlyRight++; diff.Rows.Add("Only Right", "", "", text); }
            }
        }
        return (new ResultCompareSummary(left.Rows.Count, right.Rows.Count, onlyLeft, onlyRight, matching, keyColumn ?? "whole row"), diff);
    }

    /// <summary>
    /// The row's values in column order, NULL shown as &lt;NULL&gt; so it differs from an empty string.
    /// </summary>
    private static string RowText(DataRow row) => string.Join(" | ", row.ItemArray.Select(v => v is DBNull ? "<NULL>" : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
}
