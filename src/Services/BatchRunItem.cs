/*
 * Immutable record of one batch statement's outcome, timing and optional result table.
 */
#pragma warning disable CS0649
#pragma warning disable CS8618

using System.Data;


namespace TordeRa.Services;

public sealed record BatchRunItem(int Number, string Sql, bool Success, int RowCount, long ElapsedMs, string Message, DataTable? Result);
