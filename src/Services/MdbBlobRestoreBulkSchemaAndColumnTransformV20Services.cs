/*
 * Holds three services that work on table content through an IDatabaseProvider. The restore
 * service checks binary files listed in a JSON manifest against their SHA-256 hashes and writes
 * them back into rows found by a key column. The two Access-only services read table metadata to
 * build lists of MdbV20SchemaStep holding SQL. Script can render these plans as text for review,
 * and ExecuteAsync runs them in order, optionally after an Access backup.
 */
using System.Data.OleDb;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using TordeRa.Core;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Manifest file names are resolved against the manifest's own directory. The provider quotes
/// identifiers and runs the statements for non-Access kinds.
/// </summary>
public sealed class MdbBlobRestoreV20Service
{
    private readonly IDatabaseProvider _p; public MdbBlobRestoreV20Service(IDatabaseProvider p)=>_p=p;
    public async Task<string> VerifyV18ManifestAsync(string manifestPath,CancellationToken ct=default)
    {
        var json=await File.ReadAllTextAsync(manifestPath,ct); var items=JsonSerializer.Deserialize<List<BlobExportManifestItem>>(json)??throw new InvalidOperationException("Invalid BLOB manifest.");
        var dir=Path.GetDirectoryName(manifestPath)!; int ok=0,bad=0,missing=0;
        // A missing file or a differing hash is only counted and does not stop the loop. Hex
        // digests are compared ignoring case, and each file is read fully into memory.
        foreach(var x in items){ct.ThrowIfCancellationRequested();var f=Path.Combine(dir,x.FileName);if(!File.Exists(f)){missing++;continue;}var hash=Convert.ToHexString(SHA256.HashData(await File.ReadAllBytesAsync(f,ct)));if(hash.Equals(x.Sha256,StringComparison.OrdinalIgnoreCase))ok++;else bad++;}
        return $"BLOB manifest verify: OK={ok}, bad hash={bad}, missing={missing}";
    }
    public async Task<int> RestoreV18ManifestAsync(DatabaseConnectionInfo c,string manifestPath,string pkColumn,bool backupAccess,CancellationToken ct=default)
    {
        // A manifest of JSON null is rejected here. An empty list returns 0 before the key-column
        // check and before any backup.
        var json=await File.ReadAllTextAsync(manifestPath,ct); var items=JsonSerializer.Deserialize<List<BlobExportManifestItem>>(json)??throw new InvalidOperationException("Invalid BLOB manifest."); if(items.Count==0)return 0;
        if(string.IsNullOrWhiteSpace(pkColumn))throw new InvalidOperationException("Primary-key column is required for safe restore.");
        // The backup is made once, before any update, and only for Access when it was requested.
        if(backupAccess&&c.Kind==DatabaseKind.Access)AccessSafetyBackupService.CreateBackup(c);
        var dir=Path.GetDirectoryName(manifestPath)!; int done=0;
        // Items with a blank key or a missing file are skipped without notice. A hash mismatch
        // throws instead, which ends the restore and leaves rows updated by earlier items as they
        // are.
        foreach(var x in items){ct.ThrowIfCancellationRequested(); if(string.IsNullOrWhiteSpace(x.Key))continue; var file=Path.Combine(dir,x.FileName); if(!File.Exists(file))continue; var bytes=await File.ReadAllBytesAsync(file,ct); var hash=Convert.ToHexString(SHA256.HashData(bytes)); if(!hash.Equals(x.Sha256,StringComparison.OrdinalIgnoreCase))throw new InvalidOperationException("BLOB hash mismatch: "+x.FileName);
            // A new OleDb connection is opened for each item. OleDb binds ? placeholders by
            // position, so the blob must be added before the key. The key is bound as a string.
            if(c.Kind==DatabaseKind.Access){using var db=new OleDbConnection(c.ConnectionString);await db.OpenAsync(ct);using var cmd=db.CreateCommand();cmd.CommandText=$"UPDATE {_p.QuoteIdentifier(x.Table)} SET {_p.QuoteIdentifier(x.Column)}=? WHERE {_p.QuoteIdentifier(pkColumn)}=?";cmd.Parameters.AddWithValue("@blob",bytes);cmd.Parameters.AddWithValue("@pk",x.Key);done+=await cmd.ExecuteNonQueryAsync(ct);continue;}
            // Other kinds inline the bytes as hex: bytes 0x01 0xAB become X'01AB' for SQLite or
            // UNHEX('01AB') for MySQL. The key is written as a quoted text literal.
            var hex=Convert.ToHexString(bytes); var sql=c.Kind switch{ DatabaseKind.SQLite=>$"UPDATE {_p.QuoteIdentifier(x.Table)} SET {_p.QuoteIdentifier(x.Column)}=X'{hex}' WHERE {_p.QuoteIdentifier(pkColumn)}={Lit(x.Key)};", DatabaseKind.MySql=>$"UPDATE {_p.QuoteIdentifier(x.Table)} SET {_p.QuoteIdentifier(x.Column)}=UNHEX('{hex}') WHERE {_p.QuoteIdentifier(pkColumn)}={Lit(x.Key)};", _=>throw new NotSupportedException("BLOB restore v2.0 currently supports Access, SQLite and MySQL/MariaDB.")
            };done+=(await _p.ExecuteAsync(c,sql,ct)).AffectedRows;
        }
        // The result is the sum of affected rows. A key that matches several rows adds each of
        // them, and an unmatched key adds zero.
        return done;
    }
    /// <summary>
    /// Doubles single quotes inside a text literal, so O'Neil becomes 'O''Neil'.
    /// </summary>
    private static string Lit(string s)=>"'"+s.Replace("'","''")+"'";
}

