/*
 * Estimates a table's data size by measuring the UTF-8 text of a sample of rows and scaling that
 * up to the table's row count.
 */
using System.Text;using TordeRa.Core;using TordeRa.Models;
namespace TordeRa.Services;
/// <summary>
/// The sample has at least one row, and null values add no bytes. If COUNT(*) fails or returns
/// nothing, the sample's row count is used instead. For example, 1,000 sampled rows of 50,000 bytes
/// and 200,000 total rows give 10,000,000 bytes; an empty sample gives 0.
/// </summary>
public sealed class MigrationSizeEstimateService{public async Task<MigrationTableSizeEstimate> EstimateAsync(IDatabaseProvider provider,DatabaseConnectionInfo connection,string table,int sampleRows=1000,CancellationToken ct=default){int take=Math.Max(1,sampleRows);var dt=await provider.GetTableDataAsync(connection,table,take,0,ct);long sample=0;foreach(System.Data.DataRow row in dt.Rows)foreach(var value in row.ItemArray)if(value is not null and not System.DBNull)sample+=Encoding.UTF8.GetByteCount(Convert.ToString(value)??"");long count=dt.Rows.Count;try{var countData=await provider.ExecuteQueryAsync(connection,"SELECT COUNT(*) FROM "+provider.QuoteIdentifier(table),ct);if(countData.Rows.Count>0)count=Convert.ToInt64(countData.Rows[0][0]);}catch{}long estimated=dt.Rows.Count==0?0:(long)Math.Ceiling((double)sample*count/dt.Rows.Count);return new(table,dt.Rows.Count,count,sample,estimated);}}
