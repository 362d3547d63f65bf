/*
 * Splits SQL text at semicolons that lie outside quotes and comments, and wraps a script body in a
 * transaction template chosen by database kind.
 */
using System.Text;
using TordeRa.Models;

namespace TordeRa.Services;

public static class SqlBatchService
{
    public static IReadOnlyList<string> SplitStatements(string sql)
    {
        var result=new List<string>();
        if(string.IsNullOrWhiteSpace(sql))return result;
        var sb=new StringBuilder();bool inS=false,inD=false,line=false,block=false;
        for(int i=0;i<sql.Length;i++)
        {
            char c=sql[i],n=i+1<sql.Length?sql[i+1]:'\0';
            if(line){sb.Append(c);if(c=='\n')line=false;continue;}
            if(block){sb.Append(c);if(c=='*'&&n=='/'){sb.Append(n);i++;block=false;}continue;}
            if(!inS&&!inD&&c=='-'&&n=='-'){sb.Append(c).Append(n);i++;line=true;continue;}
            if(!inS&&!inD&&c=='/'&&n=='*'){sb.Append(c).Append(n);i++;block=true;continue;}
            // A doubled quote toggles twice, so 'it''s;' stays one statement with its semicolon
            // inside.
            if(c=='\'' && !inD){inS=!inS;sb.Append(c);continue;}
            if(c=='"' && !inS){inD=!inD;sb.Append(c);continue;}
            // Empty pieces such as those between ";;" are dropped, and text after the last
            // semicolon is kept at the end.
            if(c==';'&&!inS&&!inD){var s=sb.ToString().Trim();if(s.Length>0)result.Add(s);sb.Clear();continue;}
            sb.Append(c);
        }
        var last=sb.ToString().Trim();if(last.Length>0)result.Add(last);
        return result;
    }
    public static string BuildTransactionScript(DatabaseKind kind,string body)
    {
        body=body.Trim();
        // SQL Server and the default case open a transaction and leave COMMIT and ROLLBACK
        // commented out for the user to pick, while Access gets only a note.
        return kind switch
        {
            DatabaseKind.SqlServer=>"BEGIN TRANSACTION;\n"+body+"\n-- COMMIT TRANSACTION;\n-- ROLLBACK TRANSACTION;",
            DatabaseKind.Access=>"-- Access transaction should be executed through OleDbTransaction in application code.\n"+body,
            _=>"BEGIN;\n"+body+"\n-- COMMIT;\n-- ROLLBACK;"
        };
    }
}
