/*
 * Guards history against an incompatible schema using small per-user files protected by Windows
 * DPAPI. Check decrypts the legacy checkpoint and the free-edition checkpoint, each with its own
 * entropy, and throws unless each present one holds 1. When migration is allowed and the free
 * checkpoint is missing, Check writes one. SchemaProtection wraps the DPAPI calls and wipes the
 * native buffers.
 */
namespace MakerWorldMonitor.Release;

using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

internal static class SchemaFloor
{
    private static string Local => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    private static void Read(string path, bool legacy)
    {
        // An absent checkpoint passes; only a present one must decode to the current schema.
        if (!File.Exists(path)) return;
        if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0)
            throw new InvalidDataException("Linked schema checkpoint");
        using var stream = File.OpenRead(path); if (stream.Length is <= 0 or > 65_536) throw new InvalidDataException("Invalid schema checkpoint");
        var encrypted = new byte[checked((int)stream.Length)]; stream.ReadExactly(encrypted);
        // NumberStyles.None allows digits only, so "1" passes while " 1" and "+1" fail, as does
        // any value other than 1.
        if (!int.TryParse(Encoding.UTF8.GetString(SchemaProtection.Transform(encrypted, false, legacy)),
            NumberStyles.None, CultureInfo.InvariantCulture, out var value) || value is < 1 or > 1)
            throw new InvalidDataException("Incompatible history schema");
    }
    internal static void Check(bool allowMigration)
    {
        Read(Path.Combine(Local, "LandeRen", "Licensing", "history-client-schema-floor.dpapi"), true);
        var freeFile = Path.Combine(Local, "MakerWorld Dashboard", "history-free-schema-v1.dpapi");
        Read(freeFile, false);
        // An existing free checkpoint is never rewritten; it was already validated above.
        if (!allowMigration || File.Exists(freeFile)) return;
        Directory.CreateDirectory(Path.GetDirectoryName(freeFile)!);
        // The unique temporary file is flushed to disk and then moved without overwrite, so if a
        // concurrent writer has created the file, Move throws instead of replacing it.
        var temporary = freeFile + "." + Guid.NewGuid().ToString("N");
        try
        {
            using (var stream = File.Open(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.Write(SchemaProtection.Transform(Encoding.UTF8.GetBytes(ReleaseIntegrity.Schema.ToString(CultureInfo.InvariantCulture)), true, false));
                stream.Flush(true);
            }
            // After a successful Move, the temporary no longer exists, and the Delete in finally
            // does not throw for a missing file.
            File.Move(temporary, freeFile, false);
        }
        finally { File.Delete(temporary); }
    }
}
internal static class SchemaProtection
{
    /// <summary>
    /// Mirrors the DATA_BLOB layout: a byte count followed by a pointer.
    /// </summary>
    private struct Blob { internal int Length; internal IntPtr Data; }
    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CryptProtectData(ref Blob input, string description, ref Blob entropy, IntPtr reserved, IntPtr prompt, int flags, out Blob output);
    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CryptUnprotectData(ref Blob input, IntPtr description, ref Blob entropy, IntPtr reserved, IntPtr prompt, int flags, out Blob output);
    [DllImport("kernel32.dll")]
    private static extern IntPtr LocalFree(IntPtr pointer);
    internal static byte[] Transform(byte[] bytes, bool protect, bool legacy = false)
    {
        // Data protected with one entropy string unprotects only with the same one, so legacy
        // selects the older checkpoint's entropy.
        byte[] entropyBytes = Encoding.UTF8.GetBytes(legacy
            ? "LandeRen/licensing/current-user/v1" : "LandeRen/history/schema/v1");
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException();
        var input = new Blob { Length = bytes.Length, Data = Marshal.AllocHGlobal(bytes.Length) };
        var entropy = new Blob { Length = entropyBytes.Length, Data = Marshal.AllocHGlobal(entropyBytes.Length) };
        var output = default(Blob);
        try
        {
            Marshal.Copy(bytes, 0, input.Data, bytes.Length);
            Marshal.Copy(entropyBytes, 0, entropy.Data, entropyBytes.Length);
            // Flag 1 is CRYPTPROTECT_UI_FORBIDDEN, so no prompt appears; output outside 1 byte to
            // 64 KiB is rejected.
            if (!(protect ? CryptProtectData(ref input, "LandeRen history schema", ref entropy, IntPtr.Zero, IntPtr.Zero, 1, out output)
                : CryptUnprotectData(ref input, IntPtr.Zero, ref entropy, IntPtr.Zero, IntPtr.Zero, 1, out output)) ||
                output.Length is < 1 or > 65_536) throw new System.Security.Cryptography.CryptographicException("History schema checkpoint unreadable");
            var Result = new byte[output.Length]; Marshal.Copy(output.Data, Result, 0, output.Length); return Result;
        }
        finally
        {
            // Input and output buffers are zeroed before release; DPAPI output is freed with
            // LocalFree, and the buffers allocated here with FreeHGlobal.
            if (input.Data != 0) { Marshal.Copy(new byte[bytes.Length], 0, input.Data, bytes.Length); Marshal.FreeHGlobal(input.Data); }
            Marshal.FreeHGlobal(entropy.Data);
            if (output.Data != 0) { Marshal.Copy(new byte[output.Length], 0, output.Data, output.Length); LocalFree(output.Data); }
        }
    }
}
