/*
 * An immutable record of three strings, compared by value.
 */
namespace TordeRa.Models;

public sealed record ConnectionDiagnosticItem(string Name, string Status, string Detail);
