/*
 * An immutable metric entry; Value is text, so numbers are formatted before construction.
 */
namespace TordeRa.Models;

public sealed record DashboardMetric(string Category, string Name, string Value, string Details);
