/*
 * Plans column edits across several Access tables as rows of table, operation, SQL, risk and
 * notes, reading metadata through the provider without changing the database. ExecuteAsync runs a
 * plan's SQL in order, and ToScript renders it as text. The constructor rejects non-Access
 * providers. Rows with empty SQL mark skipped or blocked tables and are passed over.
 */
using TordeRa.Core; using TordeRa.Models; namespace TordeRa.Services; public sealed class MdbSchemaBatchV21Service{ private readonly IDatabaseProvider _p; public MdbSchemaBatchV21Service(IDatabaseProvider p){ if(p.Kind!=DatabaseKind.Access) throw new ArgumentException("Access provider required."); _p=p; }
 /// <summary>
 /// The column name is validated before any table is read, and tables are deduplicated ignoring
 /// case, so ["Orders","orders","Items"] gives two rows. Missing or primary-key columns get empty
 /// SQL; a metadata error aborts the whole plan.
 /// </summary>
 public async Task<List<MdbV21SchemaAction>> BuildDropColumnPlanAsync(DatabaseConnectionInfo c, IEnumerable<string> tables, string column, CancellationToken ct=default){ AccessSchemaEditService.ValidateIdentifier(column,"column"); var r=new List<MdbV21SchemaAction>(); foreach(var t in tables.Distinct(StringComparer.OrdinalIgnoreCase)){ var m=await _p.GetTableMetadataAsync(c,t,ct); var col=m.Columns.FirstOrDefault(x=>x.Name.Equals(column,StringComparison.OrdinalIgnoreCase)); if(col==null){r.Add(new(t,"SKIP_MISSING","","Low","Column does not exist.")); continue;} if(col.IsPrimaryKey) r.Add(new(t,"BLOCK_PRIMARY_KEY","","High","Column is part of Primary Key; remove/rebuild PK first.")); else r.Add(new(t,"DROP_COLUMN",$"ALTER TABLE {_p.QuoteIdentifier(t)} DROP COLUMN {_p.QuoteIdentifier(column)};","High","Backup first. Index/FK dependencies must be reviewed."));} return r; }
 /// <summary>
 /// Planning failures for one table become a SKIP row carrying the exception message, so one bad
 /// table does not abort the plan for the others; cancellation still stops the whole plan.
 /// </summary>
 public async Task<List<MdbV21SchemaAction>> BuildRenamePlansAsync(DatabaseConnectionInfo c, IEnumerable<string> tables, string oldColumn,string newColumn,CancellationToken ct=default){ var svc=new AccessColumnTransformV19Service(_p); var r=new List<MdbV21SchemaAction>(); foreach(var t in tables.Distinct(StringComparer.OrdinalIgnoreCase)){ try{var p=await svc.BuildRenameColumnPlanAsync(c,t,oldColumn,newColumn,ct);r.AddRange(p.Select(x=>new MdbV21SchemaAction(x.Table,x.Operation,x.Sql,x.Risk,x.Notes)));}catch(Exception ex) when(ex is not OperationCanceledException){r.Add(new(t,"SKIP","","Low",ex.Message));}} return r; }
 /// <summary>
 /// A blank expression throws before any table is read; the expression goes into the UPDATE as raw
 /// SQL, so expression 0 sets NULLs to 0.
 /// </summary>
 public async Task<List<MdbV21SchemaAction>> BuildFillNullPlanAsync(DatabaseConnectionInfo c, IEnumerable<string> tables, string column, string valueExpression, CancellationToken ct=default){ if(string.IsNullOrWhiteSpace(valueExpression)) throw new ArgumentException("Value/default expression is required."); var r=new List<MdbV21SchemaAction>(); foreach(var t in tables.Distinct(StringComparer.OrdinalIgnoreCase)){var m=await _p.GetTableMetadataAsync(c,t,ct); if(!m.Columns.Any(x=>x.Name.Equals(column,StringComparison.OrdinalIgnoreCase))){r.Add(new(t,"SKIP_MISSING","","Low","Column not found."));continue;} r.Add(new(t,"FILL_NULL",$"UPDATE {_p.QuoteIdentifier(t)} SET {_p.QuoteIdentifier(column)}={valueExpression} WHERE {_p.QuoteIdentifier(column)} IS NULL;","Medium","Review expression and affected row count."));} return r; }
 /// <summary>
 /// Any backup is taken once before the first statement; a cancel or a failing statement stops the
 /// loop without undoing earlier statements.
 /// </summary>
 public async Task ExecuteAsync(DatabaseConnectionInfo c, IEnumerable<MdbV21SchemaAction> plan, bool backup, CancellationToken ct=default){ if(backup)AccessSafetyBackupService.CreateBackup(c,null); foreach(var x in plan.Where(x=>!string.IsNullOrWhiteSpace(x.Sql))){ ct.ThrowIfCancellationRequested(); await _p.ExecuteAsync(c,x.Sql,ct);} }
 /// <summary>
 /// Each action becomes a header comment line and its SQL, separated by blank lines.
 /// </summary>
 public static string ToScript(IEnumerable<MdbV21SchemaAction> plan)=>string.Join(Environment.NewLine+Environment.NewLine,plan.Select(x=>$"-- {x.Table} | {x.Operation} | Risk={x.Risk} | {x.Notes}{Environment.NewLine}{x.Sql}")); }
