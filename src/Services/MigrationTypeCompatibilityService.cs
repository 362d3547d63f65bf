/*
 * For each listed table, matches source columns to target columns by name, ignoring case, and
 * compares their normalized type names. Only mismatches are recorded. A mismatch is WARN when both
 * names fall in one hand-listed family and RISK otherwise. Source columns missing from the target
 * are skipped and are not counted as checked.
 */
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public sealed class MigrationTypeCompatibilityService
{
    public async Task<TypeCompatibilityReport> AnalyzeAsync(DatabaseProviderFactory factory, DatabaseConnectionInfo source, DatabaseConnectionInfo target, IReadOnlyList<string> tables, CancellationToken ct = default)
    {
        var sp = factory.Get(source.Kind); var tp = factory.Get(target.Kind);
        var items = new List<TypeCompatibilityItem>(); int checkedColumns = 0;
        foreach (var table in tables)
        {
            ct.ThrowIfCancellationRequested();
            var sm = await sp.GetTableMetadataAsync(source, table, ct);
            var tm = await tp.GetTableMetadataAsync(target, table, ct);
            // ToDictionary throws if two target columns have names that differ only by case.
            var targetCols = tm.Columns.ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);
            foreach (var sc in sm.Columns)
            {
                if (!targetCols.TryGetValue(sc.Name, out var tc)) continue;
                checkedColumns++;
                var a = Normalize(sc.DataType); var b = Normalize(tc.DataType);
                if (a == b) continue;
                var level = CompatibleFamily(a, b) ? "WARN" : "RISK";
                items.Add(new TypeCompatibilityItem(table, sc.Name, sc.DataType, tc.DataType, level, level == "WARN" ? "Different type names in a compatible family." : "Potential conversion/truncation risk."));
            }
        }
        return new TypeCompatibilityReport(checkedColumns, items);
    }
    /// <summary>
    /// Keeps only letters, lowercased, so sizes drop out: "decimal(10,2)" and "decimal(18,4)" both
    /// become "decimal" and count as equal, while "varchar(max)" becomes "varcharmax"; null becomes
    /// "".
    /// </summary>
    private static string Normalize(string? s) => new string((s ?? "").ToLowerInvariant().Where(char.IsLetter).ToArray());
    private static bool CompatibleFamily(string a, string b)
    {
        string[] txt = ["char","varchar","nvarchar","text","memo"], num=["byte","short","int","integer","long","bigint","counter"], dec=["decimal","numeric","double","float","real","money","currency"], date=["date","datetime","timestamp","time"];
        return Same(txt,a,b)||Same(num,a,b)||Same(dec,a,b)||Same(date,a,b);
    }
    /// <summary>
    /// Matching is by substring, so "bigint" and "smallint" both hit "int": comparing "int" with
    /// "bigint" gives WARN.
    /// </summary>
    private static bool Same(string[] family, string a,string b)=>family.Any(x=>a.Contains(x))&&family.Any(x=>b.Contains(x));
}
