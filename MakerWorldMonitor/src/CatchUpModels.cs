using System.Text.Json;

namespace MakerWorldMonitor;

internal sealed record CatchUpBaseline(string Directory, string AccountKey, string LedgerGeneration, TransactionRecord[] Rows, bool VerifiedEmpty);
internal sealed record CatchUpAnchor(string AccountKey, string LedgerGeneration, string SourceTimeRules);
internal sealed record CatchUpPage(int Number, int TotalHint, bool GlobalHint, bool CanAdvance, bool TerminalCandidate, string Signature, string RowsJson)
{
    internal const int MaxBytes = 131_072;

    /// <summary>
    /// Reads one TransactionScanScript result as page <paramref name="page"/>. Only a page the
    /// full scan would accept is returned: ready, 1 to 100 rows matching the visible rows when
    /// reported, the page label absent or equal, a signature, a total absent or at least this
    /// page, and no unreadable row. Anything else gives null.
    /// </summary>
    internal static CatchUpPage? Read(string? json, int page)
    {
        if (string.IsNullOrWhiteSpace(json) || json.Length > MaxBytes) return null;
        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;
            bool Flag(string name) => root.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.True;
            int Number(string name) => root.TryGetProperty(name, out JsonElement value) && value.TryGetInt32(out int number) ? number : 0;
            int visible = Number("visibleRows"), current = Number("currentPage"), total = Number("totalPages");
            string signature = root.TryGetProperty("signature", out JsonElement sig) && sig.ValueKind == JsonValueKind.String ? sig.GetString()! : "";
            if (!Flag("pageReady") || !root.TryGetProperty("transactions", out JsonElement rows)
                || rows.ValueKind != JsonValueKind.Array || rows.GetArrayLength() is < 1 or > 100
                || visible != 0 && visible != rows.GetArrayLength() || current != 0 && current != page
                || string.IsNullOrWhiteSpace(signature) || total != 0 && total < page
                || root.TryGetProperty("diagnostic", out JsonElement diagnostic) && diagnostic.ValueKind == JsonValueKind.Object
                    && diagnostic.TryGetProperty("unreadable", out JsonElement unreadable) && unreadable.ValueKind != JsonValueKind.Null)
                return null;
            int numeric = Number("numericPageCount");
            // A terminal candidate shows no numbered successor and no forward ellipsis, as the
            // full scan's final-page proof requires; the scan still needs a second proof.
            return new CatchUpPage(page, total, numeric > 0 && total > numeric, Flag("nextAvailable"),
                !Flag("numericNextAvailable") && !Flag("forwardEllipsis"), signature, rows.GetRawText());
        }
        catch (JsonException) { return null; }
    }
    /// <summary>
    /// Pages match when their hints and flags agree and their rows have the same representation,
    /// even if the signatures differ.
    /// </summary>
    internal bool SameObservation(CatchUpPage other) =>
        this == other ||
        Number == other.Number && TotalHint == other.TotalHint && GlobalHint == other.GlobalHint &&
        CanAdvance == other.CanAdvance && TerminalCandidate == other.TerminalCandidate &&
        TransactionIdentity.SamePageRepresentation(RowsJson, other.RowsJson);
}
