/*
 * Immutable record pairing a name with a MySqlDumpOptions value; generated equality compares both.
 */
using TordeRa.Models;
namespace TordeRa.Services;

public sealed record MySqlDumpPreset(string Name, MySqlDumpOptions Options);
