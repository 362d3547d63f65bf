/*
 * Immutable record bundling one named database connection's settings, compared by value.
 */
using TordeRa.Models;

namespace TordeRa.Services;

public sealed record ConnectionPresetV13(string Name, DatabaseKind Kind, string ConnectionString, string FilePath, bool ReadOnly, string Tags);
