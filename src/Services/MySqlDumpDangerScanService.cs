/*
 * Reads a SQL dump line by line and records destructive statements, each with its line number, a
 * category code and the trimmed text. It returns the findings together with the number of lines
 * read.
 */
using System.Text;
namespace TordeRa.Services;
public sealed class MySqlDumpDangerScanService {
    public async Task<SqlDumpDangerScanResult> ScanAsync(string file,CancellationToken ct=default){
        if(!File.Exists(file))throw new FileNotFoundException("SQL dump not found.",file);
        var findings=new List<SqlDumpDangerFinding>();long lineNo=0;
        using var reader=new StreamReader(file,Encoding.UTF8,true,65536);
        while(!reader.EndOfStream){ct.ThrowIfCancellationRequested();lineNo++;var line=(await reader.ReadLineAsync() ?? "").Trim();
            // The else-if chain gives each line at most one finding, and it takes the first
            // category that matches.
            if(line.StartsWith("DROP DATABASE",StringComparison.OrdinalIgnoreCase))findings.Add(new(lineNo,"DROP_DATABASE",line));
            else if(line.StartsWith("DROP TABLE",StringComparison.OrdinalIgnoreCase))findings.Add(new(lineNo,"DROP_TABLE",line));
            else if(line.StartsWith("TRUNCATE ",StringComparison.OrdinalIgnoreCase))findings.Add(new(lineNo,"TRUNCATE",line));
            else if(line.StartsWith("DELETE FROM",StringComparison.OrdinalIgnoreCase)&&!line.Contains(" WHERE ",StringComparison.OrdinalIgnoreCase))findings.Add(new(lineNo,"DELETE_WITHOUT_WHERE",line));
        }
        return new SqlDumpDangerScanResult(lineNo,findings);
    }
}
