/*
 * Compares the requested source tables against the target database and returns a text plan of SQL
 * statements and comments; nothing is executed. A table absent from the target gets only a
 * comment, while a present one gets ALTER TABLE statements for source columns it lacks, with types
 * mapped to the target kind. When enabled, it also gets CREATE INDEX statements for source indexes
 * whose column list has no match and foreign-key review comments. The lines are joined with
 * newlines.
 */
using System.Data;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public sealed class SchemaRepairPlannerV18Service
{
    private readonly DatabaseProviderFactory _factory;
    public SchemaRepairPlannerV18Service(DatabaseProviderFactory factory) => _factory = factory;
    public async Task<string> BuildPlanAsync(DatabaseConnectionInfo source, DatabaseConnectionInfo target, IEnumerable<string> tables, bool includeIndexes=true, bool includeForeignKeys=false, CancellationToken ct=default)
    {
        var sp=_factory.Get(source.Kind); var tp=_factory.Get(target.Kind);
        // Any target object whose Type contains "table" in any case counts as a table, and names
        // are then looked up ignoring case.
        var targets=(await tp.GetObjectsAsync(target,ct)).Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var lines=new List<string>{"-- PRIRONOR MultiDB v1.8 schema repair plan","-- Review before execution."};
        foreach(var t in tables){ct.ThrowIfCancellationRequested();
            var sm=await sp.GetTableMetadataAsync(source,t,ct);
            if(!targets.Contains(t)){lines.Add($"-- Missing table: {t}; use Converter Create Missing Tables.");continue;}
            var tm=await tp.GetTableMetadataAsync(target,t,ct); var tcols=tm.Columns.Select(x=>x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach(var c in sm.Columns.Where(x=>!tcols.Contains(x.Name)))
            {
                var type=DatabaseTypeMappingService.MapPreservingShape(c.DataType,target.Kind,c.IsPrimaryKey);
                // NOT NULL is added only for source columns that are not nullable, and the target
                // provider quotes both names.
                lines.Add($"ALTER TABLE {tp.QuoteIdentifier(t)} ADD COLUMN {tp.QuoteIdentifier(c.Name)} {type}{(c.IsNullable?string.Empty:" NOT NULL")};");
            }
            // Indexes are matched on their raw column-list text ignoring case, so "a,b" and "b,a"
            // differ. Each new index takes the source name plus "_migrated", passed through Safe,
            // so "IX Order" becomes "IX_Order_migrated".
            if(includeIndexes){var ixset=tm.Indexes.Select(x=>x.Columns).ToHashSet(StringComparer.OrdinalIgnoreCase);foreach(var ix in sm.Indexes.Where(x=>!ixset.Contains(x.Columns))){var cols=ix.Columns.Split(',',StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries).Select(tp.QuoteIdentifier);lines.Add($"CREATE {(ix.IsUnique?"UNIQUE ":string.Empty)}INDEX {tp.QuoteIdentifier(Safe(ix.Name+"_migrated"))} ON {tp.QuoteIdentifier(t)} ({string.Join(", ",cols)});");}}
            if(includeForeignKeys){foreach(var fk in sm.ForeignKeys)lines.Add($"-- FK review: {t}.{fk.Column} -> {fk.ReferencedTable}.{fk.ReferencedColumn}");}
        }
        return string.Join(Environment.NewLine,lines);
    }
    /// <summary>
    /// Keeps letters, digits and underscores and turns each other character into '_' without
    /// changing length, so "ix-a.b" becomes "ix_a_b".
    /// </summary>
    private static string Safe(string s)=>string.Concat(s.Select(ch=>char.IsLetterOrDigit(ch)||ch=='_'?ch:'_'));
}
