/*
 * Builds a retry plan from conversion error messages, keeping each distinct table name
 * case-insensitively, and saves it as indented JSON.
 */
using System.Text.Json;
namespace TordeRa.Services;
public sealed class MigrationRetryPlanService
{
    public MigrationRetryPlan FromErrors(IEnumerable<string> errors){var tables=errors.Select(ExtractTable).Where(x=>!string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();return new(DateTimeOffset.UtcNow,tables,"Generated from conversion errors");}
    public async Task<string> SaveAsync(MigrationRetryPlan plan,string file,CancellationToken ct=default){await File.WriteAllTextAsync(file,JsonSerializer.Serialize(plan,new JsonSerializerOptions{WriteIndented=true}),ct);return file;}
    /// <summary>
    /// Takes the text before the first colon, so a message with no colon or a leading colon yields
    /// empty, and FromErrors drops it.
    /// </summary>
    private static string ExtractTable(string error){int i=error.IndexOf(':');return i>0?error[..i].Trim():"";}
}
