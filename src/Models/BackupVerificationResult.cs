using System;

namespace TordeRa.Models;

/// <summary>
/// Resultado de uma verificação técnica após criar um backup.
/// </summary>
public sealed record BackupVerificationResult(
    bool Exists,
    long SizeBytes,
    DateTime? LastWriteTime,
    string Extension,
    bool CanOpen,
    string Message);
