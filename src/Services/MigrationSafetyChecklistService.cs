/*
 * Builds a pre-migration checklist. Seven fixed items always come first, and risk or advice items
 * follow depending on the conversion options and the target kind.
 */
using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MigrationSafetyChecklistService
{
 /// <summary>
 /// The optional items are appended in a fixed order: the drop-and-recreate and clear-target
 /// warnings, then the missing-verification reminders, then the MySQL dump tip. With no risky
 /// options and a non-MySQL target, the list has exactly seven items.
 /// </summary>
 public IReadOnlyList<string> Build(DatabaseConnectionInfo source,DatabaseConnectionInfo target,IReadOnlyList<string> tables,DatabaseConversionOptions options)
 {var a=new List<string>{$"Confirm source: {source.Kind} / {source.Name}",$"Confirm target: {target.Kind} / {target.Name}",$"Selected tables: {tables.Count}","Test both connections before conversion.","Create a backup/snapshot of the target database.","Run Preflight and review missing/type-different columns.","Run a small sample conversion before a large production migration."};if(options.DropAndRecreate)a.Add("HIGH RISK: Drop + recreate target tables is enabled.");if(options.ClearTargetBeforeCopy)a.Add("HIGH RISK: Clear target rows before copy is enabled.");if(!options.VerifyRowCounts)a.Add("Enable row-count verification when possible.");if(!options.VerifySampleChecksum)a.Add("Enable sample checksum verification for critical data.");if(target.Kind==DatabaseKind.MySql)a.Add("For offline migration, consider exporting a MySQL-compatible .sql dump first.");return a;}
 /// <summary>
 /// Numbers the items starting from 1 and joins them with the platform newline, so two items give
 /// "1. x" and "2. y" on separate lines. Empty input gives an empty string.
 /// </summary>
 public string BuildText(IEnumerable<string> items)=>string.Join(Environment.NewLine,items.Select((x,i)=>$"{i+1}. {x}"));
}
