/*
 * Value record holding a file's path, byte size, UTC last-write time and age in days.
 */
using System;

namespace TordeRa.Services;

public sealed record DumpRetentionCandidate(string File, long Bytes, DateTime LastWriteUtc, int AgeDays);
