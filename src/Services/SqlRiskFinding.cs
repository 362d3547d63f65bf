/*
 * Immutable positional record holding a finding's severity, rule and detail strings, compared by
 * value across all three.
 */
namespace TordeRa.Services;

public sealed record SqlRiskFinding(string Severity, string Rule, string Detail);
