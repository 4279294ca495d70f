using System.Linq;

namespace MakerWorldMonitor;

/// <summary>
/// Back-fills the event instant of stored rows that have none from first-hand offset evidence found
/// in independent verified copies of the same rows. Rows are changed in place on the given state.
/// </summary>
internal sealed class HistoricalTimeRecovery
{
    internal sealed record AuditRows(IReadOnlyList<TransactionRecord> Transactions, IReadOnlyList<TransactionRecord> Expenses);

    private const string OffsetBasis = "makerworld-offset";
    private static readonly string[] ProofPrefixes =
        ["verified-generation-sha256:", "verified-backup-sha256:", "authenticated-audit-sha256:"];
    private readonly MonitorState state;
    private readonly Dictionary<string, List<(TransactionRecord Row, DateTime Utc, string Proof)>> evidence =
        new(StringComparer.Ordinal);

    internal HistoricalTimeRecovery(MonitorState state) => this.state = state;

    /// <summary>
    /// Every persisted field except the time and annotation fields.
    /// </summary>
    internal static bool SameContent(TransactionRecord a, TransactionRecord b) =>
        a.Id == b.Id && a.Points == b.Points && a.SourcePoints == b.SourcePoints && a.Name == b.Name &&
        a.Kind == b.Kind && a.Raw == b.Raw && a.SourceProfileTitle == b.SourceProfileTitle;

    /// <summary>
    /// A proof names its source and that source's SHA-256; only a row whose original text carries no
    /// instant can need one.
    /// </summary>
    internal static bool ValidProof(TransactionRecord row, DateTime utc, string proof) =>
        row.OriginalInstantUtc is null && utc.Kind == DateTimeKind.Utc && ProofPrefixes.Any(prefix =>
            proof.Length == prefix.Length + 64 && proof.StartsWith(prefix, StringComparison.Ordinal) &&
            proof.Skip(prefix.Length).All(Uri.IsHexDigit));

    internal void ObserveVerified(MonitorState verified, string proof) =>
        Observe(verified.Transactions.Values.Concat(verified.Expenses.Values), proof);

    internal void ObserveAuthenticatedAudit(AuditRows online) =>
        Observe(online.Transactions.Concat(online.Expenses), "authenticated-audit-sha256:" +
            VerifiedHistoryStore.ExpenseHash(online.Transactions.Concat(online.Expenses)));

    private void Observe(IEnumerable<TransactionRecord> rows, string proof)
    {
        foreach (var row in rows)
        {
            // Only first-hand evidence counts: an offset basis or an offset in the original text,
            // never an instant that was itself recovered or resolved from a zone.
            DateTime? utc = row.HistoricalTimeProof is not null ? null
                : row.TimeBasis == OffsetBasis ? row.OccurredAtUtc : row.OriginalInstantUtc;
            if (utc is null) continue;
            if (!evidence.TryGetValue(row.Id, out var list)) evidence[row.Id] = list = [];
            list.Add((row, utc.Value, proof));
        }
    }

    internal HistoricalTimeResult Apply()
    {
        int confirmed = 0, recovered = 0, ambiguous = 0, needsEvidence = 0, applied = 0;
        foreach (var row in state.Transactions.Values.Concat(state.Expenses.Values))
        {
            var found = evidence.GetValueOrDefault(row.Id)?.Where(e => SameContent(row, e.Row) &&
                row.OriginalTimestamp == e.Row.OriginalTimestamp).ToArray() ?? [];
            var instants = found.Select(e => e.Utc).Distinct().ToArray();
            if (row.EventInstantUtc is { } known)
            {
                if (row.HistoricalTimeProof is not null) recovered++;
                else if (instants.Length == 1 && instants[0] == known) confirmed++;
                continue;
            }
            if (instants.Length != 1) { if (instants.Length == 0) needsEvidence++; else ambiguous++; continue; }
            row.OccurredAtUtc = instants[0];
            row.TimeBasis = OffsetBasis;
            row.HistoricalTimeProof = found[0].Proof;
            // An implausible instant for this row's wall time is dropped again.
            if (!TransactionTime.ValidEvidence(row))
            {
                row.OccurredAtUtc = null; row.TimeBasis = null; row.HistoricalTimeProof = null;
                needsEvidence++;
                continue;
            }
            recovered++; applied++;
        }
        return new(confirmed, recovered, ambiguous, needsEvidence, applied);
    }
}
