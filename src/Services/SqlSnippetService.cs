/*
 * Maps short, case-insensitive names to ready SQL snippets whose table_name and column_name are
 * literal text to edit by hand.
 */
namespace TordeRa.Services;
/// <summary>
/// The transaction snippet joins its lines with Environment.NewLine, so its line endings follow the
/// platform.
/// </summary>
public static class SqlSnippetService{public static IReadOnlyDictionary<string,string> BuiltIns{get;}=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase){{"select","SELECT * FROM table_name;"},{"count","SELECT COUNT(*) AS total FROM table_name;"},{"group","SELECT column_name, COUNT(*) AS total FROM table_name GROUP BY column_name ORDER BY total DESC;"},{"duplicates","SELECT column_name, COUNT(*) AS total FROM table_name GROUP BY column_name HAVING COUNT(*) > 1;"},{"nulls","SELECT * FROM table_name WHERE column_name IS NULL;"},{"transaction","BEGIN;"+Environment.NewLine+"-- statements"+Environment.NewLine+"COMMIT;"}};}
