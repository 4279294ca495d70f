/*
 * Reconciles a locally known set of transaction rows against pages read from a page source,
 * walking pages from the first onward, checking that restored checkpoint pages still match,
 * flagging known ids whose content changed, and collecting unknown rows into reward and expense
 * arrays by the sign of their points. Staged pages are checkpointed under an anchor of account
 * key, ledger generation and a zone-rule hash, so an interrupted scan can resume. Work is cut into
 * batches of at most 24 steps or about 65 seconds, saving the page list and yielding to the source
 * between batches. A scan ends once a terminal page or a fully covered known window is proven,
 * after an optional re-read of every staged page and a final page-one check. Failures return a
 * retry reason; the checkpoint is kept for transient failures and discarded when the evidence
 * contradicts itself.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace MakerWorldMonitor;

/// <summary>Bounded read-only reconciliation across authenticated global-index pages.</summary>
internal sealed class ResumableCatchUp(
    ICatchUpPageSource source, CatchUpBaseline baseline, TimeZoneInfo zone)
{
    internal const int PagesPerBatch = 24;
    /// <summary>
    /// Cap on the total UTF-8 size of staged RowsJson, 4 MiB, counted over restored and newly read
    /// pages alike.
    /// </summary>
    private const int MaxStagedRowBytes = 4 * 1024 * 1024;
    /// <summary>
    /// Lifetime of each batch's linked cancellation token; SliceAsync starts a new batch once 65
    /// seconds (this minus 25) have passed, leaving a margin before the token fires.
    /// </summary>
    private static readonly TimeSpan BatchDuration = TimeSpan.FromSeconds(90);
    private readonly ICatchUpPageSource source = source;
    private readonly CatchUpCheckpoint checkpoint = new(baseline.Directory);
    /// <summary>
    /// Passed to every checkpoint load and save, tying staged pages to this account key, ledger
    /// generation and the zone's rule hash.
    /// </summary>
    private readonly CatchUpAnchor anchor = new(
        baseline.AccountKey, baseline.LedgerGeneration, SourceTimeRules(zone));
    private readonly TimeZoneInfo zone = zone;
    private readonly CatchUpBaseline baseline = baseline;

    /// <summary>
    /// Hex SHA-256 of the zone's serialized form; any change in the zone's rules gives a different
    /// string and so a different anchor.
    /// </summary>
    internal static string SourceTimeRules(TimeZoneInfo zone)
        => Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes(zone.ToSerializedString())));

    internal void DiscardCheckpoint() => checkpoint.Discard();

    internal async Task<CatchUpResult> ScanAsync(CancellationToken token)
    {
        List<CatchUpPage> pages = checkpoint.Load(anchor);
        int restored = pages.Count;
        // A restored chain larger than the staging budget is discarded and
        // the scan starts again from page one.
        int bytes = pages.Sum(p => Encoding.UTF8.GetByteCount(p.RowsJson));
        if (bytes > MaxStagedRowBytes) { pages.Clear(); bytes = restored = 0; }
        int saved = restored;
        // Returns true without writing when no page was added since the last save; otherwise it
        // writes only while the source is current, and on success stores pages.Count in saved (the
        // trailing comparison always holds, so it only performs that assignment).
        bool Checkpoint() => saved == pages.Count
            || (source.IsCurrent && checkpoint.Save(anchor, pages) && (saved = pages.Count) == saved);
        // Keeps the checkpoint for a later resume, but reports a storage failure instead of the
        // given reason when the page list could not be saved.
        CatchUpResult Rejected(string reason) => CatchUpResult.Retry(Checkpoint() ? reason : "checkpoint-write-rejected");
        // Used when staged content can no longer be trusted, so the checkpoint is deleted before
        // retrying.
        CatchUpResult UnsafePage(string reason) { checkpoint.Discard(); return CatchUpResult.Retry(reason); }
        Dictionary<string, List<string>> groups = TransactionIdentity.KnownGroups(baseline.Rows);
        Dictionary<string, int> knownCounts = groups.ToDictionary(p => p.Key,
            p => p.Value.Count, StringComparer.Ordinal);
        Dictionary<string, TransactionRecord> known = baseline.Rows.ToDictionary(
            t => t.Id, StringComparer.Ordinal);
        // seenCounts and assigned are shared by the NormalizePage calls of every page, so each
        // page is normalized against everything read before it.
        Dictionary<string, int> seenCounts = new(StringComparer.Ordinal);
        HashSet<string> assigned = new(StringComparer.Ordinal);
        HashSet<string> signatures = new(StringComparer.Ordinal);
        HashSet<string> newIds = new(StringComparer.Ordinal);
        JsonArray rewards = new();
        JsonArray expenses = new();
        // oldest is the earliest wall time seen, boundary the start of the window proven complete,
        // and previousWall the prior row's time for the newest-first check.
        DateTime oldest = DateTime.MaxValue;
        DateTime? boundary = null;
        DateTime previousWall = DateTime.MaxValue;
        bool chronological = true;
        CatchUpContinuity continuity = new(known.Keys, 4096);

        // Linked to the caller's token and replaced at each batch boundary; the finally block
        // disposes whichever instance is current at the end.
        CancellationTokenSource batch = CancellationTokenSource.CreateLinkedTokenSource(token);
        batch.CancelAfter(BatchDuration);
        Stopwatch watch = Stopwatch.StartNew();
        int steps = 0;

        // Enforce elapsed batch boundaries at every helper step as well as
        // between pages.
        async Task<CancellationToken> SliceAsync()
        {
            token.ThrowIfCancellationRequested();
            if (!source.IsCurrent) throw new OperationCanceledException();
            // Example: after 24 slices, or at 65 seconds elapsed, the next slice saves the page
            // list, yields with the current page count, then starts a fresh 90-second token and
            // step count.
            if (steps >= PagesPerBatch || watch.Elapsed >=
                BatchDuration - TimeSpan.FromSeconds(25))
            {
                // Never yield with evidence that cannot be restored after a
                // timeout or cancellation.
                if (!Checkpoint()) throw new IOException("Catch-Up checkpoint write rejected");
                await source.YieldBatchAsync(pages.Count, token);
                batch.Dispose();
                batch = CancellationTokenSource.CreateLinkedTokenSource(token);
                batch.CancelAfter(BatchDuration);
                watch.Restart();
                steps = 0;
            }
            steps++;
            return batch.Token;
        }
        async Task<CatchUpPage?> AdvanceAndReadAsync(int number, CatchUpPage? prior)
        {
            CancellationToken slice = await SliceAsync();
            // A null prior means a fresh start at page one; a failed advance returns null, which
            // callers treat as the page being unavailable.
            if (prior == null) await source.OpenFirstAsync(slice);
            else if (!await source.AdvanceAsync(prior, slice)) return null;
            return await source.ReadStableAsync(number, slice);
        }

        try
        {
            CatchUpPage? previousForAdvance = null;
            int pageSize = 0;
            for (int number = 1; number <= 4096; number++)
            {
                CatchUpPage? page = await AdvanceAndReadAsync(number, previousForAdvance);
                if (page == null) return Rejected("pagination-or-dom-unavailable");
                if (!source.IsCurrent) return CatchUpResult.Retry("account-or-time-context-changed");
                // A re-read restored page that differs in value must still be the same
                // observation; it then replaces the staged copy and the byte total is adjusted by
                // the size difference.
                if (number <= restored && page != pages[number - 1])
                {
                    CatchUpPage expected = pages[number - 1];
                    if (!expected.SameObservation(page)) return UnsafePage("checkpoint-page-changed");
                    bytes += Encoding.UTF8.GetByteCount(page.RowsJson)
                           - Encoding.UTF8.GetByteCount(expected.RowsJson);
                    if (bytes > MaxStagedRowBytes) return UnsafePage("checkpoint-size-budget");
                    pages[number - 1] = page;
                    saved = -1; // Persist the bounded single-page revalidation update.
                }
                // A signature seen twice means a page repeated within this scan.
                if (!signatures.Add(page.Signature)) return UnsafePage("repeated-page-signature");
                JsonArray result = JsonNode.Parse(page.RowsJson)!.AsArray();
                if (number == 1) pageSize = result.Count;
                // Page one fixes the expected size. A later page fails if it is larger, if it is
                // shorter without being a terminal candidate, or, when page one carried a global
                // hint, if its total hint differs or its number exceeds that total. Example: with
                // 20 rows per page, a 12-row page 3 that is not a terminal candidate is rejected.
                if (number > 1 && (result.Count > pageSize || (result.Count != pageSize
                    && !page.TerminalCandidate || pages[0].GlobalHint
                        && (page.TotalHint != pages[0].TotalHint || number > pages[0].TotalHint))))
                    return UnsafePage("pagination-shape-changed");

                // Called on every page in order, since seenCounts and assigned carry state from
                // earlier pages.
                TransactionIdentity.NormalizePage(result, seenCounts, groups, assigned);
                TransactionTime.Capture(result, zone);
                List<string> pageIds = new(result.Count);
                for (int i = 0; i < result.Count; i++)
                {
                    JsonObject r = result[i]!.AsObject();
                    string id = r["id"]!.GetValue<string>();
                    pageIds.Add(id);
                    DateTime t = DateTime.ParseExact(r["occurredAt"]!.GetValue<string>(),
                        "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
                    if (t < oldest) oldest = t;
                    // Rows must run newest first; a row later than its predecessor, or one whose
                    // time is ambiguous or invalid in the zone, clears chronological for the rest
                    // of the scan, which blocks both window proofs below.
                    if (t > previousWall || zone.IsAmbiguousTime(t)
                        || zone.IsInvalidTime(t)) chronological = false;
                    previousWall = t;
                    if (known.TryGetValue(id, out TransactionRecord? old))
                    {
                        // A known id passes only if its identity key matches and its instant does
                        // not conflict; otherwise the page and row index are stored as a conflict
                        // record and the page list is saved before retrying.
                        bool same = TransactionIdentity.Key(r) == TransactionIdentity.Key(old);
                        if (same && !TransactionTime.ConflictingInstant(old,
                            r["occurredAtUtc"]?.GetValue<string>(),
                            r["timeBasis"]?.GetValue<string>())) continue;
                        if (!source.IsCurrent) return CatchUpResult.Retry("account-or-time-context-changed");
                        // Checkpoint the exact observation that proved the conflict so a
                        // restart cannot lose it.
                        bool durableConflict = checkpoint.SaveConflict(anchor, page, i, old, r);
                        bool durableRetained = Checkpoint();
                        return CatchUpResult.Retry(durableConflict && durableRetained
                            ? "known-id-content-conflict"
                            : "known-id-content-conflict-storage-error");
                    }
                    newIds.Add(id);
                    // Once a boundary is set, an older new row lowers it. Rows are deep-cloned
                    // into the output arrays because a JsonNode can belong to only one parent
                    // array.
                    if (boundary != null && t < boundary.Value) boundary = t;
                    (r["points"]!.GetValue<double>() < 0 ? expenses : rewards).Add(r.DeepClone());
                }
                bool sequence = continuity.ObservePage(number, pageIds);
                // Only pages beyond the restored prefix are appended and added to the byte total;
                // restored pages were counted at load.
                if (number > restored)
                {
                    bytes += Encoding.UTF8.GetByteCount(page.RowsJson);
                    if (bytes > MaxStagedRowBytes) return Rejected("checkpoint-size-budget");
                    pages.Add(page);
                }
                // A page ends the chain when it is a terminal candidate and either cannot advance,
                // is shorter than page one, or is the last page by page one's global total hint.
                bool terminal = page.TerminalCandidate && (!page.CanAdvance
                    || result.Count < pageSize
                    || (pages[0].GlobalHint && number == pages[0].TotalHint));
                // Evaluated before boundary is first set, so it can only hold on a later page
                // whose rows reach older than the boundary with no baseline row missing from that
                // window. Example: boundary set on page 2 at 10:00; page 3 reaching 09:30 with
                // nothing missing completes the window.
                bool fullKnownWindow = chronological && boundary != null && oldest < boundary.Value
                    && TransactionIdentity.MissingInWindow(baseline.Rows, seenCounts, boundary.Value) == 0;
                // The boundary is fixed at the oldest time on the first page where rows are
                // chronological, continuity holds and no baseline row in the window from that time
                // is missing.
                if (boundary == null && chronological && sequence
                    && TransactionIdentity.MissingInWindow(baseline.Rows, seenCounts, oldest) == 0)
                    boundary = oldest;

                if (terminal)
                {
                    // The terminal page is read again and must match; every known group must have
                    // been seen again, and continuity, overlap with all known ids, or a verified
                    // empty baseline must vouch for the end.
                    CatchUpPage? stable = await source.ReadStableAsync(number, await SliceAsync());
                    if (stable == null) return Rejected("terminal-proof-unavailable");
                    if (!stable.SameObservation(page)) return UnsafePage("terminal-page-changed");
                    bool verifiedStart = baseline.VerifiedEmpty && known.Count == 0;
                    bool retainedOverlap = known.Count > 0 && continuity.KnownOverlap == known.Count;
                    if (TransactionIdentity.MissingFromFresh(knownCounts, seenCounts) != 0
                        || (!continuity.CanAcceptTerminalPage() && !retainedOverlap && !verifiedStart))
                        return Rejected("terminal-without-verified-overlap");
                }
                // Finishing waits until the scan has reached the last restored page, so a restored
                // chain is re-read to its end first.
                if (number >= restored && (terminal || fullKnownWindow))
                {
                    // Chains longer than one batch are saved first, since the re-read below may
                    // span several batches.
                    if (pages.Count > PagesPerBatch && !Checkpoint())
                        return CatchUpResult.Retry("checkpoint-write-rejected");
                    // Long chains, and chains that found a new event beyond page
                    // one, re-read every retained page in sequence before the
                    // final page-one confirmation.
                    if (pages.Count > PagesPerBatch || (newIds.Count > 0 && pages.Count > 1))
                    {
                        // Each staged page is read again in order from page one, advancing from
                        // the previous re-read page.
                        CatchUpPage? revalidated = null;
                        foreach (CatchUpPage staged in pages)
                        {
                            revalidated = await AdvanceAndReadAsync(staged.Number, revalidated);
                            if (revalidated == null) return Rejected("verification-page-unavailable");
                            if (!revalidated.SameObservation(staged)) return UnsafePage("verification-page-changed");
                        }
                    }
                    // A fresh open of page one must still match the first staged page; any change
                    // discards the checkpoint.
                    CatchUpPage? confirmation = await AdvanceAndReadAsync(1, null);
                    if (confirmation == null) return Rejected("page-one-unavailable");
                    if (!confirmation.SameObservation(pages[0]))
                        return UnsafePage("page-one-changed-during-reconciliation");
                    token.ThrowIfCancellationRequested();
                    // The result carries the final page number, the known overlap from continuity
                    // and the new rows.
                    return source.IsCurrent
                        ? new CatchUpResult(null, number, continuity.KnownOverlap,
                              rewards, expenses, newIds)
                        : CatchUpResult.Retry("account-or-time-context-changed");
                }
                // A non-final page that cannot advance leaves no way to prove the end.
                if (!page.CanAdvance) return UnsafePage("terminal-evidence-missing");
                previousForAdvance = page;
            }
            // Reached after 4096 pages without an end; the saved chain is kept.
            return Rejected("checkpoint-page-budget");
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            // Batch timeouts and the OperationCanceledException that SliceAsync throws when the
            // source is no longer current arrive here; cancellation of the caller's own token
            // propagates.
            return source.IsCurrent
                ? Rejected("batch-timed-out")
                : CatchUpResult.Retry("account-or-time-context-changed");
        }
        catch (IOException) { return CatchUpResult.Retry("checkpoint-write-rejected"); }
        catch (Exception ex) when (ex is InvalidOperationException or
                                   System.Text.Json.JsonException
                                   or FormatException or InvalidDataException)
        { return UnsafePage("invalid-transaction-evidence"); }
        finally { batch.Dispose(); }
    }
}
