using TordeRa.Core;

namespace TordeRa.Services;

public static class SchemaScriptBuilder
{
    public static string CreateTable(IDatabaseProvider p,string table,IEnumerable<(string Name,string Type,bool Nullable,bool Pk)> columns)
    {
        // NOT NULL is emitted before PRIMARY KEY, and the type text is inserted as given, without
        // quoting. A key of two or more columns becomes one table-level PRIMARY KEY (a, b).
        var keys=columns.Where(c=>c.Pk).Select(c=>p.QuoteIdentifier(c.Name)).ToList();
        var cols=columns.Select(c=>$"{p.QuoteIdentifier(c.Name)} {c.Type}{(c.Nullable?"":" NOT NULL")}{(c.Pk&&keys.Count==1?" PRIMARY KEY":"")}");
        if(keys.Count>1)cols=cols.Append($"PRIMARY KEY ({string.Join(", ",keys)})");
        return $"CREATE TABLE {p.QuoteIdentifier(table)} ({Environment.NewLine}    {string.Join("," + Environment.NewLine + "    ",cols)}{Environment.NewLine});";
    }
    /// <summary>
    /// Uses ADD without the COLUMN keyword.
    /// </summary>
    public static string AddColumn(IDatabaseProvider p,string table,string name,string type,bool nullable)=>$"ALTER TABLE {p.QuoteIdentifier(table)} ADD {p.QuoteIdentifier(name)} {type}{(nullable?"":" NOT NULL")};";
    /// <summary>
    /// An empty column list yields "()", which the statement still contains.
    /// </summary>
    public static string CreateIndex(IDatabaseProvider p,string table,string index,IEnumerable<string> columns,bool unique)=>$"CREATE {(unique?"UNIQUE ":"")}INDEX {p.QuoteIdentifier(index)} ON {p.QuoteIdentifier(table)} ({string.Join(", ",columns.Select(p.QuoteIdentifier))});";
}
