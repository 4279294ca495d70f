/*
 * Covers release integrity and rollback rules. VerifyBytes checks a stream against an exact length
 * and a lowercase hex SHA-256. Open rejects malformed signed envelopes with a message for each
 * structural fault. RollbackBackup.Present looks for a backup whose receipt matches the account's
 * active history generation. SchemaFloor passes on a tree with no checkpoint files, and the built
 * assembly's version resources must equal the release constants.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using MakerWorldMonitor.Release;
using Xunit;

namespace MakerWorldMonitor.Tests;

public sealed class ReleaseRulesTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("release-rules-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// Produces lowercase hex, the form VerifyBytes accepts.
    /// </summary>
    private static string Sha(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

    [Fact]
    public void VerifyBytesAcceptsOnlyTheExactSizeAndLowercaseDigest()
    {
        byte[] bytes = "release payload"u8.ToArray();
        ReleaseIntegrity.VerifyBytes(new MemoryStream(bytes), bytes.Length, Sha(bytes));
        // A length off by one, an upper-case digest or another payload's digest each throw.
        Assert.Throws<InvalidDataException>(() => ReleaseIntegrity.VerifyBytes(new MemoryStream(bytes), bytes.Length + 1, Sha(bytes)));
        Assert.Throws<InvalidDataException>(() => ReleaseIntegrity.VerifyBytes(new MemoryStream(bytes), bytes.Length, Sha(bytes).ToUpperInvariant()));
        Assert.Throws<InvalidDataException>(() => ReleaseIntegrity.VerifyBytes(new MemoryStream(bytes), bytes.Length, Sha("other"u8.ToArray())));
    }

    /// <summary>
    /// Each envelope fails a structural check: an extra property, a missing signature, or "payload"
    /// given twice in different case, so field names are compared ignoring case. The last two are
    /// keys differing only in case inside a nested object, and a well-formed pair with no
    /// publisher.
    /// </summary>
    [Theory]
    [InlineData("{\"payload\":\"e30=\",\"signature\":\"AAAA\",\"extra\":1}", "Invalid signed envelope")]
    [InlineData("{\"payload\":\"e30=\"}", "Invalid signed envelope")]
    [InlineData("{\"payload\":\"e30=\",\"Payload\":\"e30=\"}", "Duplicate field")]
    [InlineData("{\"payload\":\"e30=\",\"signature\":[{\"a\":1,\"A\":2}]}", "Duplicate field")]
    [InlineData("{\"payload\":\"e30=\",\"signature\":\"AAAA\"}", "Missing publisher")]
    public void OpenChecksTheEnvelopeBeforeTheSignature(string envelope, string message)
    {
        string file = Path.Combine(folder, "free-release.json");
        File.WriteAllText(file, envelope);
        var error = Assert.Throws<InvalidDataException>(() => ReleaseIntegrity.Open<ReleaseInfo>(file));
        Assert.Equal(message, error.Message);
    }

    [Fact]
    public void RollbackBackupNeedsAMatchingVerifiedBackup()
    {
        // A folder with no account history counts as present.
        Assert.True(RollbackBackup.Present(Path.Combine(folder, "no-history")));

        string account = Path.Combine(folder, "Accounts", "0123456789abcdef"), id = Guid.NewGuid().ToString("N");
        string generation = Path.Combine(account, "HistoryGenerations", id), backups = Path.Combine(account, "Backups");
        Directory.CreateDirectory(generation); Directory.CreateDirectory(backups);
        byte[] data = "{\"Transactions\":{}}"u8.ToArray(), audit = "{\"Completed\":true}"u8.ToArray();
        // The manifest and receipt carry upper-case hex from Convert.ToHexString.
        string dataSha = Convert.ToHexString(SHA256.HashData(data)), auditSha = Convert.ToHexString(SHA256.HashData(audit));
        File.WriteAllBytes(Path.Combine(generation, "data-v08.json"), data);
        File.WriteAllBytes(Path.Combine(generation, "scan-audit-v1.4.0.json"), audit);
        File.WriteAllText(Path.Combine(account, "history-manifest-v1.json"), JsonSerializer.Serialize(new
        { Format = "LandeRen-HistoryGenerations-1", AccountKey = "0123456789abcdef",
          Active = new { Id = id, DataSha256 = dataSha, AuditSha256 = auditSha, Count = 0 } }));
        string backup = Path.Combine(backups, "data-v08_2026-12-01_120000_000.json");
        File.WriteAllBytes(backup, data); File.WriteAllBytes(backup + ".audit.json", audit);
        // The receipt names a generation id alongside the same count and hashes as the manifest.
        void Receipt(string generationId) => File.WriteAllText(backup + ".receipt.json", JsonSerializer.Serialize(new
        { Format = "LandeRen-VerifiedBackup-1", AccountKey = "0123456789abcdef", GenerationId = generationId,
          Count = 0, DataSha256 = dataSha, AuditSha256 = auditSha }));

        // A receipt for a generation other than the active one fails, even though its hashes
        // match.
        Receipt(Guid.NewGuid().ToString("N"));
        Assert.False(RollbackBackup.Present(folder));
        Receipt(id);
        Assert.True(RollbackBackup.Present(folder));
    }

    [Fact]
    public void SchemaFloorWithoutCheckpointFilesPasses() => SchemaFloor.Check(allowMigration: false);

    // The updater's --preflight compares the installed app's file version with the release's Revision.
    [Fact]
    public void TheBuiltAppCarriesTheReleaseVersions()
    {
        // Picks the most recently written build under bin, whichever configuration produced it.
        string app = Directory.GetFiles(Path.Combine(MainWindowViewTests.AppFolder(), "bin"), "MakerWorldMonitor.dll",
            SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
        var version = FileVersionInfo.GetVersionInfo(app);
        Assert.Equal(ReleaseIntegrity.Revision, version.FileVersion);
        Assert.Equal(ReleaseIntegrity.ProductVersion, version.ProductVersion);
    }
}