public sealed class MdbBulkSchemaV20Service
{
    private readonly IDatabaseProvider _p; public MdbBulkSchemaV20Service(IDatabaseProvider p){if(p.Kind!=DatabaseKind.Access)throw new ArgumentException("Access provider required.");_p=p;}
    public async Task<List<MdbV20SchemaStep>> BuildAddColumnPlanAsync(DatabaseConnectionInfo c,IEnumerable<string> tables,string column,string type,bool nullable,string defaultExpr,CancellationToken ct=default)
    {
        AccessSchemaEditService.ValidateIdentifier(column,"column"); var list=new List<MdbV20SchemaStep>();
        // Table names are deduplicated ignoring case. If the column already exists, the step is
        // SKIP_EXISTS with empty SQL, which ExecuteAsync later skips. The type and default are
        // inserted into the SQL as given.
        foreach(var table in tables.Distinct(StringComparer.OrdinalIgnoreCase)){ct.ThrowIfCancellationRequested();var meta=await _p.GetTableMetadataAsync(c,table,ct);if(meta.Columns.Any(x=>x.Name.Equals(column,StringComparison.OrdinalIgnoreCase)))list.Add(new(table,"SKIP_EXISTS","","Low","Column "+column+" already exists."));
            else{var sql=$"ALTER TABLE {_p.QuoteIdentifier(table)} ADD COLUMN {_p.QuoteIdentifier(column)} {type}{(nullable?string.Empty:" NOT NULL")}{(string.IsNullOrWhiteSpace(defaultExpr)?string.Empty:" DEFAULT "+defaultExpr)};";list.Add(new(table,"ADD_COLUMN",sql,"Medium","Review type/default before execute."));}
        }
        return list;
    }
    /// <summary>
    /// The column list is split on commas, trimmed, and empty entries are dropped, so " A, ,B"
    /// gives A and B. Each name must exist in the table's metadata, or the build throws before any
    /// SQL is made.
    /// </summary>
    public async Task<List<MdbV20SchemaStep>> BuildIndexPlanAsync(DatabaseConnectionInfo c,string table,string name,string columns,bool unique,CancellationToken ct=default)
    {var meta=await _p.GetTableMetadataAsync(c,table,ct);var cols=columns.Split(',',StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries);foreach(var col in cols)if(!meta.Columns.Any(x=>x.Name.Equals(col,StringComparison.OrdinalIgnoreCase)))throw new InvalidOperationException("Column not found: "+col);var sql=$"CREATE {(unique?"UNIQUE ":string.Empty)}INDEX {_p.QuoteIdentifier(name)} ON {_p.QuoteIdentifier(table)} ({string.Join(", ",cols.Select(_p.QuoteIdentifier))});";return new(){new(table,unique?"CREATE_UNIQUE_INDEX":"CREATE_INDEX",sql,"Medium","Composite index supported by comma-separated columns.")};}
    /// <summary>
    /// Validates columns the same way as the index plan and returns a single step. Marked High risk
    /// because existing data can make it fail.
    /// </summary>
    public async Task<List<MdbV20SchemaStep>> BuildPrimaryKeyPlanAsync(DatabaseConnectionInfo c,string table,string name,string columns,CancellationToken ct=default)
    {var meta=await _p.GetTableMetadataAsync(c,table,ct);var cols=columns.Split(',',StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries);foreach(var col in cols)if(!meta.Columns.Any(x=>x.Name.Equals(col,StringComparison.OrdinalIgnoreCase)))throw new InvalidOperationException("Column not found: "+col);var sql=$"ALTER TABLE {_p.QuoteIdentifier(table)} ADD CONSTRAINT {_p.QuoteIdentifier(name)} PRIMARY KEY ({string.Join(", ",cols.Select(_p.QuoteIdentifier))});";return new(){new(table,"ADD_PRIMARY_KEY",sql,"High","Existing duplicate/null values can make this fail.")};}
    /// <summary>
    /// Both column lists must be non-empty and of equal length. Only the local columns are checked
    /// against metadata; the referenced table and columns are not looked up.
    /// </summary>
    public async Task<List<MdbV20SchemaStep>> BuildForeignKeyPlanAsync(DatabaseConnectionInfo c,string table,string name,string localCols,string refTable,string refCols,CancellationToken ct=default)
    {var meta=await _p.GetTableMetadataAsync(c,table,ct);var a=localCols.Split(',',StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries);var b=refCols.Split(',',StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries);if(a.Length==0||a.Length!=b.Length)throw new InvalidOperationException("Local/referenced column counts must match.");foreach(var col in a)if(!meta.Columns.Any(x=>x.Name.Equals(col,StringComparison.OrdinalIgnoreCase)))throw new InvalidOperationException("Local column not found: "+col);var sql=$"ALTER TABLE {_p.QuoteIdentifier(table)} ADD CONSTRAINT {_p.QuoteIdentifier(name)} FOREIGN KEY ({string.Join(", ",a.Select(_p.QuoteIdentifier))}) REFERENCES {_p.QuoteIdentifier(refTable)} ({string.Join(", ",b.Select(_p.QuoteIdentifier))});";return new(){new(table,"ADD_FOREIGN_KEY",sql,"High","Review dependency and existing orphan rows first.")};}
    /// <summary>
    /// The backup comes before any statement. Steps with blank SQL, such as SKIP_EXISTS, are passed
    /// over. Statements run one by one in plan order, and an exception ends the loop.
    /// </summary>
    public async Task ExecuteAsync(DatabaseConnectionInfo c,IEnumerable<MdbV20SchemaStep> steps,bool backup,CancellationToken ct=default){if(backup)AccessSafetyBackupService.CreateBackup(c);foreach(var x in steps.Where(x=>!string.IsNullOrWhiteSpace(x.Sql))){ct.ThrowIfCancellationRequested();await _p.ExecuteAsync(c,x.Sql,ct);}}
    /// <summary>
    /// Renders each step as a "--" header line of table, operation, risk and notes followed by its
    /// SQL, with a blank line between steps.
    /// </summary>
    public static string Script(IEnumerable<MdbV20SchemaStep> x)=>string.Join(Environment.NewLine+Environment.NewLine,x.Select(s=>$"-- {s.Table} | {s.Operation} | Risk={s.Risk} | {s.Notes}{Environment.NewLine}{s.Sql}"));
}

