using System.Text.Json;

namespace MakerWorldMonitor;

internal sealed record CatchUpBaseline(string Directory, string AccountKey, string LedgerGeneration, TransactionRecord[] Rows, bool VerifiedEmpty);
internal sealed record CatchUpAnchor(string AccountKey, string LedgerGeneration, string SourceTimeRules);
internal sealed record CatchUpPage(int Number, int TotalHint, bool GlobalHint, bool CanAdvance, bool TerminalCandidate, string Signature, string RowsJson)
{
    internal const int MaxBytes = 131_072;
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
