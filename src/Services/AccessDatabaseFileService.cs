/*
 * Creates a new, empty Access database file through the ADOX catalog COM object and returns
 * connection info that points at it. The path is checked first, and the creation connection string
 * gets an engine type chosen from the extension. ADOX is reached by late binding through its
 * ProgID, and any failure deletes a partly written file and rethrows.
 */
using System.Reflection;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Creates a new empty MDB/ACCDB file using ADOX when available.
/// </summary>
public static class AccessDatabaseFileService
{
    public static DatabaseConnectionInfo Create(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("File path is required.");
        // The directory is created before the existence and extension checks, so it remains even
        // if those checks throw.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
        if (File.Exists(filePath)) throw new IOException("Target file already exists.");
        var ext = Path.GetExtension(filePath).ToLowerInvariant();
        if (ext != ".mdb" && ext != ".accdb") throw new ArgumentException("Use .mdb or .accdb extension.");

        var provider = "Microsoft.ACE.OLEDB.12.0";
        // A .mdb file gets engine type 5 and a .accdb file gets 6. The extension was lowercased
        // above, so .MDB is accepted too.
        var engine = ext == ".mdb" ? "5" : "6";
        var csb = $@"Provider={provider};Data Source={filePath};Jet OLEDB:Engine Type={engine};";

        // Dynamic ADOX via COM: avoids hard compile dependency on COM interop assemblies.
        object? catObj = null;
        try
        {
            var progId = "ADOX.Catalog";
            var type = Type.GetTypeFromProgID(progId) ?? throw new InvalidOperationException("ADOX.Catalog is not registered. Install Microsoft Access Database Engine / ADOX, or create an empty MDB/ACCDB manually and open it as the target.");
            catObj = Activator.CreateInstance(type) ?? throw new InvalidOperationException("Cannot create ADOX.Catalog COM object.");
            // Create returns the open ADO connection to the new file; it is closed so the file is
            // not left locked.
            var connection = type.InvokeMember("Create", BindingFlags.InvokeMethod, null, catObj, new object[] { csb });
            connection?.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, connection, null);
        }
        catch
        {
            // Delete errors are swallowed so that the exception rethrown is the original creation
            // failure.
            if (File.Exists(filePath)) { try { File.Delete(filePath); } catch { } }
            throw;
        }
        finally
        {
            if (catObj != null && System.Runtime.InteropServices.Marshal.IsComObject(catObj))
            {
                try { System.Runtime.InteropServices.Marshal.FinalReleaseComObject(catObj); } catch { }
            }
        }
        // The returned connection string leaves out the engine type that was used at creation.
        return new DatabaseConnectionInfo { Name = Path.GetFileName(filePath), Kind = DatabaseKind.Access, FilePath = filePath, ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath + ";Persist Security Info=False;" };
    }
}
