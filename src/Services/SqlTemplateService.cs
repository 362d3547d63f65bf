/*
 * Holds named SQL templates, looked up by name ignoring case, with brace-delimited placeholders
 * such as {table} and {column} left unfilled.
 */
namespace TordeRa.Services;
/// <summary>
/// The "Delete duplicates review" entry holds only a SELECT followed by a SQL comment and contains
/// no DELETE.
/// </summary>
public static class SqlTemplateService{public static IReadOnlyDictionary<string,string> Templates{get;}=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase){{"SELECT with WHERE","SELECT * FROM {table} WHERE {column} = {value};"},{"GROUP BY count","SELECT {column}, COUNT(*) AS Total FROM {table} GROUP BY {column} ORDER BY Total DESC;"},{"Find NULLs","SELECT * FROM {table} WHERE {column} IS NULL;"},{"Find duplicates","SELECT {column}, COUNT(*) AS Total FROM {table} GROUP BY {column} HAVING COUNT(*) > 1;"},{"Delete duplicates review","SELECT * FROM {table}; -- Review duplicates before DELETE"},{"Date range","SELECT * FROM {table} WHERE {date_column} BETWEEN {from} AND {to};"}};}
