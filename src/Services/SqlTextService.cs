using System.Text;using System.Text.RegularExpressions;using TordeRa.Models;
namespace TordeRa.Services;
public static class SqlTextService{
 /// <summary>
 /// JOIN gets a lookbehind so "LEFT JOIN" is not split again into "LEFT" and a new "JOIN" line.
 /// Keywords need whitespace on both sides, so one at the very start stays put.
 /// </summary>
 public static string FormatBasic(string sql){if(string.IsNullOrWhiteSpace(sql))return sql;string[] kw={"SELECT","FROM","WHERE","GROUP BY","ORDER BY","HAVING","INNER JOIN","LEFT JOIN","RIGHT JOIN","JOIN","UNION","VALUES","SET"};string s=sql.Trim();foreach(var k in kw){var prefix=k=="JOIN"?"(?<!\\b(?:INNER|LEFT|RIGHT)\\s*)":"";s=Regex.Replace(s,prefix+"\\s+"+Regex.Escape(k)+"\\s+",Environment.NewLine+k+" ",RegexOptions.IgnoreCase);}return s;}
 /// <summary>
 /// PostgreSQL uses EXPLAIN ANALYZE, which actually executes the statement; the SQL Server form
 /// wraps the query between SHOWPLAN toggles, which the SQL Server provider runs as batches of their own.
 /// </summary>
 public static string BuildExplain(DatabaseKind kind,string sql)=>kind switch{DatabaseKind.SqlServer=>"SET SHOWPLAN_TEXT ON;\r\n"+sql+"\r\nSET SHOWPLAN_TEXT OFF;",DatabaseKind.SQLite=>"EXPLAIN QUERY PLAN "+sql,DatabaseKind.MySql=>"EXPLAIN "+sql,DatabaseKind.PostgreSql=>"EXPLAIN ANALYZE "+sql,_=>sql};
}
