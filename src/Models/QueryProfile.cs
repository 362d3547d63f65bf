namespace TordeRa.Models;

/// <summary>
/// One run of Profile Current Query; the query-plan history keeps these, newest first. Plan is the
/// EXPLAIN output for a single SELECT, one line per plan row, and empty otherwise.
/// </summary>
public sealed record QueryProfile(DateTime TimeUtc, string Connection, DatabaseKind Kind, long DurationMs, int Rows, int Columns, string Plan, string Sql);
