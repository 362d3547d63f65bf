namespace TordeRa.Services;

/// <summary>
/// Progress of a package export: objects done so far, the total, and the
/// name of the object currently being handled.
/// </summary>
public sealed record PackageExportProgress(int Done, int Total, string ObjectName);
