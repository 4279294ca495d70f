/*
 * Decides when a transaction history page, given as JSON, proves there are no transactions, and
 * when an empty history or a first set of transactions may be committed. IsEmptyPage accepts only
 * a page object whose flags, counts, empty list, signature and short document string all match.
 * The other two methods gate commits on counts and page numbers.
 */
using System.Text.Json;

namespace MakerWorldMonitor;

internal static class EmptyHistoryPolicy
{
    internal const string Signature = "gw:verified-empty-transactions:v60";
    internal static bool IsEmptyPage(JsonElement page, out string document)
    {
        document = "";
        if (page.ValueKind != JsonValueKind.Object) return false;
        static bool Flag(JsonElement page, string key, bool expected) => page.TryGetProperty(key, out var value) && value.ValueKind == (expected ? JsonValueKind.True : JsonValueKind.False);
        static bool Number(JsonElement page, string key, int min, int max) => page.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number) && number >= min && number <= max;
        // Every check must match exactly; a missing key or a value of the wrong JSON kind rejects
        // the page. currentPage and totalPages may be 0 or 1.
        if (!Flag(page, "emptyStateConfirmed", true) || !Flag(page, "pageReady", true) ||
            !Flag(page, "nextAvailable", false) || !Flag(page, "numericNextAvailable", false) ||
            !Flag(page, "forwardEllipsis", false) || !Number(page, "visibleRows", 0, 0) ||
            !Number(page, "currentPage", 0, 1) || !Number(page, "totalPages", 0, 1) ||
            !page.TryGetProperty("transactions", out var rows) || rows.ValueKind != JsonValueKind.Array || rows.GetArrayLength() != 0 ||
            !page.TryGetProperty("signature", out var signature) || signature.ValueKind != JsonValueKind.String || signature.GetString() != Signature ||
            !page.TryGetProperty("document", out var documentElement) || documentElement.ValueKind != JsonValueKind.String) return false;
        document = documentElement.GetString() ?? "";
        // The document string must be 1 to 80 characters long.
        return document.Length is > 0 and <= 80;
    }

    /// <summary>
    /// An empty history is committed only with explicit proof, nothing staged or saved, and exactly
    /// one page both seen and expected.
    /// </summary>
    internal static bool CanCommitEmpty(bool explicitProof, int stagedRewards, int stagedExpenses, int savedRewards, int savedExpenses, int pages, int expectedPages) => explicitProof && stagedRewards == 0 && stagedExpenses == 0 && savedRewards == 0 && savedExpenses == 0 && pages == 1 && expectedPages == 1;

    /// <summary>
    /// First transactions are accepted only onto a verified empty baseline with no saved ids, and
    /// only after a verified last page numbered 1 to 24 that equals the expected page count.
    /// </summary>
    internal static bool CanAcceptFirstTransactions(bool verifiedEmptyBaseline, bool terminalVerified, int page, int expectedPages, int savedIds) => verifiedEmptyBaseline && terminalVerified && savedIds == 0 && page > 0 && page <= 24 && page == expectedPages;
}
