using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>Creates missing-object scripts for Schema Sync.</summary>
public static class SchemaSyncPlanService
{
    public static async Task<List<SchemaSyncItem>> BuildAsync(
        DatabaseProviderFactory factory,
        DatabaseConnectionInfo source,
        DatabaseConnectionInfo target,
        CancellationToken token = default)
    {
        var sp = factory.Get(source.Kind);
        var tp = factory.Get(target.Kind);
        var sourceObjects = await sp.GetObjectsAsync(source, token);
        var targetObjects = await tp.GetObjectsAsync(target, token);
        // Type and name are both trimmed and lowercased, so "Table|Users" and "table|users "
        // match.
        var targetKeys = targetObjects.Select(x=>Key(x.Type,x.Name)).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var result = new List<SchemaSyncItem>();

        // Tables come first, each after the tables its foreign keys reference, then views, then the
        // rest by type and name, so the script runs in order whatever order the provider returns.
        var tables = (await new DatabaseDependencyOrderService(factory).OrderAsync(source, sourceObjects.Where(x=>x.Type=="table").Select(x=>x.Name), token)).ToList();
        foreach(var obj in sourceObjects.OrderBy(x=>x.Type=="table"?0:x.Type=="view"?1:2).ThenBy(x=>x.Type).ThenBy(x=>tables.IndexOf(x.Name)).ThenBy(x=>x.Name))
        {
            var exists = targetKeys.Contains(Key(obj.Type,obj.Name));
            var item = new SchemaSyncItem { Status = exists ? "Exists" : "Missing", Type=obj.Type, Name=obj.Name };
            if(!exists)
            {
                // A scripting failure for one object becomes a comment script, so the remaining
                // objects are still processed; a cancellation ends the build.
                try { item.Script = await sp.GetCreateScriptAsync(source, obj.Name, obj.Type, token) + (source.Kind == DatabaseKind.SqlServer ? Environment.NewLine + "GO" : ""); }
                catch (Exception ex) when (ex is not OperationCanceledException) { item.Script = $"-- Could not script {obj.Type} {obj.Name}: {ex.Message}"; }
            }
            result.Add(item);
        }
        return result;
    }

    /// <summary>
    /// Only Missing items with a non-blank script are joined, one blank line apart; error comments
    /// from failed scripting are included.
    /// </summary>
    public static string CombineMissingScripts(IEnumerable<SchemaSyncItem> items) =>
        string.Join(Environment.NewLine + Environment.NewLine, items.Where(x=>x.Status=="Missing" && !string.IsNullOrWhiteSpace(x.Script)).Select(x=>x.Script.TrimEnd()+Environment.NewLine));

    private static string Key(string type,string name)=>type.Trim().ToLowerInvariant()+"|"+name.Trim().ToLowerInvariant();
}
