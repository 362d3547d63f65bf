using System;

namespace TordeRa.Services;

/// <summary>Query borrador guardada para recuperación.</summary>
public sealed record QueryRecoveryItem(
    string Id,
    string Title,
    string ConnectionName,
    string Sql,
    DateTime SavedUtc);
