/*
 * Runs one pass of the hidden browser pipeline over the private transactions page. It reads the
 * account state first. If that state is unavailable or signed out, the pass backs off, or it waits
 * for an interactive sign-in and resets the owner state. After that the pass syncs the balance and
 * picks one of three paths: a live read of page one, a resumable catch-up, or a full paginated
 * history scan. A full scan stages each accepted page through applyTransactions and in a
 * FirstScanCheckpoint on disk. It sends the "complete" payload only after a terminal-page proof,
 * an unchanged page-one head and a content multiset check. Partial-class fields such as
 * historyImported, catchUpPending, freshScanPausedUntilManualRetry and manualReconcileRequested
 * carry decisions between passes, and SameScanOwner detects an owner change across awaits.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Net.Http;

namespace MakerWorldMonitor;

public sealed partial class HiddenMakerWorldEngine : IDisposable
{
    /// <summary>
    /// One call is one dispatch. Most failure paths return early and leave the retry timing in
    /// nextOfflineProbeUtc, catchUpRetryAfterUtc, a checkpoint's RetryAfterUtc or a persisted
    /// pause, so the next call decides what to do. Cancellation surfaces as
    /// OperationCanceledException from the awaited delays and waits.
    /// </summary>
    public async Task RunPipelineAsync(CancellationToken token)
    {
        await NavigateAsync(TransactionsUrl, token, makerWorldUnavailable);
        // Gives the single-page app time to render before the private account state is scraped.
        await Task.Delay(2400, token);
        var account = await ScrapePrivateAccountAsync();
        // The page could not be read and login state is unknown. This counts as transient, so
        // cookies, identity and history stay untouched and only the next probe time is pushed
        // back.
        if (!account.Authenticated && account.Unavailable)
        {
            MarkMakerWorldUnavailable("private-transactions-unavailable", account.SecurityBlock);
            // The failure counter is capped at 10, so OfflineBackoff stops growing past that step.
            // A security block uses a fixed two-minute wait instead of the counter-based backoff.
            offlineProbeFailures = Math.Min(10, offlineProbeFailures + 1);
            nextOfflineProbeUtc = DateTime.UtcNow.Add(account.SecurityBlock ? TimeSpan.FromMinutes(2) : OfflineBackoff(offlineProbeFailures));
            App.Log(account.SecurityBlock
                ? "WEBVIEW2: Cloudflare security response on private page; preserving account and session, no immediate retry"
                : "WEBVIEW2: private page unavailable/unfinished; preserving account and session");
            return;
        }
        // The page loaded but shows no authenticated account. State is only discarded when
        // ConfirmSignInRequiredAsync confirms a real sign-in page. Otherwise the case is treated
        // like the offline branch above.
        if (!account.Authenticated)
        {
            if (!await ConfirmSignInRequiredAsync(token))
            {
                MarkMakerWorldUnavailable("unverified-session-or-navigation", false);
                HideHost();
                offlineProbeFailures = Math.Min(10, offlineProbeFailures + 1);
                nextOfflineProbeUtc = DateTime.UtcNow.Add(OfflineBackoff(offlineProbeFailures));
                App.Log("OFFLINE FIRST: session not conclusively expired; retaining cookies, identity and verified history.");
                return;
            }
            // Confirmed expiry. Both health trackers are marked unavailable, analytics lose their
            // owner, and the pass then blocks on interactiveSignInRequests until the user asks to
            // sign in or the token is cancelled.
            authenticated = false;
            cashHealth.MarkUnavailable();
            transactionHealth.MarkUnavailable();
            analyticsSchedule.ResetOwner();
            HideHost();
            status("HIDDEN ENGINE  •  SESSION EXPIRED — SIGN IN WHEN READY");
            App.Log("AUTH: repeated sign-in page confirmed; dashboard kept visible; explicit user action required.");
            await interactiveSignInRequests.WaitAsync(token);
            // WaitAsync may complete just as cancellation is requested. This check stops the reset
            // below from starting in that case.
            token.ThrowIfCancellationRequested();
            // Explicit sign-in must cross the verified session-reset boundary.
            // Otherwise a stale owner hint from the revoked identity can make
            // EnsureLogin believe the page is an expected profile and skip visible login.
            profileUrl = null;
            verifiedPrivateOwnerUrl = null;
            privateSessionVerified = false;
            ownerMenuSelectionUtc = DateTime.MinValue;
            // If deleting the stored identity fails, the error is only logged. Sign-in still
            // proceeds, because the fields above already dropped the old owner in memory.
            try { if (File.Exists(identityFile)) File.Delete(identityFile); }
            catch (Exception idEx) { App.Log($"AUTH expired identity reset: {idEx.Message}"); }
            // EnsureLoginAsync sets the authenticated field. If sign-in did not complete, the pass
            // ends and the next dispatch starts over.
            await EnsureLoginAsync(token);
            if (!authenticated) return;
            // A signed-in session whose owner cannot be verified is not scanned. Existing history
            // is left as it is.
            if (!await VerifyPrivateOwnerAsync(token))
            {
                HideHost();
                status("HIDDEN ENGINE  •  ACCOUNT OWNER UNVERIFIED — HISTORY READ ONLY");
                return;
            }
            // Loads the site home so the profile can be opened. Afterwards profileUrl must hold a
            // parseable creator URL, or the pass ends without choosing a scan marker.
            await NavigateAsync("https://makerworld.com/de/", token, false);
            await AwaitUserOpenedProfileAsync(token);
            if (string.IsNullOrWhiteSpace(profileUrl) ||
                !TryParseCreatorUrl(profileUrl, out var explicitOwner))
                return;
            // Derives a per-owner key: SHA-256 of the lowercased owner string as UTF-8, written as
            // hex and cut to the first 16 hex characters (64 bits). Owners that differ only in
            // letter case map to the same marker, and different owners get separate marker files.
            var ownerHash =
                Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(explicitOwner.ToLowerInvariant())))[..16];
            // The marker file sits in the parent directory of userDataFolder, not inside the
            // browser profile folder.
            historyScanMarker = Path.Combine(
                Path.GetDirectoryName(userDataFolder)!,
                $"fresh-scan-v1.5.7.8-pagination-audit-{ownerHash}.done");
            // An existing verified snapshot makes the next scan a catch-up rather than a full
            // scan, so both flags come from the same check.
            historyImported = hasVerifiedSnapshot();
            catchUpPending = historyImported;
            freshScanPausedUntilManualRetry = RestoreManualScanPause();
            PublishPausedAuditAfterRestart();
            // No history and a restored pause: an empty "incomplete" payload is published so the
            // dashboard shows that a manual rescan is needed.
            if (!historyImported && freshScanPausedUntilManualRetry)
            {
                App.Log("FRESH SCAN PAUSE RESTORED: manual RESCAN required; no automatic full scan.");
                applyTransactions("{\"transactions\":[],\"historyScan\":\"incomplete\",\"importPage\":0,\"importTotalPages\":0,\"importComplete\":false}");
            }
            // The timestamps are reset to MinValue, which later checks read as "never". For
            // example, the 15-minute staleness rule below skips a MinValue timestamp.
            lastSuccessfulTransactionPageUtc = DateTime.MinValue;
            lastCash = lastProfile = DateTime.MinValue;
            ResetAnalyticsForOwner();
            lastCashAttemptUtc = DateTime.MinValue;
            HideHost();
            // Navigates and scrapes again so that account, used below, describes the newly
            // signed-in session rather than the sign-in page.
            await NavigateAsync(TransactionsUrl, token, false);
            await Task.Delay(2000, token);
            account = await ScrapePrivateAccountAsync();
            if (!account.Authenticated) return;
        }
        // Captures the owner epoch and profile URL. After any await, SameScanOwner returns false
        // if sign-out, a new owner or a changed profile URL happened meanwhile, and every later
        // commit point checks it.
        var scanOwnerEpoch = ownerWitnessEpoch;
        var scanOwnerSnapshot = profileUrl;
        bool SameScanOwner()
            => authenticated && ownerWitnessEpoch == scanOwnerEpoch &&
               profileUrl == scanOwnerSnapshot;
        if (!SameScanOwner()) return;
        // /transactions is the principal private endpoint. Balance is useful
        // but secondary: a balance-only Cloudflare challenge must not suppress
        // a complete history reconciliation.
        if (account.Authenticated && account.BalanceFound)
        {
            // A found balance also counts as proof that the site is reachable again. Without a
            // balance, the pass still sends a balanceStale marker and goes on to the history work.
            MarkMakerWorldRestored();
            applySync(account.BalanceMessage!);
        }
        else if (account.Authenticated)
            applySync("{\"balanceStale\":true}");

        // A persisted pause blocks every automatic scan. Only an explicit manual reconcile request
        // gets past it.
        if (freshScanPausedUntilManualRetry && !manualReconcileRequested) return;

        // Held catch-up review and a verified empty history each end the pass here without
        // touching pagination.
        if (historyImported && !manualReconcileRequested && CatchUpReviewPending()) return;
        if (await TryReadVerifiedEmptyHistoryAsync(token)) return;

        // Imported history whose last successful live page is older than 15 minutes forces a
        // catch-up. Example: last success 16 minutes ago gives catchUpPending = true; a MinValue
        // timestamp skips this rule.
        if (historyImported && lastSuccessfulTransactionPageUtc != DateTime.MinValue &&
            DateTime.UtcNow - lastSuccessfulTransactionPageUtc > TimeSpan.FromMinutes(15)) catchUpPending = true;

        // An unresolved identity conflict blocks full scans. Only a catch-up over already imported
        // history may continue.
        if (identityConflictPending() && !(historyImported && catchUpPending))
        {
            App.Log("ACCOUNT IDENTITY: unresolved; refusing full/history scan until safe identity verification");
            return;
        }
        // Liveness catch-up: keep a periodic recent multiset sweep armed even
        // when the first page looks current.
        if (historyImported && !catchUpPending && (lastMultiplicitySweepUtc == DateTime.MinValue || DateTime.UtcNow - lastMultiplicitySweepUtc >= TimeSpan.FromMinutes(15))) catchUpPending = true;
        // A manual scan over an existing snapshot is handled strictly: every failure below pauses
        // it for another manual retry instead of scheduling an automatic one.
        var manualFullScan = manualReconcileRequested && hasVerifiedSnapshot();
        // firstScan is true when there is no imported history or a manual reconcile was requested.
        // Catch-up runs only when neither holds and catchUpPending is set. Example:
        // historyImported true, manual false, catchUpPending true gives catch-up; manual true
        // always gives the full scan.
        var firstScan = !historyImported || manualReconcileRequested;
        var runCatchUp = !firstScan && catchUpPending;
        // Full scans honour the pause and a 45-second gap since the last attempt. Catch-up also
        // honours its own retry-after time.
        if (firstScan && freshScanPausedUntilManualRetry) return;
        if (firstScan && DateTime.UtcNow - lastFullHistoryAttempt < TimeSpan.FromSeconds(45)) return;
        if (runCatchUp && (DateTime.UtcNow < catchUpRetryAfterUtc ||
            DateTime.UtcNow - lastCatchUpAttempt < TimeSpan.FromSeconds(45))) return;
        // The transaction time zone is captured once. If it changes mid-scan, the page check below
        // stops before anything more is staged.
        var scannedZone = ObdazoTimeZones.TransactionZone;

        if (runCatchUp)
        {
            // Both timestamps get the same value, so this catch-up also counts as the periodic
            // multiset sweep for the 15-minute rule.
            lastCatchUpAttempt = DateTime.UtcNow;
            lastMultiplicitySweepUtc = lastCatchUpAttempt;
            App.Log("SMART CATCH-UP START: scanning newer pages until verified overlap with the local history.");
            status("HIDDEN ENGINE  •  CATCHING UP TRANSACTIONS");
            // Catch-up owns its own pagination and commit. The page loop below runs only for a
            // full scan or a live read.
            await RunResumableCatchUpAsync(SameScanOwner, scannedZone, token);
            return;
        }

        FirstScanCheckpoint? firstScanCheckpoint = null;
        if (firstScan)
        {
            // The checkpoint is loaded for this owner's marker path and account key. A resumed
            // scan starts from pages saved by earlier passes.
            firstScanCheckpoint = FirstScanCheckpoint.Load(historyScanMarker, CurrentScanAccountKey);
            // A checkpoint still in its retry window only republishes progress. Saved rows are
            // counted by parsing each page's JSON, and a non-array page counts as zero.
            if (firstScanCheckpoint != null && firstScanCheckpoint.RetryAfterUtc > DateTime.UtcNow)
            {
                App.Log($"FIRST SCAN AUTO-RETRY WAIT: checkpoint {firstScanCheckpoint.Pages.Count} pages, next attempt {firstScanCheckpoint.RetryAfterUtc:O} UTC.");
                var savedCount = firstScanCheckpoint.Pages.Sum(savedPage =>
                {
                    using var doc = JsonDocument.Parse(savedPage.TransactionsJson);
                    return doc.RootElement.ValueKind == JsonValueKind.Array ? doc.RootElement.GetArrayLength() : 0;
                });
                applyTransactions($"{{\"transactions\":[],\"historyScan\":\"retry_wait\",\"checkpointPages\":{firstScanCheckpoint.Pages.Count},\"checkpointTransactions\":{savedCount},\"importPage\":{firstScanCheckpoint.Pages.Count},\"importTotalPages\":{firstScanCheckpoint.TotalPageHint},\"retryAfterUtc\":\"{firstScanCheckpoint.RetryAfterUtc:O}\",\"importComplete\":false}}");
                return;
            }
            // The attempt is stamped before the preflight, so a failed preflight also starts the
            // 45-second throttle.
            lastFullHistoryAttempt = DateTime.UtcNow;
            // Resume must first prove the private session/DOM are usable.
            // Otherwise a temporary Cloudflare challenge on the first navigation
            // is mistaken for a changed page one and destroys valid pages
            // 2..10. A challenge during scanning is still not a baseline.
            await NavigateAsync("https://makerworld.com/de/", token, false);
            // The reload goes through the home page and then the transactions page, and the fixed
            // wait lets the list render before the preflight scrape.
            await NavigateAsync(TransactionsUrl, token, false);
            await Task.Delay(2400, token);
            var firstPageAccount = await ScrapePrivateAccountAsync();
            // If the preflight cannot prove a usable private page, the checkpoint is not replayed.
            // Manual scans pause, and automatic scans schedule a retry with the existing
            // checkpoint or a new empty one.
            if (!firstPageAccount.Authenticated || firstPageAccount.Unavailable || firstPageAccount.SecurityBlock)
            {
                if (manualFullScan) PauseManualRescan(firstScanCheckpoint?.Pages.Count ?? 0, firstScanCheckpoint?.TotalPageHint ?? 0, "private-page-unavailable");
                else
                {
                    var retryState = firstScanCheckpoint ?? new FirstScanCheckpoint { AccountKey = CurrentScanAccountKey, StartedUtc = DateTime.UtcNow, UpdatedUtc = DateTime.UtcNow };
                    ScheduleFirstScanRetry(retryState);
                    App.Log("FIRST SCAN NETWORK PREFLIGHT DEFERRED: private MakerWorld data not verified; checkpoint retained, no page replay or history commit.");
                    applyTransactions($"{{\"transactions\":[],\"historyScan\":\"retry_wait\",\"checkpointPages\":{retryState.Pages.Count},\"importPage\":{retryState.Pages.Count},\"importTotalPages\":{retryState.TotalPageHint},\"retryAfterUtc\":\"{retryState.RetryAfterUtc:O}\",\"importComplete\":false}}");
                }
                return;
            }
            App.Log(firstScanCheckpoint == null ? "FRESH SCAN START: starting page 1; separate unverified progress checkpoint enabled." : $"FRESH SCAN RESUME: validating {firstScanCheckpoint.Pages.Count} saved pages from page 1 before continuing.");
            if (firstScanCheckpoint != null)
            {
                // Counts the saved rows only for the "resume" progress payload. No transactions
                // are sent with it.
                var savedCount = firstScanCheckpoint.Pages.Sum(p => { using var d = JsonDocument.Parse(p.TransactionsJson); return d.RootElement.GetArrayLength(); });
                applyTransactions($"{{\"transactions\":[],\"historyScan\":\"resume\",\"checkpointPages\":{firstScanCheckpoint.Pages.Count},\"checkpointTransactions\":{savedCount},\"importPage\":0,\"importTotalPages\":{firstScanCheckpoint.TotalPageHint},\"importComplete\":false}}");
            }
        }
        // page is the page number being read. expectedTotal only grows as pages report totals.
        // firstPageCount is the row count of page one, which every middle page must match.
        int page = 1, expectedTotal = 0, firstPageCount = 0;
        bool numericLastPageAvailable = false;
        bool scanReachedEnd = false;
        // Rewards and expenses are kept in separate ID sets. An ID repeated inside the same set
        // aborts the scan, and seenBatchSignatures rejects any page whose DOM signature was
        // already accepted.
        var freshScanExpenses = new HashSet<string>(StringComparer.Ordinal);
        var freshScanPositive = new HashSet<string>(StringComparer.Ordinal);
        var seenBatchSignatures = new HashSet<string>(StringComparer.Ordinal);
        // Known content groups come from the verified snapshot and feed identity normalization.
        // Their per-group counts are copied here for the missing-occurrence check after the scan.
        var knownContentForScan = hasVerifiedSnapshot() ? getVerifiedTransactions() : [];
        var knownContentGroups = TransactionIdentity.KnownGroups(knownContentForScan);
        var knownContentCounts = knownContentGroups.ToDictionary(p => p.Key, p => p.Value.Count, StringComparer.Ordinal);
        // These accumulators span every page of a full scan. A live read creates fresh ones for
        // its single page further down.
        var freshDisplayedContentGroups = new Dictionary<string, int>(StringComparer.Ordinal);
        var freshContentOpaqueOccurrences = new HashSet<string>(StringComparer.Ordinal);
        string? firstScanHeadSignature = null;
        if (firstScan)
        {
            CheckpointReplayOutcome replayOutcome;
            // With no saved pages, replay is skipped and the outcome counts as Stale, which leads
            // to a clean start from page one.
            if (firstScanCheckpoint == null || firstScanCheckpoint.Pages.Count == 0)
                replayOutcome = CheckpointReplayOutcome.Stale;
            else
                replayOutcome = await ReplayFirstScanCheckpointAsync(
                    firstScanCheckpoint,
                    freshScanPositive,
                    freshScanExpenses,
                    seenBatchSignatures,
                    freshDisplayedContentGroups,
                    knownContentGroups,
                    freshContentOpaqueOccurrences,
                    scannedZone,
                    SameScanOwner,
                    token);
            // A sign-out bumps the owner epoch before it cancels: the pass ends as the main scan
            // loop's does, not as an unavailable replay.
            token.ThrowIfCancellationRequested();
            // Replay could not reach the site. The checkpoint is kept: manual scans pause, and
            // automatic scans reschedule without discarding staged pages.
            if (replayOutcome == CheckpointReplayOutcome.Unavailable && firstScanCheckpoint != null)
            {
                if (manualFullScan)
                {
                    PauseManualRescan(firstScanCheckpoint.Pages.Count, firstScanCheckpoint.TotalPageHint, "checkpoint-validation-unavailable");
                }
                else
                {
                    ScheduleFirstScanRetry(firstScanCheckpoint);
                    App.Log("FIRST SCAN CHECKPOINT REPLAY DEFERRED: server/UI unavailable; staging retained for automatic retry.");
                    applyTransactions($"{{\"transactions\":[],\"historyScan\":\"incomplete\",\"importPage\":{firstScanCheckpoint.Pages.Count},\"importTotalPages\":{firstScanCheckpoint.TotalPageHint},\"importComplete\":false}}");
                }
                return;
            }

            // Valid replay resumes after the last saved page. Example: four saved pages of ten
            // give page = 4, one advance from page four's signature, then page = 5 for the loop.
            if (replayOutcome == CheckpointReplayOutcome.Valid)
            {
                firstScanHeadSignature = firstScanCheckpoint!.Pages[0].Signature;
                expectedTotal = firstScanCheckpoint.TotalPageHint;
                firstPageCount = firstScanCheckpoint.BaselineRows;
                page = firstScanCheckpoint.Pages.Count;
                var lastSignature = firstScanCheckpoint.Pages[^1].Signature;
                // Only one navigation attempt is made per dispatch. If the list does not move past
                // the saved last page, the pass ends with the checkpoint unchanged.
                if (page < expectedTotal)
                {
                    // One checkpoint replay per dispatch. If the SPA does not
                    // advance within the minimum native wait, keep the checkpoint
                    // and retry later; never advance on an old DOM snapshot.
                    if (!await AdvanceTransactionPageAsync(page, lastSignature, token, 3))
                    {
                        App.Log($"FIRST SCAN RESUME NAVIGATION DEFERRED: after page {page}, data preserved.");
                        if (manualFullScan)
                            PauseManualRescan(firstScanCheckpoint.Pages.Count, expectedTotal, "next-page-unavailable");
                        else
                        {
                            ScheduleFirstScanRetry(firstScanCheckpoint);
                            applyTransactions($"{{\"transactions\":[],\"historyScan\":\"incomplete\",\"importPage\":{page},\"importTotalPages\":{expectedTotal},\"importComplete\":false}}");
                        }
                        return;
                    }
                    page++;
                }
                else
                {
                    // The checkpoint already reaches the expected final page. Terminal proof uses
                    // that page's saved row count and signature, and success sets scanReachedEnd,
                    // so the loop is skipped.
                    var checkpointLastJson = firstScanCheckpoint.Pages[^1].TransactionsJson;
                    using var lastCheckpointDoc = JsonDocument.Parse(checkpointLastJson);
                    var lastCheckpointRows = lastCheckpointDoc.RootElement.GetArrayLength();
                    scanReachedEnd = await VerifyTerminalPageAsync(page, expectedTotal, lastCheckpointRows, lastSignature, token);
                    if (!scanReachedEnd)
                    {
                        if (manualFullScan) PauseManualRescan(firstScanCheckpoint.Pages.Count, expectedTotal, "terminal-proof-unavailable");
                        else
                        {
                            ScheduleFirstScanRetry(firstScanCheckpoint);
                            applyTransactions($"{{\"transactions\":[],\"historyScan\":\"incomplete\",\"importPage\":{page},\"importTotalPages\":{expectedTotal},\"importComplete\":false}}");
                        }
                        return;
                    }
                    App.Log($"FIRST SCAN RESUMED TERMINAL PROOF: {page}/{expectedTotal}, {freshScanPositive.Count} rows; commit may proceed.");
                }
            }
            else
            {
                // Replay failed because page one changed (Stale or Shifted) while saved pages
                // exist. Those pages can no longer be combined with fresh ones.
                if (firstScanCheckpoint != null && firstScanCheckpoint.Pages.Count > 0)
                {
                    // Never replay a checkpoint after a changed head.
                    // This includes fewer rows at a different position: the
                    // prior checkpoint is preserved for audit, but no partial or
                    // quarantined ledger receives arbitrary selection.
                    if (replayOutcome == CheckpointReplayOutcome.Shifted && manualFullScan)
                    {
                        // A manual scan whose pages shifted because of new transactions is flagged
                        // for rebase and paused. The checkpoint is not quarantined.
                        MarkManualScanRebaseNeeded();
                        PauseManualRescan(firstScanCheckpoint.Pages.Count, firstScanCheckpoint.TotalPageHint, "pagination-shifted-by-new-transactions");
                        return;
                    }
                    // A saved partial scan is not authoritative once
                    // page one has moved. Preserve the former checkpoint as a
                    // quarantined backup, then require a brand-new scan/commit.
                    App.Log("FIRST SCAN PAGE-ONE CHANGED: verified fresh data differs; preserving former checkpoint as backup and deferring a new full scan.");
                    // The old checkpoint is moved aside under a reason tag and replaced by an
                    // empty one. The failure count is kept at two or more, so the retry scheduled
                    // next starts from at least that count.
                    FirstScanCheckpoint.Quarantine(historyScanMarker, "confirmed-page-one-change");
                    firstScanCheckpoint = new FirstScanCheckpoint
                    {
                        AccountKey = CurrentScanAccountKey,
                        StartedUtc = DateTime.UtcNow,
                        UpdatedUtc = DateTime.UtcNow,
                        ConsecutiveFailures = Math.Max(2, firstScanCheckpoint.ConsecutiveFailures)
                    };
                    ScheduleFirstScanRetry(firstScanCheckpoint);
                    applyTransactions($"{{\"transactions\":[],\"historyScan\":\"retry_wait\",\"checkpointPages\":0,\"importPage\":0,\"importTotalPages\":0,\"retryAfterUtc\":\"{firstScanCheckpoint.RetryAfterUtc:O}\",\"importComplete\":false}}");
                    return;
                }

                // No usable saved pages: a new checkpoint keeps the earlier failure count, and the
                // list is reloaded so that page one is read fresh.
                var failures = firstScanCheckpoint?.ConsecutiveFailures ?? 0;
                firstScanCheckpoint = new FirstScanCheckpoint { AccountKey = CurrentScanAccountKey, StartedUtc = DateTime.UtcNow, UpdatedUtc = DateTime.UtcNow, ConsecutiveFailures = failures };
                page = 1;
                await NavigateAsync("https://makerworld.com/de/", token, false);
                await NavigateAsync(TransactionsUrl, token, false);
                await Task.Delay(1000, token);
                applyTransactions("{\"transactions\":[],\"historyScan\":\"start\",\"importPage\":0,\"importTotalPages\":0,\"importComplete\":false}");
            }
            // Makes sure a checkpoint object exists before pages are appended to it in the loop.
            if (firstScanCheckpoint == null)
            {
                firstScanCheckpoint = new FirstScanCheckpoint { AccountKey = CurrentScanAccountKey, StartedUtc = DateTime.UtcNow, UpdatedUtc = DateTime.UtcNow };
            }
        }

        // A full scan pages until the end is proven or a check fails. A live read handles page one
        // only, since its bound is 1.
        while (!token.IsCancellationRequested && !scanReachedEnd && page <= (firstScan ? 1000000 : 1))
        {
            string? transactionJson = null;
            JsonDocument? document = null;
            int currentPage = 0, totalPages = 0, pageCount = 0, visibleRows = 0;
            string pageSignature = "";
            bool pageReady = false, nextAvailable = false, endVerified = false, accepted = false;
            // Names the failure when the page script never returns usable JSON within the
            // attempts.
            string? rejectionContext = "webview-result-absent";
            int staleRechecks = 0;
            // A full scan allows 20 read attempts per page and a live read 8. Each attempt waits
            // 850 ms, or a stale-recovery delay, before the next.
            for (int attempt = 0; attempt < (firstScan ? 20 : 8) && !token.IsCancellationRequested; attempt++)
            {
                // Runs the page-reading script in the browser. Its JSON reports currentPage,
                // pageReady, transactions, visibleRows, signature and totalPages.
                transactionJson = await ExecuteJsonAsync(TransactionScanScript);
                if (!string.IsNullOrWhiteSpace(transactionJson))
                {
                    try
                    {
                        // Only the document from the latest attempt is kept. Earlier ones are
                        // disposed before the next parse.
                        document?.Dispose();
                        document = JsonDocument.Parse(transactionJson);
                        var detectedRoot = document.RootElement;
                        // A missing or non-integer field reads as 0, and later checks treat 0 as
                        // unknown. For example, currentPage 0 is accepted for any page.
                        currentPage = detectedRoot.TryGetProperty("currentPage", out var detectedPageNode) && detectedPageNode.TryGetInt32(out var detectedPageValue) ? detectedPageValue : 0;
                        pageReady = detectedRoot.TryGetProperty("pageReady", out var readyNode) && readyNode.ValueKind == JsonValueKind.True;
                        pageCount = detectedRoot.TryGetProperty("transactions", out var detectedRows) && detectedRows.ValueKind == JsonValueKind.Array ? detectedRows.GetArrayLength() : 0;
                        visibleRows = detectedRoot.TryGetProperty("visibleRows", out var detectedVisible) && detectedVisible.TryGetInt32(out var detectedVisibleValue) ? detectedVisibleValue : 0;
                        pageSignature = detectedRoot.TryGetProperty("signature", out var detectedSignature) ? detectedSignature.GetString() ?? "" : "";
                        totalPages = detectedRoot.TryGetProperty("totalPages", out var detectedTotalNode) && detectedTotalNode.TryGetInt32(out var detectedTotalValue) ? detectedTotalValue : 0;
                        rejectionContext = PageRejection(detectedRoot, page);
                        // A ready page whose signature was already accepted means the DOM still
                        // shows an earlier page. It is only counted and logged once; no extra Next
                        // click is sent.
                        if (pageReady && pageCount > 0 && currentPage == page &&
                            !string.IsNullOrEmpty(pageSignature) && seenBatchSignatures.Contains(pageSignature))
                        {
                            staleRechecks++;
                            if (staleRechecks == 1)
                                App.Log($"STALE DOM OBSERVED: page={page}; passive recheck only, no extra Next click.");
                        }
                        // Example for page 3: 20 rows, 20 visible, currentPage 3, a new signature
                        // and totalPages 10 are accepted. 21 visible rows, 101 rows, currentPage 2
                        // or totalPages 2 are rejected.
                        accepted = pageReady && pageCount > 0 && pageCount <= 100 &&
                                   (visibleRows == 0 || pageCount == visibleRows) &&
                                   (currentPage == page || currentPage == 0) &&
                                   !string.IsNullOrWhiteSpace(pageSignature) &&
                                   !seenBatchSignatures.Contains(pageSignature) &&
                                   (totalPages == 0 || totalPages >= page);
                        // After a stale observation, a read that looks acceptable must repeat 650
                        // ms later with the same page, row count and signature before it counts.
                        if (accepted && staleRechecks > 0)
                        {
                            await Task.Delay(650, token);
                            var recheckJson = await ExecuteJsonAsync(TransactionScanScript);
                            var recovered = false;
                            if (!string.IsNullOrWhiteSpace(recheckJson))
                            {
                                try
                                {
                                    using var recheckDocument = JsonDocument.Parse(recheckJson);
                                    var recheckRoot = recheckDocument.RootElement;
                                    var recheckPage = recheckRoot.TryGetProperty("currentPage", out var recheckPageNode) && recheckPageNode.TryGetInt32(out var recheckPageValue) ? recheckPageValue : 0;
                                    var recheckRows = recheckRoot.TryGetProperty("transactions", out var recheckRowsNode) && recheckRowsNode.ValueKind == JsonValueKind.Array ? recheckRowsNode.GetArrayLength() : 0;
                                    var recheckSignature = recheckRoot.TryGetProperty("signature", out var recheckSignatureNode) ? recheckSignatureNode.GetString() ?? "" : "";
                                    recovered = recheckRoot.TryGetProperty("pageReady", out var recheckReadyNode) && recheckReadyNode.ValueKind == JsonValueKind.True &&
                                                recheckPage == page && recheckRows == pageCount &&
                                                recheckSignature == pageSignature && !seenBatchSignatures.Contains(recheckSignature);
                                }
                                catch (JsonException) { }
                            }
                            accepted = recovered;
                            if (!recovered) rejectionContext = "signature-unstable";
                            if (recovered) App.Log($"STALE DOM RECOVERED: page={page}, passiveRechecks={staleRechecks}, stable pair confirmed.");
                        }
                        // Page one of a full scan becomes the baseline, so it is read again 1.1 s
                        // later. The rows, visible count and signature must be unchanged, the page
                        // must be 0 or 1, and the total must match when one was reported.
                        if (accepted && page == 1 && firstScan)
                        {
                            // Catch rapid asynchronous replacement without adding a
                            // measurement step to the normal verified pass.
                            await Task.Delay(1100, token);
                            var confirmJson = await ExecuteJsonAsync(TransactionScanScript);
                            var confirmed = false;
                            if (!string.IsNullOrWhiteSpace(confirmJson))
                            {
                                try
                                {
                                    using var confirmDocument = JsonDocument.Parse(confirmJson);
                                    var confirmRoot = confirmDocument.RootElement;
                                    var confirmPage = confirmRoot.TryGetProperty("currentPage", out var confirmCurrentNode) && confirmCurrentNode.TryGetInt32(out var confirmCurrent) ? confirmCurrent : 0;
                                    var confirmRows = confirmRoot.TryGetProperty("transactions", out var confirmRowsNode) && confirmRowsNode.ValueKind == JsonValueKind.Array ? confirmRowsNode.GetArrayLength() : 0;
                                    var confirmVisible = confirmRoot.TryGetProperty("visibleRows", out var confirmVisibleNode) && confirmVisibleNode.TryGetInt32(out var confirmVisibleValue) ? confirmVisibleValue : 0;
                                    var confirmSignature = confirmRoot.TryGetProperty("signature", out var confirmSignatureNode) ? confirmSignatureNode.GetString() ?? "" : "";
                                    var confirmTotal = confirmRoot.TryGetProperty("totalPages", out var confirmTotalNode) && confirmTotalNode.TryGetInt32(out var confirmTotalValue) ? confirmTotalValue : 0;
                                    confirmed = confirmRoot.TryGetProperty("pageReady", out var confirmReadyNode) && confirmReadyNode.ValueKind == JsonValueKind.True &&
                                                confirmRows == pageCount && (confirmVisible == 0 || confirmVisible == confirmRows) &&
                                                confirmSignature == pageSignature && (confirmPage == 0 || confirmPage == 1) &&
                                                (totalPages == 0 || confirmTotal == totalPages);
                                }
                                catch (JsonException) { }
                            }
                            if (!confirmed) App.Log($"FIRST PAGE HYDRATION RETRY: initial rows={pageCount}, signature changed or page not ready; no baseline accepted.");
                            accepted = confirmed;
                            if (!confirmed) rejectionContext = "first-page-unstable";
                        }
                        // An accepted read ends the attempts. Otherwise the signature is cleared
                        // so the rejected value does not remain in the shared variable.
                        if (accepted) break;
                        pageSignature = "";
                    }
                    catch (JsonException)
                    {
                        // Unparseable script output drops the document, so a final failed attempt
                        // cannot leave an older document behind.
                        rejectionContext = "invalid-json";
                        document?.Dispose();
                        document = null;
                    }
                }
                // Six stale observations end the attempts early, and the page is refused instead
                // of risking a stale DOM.
                if (staleRechecks >= 6)
                {
                    App.Log($"STALE DOM RECOVERY EXHAUSTED: page={page}, retries={staleRechecks}; refusing stale transactions.");
                    break;
                }
                await Task.Delay(staleRechecks > 0 ? StaleDomRecoveryPolicy.DelayMilliseconds(staleRechecks) : 850, token);
            }

            // A full scan goes to the post-loop handling, which checks scanReachedEnd. A live read
            // also schedules a catch-up retry with the rejection reason.
            if (!accepted || document == null)
            {
                App.Log($"{(firstScan ? "FRESH SCAN" : "LIVE")} PAGE NOT READY: page={page}; reason={FailureContext(rejectionContext)}; visible={visibleRows}; accepted={pageCount}; refusing unverified data.");
                document?.Dispose();
                if (firstScan) break;
                ScheduleCatchUpRetry(FailureContext("live-" + rejectionContext), false);
                break;
            }

            // The using declaration disposes the accepted document at the end of this iteration.
            using var pageDocument = document;
            // An owner or time-zone change returns without staging the page, and the final
            // navigation at the end of the method is skipped too.
            if (!SameScanOwner() || !SameTimeRules(scannedZone, ObdazoTimeZones.TransactionZone)) return;
            var root = pageDocument.RootElement;
            // Fields are read again from the accepted document. nextAvailable and endVerified are
            // read only here.
            currentPage = root.TryGetProperty("currentPage", out var currentPageElement) && currentPageElement.TryGetInt32(out var parsedCurrentPage) ? parsedCurrentPage : 0;
            var detectedTotal = root.TryGetProperty("totalPages", out var totalElement) && totalElement.TryGetInt32(out var parsedTotal) ? parsedTotal : 0;
            pageCount = root.TryGetProperty("transactions", out var txNode) && txNode.ValueKind == JsonValueKind.Array ? txNode.GetArrayLength() : 0;
            visibleRows = root.TryGetProperty("visibleRows", out var visibleElement) && visibleElement.TryGetInt32(out var parsedVisible) ? parsedVisible : 0;
            pageReady = root.TryGetProperty("pageReady", out var readyElement) && readyElement.ValueKind == JsonValueKind.True;
            nextAvailable = root.TryGetProperty("nextAvailable", out var nextElement) && nextElement.ValueKind == JsonValueKind.True;
            endVerified = root.TryGetProperty("endVerified", out var endElement) && endElement.ValueKind == JsonValueKind.True;
            pageSignature = root.TryGetProperty("signature", out var signatureElement) ? signatureElement.GetString() ?? "" : "";
            // The checks repeat on the accepted document. seenBatchSignatures.Add also records the
            // signature, so the same page later in the scan fails this test.
            if (!pageReady || pageCount == 0 || pageCount > 100 ||
                (visibleRows > 0 && pageCount != visibleRows) ||
                (currentPage > 0 && currentPage != page) || string.IsNullOrWhiteSpace(pageSignature) || !seenBatchSignatures.Add(pageSignature))
            {
                App.Log($"FRESH SCAN INVALID page={page}, detected={currentPage}, total={detectedTotal}, ready={pageReady}, rows={pageCount}/{visibleRows}, repeated={seenBatchSignatures.Contains(pageSignature)}");
                break;
            }
            // The expected total only grows. Example: page one reports 7 pages and page five
            // reports 12, so expectedTotal becomes 12.
            if (detectedTotal > 0) expectedTotal = Math.Max(expectedTotal, detectedTotal);
            // Deterministic fresh-scan pagination confidence. During the
            // initial pass, prove every successor by signature and the
            // page label. A later global last-page control can be supplied
            // only when the first numeric control advertises additional
            // pages; Vue's transient DOM count must not block the proof.
            if (firstScan && page == 1)
            {
                // If page one reports more pages than it shows numbered buttons, a later last-page
                // link exists. Example: total 12 with 7 buttons gives true; total 7 with 7 buttons
                // gives false.
                var numericCount = root.TryGetProperty("numericPageCount", out var numericCountElement) && numericCountElement.TryGetInt32(out var parsedNumericCount) ? parsedNumericCount : 0;
                numericLastPageAvailable = numericCount > 0 && detectedTotal > numericCount;
                App.Log($"FRESH SCAN PAGINATION CONFIDENCE: firstPageMax={detectedTotal}, numericButtons={numericCount}, globalLastLink={numericLastPageAvailable}.");
            }
            if (firstScan && page == 1) firstPageCount = pageCount;
            // Every page before the expected last must have exactly as many rows as page one.
            // Example: page one has 20 rows, the total is 10 and page four shows 17, so the scan
            // stops; only the last page may be shorter.
            if (firstScan && expectedTotal > page && firstPageCount > 0 && pageCount != firstPageCount)
            {
                App.Log($"FRESH SCAN PARTIAL PAGE {page}: {pageCount} rows, expected {firstPageCount}; retry later.");
                break;
            }
            // Copies the raw rows into a mutable JsonNode array so normalization and time capture
            // can rewrite them in place.
            var parsedItems = JsonNode.Parse(txNode.GetRawText())!.AsArray();
            // A full scan passes the shared accumulators, so identity normalization across pages
            // sees earlier occurrences. A live read gets fresh collections.
            var idCounts = firstScan
                ? freshDisplayedContentGroups
                : new Dictionary<string, int>(StringComparer.Ordinal);
            var idOccurrences = firstScan
                ? freshContentOpaqueOccurrences
                : new HashSet<string>(StringComparer.Ordinal);
            try
            {
                // Normalization runs first, then local-time capture, on the same rows.
                // InvalidOperationException from either withholds the page, and a live read also
                // schedules a catch-up retry.
                TransactionIdentity.NormalizePage(parsedItems, idCounts, knownContentGroups, idOccurrences);
                TransactionTime.Capture(parsedItems, scannedZone);
            }
            catch (InvalidOperationException ex)
            {
                App.Log($"TRANSACTION IDENTITY AMBIGUOUS: {ex.Message}; withholding page");
                if (!firstScan) ScheduleCatchUpRetry("ambiguous-identity", false);
                break;
            }
            // This serialization keeps both reward and expense rows after normalization. It is the
            // form saved in the checkpoint.
            var transactionsJson = parsedItems.ToJsonString();
            JsonArray earnedOnly;
            // Rewards and expenses are split into two arrays. A split that throws stops the scan
            // without staging the page.
            try { earnedOnly = EarnedOnly(parsedItems); }
            catch (InvalidOperationException ex)
            {
                App.Log($"FIX37 PAGE EVIDENCE INVALID: {ex.Message}");
                break;
            }
            JsonArray spendings;
            try { spendings = SpendingOnly(parsedItems); }
            catch (InvalidOperationException ex)
            {
                App.Log($"FIX38 EXPENSE EVIDENCE INVALID: {ex.Message}");
                break;
            }
            var earnedJson = earnedOnly.ToJsonString();
            var spendingsJson = spendings.ToJsonString();
            // If the signed row count differs from the reward count, the page held expenses. They
            // are staged only in the separate "expenses" field.
            if (pageCount != earnedOnly.Count)
            {
                App.Log($"FIX38 SIGNED EXPENSES SEPARATED: page={page}, signed={pageCount}, rewards={earnedOnly.Count}; " +
                    $"expense evidence kept only for checkpoint/pagination, never staged as rewards.");
            }
            // Page one's signature is kept so the head can be checked again before the final
            // commit.
            if (firstScan && page == 1) firstScanHeadSignature = pageSignature;

            if (!firstScan && historyImported && hasVerifiedSnapshot())
            {
                // Liveness signatures must match the party-neutral fingerprint
                // already used by ingestion and verified-overlap matching.
                var liveIds = parsedItems.Select(item => item?["id"]?.GetValue<string>() ?? "").ToArray();
                // Every live row needs a non-empty ID, and all IDs must be distinct. Example: 20
                // rows with 19 distinct IDs are refused.
                if (liveIds.Any(string.IsNullOrWhiteSpace) || liveIds.Distinct(StringComparer.Ordinal).Count() != parsedItems.Count)
                {
                    ScheduleCatchUpRetry("live-invalid-row-identifiers", false);
                    App.Log("LIVE INVALID IDENTIFIERS: refusing malformed first page");
                    break;
                }
                // If the first page does not connect to the known IDs, or the verified window
                // needs reconciling, the live batch is not applied. Instead catchUpPending hands
                // it to the catch-up path on a later pass.
                if (CatchUpContinuity.LiveNeedsCatchUp(liveIds, getKnownTransactionIds()) ||
                    TransactionIdentity.RequiresWindowReconciliation(parsedItems, getVerifiedTransactions()))
                {
                    catchUpPending = true;
                    App.Log("LIVE CONTINUITY GAP: holding batch for verified multi-page reconciliation");
                    status("HIDDEN ENGINE  •  RECONCILING TRANSACTION GAP");
                    break;
                }
            }

            if (firstScan)
            {
                // Rows go into the expense or reward set by the sign of points. A missing points
                // value counts as a reward, and a missing id becomes an empty string, so a second
                // such row collides.
                foreach (var item in parsedItems)
                {
                    var id = item?["id"]?.GetValue<string>() ?? "";
                    var negative = item is not null && item["points"] is { } points &&
                                   points.GetValue<double>() < 0;
                    if (!(negative ? freshScanExpenses : freshScanPositive).Add(id))
                    {
                        App.Log("FRESH SCAN ID COLLISION: refusing incomplete scan");
                        // A collision returns at once: no checkpoint update, no commit, and no
                        // final navigation back to the transactions page.
                        return;
                    }
                }
            }
            // The full-scan payload reports progress and the running unique count. The live
            // payload carries the page's pagination hint instead.
            var stagedJson = firstScan
                ? $"{{\"transactions\":{earnedJson},\"expenses\":{spendingsJson},\"historyScan\":\"progress\",\"importPage\":{page},\"importTotalPages\":{expectedTotal},\"historyUnique\":{freshScanPositive.Count},\"importComplete\":false,\"dataReady\":true}}"
                : $"{{\"transactions\":{earnedJson},\"expenses\":{spendingsJson},\"liveWatch\":true,\"livePaginationHint\":{detectedTotal},\"dataReady\":true,\"hiddenEngine\":true}}";
            // applyTransactions reports whether the state accepted the payload. A rejection stops
            // both modes, and the live mode also schedules a retry.
            var commitAccepted = applyTransactions(stagedJson);
            if (!firstScan && !commitAccepted)
            {
                ScheduleCatchUpRetry("live-commit-rejected", false);
                App.Log("LIVE COMMIT REJECTED: state/ledger unchanged; retry via verified overlap.");
                break;
            }
            if (firstScan)
            {
                if (!commitAccepted)
                {
                    App.Log($"FIRST SCAN STAGING REJECTED at page {page}; no verified-history commit.");
                    break;
                }
                // Mirror the scan into a SEPARATE checkpoint only after
                // C# accepted the page. The existing verified snapshot
                // remains untouched until the full terminal audit passes.
                firstScanCheckpoint!.BaselineRows = firstPageCount;
                firstScanCheckpoint.TotalPageHint = expectedTotal;
                firstScanCheckpoint.RetryAfterUtc = DateTime.MinValue;
                firstScanCheckpoint.Pages.Add(new FirstScanPage { Page = page, Signature = pageSignature, TransactionsJson = transactionsJson });
                if (!firstScanCheckpoint.Save(historyScanMarker)) App.Log("FIRST SCAN CHECKPOINT UNAVAILABLE: staging remains in memory; automatic restart recovery not guaranteed.");
            }

            // Only a live read that was applied updates the freshness time used by the 15-minute
            // staleness rule.
            if (!firstScan) lastSuccessfulTransactionPageUtc = DateTime.UtcNow;
            App.Log($"TRANSACTION SCAN PAGE {page}/{expectedTotal}: {pageCount} rows, {freshScanPositive.Count} full-audit unique, next={nextAvailable}, end={endVerified}");

            if (!firstScan) break;
            var numericNextAvailable = root.TryGetProperty("numericNextAvailable", out var numericNextElement) && numericNextElement.ValueKind == JsonValueKind.True;
            // Final-page proof: when the numbered control already ends
            // at the terminal page and the first list advertised a later numeric
            // page, the old DOM signature is enough to prove that no additional
            // page can exist. Preserve the stricter continuation path for every
            // middle page and for any pre-advance ellipsis/page mismatch.
            var forwardEllipsisAtRead = root.TryGetProperty("forwardEllipsis", out var forwardEllipsisNode) && forwardEllipsisNode.ValueKind == JsonValueKind.True;
            // Direct terminal proof. The first page advertised a last-page link, this is the exact
            // expected last page, and no numbered successor or forward ellipsis is shown. Example:
            // expectedTotal 12, page 12, detectedTotal 12 and no numeric next lead to verification
            // without a Next click.
            if (firstScan && numericLastPageAvailable && expectedTotal > 0 && currentPage == page && page == expectedTotal && detectedTotal == expectedTotal && !numericNextAvailable && !forwardEllipsisAtRead)
            {
                App.Log($"FRESH SCAN TERMINAL DIRECT PROOF: page={page}/{expectedTotal}, rows={pageCount}, no numbered successor; skipping speculative page {page + 1}.");
                scanReachedEnd = await VerifyTerminalPageAsync(page, expectedTotal, pageCount, pageSignature, token);
                if (scanReachedEnd)
                    App.Log($"FRESH SCAN END VERIFIED: stable terminal page {page}/{expectedTotal}, rows={pageCount}, direct proof without next-page navigation.");
                else
                    App.Log($"FRESH SCAN TERMINAL AMBIGUOUS: page={page}, confirmation failed; no history commit, staging preserved.");
                break;
            }
            // A short last page is the expected final page with fewer rows than page one. Example:
            // page one has 20 rows and page 10 of 10 has 7, so it is short.
            var shortLastPage = firstScan && expectedTotal > 0 && page == expectedTotal &&
                (currentPage == page || currentPage == 0) && firstPageCount > 0 && pageCount > 0 && pageCount < firstPageCount;
            // Without an end signal, the short page is read again after 1.2 s. It counts only if
            // readiness, page, total, rows and signature are unchanged and no numbered successor
            // appears.
            if (shortLastPage && !endVerified)
            {
                await Task.Delay(1200, token);
                var finalJson = await ExecuteJsonAsync(TransactionScanScript);
                if (!string.IsNullOrWhiteSpace(finalJson))
                {
                    using var finalDocument = JsonDocument.Parse(finalJson);
                    var finalRoot = finalDocument.RootElement;
                    var finalPage = finalRoot.TryGetProperty("currentPage", out var finalPageNode) && finalPageNode.TryGetInt32(out var finalPageValue) ? finalPageValue : 0;
                    var finalTotal = finalRoot.TryGetProperty("totalPages", out var finalTotalNode) && finalTotalNode.TryGetInt32(out var finalTotalValue) ? finalTotalValue : 0;
                    var finalRows = finalRoot.TryGetProperty("transactions", out var finalRowsNode) && finalRowsNode.ValueKind == JsonValueKind.Array ? finalRowsNode.GetArrayLength() : 0;
                    var finalSignature = finalRoot.TryGetProperty("signature", out var finalSignatureNode) ? finalSignatureNode.GetString() ?? "" : "";
                    var finalReady = finalRoot.TryGetProperty("pageReady", out var finalReadyNode) && finalReadyNode.ValueKind == JsonValueKind.True;
                    var finalNumericNext = finalRoot.TryGetProperty("numericNextAvailable", out var finalNumericNextNode) && finalNumericNextNode.ValueKind == JsonValueKind.True;
                    shortLastPage = finalReady && (finalPage == page || finalPage == 0) &&
                        finalTotal == expectedTotal && finalRows == pageCount && finalSignature == pageSignature && !finalNumericNext;
                    App.Log($"FINAL PAGE RECHECK page={page} current={currentPage}/{finalPage} total={expectedTotal}/{finalTotal} rows={pageCount}/{finalRows} stable={finalSignature == pageSignature} numericNext={finalNumericNext} accepted={shortLastPage}");
                }
                else shortLastPage = false;
            }
            // End signal on the expected last page, or a confirmed short last page. Either way the
            // scan stops here, and it counts as complete only if VerifyTerminalPageAsync succeeds.
            if ((endVerified && !nextAvailable && expectedTotal > 0 && page == expectedTotal) || shortLastPage)
            {
                scanReachedEnd = await VerifyTerminalPageAsync(page, expectedTotal, pageCount, pageSignature, token);
                if (scanReachedEnd)
                    App.Log($"FRESH SCAN END VERIFIED: repeatedly confirmed terminal page={page}, expected={expectedTotal}, shortLastPage={shortLastPage}.");
                else
                    App.Log($"FRESH SCAN TERMINAL AMBIGUOUS: page={page}; preserving prior snapshot, no automatic commit.");
                break;
            }
            // With no Next control, the current page is either a proven end or an incomplete scan.
            // The loop stops in both cases.
            if (!nextAvailable)
            {
                if (await VerifyTerminalPageAsync(page, expectedTotal, pageCount, pageSignature, token))
                {
                    scanReachedEnd = true;
                    App.Log($"FRESH SCAN END VERIFIED: stable last page {page}/{expectedTotal} (no Next control).");
                    break;
                }
                App.Log($"FRESH SCAN INCOMPLETE: page={page}, total={expectedTotal}; prior snapshot preserved.");
                break;
            }
            // Next still looks active at or beyond the expected total. The successor is still
            // tried, but with a smaller argument for the advance.
            if (page >= expectedTotal)
                App.Log($"FRESH SCAN TERMINAL PROBE: page={page}, total={expectedTotal}, Next wrapper looks active.");
            // Terminal advertising on the final page is advisory. Still traverse
            // the exact numeric successor first; accepting a terminal contract
            // at page-1 can commit a shortened history even when page N exists.
            if (!await AdvanceTransactionPageAsync(page, pageSignature, token, page >= expectedTotal && expectedTotal > 0 ? 1 : 3))
            {
                // If the successor did not load, the current page may still be the real end.
                // Terminal verification decides whether the scan finished or stopped incomplete.
                if (await VerifyTerminalPageAsync(page, expectedTotal, pageCount, pageSignature, token))
                {
                    scanReachedEnd = true;
                    App.Log($"FRESH SCAN END VERIFIED: page {page}/{expectedTotal}, stable full terminal page, no numeric successor.");
                }
                else App.Log($"FRESH SCAN STOP: page {page + 1} did not load after {page}; no partial commit.");
                break;
            }
            // Waits 850 ms between full-scan pages and clears the signature before the next page
            // is read.
            page++;
            if (firstScan) await Task.Delay(850, token);
            pageSignature = "";
        }

        if (firstScan)
        {
            if (scanReachedEnd)
            {
                // Page one must still show the signature captured at the start. A changed head
                // means new transactions arrived, so nothing is committed.
                if (!await ConfirmCatchUpHeadUnchangedAsync(firstScanHeadSignature, token))
                {
                    App.Log("PRE-STABLE FULL SCAN HEAD CHANGED/UNAVAILABLE: no COMPLETE, no history commit");
                    // A manual scan pauses. An automatic scan quarantines its checkpoint and
                    // reschedules a new one with a failure count of two.
                    if (manualFullScan) PauseManualRescan(firstScanCheckpoint?.Pages.Count ?? page, expectedTotal, "page-one-changed-during-full-scan");
                    else
                    {
                        FirstScanCheckpoint.Quarantine(historyScanMarker, "head-changed-before-commit");
                        var failedState = new FirstScanCheckpoint
                        {
                            AccountKey = CurrentScanAccountKey,
                            StartedUtc = DateTime.UtcNow,
                            UpdatedUtc = DateTime.UtcNow,
                            ConsecutiveFailures = 2
                        };
                        ScheduleFirstScanRetry(failedState);
                        applyTransactions($"{{\"transactions\":[],\"historyScan\":\"incomplete\",\"importPage\":{page},\"importTotalPages\":{expectedTotal},\"importComplete\":false}}");
                    }
                    return;
                }
                if (!SameScanOwner()) return;

                // The ID comparison is for logs only: counts plus up to ten fingerprints per side.
                // It does not decide the commit.
                var stateKnownListForDiff = getKnownTransactionIds();
                var oldKnownCount = stateKnownListForDiff.Count;
                if (hasVerifiedSnapshot())
                {
                    var freshDiffIds = freshScanPositive.Concat(freshScanExpenses);
                    var diffResult = HistoryDifferenceDiagnostics.Compare(stateKnownListForDiff, freshDiffIds);
                    // These fingerprints are read-only operational diagnostics. Do not
                    // persist individual operations, external marks or transaction IDs here.
                    App.Log($"HISTORY DIFF DIAGNOSTIC (READ ONLY): baseline={diffResult.BaselineCount}, " +
                        $"fresh={diffResult.FreshCount}, overlap={diffResult.OverlapCount}, " +
                        $"oldOnly={diffResult.OldOnlyCount}, onlineOnly={diffResult.OnlineOnlyCount}, " +
                        $"freshRewards={freshScanPositive.Count}, freshExpenses={freshScanExpenses.Count}; " +
                        $"ID-level comparison, not proof of remote multiset completeness.");
                    foreach (var oldOnly in diffResult.OldOnlyFingerprints.Take(10))
                        App.Log($"HISTORY DIFF OLD-ONLY SHA256: {oldOnly}");
                    foreach (var onlineOnly in diffResult.OnlineOnlyFingerprints.Take(10))
                        App.Log($"HISTORY DIFF ONLINE-ONLY SHA256: {onlineOnly}");

                    // The multiset check decides the commit. Example: a content group appears
                    // twice locally but once in the fresh scan, so one occurrence is missing; the
                    // commit is blocked and the scan paused, even in automatic mode.
                    var contentMissing = TransactionIdentity.MissingFromFresh(knownContentCounts, freshDisplayedContentGroups);
                    App.Log($"PRE-STABLE CONTENT MULTISET: oldGroups={knownContentCounts.Count}, newGroups={freshDisplayedContentGroups.Count}, missingOccurrences={contentMissing}");
                    if (contentMissing > 0)
                    {
                        App.Log("HISTORY DIFF BLOCKED: verified local records missing from latest page capture; no automatic commit.");
                        PauseManualRescan(firstScanCheckpoint?.Pages.Count ?? page, expectedTotal, "local-content-occurrences-missing-from-fresh-audit");
                        return;
                    }
                }
                // The completion payload carries no rows, because all rows were staged page by
                // page. authenticatedTimeAudit is true only for a manual full scan.
                var committed = applyTransactions($"{{\"transactions\":[],\"historyScan\":\"complete\",\"importPage\":{page},\"importTotalPages\":{expectedTotal},\"historyUnique\":{freshScanPositive.Count},\"historyExpenseUnique\":{freshScanExpenses.Count},\"importComplete\":true,\"authenticatedTimeAudit\":{(manualFullScan ? "true" : "false")}}}");
                if (committed)
                {
                    // After an accepted commit, all scan flags are cleared. The pause file and
                    // catch-up review file are removed, and the marker is written as UTC time,
                    // page count and unique reward count separated by pipes.
                    historyImported = true;
                    manualReconcileRequested = false;
                    catchUpPending = false;
                    lastSuccessfulTransactionPageUtc = DateTime.UtcNow;
                    freshScanPausedUntilManualRetry = false;
                    try
                    {
                        if (File.Exists(FreshScanPauseFile)) File.Delete(FreshScanPauseFile);
                        heldCatchUpAccount = heldCatchUpGeneration = null;
                        File.Delete(historyScanMarker + ".catchup-review");
                        Directory.CreateDirectory(Path.GetDirectoryName(historyScanMarker)!);
                        File.WriteAllText(historyScanMarker, $"{DateTime.UtcNow:O}|{page}|{freshScanPositive.Count}");
                    }
                    catch (Exception ex) { App.Log($"SCAN MARKER WRITE ERROR: {ex.Message}"); }
                    FirstScanCheckpoint.Delete(historyScanMarker);
                    App.Log($"FRESH SCAN COMPLETE: pages={page}, scanned={freshScanPositive.Count}, previouslySaved={oldKnownCount}; durable acknowledgement received.");
                }
                else
                {
                    // A rejected commit persists a pause, so no automatic full scan repeats until
                    // a manual rescan.
                    freshScanPausedUntilManualRetry = true;
                    PersistFreshScanPause("commit-rejected");
                    App.Log("FRESH SCAN NOT COMMITTED: UI/disk did not acknowledge verified import; saved history preserved.");
                }
            }
            else
            {
                // The scan stopped before a proven end. With an existing snapshot it pauses for a
                // manual rescan and keeps that snapshot. Without one it publishes an incomplete
                // payload.
                bool preservedSnapshot = hasVerifiedSnapshot();
                // When no checkpoint is available, the page count shown is one less than the page
                // that failed, but never below zero.
                if (preservedSnapshot) PauseManualRescan(firstScanCheckpoint?.Pages.Count ?? Math.Max(0, page - 1), expectedTotal, FailureContext("scan-page-unavailable"));
                else applyTransactions($"{{\"transactions\":[],\"historyScan\":\"incomplete\",\"importPage\":{page},\"importTotalPages\":{expectedTotal},\"historyUnique\":{freshScanPositive.Count},\"importComplete\":false}}");

                // Without a snapshot, a checkpoint enables automatic resume and clears the pause.
                // Without a checkpoint either, the pause is persisted.
                if (firstScanCheckpoint != null && !preservedSnapshot)
                {
                    ScheduleFirstScanRetry(firstScanCheckpoint);
                    freshScanPausedUntilManualRetry = false;
                    App.Log($"FIRST SCAN AUTO-RESUME SCHEDULED: {firstScanCheckpoint.Pages.Count} verified staging pages; no history commit, manual RESCAN not required.");
                }
                else if (!preservedSnapshot)
                {
                    freshScanPausedUntilManualRetry = true;
                    PersistFreshScanPause("incomplete");
                }
                // Logged for every scan that stops before a proven end.
                App.Log($"FRESH SCAN INTERRUPTED at page {page}/{expectedTotal}; prior verified snapshot preserved.");
            }
        }
        // Certified observation must never leave the dashboard on a dense
        // diagnostic DOM. Restore its canonical view before returning.
        await NavigateAsync(TransactionsUrl, token, true);
    }
}
