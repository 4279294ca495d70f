/*
 * Verifies signed release metadata for the installed build and for an update catalog entry. Open
 * reads a small file and requires an envelope of exactly payload and signature. It checks the
 * signature with a 256-bit ECDSA key embedded as a resource, then strictly deserialises the
 * payload, rejecting duplicate names at both levels. Contract holds the checks that
 * VerifyInstalled and Catalog share, and VerifyInstalled then hashes each listed file through
 * VerifyBytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using System.Text.RegularExpressions;
namespace MakerWorldMonitor.Release;

internal static class ReleaseIntegrity
{
    internal const int Schema = 1; internal const string Revision = "5.6.0.76";
    internal const string ProductVersion = "1.0.0"; internal const string CatalogUrl =
        "https://landeren.example/free/updates/catalog.json";
    internal const string Channel = "public";
    /// <summary>
    /// Names must match case exactly, unknown members throw, nullable and required constructor
    /// annotations are enforced, and nesting is capped at 12.
    /// </summary>
    internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
    { PropertyNameCaseInsensitive = false,
      UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow,
      RespectNullableAnnotations = true, RespectRequiredConstructorParameters = true, MaxDepth = 12 };
    /// <summary>
    /// True only for exactly 64 lowercase hex characters; null or uppercase fails, so callers with
    /// mixed-case input lower-case it first.
    /// </summary>
    internal static bool IsDigest(string? s) => s?.Length == 64 && s.All(c =>
        (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'));
    /// <summary>
    /// Throws if any object anywhere in the tree repeats a name, compared case-insensitively, so
    /// "size" and "Size" together also fail.
    /// </summary>
    internal static void RejectDuplicateProperties(JsonElement e)
    {
        if (e.ValueKind == JsonValueKind.Object)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in e.EnumerateObject())
            {
                if (!names.Add(p.Name)) throw new InvalidDataException("Duplicate field");
                RejectDuplicateProperties(p.Value);
            }
        }
        else if (e.ValueKind == JsonValueKind.Array)
            foreach (var x in e.EnumerateArray()) RejectDuplicateProperties(x);
    }
    /// <summary>
    /// Accepts 2 bytes up to 512 KiB.
    /// </summary>
    private static byte[] ReadSmall(string file)
    {
        using var stream = File.OpenRead(file);
        if (stream.Length < 2 || stream.Length > 512 * 1024) throw new InvalidDataException("Invalid manifest length");
        var bytes = new byte[checked((int)stream.Length)];
        stream.ReadExactly(bytes);
        return bytes;
    }
    internal static T Open<T>(string file)
    {
        var ReadOnly = ReadSmall(file);
        using var document = JsonDocument.Parse(ReadOnly, new JsonDocumentOptions { MaxDepth = 4 });
        RejectDuplicateProperties(document.RootElement);
        var envelope = document.RootElement;
        // GetProperty throws when a name is absent, so together with this count the envelope holds
        // payload and signature and nothing else.
        if (envelope.EnumerateObject().Count() != 2) throw new InvalidDataException("Invalid signed envelope");
        var payload = envelope.GetProperty("payload").GetBytesFromBase64();
        var signature = envelope.GetProperty("signature").GetBytesFromBase64();
        using var publisher = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream("LandeRen.Free.Publisher") ??
            throw new InvalidDataException("Missing publisher");
        using var key = new MemoryStream();
        publisher.CopyTo(key); var spki = key.ToArray();
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportSubjectPublicKeyInfo(spki, out int read);
        // The import must consume every key byte; the signature is raw r then s in fixed fields,
        // not DER, over the decoded payload with SHA-256.
        if (read != spki.Length || ecdsa.KeySize != 256 || !ecdsa.VerifyData(payload, signature,
            HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
            throw new InvalidDataException("Publisher signature invalid");
        using var contract = JsonDocument.Parse(new ReadOnlyMemory<byte>(payload), new JsonDocumentOptions { MaxDepth = 12 });
        RejectDuplicateProperties(contract.RootElement);
        return JsonSerializer.Deserialize<T>(contract.RootElement, Json) ?? throw new InvalidDataException("Manifest missing");
    }
    /// <summary>
    /// A bare file name of at most 100 characters, starting with a letter, digit or underscore,
    /// with no "..": "a.dll" passes, while "../a", ".a" and "sub\a" fail.
    /// </summary>
    private static bool SafeName(string name) => name.Length <= 100 &&
        Regex.IsMatch(name, "\\A[A-Za-z0-9_][A-Za-z0-9._-]*\\z") && !name.Contains("..", StringComparison.Ordinal);
    private static void Contract(string id, string revision, string version, string channel, string published, string platform,
        int schema, int os, string minimumClient)
    {
        if (!Version.TryParse(revision, out var rev) || rev.Revision < 0 || rev.ToString() != revision ||
            !Version.TryParse(version, out var pub) || pub.Build < 0 || pub.Revision != -1 || id != "landeren-free-" + revision ||
            channel != Channel || platform != "win-x64" || schema < 1 || schema > 1 || !Version.TryParse(minimumClient, out var minimum) ||
            minimum > Version.Parse(Revision) ||
            !DateTimeOffset.TryParseExact(published, "yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal, out _) || !OperatingSystem.IsWindowsVersionAtLeast(10, 0, os, 0) || os < 10240 || !Environment.Is64BitProcess)
            throw new InvalidDataException("Incompatible release, platform or schema");
    }
    internal static ReleaseInfo VerifyInstalled(string folder)
    {
        var release = Open<ReleaseInfo>(Path.Combine(folder, "free-release.json"));
        Contract(release.Id, release.Revision, release.PublicVersion, release.Channel, release.PublishedUtc,
            release.Platform, release.HistorySchema, release.MinimumWindowsBuild, release.MinimumClientVersion);
        // An installed release must also match this build's Revision and ProductVersion exactly
        // and list 2 to 256 files.
        if (release.Purpose != "obdazo-free-install-v1" || release.Edition != "FREE" || release.Revision != Revision ||
            release.PublicVersion != ProductVersion || release.Files.Length is < 2 or > 256)
            throw new InvalidDataException("Release identity mismatch");
        // Compared case-insensitively, so "A.dll" and "a.dll" fail as a duplicate.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var payload in release.Files)
        {
            if (!SafeName(payload.Name) || !names.Add(payload.Name)) throw new InvalidDataException("Invalid release path");
            var path = Path.Combine(folder, payload.Name);
            // Links are rejected; GetAttributes also throws when a listed file is absent.
            if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0) throw new InvalidDataException("Linked release file");
            using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            VerifyBytes(stream, payload.Size, payload.Sha256);
        }
        if (!names.Contains("MakerWorldMonitor.exe") || !names.Contains("LandeRenUpdateVerifier.exe"))
            throw new InvalidDataException("Incomplete release");
        return release;
    }
    internal static CatalogEntry Catalog(string file)
    {
        var c = Open<CatalogEntry>(file);
        Contract(c.ReleaseId, c.Revision, c.PublicVersion, c.Channel, c.PublishedUtc, c.Platform, c.HistorySchema,
            c.MinimumWindowsBuild, c.MinimumClientVersion);
        // The size must be 1 byte to 512 MiB, the installer name the fixed pattern around
        // PublicVersion, and the URL the fixed download prefix plus that name; the revision is not
        // pinned to this build here.
        if (c.Purpose != "obdazo-free-installer-v1" || !IsDigest(c.Sha256) || c.Size is < 1 or > 512L * 1024 * 1024 ||
            c.Installer != "LandeRen_Setup_" + c.PublicVersion + "_FREE_x64.exe" ||
            c.Url != "https://landeren.example/free/download/" + c.Installer)
            throw new InvalidDataException("Invalid installer receipt");
        return c;
    }
    internal static void VerifyBytes(Stream s, long size, string sha)
    {
        // The size must be positive and equal the stream length; hashing runs from the current
        // position, so callers pass freshly opened streams.
        if (!IsDigest(sha) || size <= 0 || size != s.Length ||
            !Convert.ToHexStringLower(SHA256.HashData(s)).Equals(sha, StringComparison.Ordinal))
            throw new InvalidDataException("Release content changed");
    }
}
