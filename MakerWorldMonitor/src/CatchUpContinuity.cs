/*
 * Tracks paging back through a remote list until it reaches ids already stored locally.
 * ObservePage must be called with pages 1, 2, 3, …, up to the limit, and it accumulates overlap
 * and new-id counts. CanAcceptTerminalPage decides whether the paging seen so far ties new data to
 * the local baseline. The static helpers decide when a catch-up is needed, compare page counts,
 * check that a head id stayed stable and choose retry delays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MakerWorldMonitor;

/// <summary>
/// Checks that catch-up paging reaches the locally known ids. Pages must be
/// observed in order; the overlap is verified once, from page 3 on, at least
/// two consecutive pages hold only known ids.
/// </summary>
sealed class CatchUpContinuity
{
    internal const int MaxPages = 24;
    internal const int RequiredKnownPages = 2;
    private readonly HashSet<string> known;
    private readonly HashSet<string> visited = new(StringComparer.Ordinal);
    private readonly HashSet<string> knownAlreadyObserved = new(StringComparer.Ordinal);
    private readonly int maxPages;
    /// <summary>
    /// The only page number ObservePage accepts next; PagesObserved is derived from it.
    /// </summary>
    private int nextPage = 1;
    private int consecutiveFullyKnown;

    internal CatchUpContinuity(IEnumerable<string> knownIds, int maxPages = MaxPages)
    {
        this.maxPages = maxPages;
        known = new HashSet<string>(knownIds, StringComparer.Ordinal);
    }

    internal int KnownOverlap { get; private set; }
    internal int NewUnique { get; private set; }
    internal int LastPageKnownRows { get; private set; }
    internal int ConsecutiveKnownPages => consecutiveFullyKnown;
    internal bool OverlapVerified { get; private set; }
    internal int PagesObserved => nextPage - 1;
    internal bool HasVerifiedBaseline => known.Count > 0;

    /// <summary>
    /// Needs catch-up only when a local baseline exists and every non-blank id on the live page is
    /// unknown. An empty or all-blank page returns false.
    /// </summary>
    internal static bool LiveNeedsCatchUp(IEnumerable<string> pageIds, IReadOnlySet<string> savedIds)
    {
        if (savedIds.Count == 0)
            return false; // first-run baseline
        string[] live = pageIds.Where(id => !string.IsNullOrWhiteSpace(id)).ToArray();
        return live.Length > 0 && live.All(id => !savedIds.Contains(id));
    }

    internal bool ObservePage(int page, IReadOnlyList<string> ids)
    {
        // Out-of-order, skipped or over-limit pages, empty pages and blank ids all throw instead
        // of being skipped.
        if (page != nextPage || page > maxPages || ids.Count == 0 || ids.Any(string.IsNullOrWhiteSpace))
            throw new InvalidOperationException("Catch-Up page missing, out of sequence or untrusted.");
        nextPage++;
        int known = 0;
        foreach (string id in ids)
        {
            if (this.known.Contains(id))
            {
                // Each known id is counted once across all pages. A known id repeated on a later
                // page adds nothing, so that page cannot count as fully known.
                if (knownAlreadyObserved.Add(id))
                    known++;
            }
            else if (visited.Add(id))
                NewUnique++;
        }
        KnownOverlap += known;
        LastPageKnownRows = known;
        // Example: pages 1 to 3 with 10, 10 and 10 known ids give a run of 1, 2, 3.
        // OverlapVerified becomes true at page 3, since page 2 is still too early. A page with any
        // unknown id resets the run to 0.
        consecutiveFullyKnown = known == ids.Count ? consecutiveFullyKnown + 1 : 0;
        OverlapVerified = page >= 3 && consecutiveFullyKnown >= RequiredKnownPages;
        return OverlapVerified;
    }

    /// <summary>
    /// Accepts if overlap is verified or both the total and the last page hold at least five known
    /// rows. A baseline of fewer than five ids is accepted when every one was seen and the last
    /// page held one. An empty baseline is never accepted.
    /// </summary>
    internal bool CanAcceptTerminalPage()
    {
        if (!HasVerifiedBaseline)
            return false;
        if (OverlapVerified)
            return true;
        // Once five or more known rows have been seen, a last page with at
        // least five known rows is enough.
        if (KnownOverlap >= 5 && LastPageKnownRows >= 5)
            return true;
        // A short local baseline is accepted only when all of its ids were seen.
        return known.Count < 5 && KnownOverlap == known.Count && LastPageKnownRows > 0;
    }
    /// <summary>
    /// True when localRows fills exactly visiblePages pages. With pageSize 10 and 3 pages, 21 to 30
    /// rows pass, while 20 or 31 fail.
    /// </summary>
    internal static bool PageCountCompatible(int localRows, int visiblePages, int pageSize = 10)
    {
        return pageSize > 0 && visiblePages > 0
            && localRows > (visiblePages - 1) * pageSize && localRows <= visiblePages * pageSize;
    }
    /// <summary>
    /// Requires a non-blank original and two later reads equal to it, compared ordinally.
    /// </summary>
    internal static bool StableHead(string? original, string? first, string? second)
        => !string.IsNullOrWhiteSpace(original) && string.Equals(original, first, StringComparison.Ordinal)
        && string.Equals(first, second, StringComparison.Ordinal);
    /// <summary>
    /// The first failure, or zero, waits 2 minutes, the second 5, and later ones 15. An exhausted
    /// state always waits 30.
    /// </summary>
    internal static System.TimeSpan RetryDelay(int consecutiveFailures, bool exhausted) => exhausted
        ? System.TimeSpan.FromMinutes(30) : consecutiveFailures switch
        { <= 1 => System.TimeSpan.FromMinutes(2), 2 => System.TimeSpan.FromMinutes(5),
          _ => System.TimeSpan.FromMinutes(15) };
}
