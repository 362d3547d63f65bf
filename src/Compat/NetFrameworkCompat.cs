// What net48 lacks of the newer .NET APIs that the program calls; the Polyfill package covers the rest.
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace System.Windows.Forms
{
    public enum HighDpiMode
    {
        DpiUnaware,
        SystemAware,
        PerMonitor,
        PerMonitorV2,
        DpiUnawareGdiScaled
    }

    internal static class WindowsFormsCompat
    {
        private const int EmSetCueBanner = 0x1501;
        private static readonly ConditionalWeakTable<TextBox, string> Placeholders = new();

        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        extension(Application)
        {
            /// <summary>
            /// net48 has no per-application DPI switch; any aware mode marks the process DPI-aware
            /// on Windows, and elsewhere nothing changes.
            /// </summary>
            public static bool SetHighDpiMode(HighDpiMode mode) => mode != HighDpiMode.DpiUnaware && IsWindows && SetProcessDPIAware();
        }

        extension(TextBox box)
        {
            /// <summary>
            /// The grey hint shown while the box is empty: the Win32 cue banner, set again whenever
            /// the handle is created.
            /// </summary>
            public string PlaceholderText
            {
                get => Placeholders.TryGetValue(box, out var text) ? text : string.Empty;
                set
                {
                    var first = !Placeholders.TryGetValue(box, out _);
                    Placeholders.Remove(box);
                    Placeholders.Add(box, value ?? string.Empty);
                    if (!IsWindows) return;
                    if (first) box.HandleCreated += (_, _) => SendMessage(box.Handle, EmSetCueBanner, IntPtr.Zero, box.PlaceholderText);
                    if (box.IsHandleCreated) SendMessage(box.Handle, EmSetCueBanner, IntPtr.Zero, value ?? string.Empty);
                }
            }
        }
    }
}

namespace TordeRa
{
    internal static class NetFrameworkCompat
    {
        private const StringSplitOptions TrimEntries = (StringSplitOptions)2;

        extension(StringSplitOptions)
        {
            public static StringSplitOptions TrimEntries => TrimEntries;
        }

        /// <summary>
        /// Split that honours TrimEntries, which net48's own Split rejects: each part is trimmed
        /// before empty parts are removed.
        /// </summary>
        public static string[] Split(this string text, char separator, StringSplitOptions options)
        {
            var parts = text.Split(new[] { separator }, options & StringSplitOptions.RemoveEmptyEntries);
            if ((options & TrimEntries) == 0) return parts;
            var trimmed = parts.Select(x => x.Trim());
            return ((options & StringSplitOptions.RemoveEmptyEntries) != 0 ? trimmed.Where(x => x.Length > 0) : trimmed).ToArray();
        }

        public static string Replace(this string text, string oldValue, string? newValue, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(oldValue)) throw new ArgumentException("String cannot be empty.", nameof(oldValue));
            var sb = new System.Text.StringBuilder(text.Length);
            int start = 0, at;
            while ((at = text.IndexOf(oldValue, start, comparison)) >= 0)
            {
                sb.Append(text, start, at - start).Append(newValue);
                start = at + oldValue.Length;
            }
            return sb.Append(text, start, text.Length - start).ToString();
        }

        public static async Task<byte[]> ComputeHashAsync(this HashAlgorithm hash, Stream stream, CancellationToken ct = default)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, ct)) > 0) hash.TransformBlock(buffer, 0, read, null, 0);
            hash.TransformFinalBlock(buffer, 0, 0);
            return hash.Hash;
        }

        public static Task<DbTransaction> BeginTransactionAsync(this DbConnection connection, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            return Task.FromResult(connection.BeginTransaction());
        }

        public static Task CommitAsync(this DbTransaction transaction, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            transaction.Commit();
            return Task.CompletedTask;
        }

        public static Task RollbackAsync(this DbTransaction transaction, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            transaction.Rollback();
            return Task.CompletedTask;
        }
    }
}
