/*
 * Compares tables between a source and a target connection and returns one MdbReconcileItem per
 * requested table. A table absent from the target is reported with its source row count only. A
 * table without a primary key gets a row-count check only. Otherwise up to sampleRows rows,
 * ordered by primary key, are read from each side, keyed by their primary key values and compared
 * as canonical text. The result counts sampled keys found on one side only and matching keys with
 * different content, and the status is PASS only when those counts are zero and the total row
 * counts agree.
 */
using System.Text;using System.Security.Cryptography;using TordeRa.Core;using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MdbReconcileV19Service
{
    private readonly DatabaseProviderFactory _factory;public MdbReconcileV19Service(DatabaseProviderFactory factory)=>_factory=factory;
    public async Task<List<MdbReconcileItem>> CompareAsync(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IEnumerable<string> tables,int sampleRows=500,CancellationToken ct=default)
    {
        var sp=_factory.Get(source.Kind); var tp=_factory.Get(target.Kind);
        // Target table names are matched ignoring case, using every object whose type text
        // contains "table".
        var targetTables=(await tp.GetObjectsAsync(target,ct)).Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var list=new List<MdbReconcileItem>();
        foreach(var table in tables)
        {
            ct.ThrowIfCancellationRequested();
            // The missing-target item still carries the source row count; every other counter is
            // 0.
            if(!targetTables.Contains(table)){list.Add(new(table,await Count(sp,source,table,ct),0,0,0,0,"MISSING_TARGET",new(){"Target table missing."}));continue;}
            // Primary key columns are sorted by ordinal so both sides build their keys in the same
            // column order.
            var meta=await sp.GetTableMetadataAsync(source,table,ct); var pk=meta.Columns.Where(x=>x.IsPrimaryKey).OrderBy(x=>x.Ordinal).Select(x=>x.Name).ToArray(); var sr=await Count(sp,source,table,ct); var tr=await Count(tp,target,table,ct);
            var msgs=new List<string>(); if(pk.Length==0){msgs.Add("No PK: deep reconciliation disabled.");list.Add(new(table,sr,tr,0,0,0,sr==tr?"COUNT_ONLY_OK":"COUNT_MISMATCH",msgs));continue;}
            // Both sides take the first sampleRows rows in key order. With sampleRows 500, source
            // keys 1..600 and target keys 2..601, the source samples 1..500 and the target samples
            // 2..501, so key 1 counts as missing on the target and key 501 as existing only on the
            // target.
            var sd=await sp.ExecuteQueryAsync(source,BuildSample(sp,table,pk,sampleRows),ct); var td=await tp.ExecuteQueryAsync(target,BuildSample(tp,table,pk,sampleRows),ct);
            var sm=Map(sd,pk); var tm=Map(td,pk);
            int missingTarget=sm.Keys.Count(k=>!tm.ContainsKey(k)); int missingSource=tm.Keys.Count(k=>!sm.ContainsKey(k)); int diff=0;
            // Rows differ when their whole canonical text differs ordinally. That text follows
            // each side's column order, so the same values in a different column order also count
            // as a difference.
            foreach(var k in sm.Keys.Intersect(tm.Keys)) if(!string.Equals(sm[k],tm[k],StringComparison.Ordinal))diff++;
            // PASS also needs equal total counts, so samples that match exactly still give CHECK
            // when the counts differ.
            var status=missingTarget==0&&missingSource==0&&diff==0&&sr==tr?"PASS":"CHECK";
            if(sr!=tr)msgs.Add($"Row count differs: {sr}->{tr}"); if(missingTarget>0)msgs.Add($"{missingTarget} sampled PK(s) missing on target."); if(missingSource>0)msgs.Add($"{missingSource} sampled PK(s) exist only on target."); if(diff>0)msgs.Add($"{diff} sampled row(s) differ.");
            list.Add(new(table,sr,tr,missingTarget,missingSource,diff,status,msgs));
        }
        return list;
    }
    private static string BuildSample(IDatabaseProvider p,string table,string[] pk,int n)
    {
        var order=string.Join(",",pk.Select(p.QuoteIdentifier));
        // SqlServer and Access use TOP; every other kind uses LIMIT.
        return p.Kind switch{DatabaseKind.SqlServer=>$"SELECT TOP {n} * FROM {p.QuoteIdentifier(table)} ORDER BY {order};",DatabaseKind.Access=>$"SELECT TOP {n} * FROM {p.QuoteIdentifier(table)} ORDER BY {order};",_=>$"SELECT * FROM {p.QuoteIdentifier(table)} ORDER BY {order} LIMIT {n};"};
    }
    private static Dictionary<string,string> Map(System.Data.DataTable dt,string[] pk)
    {
        var d=new Dictionary<string,string>(StringComparer.Ordinal);
        foreach(System.Data.DataRow r in dt.Rows)
        {
            // Key parts are joined with a control-character separator, so the composite keys (1,
            // 23) and (12, 3) stay distinct.
            var key=string.Join("\u001F",pk.Select(k=>Convert.ToString(r[k],System.Globalization.CultureInfo.InvariantCulture)??"<null>"));
            var val=string.Join("\u001E",dt.Columns.Cast<System.Data.DataColumn>().Select(c=>Canon(r[c])));
            // A repeated key overwrites the earlier row, so each key is counted once.
            d[key]=val;
        }
        return d;
    }
    /// <summary>
    /// Blobs are compared by hash; fractional numbers by their decimal value without trailing
    /// zeros, so 42.5 (double) and 42.50 (decimal) compare equal; other values by invariant-culture
    /// text, so a value and its text form can compare equal across providers.
    /// </summary>
    private static string Canon(object? v)=>v is null or DBNull?"<null>":v is byte[] b?Convert.ToHexString(SHA256.HashData(b)):v is double or float or decimal?Number(v):Convert.ToString(v,System.Globalization.CultureInfo.InvariantCulture)??"";
    /// <summary>
    /// NaN, infinities and values past the decimal range keep their own text.
    /// </summary>
    internal static string Number(object v){try{return Convert.ToDecimal(v,System.Globalization.CultureInfo.InvariantCulture).ToString("G29",System.Globalization.CultureInfo.InvariantCulture);}catch(OverflowException){return Convert.ToString(v,System.Globalization.CultureInfo.InvariantCulture)??"";}}
    /// <summary>
    /// Reads the single COUNT(*) cell and converts it to long, so a provider that returns an int
    /// and one that returns a long give the same type.
    /// </summary>
    private static async Task<long> Count(IDatabaseProvider p,DatabaseConnectionInfo c,string t,CancellationToken ct){var dt=await p.ExecuteQueryAsync(c,"SELECT COUNT(*) FROM "+p.QuoteIdentifier(t)+";",ct);return Convert.ToInt64(dt.Rows[0][0]);}
}
