/*
 * Round-trips a migration plan through indented JSON files and builds new plans, naming each one
 * after the source connection and the target kind.
 */
using TordeRa.Models;
using System.Text.Json;
namespace TordeRa.Services;
public sealed class MigrationPlanService
{
    public async Task<string> SaveAsync(MigrationPlan plan,string file,CancellationToken ct=default)
    {
        string json=JsonSerializer.Serialize(plan,new JsonSerializerOptions{WriteIndented=true});
        await File.WriteAllTextAsync(file,json,ct); return file;
    }
    public async Task<MigrationPlan> LoadAsync(string file,CancellationToken ct=default)
    {
        // A JSON null literal deserializes to null and is rejected here rather than returned.
        string json=await File.ReadAllTextAsync(file,ct); return JsonSerializer.Deserialize<MigrationPlan>(json)??throw new InvalidDataException("Invalid migration plan.");
    }
    /// <summary>
    /// Every table maps to the same name with both flags set to true.
    /// </summary>
    public MigrationPlan Create(DatabaseConnectionInfo source,DatabaseKind target,IEnumerable<string> tables)=>new($"Migration {source.Name} to {target}",source.Kind,target,DateTimeOffset.UtcNow,tables.Select(x=>new MigrationPlanTable(x,x,true,true,"")).ToArray());
}
