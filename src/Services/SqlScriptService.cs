using System.Data;using TordeRa.Core;using TordeRa.Models;namespace TordeRa.Services;
public static class SqlScriptService{
 /// <summary>
 /// Rows marked Deleted are skipped because reading their values throws. Every row emits the full
 /// column list, so an empty table yields an empty string.
 /// </summary>
 public static string ToInsertStatements(DataTable table,string quotedTable,Func<string,string> quote,DatabaseKind kind){var sb=new System.Text.StringBuilder();foreach(DataRow row in table.Rows){if(row.RowState==DataRowState.Deleted)continue;var cols=table.Columns.Cast<DataColumn>().ToArray();sb.Append("INSERT INTO ").Append(quotedTable).Append(" (").Append(string.Join(", ",cols.Select(c=>quote(c.ColumnName)))).Append(") VALUES (");sb.Append(string.Join(", ",cols.Select(c=>Literal(row[c],kind)))).AppendLine(");");}return sb.ToString();}
 /// <summary>
 /// Strings, chars and Guids get single quotes doubled, e.g. O'Brien becomes 'O''Brien'. Other
 /// values use invariant culture so 1.5 never becomes "1,5". Booleans are 1/0 and bytes 0x…, but
 /// TRUE/FALSE and '\x…' for PostgreSQL, which refuses those for boolean and bytea columns.
 /// </summary>
 static string Literal(object? value,DatabaseKind kind){if(value==null||value==DBNull.Value)return "NULL";return value switch{bool b=>kind==DatabaseKind.PostgreSql?(b?"TRUE":"FALSE"):b?"1":"0",DateTime d=>$"'{d:yyyy-MM-dd HH:mm:ss.fff}'",byte[] bytes=>kind==DatabaseKind.PostgreSql?"'\\x"+Convert.ToHexString(bytes)+"'":"0x"+Convert.ToHexString(bytes),string or char or Guid=>"'"+Convert.ToString(value)!.Replace("'","''")+"'",_=>Convert.ToString(value,System.Globalization.CultureInfo.InvariantCulture)??"NULL"};}
}
