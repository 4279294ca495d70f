/*
 * Resolves the stored creator id hash for a folder. A stored value equal to NullArtifactHash
 * counts only through a separate correction file whose every field checks out. EffectiveHash reads
 * the original file and, when needed, validates that correction. TryCorrectNullArtifact writes the
 * correction once, through a temporary file, and confirms it by calling EffectiveHash. Both
 * methods return null or false instead of a doubtful value.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MakerWorldMonitor;

/// <summary>
/// Verified v49 evidence that selectively supersedes the v3.9.6 SHA-256 of
/// the literal "null" when the authenticated local user is independently
/// proven. The original historical file is never rewritten or treated as good.
/// </summary>
static class CreatorIdentityMarker
{
    internal const string OriginalName = "creator-stable-id-v3.9.6.txt";
    internal const string CorrectionName = "creator-null-id-correction-v49.json";
    /// <summary>
    /// Convert.ToHexString yields 64 uppercase hex characters, which is the only form IsHash
    /// accepts. Lowercase hashes are rejected.
    /// </summary>
    internal static readonly string NullArtifactHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("MakerWorldUserId-v1:null")));
    static bool IsHash(string? value) => value?.Length == 64 && value.All(c =>
        c is >= '0' and <= '9' or >= 'A' and <= 'F');
    internal static bool HasNullArtifact(string folder)
    {
        string path = Path.Combine(folder, OriginalName);
        return File.Exists(path) && File.ReadAllText(path).Trim() == NullArtifactHash;
    }
    /// <summary>
    /// A missing original gives null. A well-formed hash other than the artifact is returned
    /// unchanged, and a malformed one gives null. For the artifact, the correction must match
    /// schema 49, the artifact hash, the folder name and the proof text. A bad or non-string field
    /// gives null.
    /// </summary>
    internal static string? EffectiveHash(string folder)
    {
        string original = Path.Combine(folder, OriginalName);
        if (!File.Exists(original))
            return null;
        string origin = File.ReadAllText(original).Trim();
        if (origin != NullArtifactHash)
            return IsHash(origin) ? origin : null;
        string path = Path.Combine(folder, CorrectionName);
        if (!File.Exists(path)) return null;
        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            var r = doc.RootElement;
            static string? S(JsonElement e, string p) => e.TryGetProperty(p,out var v)&&v.ValueKind==JsonValueKind.String?v.GetString():null;
            // Ties the correction to the folder's own name. For example, "C:\data\Acct1\" gives
            // "Acct1", so a copied correction file fails under another folder name.
            string directory = Path.GetFileName(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar));
            // GetInt32 on a non-number throws InvalidOperationException, and the catch below turns
            // that into null.
            if (!r.TryGetProperty("schema", out var schema) || schema.GetInt32() != 49 ||
                S(r,"originalHash") != NullArtifactHash || S(r,"directoryKey") != directory ||
                S(r,"proof") != "two-private-menu+private-recheck+fresh-id+verified-local-owner")
                return null;
            string? hash = S(r, "correctedHash");
            return IsHash(hash) && hash != NullArtifactHash ? hash : null;
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException) { return null; }
    }
    /// <summary>The caller must have independently verified ownership. This never touches the original.</summary>
    internal static bool TryCorrectNullArtifact(string folder, string hash, bool independentlyVerifiedOwner)
    {
        if (!independentlyVerifiedOwner || !IsHash(hash) || hash == NullArtifactHash || !HasNullArtifact(folder))
            return false;
        string target = Path.Combine(folder, CorrectionName);
        // An existing correction is never replaced. The call succeeds only if that file already
        // resolves to the same hash.
        if (File.Exists(target))
            return EffectiveHash(folder) == hash;
        // A unique temporary name together with CreateNew keeps parallel writers from sharing a
        // file.
        string temporary = target + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            var payload = new
            {
                schema = 49,
                originalHash = NullArtifactHash,
                correctedHash = hash,
                directoryKey = Path.GetFileName(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar)),
                proof = "two-private-menu+private-recheck+fresh-id+verified-local-owner",
                updatedUtc = DateTime.UtcNow
            };
            var data = JsonSerializer.SerializeToUtf8Bytes(payload);
            using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.Write(data);
                // Flush(true) pushes the bytes to disk before the rename makes the correction
                // visible.
                stream.Flush(true);
            }
            // The original is checked again just before publishing, in case it changed while the
            // file was written.
            if (!HasNullArtifact(folder))
                return false;
            // If another writer created the target in the meantime, Move throws IOException and
            // the result is false. The finally block then removes the temporary file.
            File.Move(temporary, target); // never overwrite an existing correction; the original stays untouched
            return EffectiveHash(folder) == hash;
        }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
        finally { try { if(File.Exists(temporary)) File.Delete(temporary); } catch { } }
    }
}
