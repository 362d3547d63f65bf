/*
 * Builds a WHERE predicate that picks out one DataRow by its primary-key columns, writing each key
 * value inline as an SQL literal.
 */
using System.Data;
using TordeRa.Models;
namespace TordeRa.Services;
public static class RowSafetyV12Service{
 /// <summary>
 /// With no primary-key columns the predicate is 1 = 0, so it matches no rows.
 /// </summary>
 public static string BuildPkPredicate(DataRow row,TableMetadata metadata,Func<string,string> quote){var pk=metadata.Columns.Where(c=>c.IsPrimaryKey).ToList();if(pk.Count==0)return "1 = 0 /* no primary key */";return string.Join(" AND ",pk.Select(c=>quote(c.Name)+" = "+Literal(row[c.Name])));}
 /// <summary>
 /// Numbers use invariant culture, so 2.5 stays 2.5; bools become 1 or 0; other values are quoted
 /// with inner quotes doubled, so O'Brien becomes 'O''Brien'.
 /// </summary>
 public static string Literal(object? v){if(v==null||v==DBNull.Value)return "NULL";if(v is bool b)return b?"1":"0";if(v is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal)return Convert.ToString(v,System.Globalization.CultureInfo.InvariantCulture)??"0";if(v is DateTime dt)return $"'{dt:yyyy-MM-dd HH:mm:ss.fff}'";return "'"+v.ToString()!.Replace("'","''")+"'";}
}
