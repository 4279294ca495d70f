/*
 * Reports whether local history has a verified backup. Present checks the data root as an account
 * folder and then each folder under Accounts, while holding the global lock file open exclusively.
 * In AccountReady, the active generation must match its manifest digests and one backup receipt
 * must match both the manifest and its files. Linked paths throw rather than return false.
 */
namespace MakerWorldMonitor.Release;

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

internal static class RollbackBackup
{
    private static string HistoryRoot => Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData), "MakerWorld Dashboard");
    internal static bool Present() => Present(HistoryRoot);
    /// <summary>
    /// A missing root holds no history, so it counts as ready.
    /// </summary>
    internal static bool Present(string root)
    {
        if (!Directory.Exists(root)) return true;
        Safe(root);
        var global = Path.Combine(root, "history-single-writer-v1.lock");
        // FileShare.None stops any other opener sharing the lock file during the check; when the
        // file is absent, no lock is taken.
        using var close = File.Exists(global)
            ? File.Open(global, FileMode.Open, FileAccess.Read, FileShare.None) : null;
        if (!AccountReady(root)) return false;
        var accounts = Path.Combine(root, "Accounts");
        if (!Directory.Exists(accounts)) return true;
        Safe(accounts);
        return Directory.EnumerateDirectories(accounts).All(AccountReady);
    }
    private static void Safe(string path)
    {
        if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0)
            throw new InvalidDataException("Linked history or backup");
    }
    /// <summary>
    /// Accepts 1 byte to 64 KiB and depth 8; the caller disposes the returned document, which is
    /// disposed here only when the duplicate check throws.
    /// </summary>
    private static JsonDocument Metadata(string path)
    {
        Safe(path); using var stream = File.OpenRead(path);
        if (stream.Length <= 0 || stream.Length > 65_536) throw new InvalidDataException("Invalid backup metadata");
        var document = JsonDocument.Parse(stream, new JsonDocumentOptions { MaxDepth = 8 });
        try { ReleaseIntegrity.RejectDuplicateProperties(document.RootElement); return document; }
        catch { document.Dispose(); throw; }
    }
    private static string HashFile(string path) { Safe(path); using var s = File.OpenRead(path); return Convert.ToHexString(SHA256.HashData(s)); }
    private static bool AccountReady(string dir)
    {
        Safe(dir);
        var manifestPath = Path.Combine(dir, "history-manifest-v1.json");
        var generations = Path.Combine(dir, "HistoryGenerations");
        // Without a manifest, the folder is ready only if no generations folder, data file,
        // previous manifest or managed-generations marker exists.
        if (!File.Exists(manifestPath))
            return !Directory.Exists(generations) &&
                !File.Exists(Path.Combine(dir, "data-v08.json")) &&
                !File.Exists(manifestPath + ".previous") &&
                !File.Exists(Path.Combine(dir, "history-fix12-managed-generations-v1.json"));
        using var metadata = Metadata(manifestPath);
        var manifest = metadata.RootElement;
        // GetProperty and GetInt32 throw on a missing or mistyped field, so a malformed manifest
        // or receipt raises instead of returning false.
        var account = manifest.GetProperty("AccountKey").GetString();
        if (manifest.GetProperty("Format").GetString() != "LandeRen-HistoryGenerations-1" ||
            account != Path.GetFileName(dir)) return false;
        var active = manifest.GetProperty("Active");
        var id = active.GetProperty("Id").GetString();
        var data = active.GetProperty("DataSha256").GetString();
        var audit = active.GetProperty("AuditSha256").GetString();
        // The id must be 32 hex digits without hyphens; digests are lowered only for this format
        // check, while HashFile yields uppercase hex compared ordinally, so only uppercase stored
        // digests can match.
        if (id == null || !Guid.TryParseExact(id, "N", out _) ||
            !ReleaseIntegrity.IsDigest(data?.ToLowerInvariant()) ||
            !ReleaseIntegrity.IsDigest(audit?.ToLowerInvariant())) return false;
        Safe(generations); var generation = Path.Combine(generations, id); Safe(generation);
        if (HashFile(Path.Combine(generation, "data-v08.json")) != data ||
            HashFile(Path.Combine(generation, "scan-audit-v1.4.0.json")) != audit) return false;
        var backups = Path.Combine(dir, "Backups");
        if (!Directory.Exists(backups)) return false; Safe(backups);
        // Receipts that disagree are skipped; one fully matching receipt suffices.
        foreach (var sidecar in Directory.EnumerateFiles(backups, "data-v08_*.json.receipt.json"))
        {
            using var receipt = Metadata(sidecar); var r = receipt.RootElement;
            if (r.GetProperty("Format").GetString() != "LandeRen-VerifiedBackup-1" ||
                r.GetProperty("AccountKey").GetString() != account ||
                r.GetProperty("GenerationId").GetString() != id ||
                r.GetProperty("Count").GetInt32() != active.GetProperty("Count").GetInt32() ||
                r.GetProperty("DataSha256").GetString() != data ||
                r.GetProperty("AuditSha256").GetString() != audit) continue;
            // Strips the receipt suffix: "data-v08_x.json.receipt.json" gives "data-v08_x.json",
            // and its audit file is "data-v08_x.json.audit.json".
            var dataPath = sidecar[..^".receipt.json".Length];
            if (HashFile(dataPath) == data && HashFile(dataPath + ".audit.json") == audit) return true;
        }
        return false;
    }
}
