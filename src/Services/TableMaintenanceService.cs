/*
 * Gathers per-table diagnostics through a database provider and builds a statistics-refresh script
 * for each database kind. DiagnoseAsync lists the objects, keeps those typed "Table" ignoring
 * case, then awaits metadata and a COUNT(*) query for each table in turn.
 */
using TordeRa.Core;using TordeRa.Models;
namespace TordeRa.Services;
public static class TableMaintenanceService{
 /// <summary>
 /// A failure on one table is caught and recorded with only Table and an "Error: …" Health set, so
 /// the remaining tables are still diagnosed; a count that won't parse as long stays 0.
 /// </summary>
 public static async Task<List<TableDiagnosticInfo>> DiagnoseAsync(IDatabaseProvider provider,DatabaseConnectionInfo connection){var result=new List<TableDiagnosticInfo>();var objects=await provider.GetObjectsAsync(connection);foreach(var obj in objects.Where(x=>x.Type.Equals("Table",StringComparison.OrdinalIgnoreCase))){try{var meta=await provider.GetTableMetadataAsync(connection,obj.Name);var dt=await provider.ExecuteQueryAsync(connection,"SELECT COUNT(*) AS TotalRows FROM "+provider.QuoteIdentifier(obj.Name)+";");long count=0;if(dt.Rows.Count>0)long.TryParse(Convert.ToString(dt.Rows[0][0]),out count);result.Add(new TableDiagnosticInfo{Table=obj.Name,RowCount=count,ColumnCount=meta.Columns.Count,IndexCount=meta.Indexes.Count,ForeignKeyCount=meta.ForeignKeys.Count,Health=meta.Columns.Count==0?"No columns":"OK"});}catch(Exception ex){result.Add(new TableDiagnosticInfo{Table=obj.Name,Health="Error: "+ex.Message});}}return result;}
 public static string BuildMaintenanceScript(DatabaseKind kind,IDatabaseProvider provider,string table)=>kind switch{DatabaseKind.SQLite=>"ANALYZE "+provider.QuoteIdentifier(table)+";\nPRAGMA optimize;",DatabaseKind.SqlServer=>"UPDATE STATISTICS "+provider.QuoteIdentifier(table)+";",DatabaseKind.MySql=>"ANALYZE TABLE "+provider.QuoteIdentifier(table)+";",DatabaseKind.PostgreSql=>"ANALYZE "+provider.QuoteIdentifier(table)+";",_=>"-- Maintenance script is provider-specific for "+table};
}