public sealed class MdbColumnDataTransformV20Service
{
    private readonly IDatabaseProvider _p; public MdbColumnDataTransformV20Service(IDatabaseProvider p){if(p.Kind!=DatabaseKind.Access)throw new ArgumentException("Access provider required.");_p=p;}
    /// <summary>
    /// Adds one UPDATE per chosen option in a fixed order: trim, upper, lower, replace, prefix,
    /// suffix, fill. Run in that order, trim and upper turn " ab " into "AB". If both upper and
    /// lower are chosen, lower runs last and wins.
    /// </summary>
    public async Task<List<MdbV20SchemaStep>> BuildAsync(DatabaseConnectionInfo c,string table,string column,bool trim,bool upper,bool lower,string find,string replace,string prefix,string suffix,string fillNull,CancellationToken ct=default)
    { var meta=await _p.GetTableMetadataAsync(c,table,ct);if(!meta.Columns.Any(x=>x.Name.Equals(column,StringComparison.OrdinalIgnoreCase)))throw new InvalidOperationException("Column not found.");var qT=_p.QuoteIdentifier(table);var qC=_p.QuoteIdentifier(column);var list=new List<MdbV20SchemaStep>();
      if(trim)list.Add(new(table,"TRIM",$"UPDATE {qT} SET {qC}=Trim({qC}) WHERE {qC} IS NOT NULL;","Medium","Trim leading/trailing spaces."));
      if(upper)list.Add(new(table,"UPPER",$"UPDATE {qT} SET {qC}=UCase({qC}) WHERE {qC} IS NOT NULL;","Medium","Uppercase text."));
      if(lower)list.Add(new(table,"LOWER",$"UPDATE {qT} SET {qC}=LCase({qC}) WHERE {qC} IS NOT NULL;","Medium","Lowercase text."));
      // Find must be non-empty. A null replacement becomes an empty string, which deletes each
      // match.
      if(!string.IsNullOrEmpty(find))list.Add(new(table,"REPLACE",$"UPDATE {qT} SET {qC}=Replace({qC},{Lit(find)},{Lit(replace??string.Empty)}) WHERE {qC} IS NOT NULL;","High","Review replacement on a backup first."));
      // Access joins text with &. The WHERE clause leaves NULL values unprefixed.
      if(!string.IsNullOrEmpty(prefix))list.Add(new(table,"PREFIX",$"UPDATE {qT} SET {qC}={Lit(prefix)} & {qC} WHERE {qC} IS NOT NULL;","Medium","Prefix text."));
      if(!string.IsNullOrEmpty(suffix))list.Add(new(table,"SUFFIX",$"UPDATE {qT} SET {qC}={qC} & {Lit(suffix)} WHERE {qC} IS NOT NULL;","Medium","Suffix text."));
      // Uses IsNullOrWhiteSpace, unlike the other options, so a fill value of only spaces adds no
      // step.
      if(!string.IsNullOrWhiteSpace(fillNull))list.Add(new(table,"FILL_NULL",$"UPDATE {qT} SET {qC}={Lit(fillNull)} WHERE {qC} IS NULL;","Medium","Fill NULL values."));
      return list;
    }
    /// <summary>
    /// Unlike the bulk schema runner, this runs every step without filtering out blank SQL.
    /// </summary>
    public async Task ExecuteAsync(DatabaseConnectionInfo c,IEnumerable<MdbV20SchemaStep> plan,bool backup,CancellationToken ct=default){if(backup)AccessSafetyBackupService.CreateBackup(c);foreach(var x in plan){ct.ThrowIfCancellationRequested();await _p.ExecuteAsync(c,x.Sql,ct);}}
    private static string Lit(string s)=>"'"+s.Replace("'","''")+"'";
}
