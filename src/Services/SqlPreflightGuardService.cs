using System.Text.RegularExpressions;
namespace TordeRa.Services;
/// <summary>
/// HasBlockingRisk is true only when some finding has the exact severity string "HIGH"; MEDIUM and
/// INFO findings never block.
/// </summary>
public sealed class SqlPreflightReport{public int StatementCount{get;set;}public bool HasBlockingRisk=>Findings.Any(x=>x.Severity=="HIGH");public List<SqlRiskFinding> Findings{get;}=new();}
public static class SqlPreflightGuardService{
 /// <summary>
 /// Null input is treated as empty text, so every pattern simply fails to match rather than
 /// throwing.
 /// </summary>
 public static SqlPreflightReport Analyze(string sql){var r=new SqlPreflightReport();var text=sql??string.Empty;r.StatementCount=SqlBatchService.SplitStatements(text).Count;
 if(r.StatementCount>10)r.Findings.Add(new("MEDIUM","LARGE_BATCH",$"Batch contains {r.StatementCount} statements."));
 Check(r,text,"DELETE",true);Check(r,text,"UPDATE",true);
 if(Regex.IsMatch(text,@"\bTRUNCATE\s+TABLE\b",RegexOptions.IgnoreCase))r.Findings.Add(new("HIGH","TRUNCATE","TRUNCATE removes all rows and is commonly irreversible."));
 if(Regex.IsMatch(text,@"\bDROP\s+(TABLE|DATABASE|SCHEMA|VIEW)\b",RegexOptions.IgnoreCase))r.Findings.Add(new("HIGH","DROP","DROP statement detected."));
 if(Regex.IsMatch(text,@"\bALTER\s+TABLE\b",RegexOptions.IgnoreCase))r.Findings.Add(new("MEDIUM","ALTER_TABLE","Schema-changing ALTER TABLE detected."));
 if(Regex.IsMatch(text,@"\bCREATE\s+(UNIQUE\s+)?INDEX\b",RegexOptions.IgnoreCase))r.Findings.Add(new("INFO","INDEX_BUILD","Index creation can lock or scan a large table."));
 if(Regex.IsMatch(text,@"\bSELECT\s+\*",RegexOptions.IgnoreCase))r.Findings.Add(new("INFO","SELECT_STAR","SELECT * can transfer unnecessary columns."));
 // The OK finding is added only when nothing else matched, so an empty report never reaches the
 // caller.
 if(r.Findings.Count==0)r.Findings.Add(new("OK","NO_COMMON_RISK","No common destructive SQL pattern detected."));
 return r;}
 /// <summary>
 /// Each match runs from the keyword to the next semicolon or end of text, so "DELETE FROM t;
 /// SELECT ... WHERE" still flags the DELETE. A WHERE inside a subquery or string within that span
 /// counts as present. A foreign key's ON DELETE/ON UPDATE clause is no statement and is skipped.
 /// </summary>
 static void Check(SqlPreflightReport r,string text,string keyword,bool requireWhere){foreach(Match m in Regex.Matches(text,"(?<!\\bON\\s+)\\b"+keyword+"\\b[\\s\\S]*?(?=;|$)",RegexOptions.IgnoreCase)) if(requireWhere&&!Regex.IsMatch(m.Value,"\\bWHERE\\b",RegexOptions.IgnoreCase))r.Findings.Add(new("HIGH",keyword+"_WITHOUT_WHERE",keyword+" without WHERE detected."));}
}
