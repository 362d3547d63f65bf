/*
 * Builds a migration manifest whose fingerprint is a SHA-256 hex of the source and target kinds
 * and names plus the table list, saves it as indented JSON, and later re-reads it to recompute and
 * compare that fingerprint. Both classes build the payload string identically, so a change to one
 * must be mirrored in the other.
 */
using System.Security.Cryptography; using System.Text; using System.Text.Json;
namespace TordeRa.Services;
public sealed class MigrationManifestService
{ public MigrationManifest Create(Models.DatabaseConnectionInfo source,Models.DatabaseConnectionInfo target,IReadOnlyList<string> tables){var payload=$"{source.Kind}|{source.Name}|{target.Kind}|{target.Name}|{string.Join("|",tables.OrderBy(x=>x,StringComparer.OrdinalIgnoreCase))}";return new("3.0",DateTimeOffset.UtcNow,source.Kind,source.Name,target.Kind,target.Name,tables,Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(payload)))); }
  public async Task<string> SaveAsync(MigrationManifest manifest,string file,CancellationToken ct=default){await File.WriteAllTextAsync(file,JsonSerializer.Serialize(manifest,new JsonSerializerOptions{WriteIndented=true}),ct);return file;} }
/// <summary>
/// Match compares hex ignoring case.
/// </summary>
public sealed class MigrationManifestVerifierService{public async Task<ManifestVerification> VerifyAsync(string file,CancellationToken ct=default){var json=await File.ReadAllTextAsync(file,ct);var m=JsonSerializer.Deserialize<MigrationManifest>(json)??throw new InvalidDataException("Invalid migration manifest.");var payload=$"{m.SourceKind}|{m.SourceName}|{m.TargetKind}|{m.TargetName}|{string.Join("|",m.Tables.OrderBy(x=>x,StringComparer.OrdinalIgnoreCase))}";var hash=Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(payload)));return new(string.Equals(m.Fingerprint,hash,StringComparison.OrdinalIgnoreCase),m.Fingerprint,hash,m.Tables.Count);} }
