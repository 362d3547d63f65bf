namespace TordeRa.Models;

/// <summary>
/// One link found by the Object Dependencies scan: Object uses DependsOn, through a foreign key
/// or by naming it in its definition (Via).
/// </summary>
public sealed record ObjectDependency(string Object, string ObjectType, string DependsOn, string Via);
