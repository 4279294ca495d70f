/*
 * Holds the connectivity, catch-up and scan-pause state of the hidden browser engine, along with
 * the helpers that read and change it. Host allow-lists decide where the embedded view may
 * navigate, and which page origins count as an owner menu selection. MarkMakerWorldUnavailable and
 * MarkMakerWorldRestored flip shared flags, update the cash and transaction read health, and set
 * catchUpPending so a later pass resumes incremental catch-up. Marker files derived from
 * historyScanMarker (".paused", ".manual-rebase-required", ".catchup-review") carry pauses and
 * reviews across restarts. Semaphores are released from request methods to wake background loops.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace MakerWorldMonitor
{
    public sealed partial class HiddenMakerWorldEngine : IDisposable
    {
        /// <summary>
        /// Capacity is one, so repeated wake-ups collapse into a single pending permit; callers
        /// swallow SemaphoreFullException when one is already queued.
        /// </summary>
        private readonly SemaphoreSlim analyticsRefreshRequests = new(0, 1);
        private readonly AnalyticsRefreshScheduler analyticsSchedule = new();
        /// <summary>
        /// Cash and transaction reads keep separate health, so a failure while reading one source
        /// need not mark the other.
        /// </summary>
        private readonly SourceReadHealth cashHealth = new();
        private readonly SourceReadHealth transactionHealth = new();
        /// <summary>
        /// Names the private read in flight ("cash" or "transactions"); MarkMakerWorldUnavailable
        /// uses it to mark only that source when the transport itself is still up.
        /// </summary>
        private string activePrivateRead = "";
        private DateTime lastCatchUpAttempt = DateTime.MinValue;
        private DateTime lastMultiplicitySweepUtc = DateTime.MinValue;
        /// <summary>
        /// Earliest UTC time a deferred catch-up may run again; DateTime.MinValue means no wait.
        /// </summary>
        private DateTime catchUpRetryAfterUtc = DateTime.MinValue;
        private DateTime lastSuccessfulTransactionPageUtc = DateTime.MinValue;
        /// <summary>
        /// Last logged outage classification; a repeat outage of the same class is not logged
        /// again.
        /// </summary>
        private string lastConnectivityClass = "";
        /// <summary>
        /// Created with no maximum count, so each sign-in request adds its own permit.
        /// </summary>
        private readonly SemaphoreSlim interactiveSignInRequests = new(0);
        private DateTime nextOfflineProbeUtc = DateTime.MinValue;
        private DateTime lastOfflineHeartbeatUtc = DateTime.MinValue;
        private readonly HttpFailureTelemetry httpFailureTelemetry = new();
        private DateTime lastTransactionHttpFailureLogUtc = DateTime.MinValue;
        private DateTime lastMakerWorldHttpFailureUtc = DateTime.MinValue;
        /// <summary>
        /// Read by FailureContext, which only uses it within 45 seconds of the failure.
        /// </summary>
        private DateTime lastRelevantTransactionHttpFailureUtc = DateTime.MinValue;
        /// <summary>
        /// The request methods check this token and ignore calls once cancellation has begun.
        /// </summary>
        private CancellationTokenSource cts = new();
        /// <summary>
        /// Single permit, so at most one identity probe runs at a time.
        /// </summary>
        private readonly SemaphoreSlim identityProbeGate = new(1, 1);
        /// <summary>
        /// OwnerProfileWitnessMatches accepts this selection only within five minutes of it.
        /// </summary>
        private DateTime ownerMenuSelectionUtc = DateTime.MinValue;
        private DateTime lastProfile = DateTime.MinValue;
        private DateTime lastCash = DateTime.MinValue;
        private DateTime lastCashAttemptUtc = DateTime.MinValue;
        private DateTime lastFullHistoryAttempt = DateTime.MinValue;
        /// <summary>
        /// Starts as Missing with no creator data, so nothing counts as identified until a real
        /// observation replaces it.
        /// </summary>
        private CreatorIdentityObservation lastCreatorIdentity = new(
            CreatorIdentityStatus.Missing, null, null, "none", null, CreatorIdentityDiagnostic.Unspecified
        );

        /// <summary>
        /// Only stores paths and callbacks; no browser or loop starts here. The delegates let the
        /// engine read the caller's store and push results back without owning that data.
        /// </summary>
        internal HiddenMakerWorldEngine(
            string dataDir,
            Grid authSurface,
            bool historyAlreadyImported,
            int existingHistoryCount,
            string? expectedCreator,
            Func<string> getLanguage,
            Func<bool> hasVerifiedSnapshot,
            Func<HashSet<string>> getKnownTransactionIds,
            Func<List<TransactionRecord>> getVerifiedTransactions,
            Func<CatchUpBaseline?> getCatchUpBaseline,
            Action<string> applySync,
            Func<string, bool> applyTransactions,
            Func<string, bool> applyCash,
            Action<string> applyDailyAnalytics,
            Action<string> status,
            Func<string, string, bool, bool> creatorIdentified,
            Func<bool> identityConflictPending
        ) {
            this.authSurface = authSurface;
            // The embedded browser's profile, including its sign-in session, lives in its own
            // folder under dataDir.
            userDataFolder = System.IO.Path.Combine(dataDir, "HiddenEngine", "WebView2");
            identityFile = System.IO.Path.Combine(dataDir, "HiddenEngine", "confirmed-creator-v1.2.9.json");
            // Base path from which the pause, rebase and catch-up review marker paths are built by
            // appending suffixes.
            historyScanMarker = System.IO.Path.Combine(dataDir, "HiddenEngine", "fresh-scan-v1.5.7.8-pagination-audit.done");
            historyImported = historyAlreadyImported;
            // Kept apart from historyImported, which later code changes (PauseManualRescan sets it
            // true).
            this.historyAlreadyImportedAtStartup = historyAlreadyImported;
            this.existingHistoryCount = existingHistoryCount;
            this.applySync = applySync;
            this.applyTransactions = applyTransactions;
            this.applyCash = applyCash;
            this.applyDailyAnalytics = applyDailyAnalytics;
            this.status = status;
            this.creatorIdentified = creatorIdentified;
            this.identityConflictPending = identityConflictPending;
            this.hasVerifiedSnapshot = hasVerifiedSnapshot;
            this.getKnownTransactionIds = getKnownTransactionIds;
            this.getVerifiedTransactions = getVerifiedTransactions;
            this.getCatchUpBaseline = getCatchUpBaseline;
            this.getLanguage = getLanguage;
        }

        /// <summary>
        /// Both the Id and the adjustment rules must match; two zones with identical rules but
        /// different Ids are treated as different.
        /// </summary>
        private static bool SameTimeRules(TimeZoneInfo a, TimeZoneInfo b)
            => a.Id == b.Id && a.HasSameRules(b);

        /// <summary>
        /// Matches the exact domain or any subdomain; the leading dot in the suffix check means a
        /// host like "notmakerworld.com" does not match.
        /// </summary>
        private static bool IsTrustedMakerWorldHost(string host) =>
            host.Equals("makerworld.com", StringComparison.OrdinalIgnoreCase)
            || host.EndsWith(".makerworld.com", StringComparison.OrdinalIgnoreCase)
            || host.Equals("bambulab.com", StringComparison.OrdinalIgnoreCase)
            || host.EndsWith(".bambulab.com", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// While signing in, the list widens to a fixed set of external sign-in hosts, matched
        /// exactly with no subdomains.
        /// </summary>
        private static bool IsTrustedSignInHost(string host) =>
            IsTrustedMakerWorldHost(host)
            || host.Equals("accounts.google.com", StringComparison.OrdinalIgnoreCase)
            || host.Equals("appleid.apple.com", StringComparison.OrdinalIgnoreCase)
            || host.Equals("idmsa.apple.com", StringComparison.OrdinalIgnoreCase)
            || host.Equals("www.facebook.com", StringComparison.OrdinalIgnoreCase)
            || host.Equals("facebook.com", StringComparison.OrdinalIgnoreCase)
            || host.Equals("login.microsoftonline.com", StringComparison.OrdinalIgnoreCase)
            || host.Equals("login.live.com", StringComparison.OrdinalIgnoreCase);

        private static bool IsAllowedMainNavigation(Uri uri, bool isSigningIn)
        {
            // about:blank is always allowed, whatever the sign-in state.
            if (uri.Scheme == "about" && uri.AbsoluteUri.Equals("about:blank", StringComparison.OrdinalIgnoreCase))
                return true;
            if (uri.Scheme != Uri.UriSchemeHttps || !string.IsNullOrEmpty(uri.UserInfo))
                return false;
            return isSigningIn ? IsTrustedSignInHost(uri.Host) : IsTrustedMakerWorldHost(uri.Host);
        }

        /// <summary>
        /// Requires https and the exact host makerworld.com, with no subdomains. Example: "/" and
        /// "/en" or "/zh-cn" pass as root or a single language segment, while "/en/models" passes
        /// only if IsPrivatePointsPage accepts it.
        /// </summary>
        private static bool IsOwnerMenuSelectionOrigin(string source)
        {
            if (!Uri.TryCreate(source, UriKind.Absolute, out Uri? uri)
                || uri.Scheme != Uri.UriSchemeHttps
                || !uri.Host.Equals("makerworld.com", StringComparison.OrdinalIgnoreCase))
                return false;

            // Trimming plus RemoveEmptyEntries makes "/" and "//" both yield zero segments.
            string[] segments = uri.AbsolutePath.Trim('/').Split(
                '/', StringSplitOptions.RemoveEmptyEntries);
            return segments.Length == 0
                || (segments.Length == 1 && Regex.IsMatch(segments[0], "^[a-z]{2}(?:-[a-z]{2})?$", RegexOptions.IgnoreCase))
                || IsPrivatePointsPage(uri);
        }

        /// <summary>
        /// Returns true while catch-up must stay paused for review. It holds when the cached held
        /// account and generation match the baseline, or when the review file's text equals the
        /// baseline's LedgerGeneration. A held result is cached so later calls skip the file read.
        /// </summary>
        private bool CatchUpReviewPending()
        {
            string review = historyScanMarker + ".catchup-review";
            // Fast exit: no cached hold for the current scan account and no review file means
            // nothing is pending.
            if (heldCatchUpAccount != CurrentScanAccountKey && !File.Exists(review)) return false;
            CatchUpBaseline? baseline = getCatchUpBaseline();
            // Without a baseline there is nothing to compare against, so the pause is kept.
            if (baseline == null) return true;
            bool held = heldCatchUpAccount == baseline.AccountKey
                && heldCatchUpGeneration == baseline.LedgerGeneration;
            if (!held && File.Exists(review))
            {
                // A read error returns true, keeping the pause rather than guessing.
                try { held = File.ReadAllText(review) == baseline.LedgerGeneration; }
                catch (Exception storeException) when (storeException is IOException or UnauthorizedAccessException) { return true; }
            }
            if (held) {
                heldCatchUpAccount = baseline.AccountKey;
                heldCatchUpGeneration = baseline.LedgerGeneration;
                // Forces the next transaction read to be verified again before its health is
                // trusted.
                transactionHealth.RequireVerification();
                status("HIDDEN ENGINE  •  CATCH-UP PAUSED — LAST VERIFIED HISTORY");
            }
            return held;
        }

        public SourceReadSnapshot CashHealth => cashHealth.Snapshot;
        public SourceReadSnapshot TransactionHealth => transactionHealth.Snapshot;

        /// <summary>
        /// Unavailable when a transport-level failure set the flag or the OS reports no network at
        /// this moment.
        /// </summary>
        public bool IsTransportUnavailable => transportUnavailable || !HasLocalNetwork();
        public bool HasFreshAnalytics => analyticsSchedule.HasCurrentWindow(DateTime.UtcNow);
        public bool IsAnalyticsRefreshing => analyticsSchedule.IsRefreshing;

        /// <summary>
        /// Ignored during shutdown. Otherwise it records the clock change and wakes the analytics
        /// loop; if a wake is already queued, the extra release is dropped.
        /// </summary>
        public void NotifyAnalyticsClockChanged()
        {
            if (disposed || shutdownStarted || cts.IsCancellationRequested) return;
            analyticsSchedule.ObserveClock(DateTime.UtcNow);
            try { analyticsRefreshRequests.Release(); }
            catch (SemaphoreFullException) { }
        }
        /// <summary>
        /// Clears the schedule and both health records for a new owner. It wakes the analytics loop
        /// only while that task is still running, so the loop picks up the cleared state.
        /// </summary>
        private void ResetAnalyticsForOwner()
        {
            analyticsSchedule.ResetOwner();
            cashHealth.Reset();
            transactionHealth.Reset();
            if (analyticsTask != null && !analyticsTask.IsCompleted)
            {
                try { analyticsRefreshRequests.Release(); }
                catch (SemaphoreFullException) { }
            }
        }

        /// <summary>
        /// True only if pageProps.statisticalData.dateList is an array holding a complete entry for
        /// each of the seven days ending on targetEnd. Example: for target day D, days D through
        /// D-6 must all appear; if D-3 is missing, the result is false.
        /// </summary>
        private static bool ResponseContainsDate(string json, DateTime targetEnd)
        {
            try
            {
                using JsonDocument document = JsonDocument.Parse(json);
                if (!document.RootElement.TryGetProperty("pageProps", out JsonElement pageProps)
                    || !pageProps.TryGetProperty("statisticalData", out JsonElement data)
                    || !data.TryGetProperty("dateList", out JsonElement dates)
                    || dates.ValueKind != JsonValueKind.Array)
                    return false;
                var contractualDates = new HashSet<DateTime>();
                foreach (JsonElement item in dates.EnumerateArray())
                {
                    // Entries that are not objects, lack a string intervalVal, are not exactly
                    // yyyy/MM/dd, or fail IsComplete are skipped, not treated as errors; duplicate
                    // days collapse in the set.
                    if (item.ValueKind == JsonValueKind.Object
                        && item.TryGetProperty("intervalVal", out JsonElement label)
                        && label.ValueKind == JsonValueKind.String
                        && DateTime.TryParseExact(
                            label.GetString(), "yyyy/MM/dd",
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None, out DateTime contractualDate)
                        && DailyMetricValidation.IsComplete(item))
                        contractualDates.Add(contractualDate.Date);
                }
                // targetEnd.Date drops the time of day, so only calendar days are compared.
                return Enumerable.Range(0, 7).All(i => contractualDates.Contains(targetEnd.Date.AddDays(-i)));
            }
            catch (Exception ex) { App.Log("ANALYTICS: response completeness check: " + ex.Message); }
            return false;
        }

        public bool IsCatchUpPending => catchUpPending;

        /// <summary>
        /// Marks catch-up pending, except during a manual reconcile or a paused fresh scan, where
        /// the flag is cleared again and no retry time is set.
        /// </summary>
        private void ScheduleCatchUpRetry(string reason, bool exhausted = false)
        {
            catchUpPending = true;
            if (manualReconcileRequested || freshScanPausedUntilManualRetry)
            {
                // Manual audit failures must not reopen continuous background crawl.
                catchUpPending = false;
                return;
            }
            // The failure count is capped at 10 so RetryDelay always gets a bounded input; for
            // example a third failure yields count 3 and retryAfter = now + RetryDelay(3,
            // exhausted).
            catchUpFailures = Math.Min(10, catchUpFailures + 1);
            TimeSpan delay = CatchUpContinuity.RetryDelay(catchUpFailures, exhausted);
            catchUpRetryAfterUtc = DateTime.UtcNow.Add(delay);
            App.Log($"SMART CATCH-UP DEFERRED: reason={reason}, failures={catchUpFailures}, "
                + $"retryAfterUtc={catchUpRetryAfterUtc:O}; verified history unchanged; NO FULL RESCAN.");
            status("HIDDEN ENGINE  •  CATCH-UP WILL RETRY");
        }

        /// <summary>
        /// Clears the failure count and retry time so the next catch-up is not delayed, and stamps
        /// the success time.
        /// </summary>
        private void MarkCatchUpComplete()
        {
            catchUpPending = false;
            catchUpFailures = 0;
            catchUpRetryAfterUtc = DateTime.MinValue;
            lastSuccessfulTransactionPageUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Adds one permit for the sign-in loop to consume; stored history is not touched.
        /// </summary>
        public void RequestInteractiveSignIn()
        {
            if (disposed || cts.IsCancellationRequested) return;
            App.Log("AUTH: user requested embedded sign-in; no stored history is changed.");
            try { interactiveSignInRequests.Release(); }
            catch (SemaphoreFullException) { }
        }

        private static bool HasLocalNetwork()
        {
            // If the query throws, the network is assumed present, so an exception alone never
            // marks the engine offline.
            try { return NetworkInterface.GetIsNetworkAvailable(); }
            catch { return true; }
        }

        private static TimeSpan OfflineBackoff(int failures)
            => OfflineRecoveryPolicy.RetryDelay(failures, false);

        /// <summary>
        /// Makes up to two reads, two seconds apart. Any authenticated, unavailable or
        /// security-block result resets the counter and returns false. Losing the local network at
        /// any attempt also returns false, so being offline is not mistaken for an expired session.
        /// Task.Delay throws if the token is cancelled.
        /// </summary>
        private async Task<bool> ConfirmSignInRequiredAsync(CancellationToken token)
        {
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (!HasLocalNetwork()) return false;
                await Task.Delay(TimeSpan.FromSeconds(2), token);
                AccountRead current = await ScrapePrivateAccountAsync();
                if (current.Authenticated || current.Unavailable || current.SecurityBlock)
                {
                    consecutiveConfirmedSignInPages = 0;
                    return false;
                }
                // Each consecutive sign-in page adds to the count that the expiry policy weighs.
                consecutiveConfirmedSignInPages++;
            }
            return OfflineRecoveryPolicy.SessionExpiryConfirmed(
                consecutiveConfirmedSignInPages, HasLocalNetwork(), false);
        }

        /// <summary>
        /// Case-insensitive substring tests, so "transaction" anywhere in the path counts.
        /// </summary>
        private static bool IsTransactionRelatedResourcePath(string path) =>
            path.Contains("transaction", StringComparison.OrdinalIgnoreCase)
            || path.Contains("/points", StringComparison.OrdinalIgnoreCase)
            || path.Contains("/point/", StringComparison.OrdinalIgnoreCase)
            || path.Contains("/reward", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Order matters: the transaction test runs first, so "/api/points" maps to
        /// "points/transactions", not "other-api". Only a coarse category is returned for logging,
        /// not the path.
        /// </summary>
        private static string SafeResourceCategory(string path) =>
            IsTransactionRelatedResourcePath(path) ? "points/transactions"
            : path.Contains("_next", StringComparison.OrdinalIgnoreCase) ? "nextjs-asset"
            : path.Contains("/api/", StringComparison.OrdinalIgnoreCase) ? "other-api"
            : "other";

        /// <summary>
        /// Adds a status prefix only for a 429 or 5xx within the last 45 seconds. Example: a 503
        /// twenty seconds ago with fallback "timeout" gives "http-503-timeout"; a 404 leaves
        /// "timeout".
        /// </summary>
        private string FailureContext(string fallback)
        {
            if (DateTime.UtcNow - lastRelevantTransactionHttpFailureUtc < TimeSpan.FromSeconds(45)
                && (lastRelevantTransactionHttpFailureStatus == 429
                    || lastRelevantTransactionHttpFailureStatus >= 500))
                return "http-" + lastRelevantTransactionHttpFailureStatus + "-" + fallback;
            return fallback;
        }

        /// <summary>
        /// Names why a scraped page was refused. Known diagnostic reasons are returned verbatim;
        /// unknown reasons fall through to the page-marker test.
        /// </summary>
        internal static string PageRejection(JsonElement root, int expected)
        {
            if (root.ValueKind != JsonValueKind.Object) return "invalid-result";
            if (root.TryGetProperty("diagnostic", out JsonElement diagnostic)
                && diagnostic.ValueKind == JsonValueKind.Object
                && diagnostic.TryGetProperty("reason", out JsonElement reason)
                && reason.ValueKind == JsonValueKind.String)
            {
                string? value = reason.GetString();
                if (value is "ambiguous-table" or "loading" or "heading" or "columns"
                    or "no-rows" or "amount" or "date")
                    return value;
            }
            // Example: with expected 4, currentPage 3 gives "page-marker"; a currentPage that is 0
            // or absent gives the generic reason.
            return root.TryGetProperty("currentPage", out JsonElement current)
                && current.TryGetInt32(out int actual)
                && actual != 0 && actual != expected
                    ? "page-marker" : "row-count-signature-or-page-proof";
        }

        /// <summary>
        /// Classifies an outage and updates flags and health. Plain request failures must happen
        /// twice within a three-minute window before the engine is declared unavailable.
        /// </summary>
        private void MarkMakerWorldUnavailable(string reason, bool securityChallenge = false)
        {
            if (disposed || cts.IsCancellationRequested) return;
            bool networkAvailable;
            try { networkAvailable = NetworkInterface.GetIsNetworkAvailable(); }
            catch { networkAvailable = true; }

            string classification = !networkAvailable
                ? "NETWORK INTERFACE DOWN"
                : securityChallenge
                    ? "MAKERWORLD SECURITY CHALLENGE"
                    : "MAKERWORLD REQUEST FAILED";

            if (networkAvailable && !securityChallenge && !makerWorldUnavailable)
            {
                // Example: a failure at t=0 is only logged, and a second at t=1 min declares the
                // outage. If the second comes at t=4 min, the window restarts and it is only
                // logged too.
                if (DateTime.UtcNow - firstPrivateFailureUtc > TimeSpan.FromMinutes(3))
                {
                    consecutivePrivatePageFailures = 0;
                    firstPrivateFailureUtc = DateTime.UtcNow;
                }
                if (++consecutivePrivatePageFailures < 2)
                {
                    App.Log("CONNECTIVITY UNCONFIRMED: single failed MakerWorld read; retaining last verified status; trigger=" + reason);
                    return;
                }
            }

            // Logs only when first entering the outage or when the classification changes.
            if (!makerWorldUnavailable || lastConnectivityClass != classification)
                App.Log($"CONNECTIVITY LOST/UNAVAILABLE: classification={classification}, trigger={reason}; "
                    + "last verified history preserved, no full rescan scheduled.");
            makerWorldUnavailable = true;
            // A missing network or one of these transport-level navigation errors sets
            // transportUnavailable, which marks both sources; other failures mark only the read in
            // flight.
            if (!networkAvailable || reason is
                "webview-navigation-Disconnected"
                || reason is "webview-navigation-HostNameNotResolved"
                || reason is "webview-navigation-CannotConnect"
                || reason is "webview-navigation-ServerUnreachable"
                || reason is "webview-navigation-ConnectionAborted"
                || reason is "webview-navigation-ConnectionReset"
                || reason is "webview-navigation-Timeout")
                transportUnavailable = true;
            if (transportUnavailable)
            {
                cashHealth.MarkUnavailable();
                transactionHealth.MarkUnavailable();
            }
            if (activePrivateRead == "cash") cashHealth.MarkUnavailable();
            if (activePrivateRead == "transactions") transactionHealth.MarkUnavailable();
            // Mirrors historyImported, so this also clears the pending flag when no history has
            // been imported.
            catchUpPending = historyImported;
            lastConnectivityClass = classification;
            status(networkAvailable ? "HIDDEN ENGINE  •  MAKERWORLD UNAVAILABLE" : "HIDDEN ENGINE  •  CONNECTION LOST");
        }

        /// <summary>
        /// Any recovered transport requires both sources to be verified again. Failure counters
        /// always reset, but connectivity state and logging change only if the engine was marked
        /// unavailable.
        /// </summary>
        private void MarkMakerWorldRestored()
        {
            bool recoveredTransport = transportUnavailable;
            transportUnavailable = false;
            if (recoveredTransport)
            {
                cashHealth.RequireVerification();
                transactionHealth.RequireVerification();
            }
            ambiguousNavigationFailures = 0;
            consecutivePrivatePageFailures = 0;
            if (!makerWorldUnavailable) return;
            makerWorldUnavailable = false;
            lastConnectivityClass = "";
            offlineProbeFailures = 0;
            // Clearing the probe time lets the next offline probe run without waiting out the
            // backoff.
            nextOfflineProbeUtc = DateTime.MinValue;
            if (historyImported) catchUpPending = true;
            App.Log("CONNECTIVITY RESTORED: authenticated MakerWorld private data verified; existing history retained, sequential monitoring continues.");
            status("HIDDEN ENGINE  •  CONNECTION RESTORED");
        }

        /// <summary>
        /// True only if both URLs are absolute HTTPS on exactly makerworld.com and parse to creator
        /// IDs that match ignoring case; null or unparsable input gives false.
        /// </summary>
        private static bool SameOwnerProfile(string? first, string? second)
        {
            if (!Uri.TryCreate(first, UriKind.Absolute, out Uri? firstUri)
                || !Uri.TryCreate(second, UriKind.Absolute, out Uri? secondUri))
                return false;
            if (firstUri.Scheme != Uri.UriSchemeHttps || secondUri.Scheme != Uri.UriSchemeHttps
                || !firstUri.Host.Equals("makerworld.com", StringComparison.OrdinalIgnoreCase)
                || !secondUri.Host.Equals("makerworld.com", StringComparison.OrdinalIgnoreCase))
                return false;
            return TryParseCreatorUrl(first!, out string? firstId)
                && TryParseCreatorUrl(second!, out string? secondId)
                && string.Equals(firstId, secondId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Requires a verified private session, a known owner URL, a menu selection within the last
        /// five minutes, and the same creator profile.
        /// </summary>
        private bool OwnerProfileWitnessMatches(string? url)
            => privateSessionVerified
                && verifiedPrivateOwnerUrl != null
                && ownerMenuSelectionUtc != DateTime.MinValue
                && (DateTime.UtcNow - ownerMenuSelectionUtc) < TimeSpan.FromMinutes(5)
                && SameOwnerProfile(verifiedPrivateOwnerUrl, url);

        /// <summary>
        /// Empty when there is no marker base; callers test for whitespace before touching the
        /// file.
        /// </summary>
        private string ChangedManualScanMarker => string.IsNullOrWhiteSpace(historyScanMarker)
            ? ""
            : historyScanMarker + ".manual-rebase-required";

        private void MarkManualScanRebaseNeeded()
        {
            // Only the file's existence matters to HasPendingPaginationRebase; the timestamp is
            // informational. Write errors are logged and swallowed.
            try { File.WriteAllText(ChangedManualScanMarker, DateTime.UtcNow.ToString("O")); }
            catch (Exception ex) { App.Log("MANUAL RESCAN REBASE MARKER ERROR: " + ex.GetType().Name); }
        }

        /// <summary>
        /// Ends a manual rescan without losing work. It stops the manual request and catch-up, sets
        /// and persists the pause, and publishes an empty transaction batch carrying checkpoint
        /// progress so the UI shows the paused state. Negative page counts are reported as 0.
        /// </summary>
        private void PauseManualRescan(int checkpointPages, int expectedPages, string reason)
        {
            manualReconcileRequested = false;
            historyImported = true;
            catchUpPending = false;
            freshScanPausedUntilManualRetry = true;
            PersistFreshScanPause(reason);
            int safeCheckpoint = Math.Max(0, checkpointPages);
            int safeExpected = Math.Max(0, expectedPages);
            App.Log($"MANUAL RESCAN PAUSED: reason={reason}, checkpoint={safeCheckpoint}/{safeExpected}; "
                + "verified history remains active; no automatic full retry or checkpoint deletion.");
            applyTransactions("{\"transactions\":[],\"historyScan\":\"manual_paused\",\"importPage\":"
                + safeCheckpoint + ",\"importTotalPages\":" + safeExpected
                + ",\"importComplete\":false,\"scanPauseReason\":\"" + reason + "\"}");
        }

        private string FreshScanPauseFile => string.IsNullOrWhiteSpace(historyScanMarker)
            ? ""
            : historyScanMarker + ".paused";

        /// <summary>
        /// Strips the extension and removes the prefix text, leaving the remainder as the key; if
        /// the prefix does not occur, the whole file name stays.
        /// </summary>
        private string CurrentScanAccountKey => Path.GetFileNameWithoutExtension(historyScanMarker)
            .Replace("fresh-scan-v1.5.7.8-pagination-audit-",
                     "", StringComparison.Ordinal);

        public bool HasPendingPaginationRebase => !string.IsNullOrWhiteSpace(ChangedManualScanMarker)
            && File.Exists(ChangedManualScanMarker);

        /// <summary>
        /// Paused either in memory or by the persisted file, so a pause survives a restart.
        /// </summary>
        public bool IsFullScanPaused => freshScanPausedUntilManualRetry
            || (!string.IsNullOrWhiteSpace(FreshScanPauseFile)
                && File.Exists(FreshScanPauseFile));

        /// <summary>
        /// Returns whether a persisted pause still applies. A pause ending in "|incomplete" (from
        /// PersistFreshScanPause with that reason) is deleted and ignored before the first import,
        /// so the first scan retries automatically. A read or delete error keeps the pause.
        /// </summary>
        private bool RestoreManualScanPause()
        {
            string pauseFile = FreshScanPauseFile;
            if (string.IsNullOrWhiteSpace(pauseFile) || !File.Exists(pauseFile))
                return false;
            try
            {
                string reason = File.ReadAllText(pauseFile);
                if (!historyImported && reason.TrimEnd().EndsWith(
                    "|incomplete", StringComparison.Ordinal))
                {
                    File.Delete(pauseFile);
                    App.Log("FIRST SCAN: migrated legacy incomplete pause to safe automatic retry; verified history unchanged.");
                    return false;
                }
            }
            catch (Exception ex) { App.Log("FRESH SCAN PAUSE MIGRATION ERROR: " + ex.GetType().Name); }
            return true;
        }

        /// <summary>
        /// Runs only with imported history and a checkpoint holding pages. With neither pause nor
        /// rebase marker on disk, it tries to retire the checkpoint and return to catch-up.
        /// Otherwise it stays paused and republishes progress with a reason chosen by the rebase
        /// marker.
        /// </summary>
        private void PublishPausedAuditAfterRestart()
        {
            if (!historyImported || string.IsNullOrWhiteSpace(historyScanMarker)) return;
            try
            {
                FirstScanCheckpoint? cp = FirstScanCheckpoint.Load(
                    historyScanMarker, CurrentScanAccountKey);
                if (cp == null || cp.Pages.Count == 0) return;
                bool migratedLegacyPause = !IsFullScanPaused && !HasPendingPaginationRebase;
                // The pause is set before the retire attempt, so an exception thrown there leaves
                // the engine paused.
                freshScanPausedUntilManualRetry = true;
                catchUpPending = false;
                if (migratedLegacyPause && TryRetireTranslatedCheckpoint(cp))
                {
                    freshScanPausedUntilManualRetry = false;
                    catchUpPending = true;
                    return;
                }
                string reason = File.Exists(ChangedManualScanMarker)
                    ? "pagination-shifted-by-new-transactions"
                    : "unfinished-manual-audit";
                App.Log($"MANUAL RESCAN CHECKPOINT RESTORED: {cp.Pages.Count}/{cp.TotalPageHint}; verified snapshot still active.");
                applyTransactions("{\"transactions\":[],\"historyScan\":\"manual_paused\",\"importPage\":"
                    + cp.Pages.Count + ",\"importTotalPages\":" + cp.TotalPageHint
                    + ",\"scanPauseReason\":\"" + reason + "\",\"importComplete\":false}");
            }
            catch (Exception ex) { App.Log("MANUAL RESCAN CHECKPOINT STATUS UNAVAILABLE: " + ex.GetType().Name); }
        }

        /// <summary>
        /// Retires a complete checkpoint whose rows translate cleanly onto the baseline. Every page
        /// must validate, reuse no raw prior ID, and normalise to receipt-v1 keys. Mapped rows must
        /// not conflict in time, new rows must fall after the baseline, and every prior ID must be
        /// mapped. Only then is staging archived and the checkpoint quarantined.
        /// </summary>
        private bool TryRetireTranslatedCheckpoint(FirstScanCheckpoint cp)
        {
            if (cp.Pages.Count == 0 || cp.Pages.Count != cp.TotalPageHint) return false;
            CatchUpBaseline? baseline = getCatchUpBaseline();
            if (baseline == null || baseline.Rows.Length == 0
                || baseline.AccountKey != cp.AccountKey) return false;
            Dictionary<string, List<string>> oldIds =
                TransactionIdentity.KnownGroups(baseline.Rows);
            var priorIds = baseline.Rows.Select(r => r.Id).ToHashSet(StringComparer.Ordinal);
            // Rows is non-empty here, so Max does not throw.
            DateTime priorBoundary = baseline.Rows.Max(r => r.OccurredAt);
            var counters = new Dictionary<string, int>(StringComparer.Ordinal);
            var mapped = new HashSet<string>(StringComparer.Ordinal);
            // ToDictionary throws on a duplicate ID; PublishPausedAuditAfterRestart catches and
            // logs it.
            var existing = baseline.Rows.ToDictionary(r => r.Id, StringComparer.Ordinal);
            foreach (FirstScanPage page in cp.Pages)
            {
                // Parsed twice: the mutable JsonArray is normalised in place, while the
                // JsonDocument copy is only validated.
                JsonArray rows = JsonNode.Parse(page.TransactionsJson)!.AsArray();
                using JsonDocument doc = JsonDocument.Parse(page.TransactionsJson);
                TransactionBatchValidator.Validate(doc.RootElement);
                // Runs before normalisation, so a raw ID equal to a prior ID means the page was
                // never translated.
                if (rows.Any(r => priorIds.Contains(r!["id"]!.GetValue<string>())))
                    return false;
                // Counters and mapped are shared across pages, so numbering and the set of mapped
                // prior IDs accumulate over the whole checkpoint.
                TransactionIdentity.NormalizePage(rows, counters, oldIds, mapped);
                for (int i = 0; i < rows.Count; i++)
                {
                    var row = rows[i]!;
                    if (!TransactionIdentity.Key(row).StartsWith("receipt-v1:", StringComparison.Ordinal))
                        return false;
                    string id = row["id"]!.GetValue<string>();
                    if (existing.TryGetValue(id, out TransactionRecord? oldRow))
                    {
                        if (TransactionTime.ConflictingInstant(
                            oldRow, row["occurredAtUtc"]?.GetValue<string>(),
                            row["timeBasis"]?.GetValue<string>())) return false;
                        continue;
                    }
                    // A new row at or before the newest baseline time is refused; ParseExact
                    // throws on any other time format.
                    if (DateTime.ParseExact(row["occurredAt"]!.GetValue<string>(), "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) <= priorBoundary)
                        return false;
                }
            }
            // Every baseline ID must have been reached by the mapping.
            if (!priorIds.IsSubsetOf(mapped)) return false;
            string stage = Path.Combine(baseline.Directory, "smart-catch-up-v63.stage");
            // The random suffix keeps repeated retirements from colliding with an earlier archived
            // stage.
            if (File.Exists(stage)) File.Move(stage, stage + ".pre-receipt-v1-" + Guid.NewGuid().ToString("N"));
            FirstScanCheckpoint.Quarantine(historyScanMarker, "pre-receipt-v1");
            // If the checkpoint file is still there, the quarantine did not take effect and the
            // pause is kept.
            if (File.Exists(FirstScanCheckpoint.PathFor(historyScanMarker)))
                return false;
            App.Log($"RECEIPT-V1: archived translated staging ({cp.Pages.Count} pages, {priorIds.Count} mapped IDs); "
                + "no ledger write; fresh authenticated catch-up required.");
            return true;
        }

        /// <summary>
        /// Writes "timestamp|reason", the format whose suffix RestoreManualScanPause checks. Errors
        /// are only logged; the in-memory flag still holds for this run.
        /// </summary>
        private void PersistFreshScanPause(string reason)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(FreshScanPauseFile)) return;
                Directory.CreateDirectory(Path.GetDirectoryName(FreshScanPauseFile)!);
                File.WriteAllText(FreshScanPauseFile, DateTime.UtcNow.ToString("O") + "|" + reason);
                App.Log("FRESH SCAN PAUSE: persisted for the authenticated account.");
            }
            catch (Exception ex) { App.Log("FRESH SCAN PAUSE SAVE ERROR: " + ex.GetType().Name); }
        }

        /// <summary>
        /// Only sets a flag for the engine's loop to act on; nothing here clears it.
        /// </summary>
        public void RequestSafeRetry()
        {
            if (disposed || cts.IsCancellationRequested) return;
            safeRetryRequested = true;
        }
    }
}
