/*
 * Compares two collections of transaction identifiers and reports distinct counts, their overlap
 * and the one-sided differences, giving the differing identifiers only as SHA-256 hex
 * fingerprints.
 */
using System.Security.Cryptography;
using System.Text;

namespace MakerWorldMonitor;

/// <summary>
/// Pure audit comparison helper for diagnostic reports. It deliberately records only
/// counts plus stable identity fingerprints, not transaction names or metadata.
/// </summary>
internal static class HistoryDifferenceDiagnostics
{
    internal sealed record Result(
        int BaselineCount,
        int FreshCount,
        int OverlapCount,
        int OldOnlyCount,
        int OnlineOnlyCount,
        IReadOnlyList<string> OldOnlyFingerprints,
        IReadOnlyList<string> OnlineOnlyFingerprints);

    internal static Result Compare(
        IEnumerable<string> baseline,
        IEnumerable<string> fresh)
    {
        // Blank or whitespace-only identifiers are dropped and duplicates collapse, so every count
        // is of distinct non-blank ids compared case-sensitively.
        var old = new HashSet<string>(
            baseline.Where(s => !string.IsNullOrWhiteSpace(s)),
            StringComparer.Ordinal);
        var onlineSet = new HashSet<string>(
            fresh.Where(s => !string.IsNullOrWhiteSpace(s)),
            StringComparer.Ordinal);
        // Sorting by the raw identifier before hashing keeps the fingerprint lists in the same
        // order for the same inputs.
        var oldOnly = old.Except(onlineSet, StringComparer.Ordinal)
            .OrderBy(s => s, StringComparer.Ordinal)
            .ToArray();
        var onlineOnly = onlineSet.Except(old, StringComparer.Ordinal)
            .OrderBy(s => s, StringComparer.Ordinal)
            .ToArray();

        static string Fingerprint(string id) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(id)));

        // Overlap is derived, not recomputed: with 10 distinct baseline ids, 3 of them absent from
        // the fresh set, overlap is 10 - 3 = 7.
        return new Result(
            old.Count,
            onlineSet.Count,
            old.Count - oldOnly.Length,
            oldOnly.Length,
            onlineOnly.Length,
            oldOnly.Select(Fingerprint).ToArray(),
            onlineOnly.Select(Fingerprint).ToArray());
    }
}
