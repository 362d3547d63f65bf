using System.Text.RegularExpressions;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

public static class ObjectDependencyService
{
    /// <summary>
    /// Links between the objects of a database: each foreign key makes its table depend on the
    /// referenced table, and every other object (view, trigger, index, routine) depends on each
    /// table or view its definition names as a whole word. Comments in a definition are ignored;
    /// a provider that gives no definition for an object yields no links for it.
    /// </summary>
    public static async Task<List<ObjectDependency>> ScanAsync(IDatabaseProvider provider, DatabaseConnectionInfo connection)
    {
        var rows = (await RelationshipExplorerService.LoadAsync(provider, connection))
            .Select(r => new ObjectDependency(r.Table, "table", r.ReferencedTable, $"Foreign key {r.Name} ({r.Column} -> {r.ReferencedColumn})")).ToList();
        var objects = await provider.GetObjectsAsync(connection);
        var targets = objects.Where(x => x.Type.Equals("Table", StringComparison.OrdinalIgnoreCase) || x.Type.Equals("View", StringComparison.OrdinalIgnoreCase)).ToList();
        foreach (var obj in objects.Where(x => !x.Type.Equals("Table", StringComparison.OrdinalIgnoreCase)))
        {
            var definition = Regex.Replace(await provider.GetCreateScriptAsync(connection, obj.Name, obj.Type), @"--[^\n]*|/\*[\s\S]*?\*/", " ");
            foreach (var target in targets.Where(t => !t.Name.Equals(obj.Name, StringComparison.OrdinalIgnoreCase)))
                if (Regex.IsMatch(definition, @"(?<![\w$])" + Regex.Escape(target.Name) + @"(?![\w$])", RegexOptions.IgnoreCase))
                    rows.Add(new ObjectDependency(obj.Name, obj.Type, target.Name, "Definition"));
        }
        return rows;
    }
}
