/*
 * Scores one table's migration risk from its column metadata and returns the score, a level and
 * the reasons that added points.
 */
using TordeRa.Core;using TordeRa.Models;
namespace TordeRa.Services;
/// <summary>
/// Adds 20 for more than 50 columns, 30 for no primary key, 20 for a type containing "blob" or
/// "binary" and 5 for any nullable column. A score of 60 or more is HIGH and 30 or more is MEDIUM,
/// so no key plus nullable columns gives 35, MEDIUM.
/// </summary>
public sealed class MigrationTableRiskService{public async Task<MigrationTableRisk> AnalyzeAsync(IDatabaseProvider provider,DatabaseConnectionInfo connection,string table,CancellationToken ct=default){var meta=await provider.GetTableMetadataAsync(connection,table,ct);int score=0;var reasons=new List<string>();if(meta.Columns.Count>50){score+=20;reasons.Add("Wide table (>50 columns).");}if(!meta.Columns.Any(x=>x.IsPrimaryKey)){score+=30;reasons.Add("No primary key detected.");}if(meta.Columns.Any(x=>x.DataType.Contains("blob",StringComparison.OrdinalIgnoreCase)||x.DataType.Contains("binary",StringComparison.OrdinalIgnoreCase))){score+=20;reasons.Add("Binary/BLOB column detected.");}if(meta.Columns.Any(x=>x.IsNullable)){score+=5;reasons.Add("Nullable columns present.");}string level=score>=60?"HIGH":score>=30?"MEDIUM":"LOW";return new(table,Math.Min(100,score),level,reasons);}}
