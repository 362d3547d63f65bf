/*
 * Streams a SQL dump one line at a time and tallies how often each character-set name and each
 * collation name follows a known marker. It also counts lines that mention SET NAMES. The two
 * tallies and the count come back together in one result.
 */
using System.Text;
namespace TordeRa.Services;
public sealed class MySqlDumpCharsetScanService {
    public async Task<MySqlDumpCharsetScanResult> ScanAsync(string file, CancellationToken ct = default) {
        if (!File.Exists(file)) throw new FileNotFoundException("SQL dump not found.", file);
        // Keys compare case-insensitively, so utf8mb4 and UTF8MB4 share one counter, and the key
        // keeps the spelling seen first.
        var charsets=new Dictionary<string,long>(StringComparer.OrdinalIgnoreCase);
        var collations=new Dictionary<string,long>(StringComparer.OrdinalIgnoreCase);
        long setNames=0;
        // The reader honours a byte-order mark if one is present, otherwise it reads UTF-8, using
        // a 64 KB buffer.
        using var reader=new StreamReader(file,Encoding.UTF8,true,65536);
        while(!reader.EndOfStream){ ct.ThrowIfCancellationRequested(); var line=await reader.ReadLineAsync() ?? "";
            // The count goes up once per line, however many times the phrase appears on it.
            if(line.Contains("SET NAMES",StringComparison.OrdinalIgnoreCase))setNames++;
            // Both charset markers feed the same dictionary, so a line holding CHARSET= and
            // CHARACTER SET counts twice.
            AddToken(line,"CHARSET=",charsets); AddToken(line,"CHARACTER SET ",charsets); AddToken(line,"COLLATE=",collations); AddToken(line,"COLLATE ",collations);
        }
        return new MySqlDumpCharsetScanResult(charsets,collations,setNames);
    }
    /// <summary>
    /// Takes only the first match of the marker on the line, skips whitespace, then reads letters,
    /// digits, underscore and hyphen; e.g. "CHARSET= utf8mb4;" yields utf8mb4.
    /// </summary>
    private static void AddToken(string line,string marker,Dictionary<string,long>bag){var i=line.IndexOf(marker,StringComparison.OrdinalIgnoreCase);if(i<0)return;i+=marker.Length;while(i<line.Length&&char.IsWhiteSpace(line[i]))i++;var j=i;while(j<line.Length&&(char.IsLetterOrDigit(line[j])||line[j]=='_'||line[j]=='-'))j++;if(j>i){var v=line[i..j];bag[v]=bag.TryGetValue(v,out var c)?c+1:1;}}
}
