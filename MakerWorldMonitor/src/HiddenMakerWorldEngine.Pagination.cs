/*
 * Moves a hidden WebView2 page from one transaction page to the next, and accepts the move only
 * when the scanned DOM shows the next page number (or no number), is ready, has fully rendered
 * rows, and carries a row signature different from the source page. AdvanceTransactionPageAsync
 * sends Next clicks and polls. When the page marker moves but the rows stay stale, it hands over
 * to RecoverStaleTargetWithBackoffAsync, which tries timed waits, an in-place back-and-forward,
 * and then a detour through the following numbered page. Every check reads the same
 * TransactionScanScript JSON fields and shares the class's recorded HTTP failure status and time.
 * A false result tells the caller to keep its checkpoint, and no path returns true for a page
 * number above fromPage + 1.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using WpfPoint = System.Windows.Point;
using WpfRect = System.Windows.Rect;
using WpfSize = System.Windows.Size;

namespace MakerWorldMonitor
{
    public sealed partial class HiddenMakerWorldEngine : IDisposable
    {
        /// <summary>
        /// Each attempt may run one pre-scan that can click Next, then a polling window of 36 reads
        /// about 500 ms apart. Success waits 900 ms before returning true. Example: with fromPage
        /// 3, a scan showing page 3 leads to a click toward 4. If the polls then show page 4 with
        /// the old signature, the rows count as stale and recovery takes over.
        /// </summary>
        private async Task<bool> AdvanceTransactionPageAsync(
            int fromPage,
            string priorSignature,
            CancellationToken token,
            int maxAttempts = 3)
        {
            // clicked records whether any Next click was accepted. definiteSource allows a further
            // click only after a whole window showed the source page unchanged.
            var clicked = false; var definiteSource = false;
            // Once the marker has shown the target page, no further Next click is sent, because it
            // could skip a page; this flag also ends the attempt loop and starts recovery.
            var targetHydrating = false;
            // Holds the last raw marker seen in polling (0 when unknown), for the wait and failure
            // logs.
            var lastObservedPage = 0;
            var lastReason = "not-observed";
            var clicks = 0;
            // Measures total time across all attempts and recovery; it is reported in the logs,
            // not used as a limit.
            Stopwatch last = Stopwatch.StartNew();

            for (var attempt = 1;
                attempt <= maxAttempts && !token.IsCancellationRequested;
                attempt++)
            {
                JsonDocument? doc;
                string scanRaw;
                JsonElement r;
                // The pre-scan runs only before the first accepted click, or when a re-click has
                // been earned. scanRaw is assigned inside the condition, so a blank script result
                // skips straight to polling.
                if ((!clicked || (definiteSource && !targetHydrating)) &&
                    !string.IsNullOrWhiteSpace(scanRaw =
                        await ExecuteJsonAsync(TransactionScanScript)))
                {
                    try
                    {
                        using (doc = JsonDocument.Parse(scanRaw))
                        {
                            r = doc.RootElement;
                            var currentPageBefore =
                                r.TryGetProperty("currentPage", out var cpb) &&
                                cpb.TryGetInt32(out var cpbv) ? cpbv : 0;
                            var signatureBefore =
                                r.TryGetProperty("signature", out var sgb) ? (sgb.GetString() ?? "") : "";
                            var readyBefore =
                                r.TryGetProperty("pageReady", out var rdyb) &&
                                rdyb.ValueKind == JsonValueKind.True;
                            var rowCountBefore =
                                r.TryGetProperty("transactions", out var txb) &&
                                txb.ValueKind == JsonValueKind.Array ? txb.GetArrayLength() : 0;
                            // Fast path after an earlier click: ready, non-empty, new rows at the
                            // target or with an unknown marker. Unlike the polling check, it does
                            // not compare visibleRows with the row count.
                            if (clicked &&
                                readyBefore &&
                                rowCountBefore > 0 &&
                                signatureBefore.Length > 0 &&
                                signatureBefore != priorSignature &&
                                (currentPageBefore == fromPage + 1 || currentPageBefore == 0))
                            {
                                await Task.Delay(900, token);
                                return true;
                            }
                            // A marker beyond the target means the view skipped a page; the method
                            // stops rather than importing from the wrong position.
                            if (currentPageBefore > fromPage + 1)
                            {
                                App.Log($"FRESH SCAN NAVIGATION OVERSHOOT: from={fromPage}, observed={currentPageBefore}; refusing skip.");
                                return false;
                            }
                            // Set before the click decision below, so a marker already on the
                            // target blocks a second click in the same pass.
                            if (currentPageBefore == fromPage + 1)
                                targetHydrating = true;
                            // Clicks on a first try when the marker is on the source or unknown,
                            // or on a re-click when the previous window proved the source still
                            // stable. Example: fromPage 3 with marker 0 on attempt 1 sends a click
                            // toward page 4.
                            if ((!clicked && (currentPageBefore == fromPage || currentPageBefore == 0)) ||
                                (clicked &&
                                 currentPageBefore == fromPage &&
                                 definiteSource && !targetHydrating))
                            {
                                token.ThrowIfCancellationRequested();
                                var clickAccepted = await ClickNextAsync(fromPage + 1);
                                // The OR keeps clicked true after any accepted click, even if a
                                // later click is refused.
                                clicked |= clickAccepted;
                                if (clickAccepted) clicks++;
                                lastReason = clickAccepted
                                    ? "next-click-sent"
                                    : "next-control-not-ready";
                            }
                        }
                    }
                    catch (JsonException) { lastReason = "invalid-pagination-json"; }
                }

                // Six unchanged source observations after an accepted Next action are
                // taken as evidence that the control was acknowledged without
                // transitioning, which allows one more Next click.
                var sourceStable = 0;
                // Cleared before each window, so a re-click always needs fresh evidence from this
                // window.
                definiteSource = false;
                // At most 36 reads per window; together with the 500 ms delays this gives roughly
                // 18 seconds plus script time.
                for (var poll = 0; poll < 36 && !token.IsCancellationRequested; poll++)
                {
                    var raw = await ExecuteJsonAsync(TransactionScanScript);
                    if (!string.IsNullOrWhiteSpace(raw))
                    {
                        try
                        {
                            using (doc = JsonDocument.Parse(raw))
                            {
                                r = doc.RootElement;
                                var currentPage =
                                    r.TryGetProperty("currentPage", out var cp) &&
                                    cp.TryGetInt32(out var v) ? v : 0;
                                var pageReady =
                                    r.TryGetProperty("pageReady", out var rdy) &&
                                    rdy.ValueKind == JsonValueKind.True;
                                var rowCount =
                                    r.TryGetProperty("transactions", out var tx) &&
                                    tx.ValueKind == JsonValueKind.Array
                                        ? tx.GetArrayLength() : 0;
                                var visibleRows =
                                    r.TryGetProperty("visibleRows", out var vr) &&
                                    vr.TryGetInt32(out var render) ? render : 0;
                                var signature =
                                    r.TryGetProperty("signature", out var sg)
                                        ? (sg.GetString() ?? "") : "";
                                // Recorded before any checks, so the logs show the last marker
                                // even when this read is rejected.
                                lastObservedPage = currentPage;
                                // Same overshoot rule as the pre-scan: a marker beyond the target
                                // returns false at once.
                                if (currentPage > fromPage + 1)
                                {
                                    App.Log($"FRESH SCAN NAVIGATION OVERSHOOT: expected={fromPage + 1}, observed={currentPage}; checkpoint retained.");
                                    return false;
                                }
                                // A visibleRows value of 0 is treated as unknown and accepted; any
                                // other value must equal the row count. Example: 20 rows with 12
                                // visible is incomplete, and 20 with 20 or 20 with 0 is complete.
                                var contentComplete = pageReady && rowCount > 0 &&
                                    (visibleRows == 0 || visibleRows == rowCount) &&
                                    signature.Length > 0;
                                // Requires an earlier accepted click, so a page that was already
                                // on the target with new rows before any click is not taken on
                                // this path.
                                if (clicked && contentComplete &&
                                    signature != priorSignature &&
                                    (currentPage == fromPage + 1 || currentPage == 0))
                                {
                                    App.Log($"FRESH SCAN NAVIGATION OK: {fromPage}->{fromPage + 1}, clicks={clicks}, elapsedMs={last.ElapsedMilliseconds}, marker={currentPage}.");
                                    await Task.Delay(900, token);
                                    return true;
                                }
                                // The marker has reached the target but the success test failed.
                                // The reason tells apart complete-but-old rows from rows still
                                // loading, and the source-stable run starts over.
                                if (currentPage == fromPage + 1)
                                {
                                    targetHydrating = true;
                                    lastReason = contentComplete
                                        ? "destination-rows-stale" : "destination-hydrating";
                                    sourceStable = 0;
                                }
                                else if (currentPage == fromPage &&
                                         contentComplete &&
                                         signature == priorSignature)
                                {
                                    sourceStable++;
                                    lastReason = "source-page-still-visible";
                                }
                                else
                                {
                                    sourceStable = 0;
                                    lastReason = !pageReady ? "page-not-ready"
                                        : currentPage == 0 ? "page-marker-unknown"
                                        : "rows-transitioning";
                                }
                            }
                        }
                        catch (JsonException) { sourceStable = 0; lastReason = "invalid-pagination-json"; }
                    }
                    else { sourceStable = 0; lastReason = "dom-unavailable"; }
                    // Also runs after a blank or invalid read. The token makes the delay throw on
                    // cancellation instead of ending the loop quietly.
                    await Task.Delay(500, token);
                }
                // Because every other reading resets the counter, this holds only when the last
                // six reads of the window all showed the unchanged source. It is also dropped once
                // the target marker has appeared.
                definiteSource = sourceStable >= 6 && !targetHydrating;
                App.Log($"FRESH SCAN NAVIGATION WAIT: {fromPage}->{fromPage + 1}, window={attempt}/{maxAttempts}, " +
                        $"clicks={clicks}, marker={lastObservedPage}, reason={lastReason}, elapsedMs={last.ElapsedMilliseconds}, canReclick={definiteSource}.");
                // A stale target goes to recovery only once. If that fails, the loop breaks
                // without using the remaining attempts.
                if (targetHydrating)
                {
                    App.Log($"FRESH SCAN TARGET CONTENT STALLED: {fromPage}->{fromPage + 1}; marker moved, transaction rows stayed unchanged.");
                    if (await RecoverStaleTargetWithBackoffAsync(fromPage, priorSignature, token))
                        return true;
                    break;
                }
                // Waits 1.5 seconds between windows, but not after the last one.
                if (attempt < maxAttempts) await Task.Delay(1500, token);
            }
            // On cancellation, the failure log and the page health probe are skipped and the
            // method returns false.
            if (!token.IsCancellationRequested)
            {
                App.Log($"FRESH SCAN NAVIGATION FAILED: {fromPage}->{fromPage + 1}, reason={lastReason}, marker={lastObservedPage}, " +
                        $"clicks={clicks}, waitedMs={last.ElapsedMilliseconds}; keeping staging checkpoint.");
                await LogTransactionPageHealthAsync(fromPage, token);
            }
            return false;
        }

        /// <summary>
        /// Runs two rounds. Each round checks the network and any recent 429, waits (6 seconds,
        /// then 12), re-checks the target, and then tries the in-place back-and-forward. Only after
        /// both rounds fail is the adjacent-page detour tried. An offline network or a 429 makes
        /// the method return false at once, with no detour.
        /// </summary>
        private async Task<bool> RecoverStaleTargetWithBackoffAsync(
            int fromPage, string priorSignature, CancellationToken token)
        {
            // Two fixed, short waits let an in-flight transition finish before
            // the in-place recovery is tried.
            for (var attempt = 1; attempt <= 2; attempt++)
            {
                token.ThrowIfCancellationRequested();
                // Defaults to available, so an exception from the interface query does not block
                // recovery.
                bool networkAvailable = true;
                try
                {
                    // Only reports whether any network interface is up; it does not check whether
                    // the site can be reached.
                    networkAvailable = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
                }
                catch { }
                if (!networkAvailable)
                {
                    App.Log($"FRESH SCAN TARGET RECOVERY PAUSED: {fromPage}->{fromPage + 1}; network interface offline.");
                    return false;
                }
                // A 429 recorded within the last 90 seconds stops recovery. The status and time
                // fields are shared with the rest of the class.
                if (DateTime.UtcNow - lastRelevantTransactionHttpFailureUtc < TimeSpan.FromSeconds(90) &&
                    lastRelevantTransactionHttpFailureStatus == 429)
                {
                    App.Log($"FRESH SCAN TARGET RECOVERY PAUSED: {fromPage}->{fromPage + 1}; transaction request rate limited (429).");
                    return false;
                }
                // Attempt 1 waits 6 seconds and attempt 2 waits 12, for 18 seconds of fixed
                // waiting before the detour.
                var delaySeconds = attempt == 1 ? 6 : 12;
                App.Log($"FRESH SCAN TARGET RECOVERY WAIT: {fromPage}->{fromPage + 1}, attempt={attempt}/2, " +
                        $"delay={delaySeconds}s; exact numbered-page recovery only.");
                await Task.Delay(TimeSpan.FromSeconds(delaySeconds), token);
                // Checks the target before sending more clicks, because a transition that finished
                // late needs no further navigation.
                if (await ConfirmTargetRowTransitionAsync(fromPage, priorSignature, token))
                {
                    App.Log($"FRESH SCAN TARGET RECOVERED AFTER WAIT: {fromPage}->{fromPage + 1}; no extra navigation needed.");
                    return true;
                }
                if (await RecoverStaleTargetInPlaceAsync(fromPage, priorSignature, token))
                    return true;
            }

            // Reached only when neither round confirmed the target, either by waiting or by the
            // in-place method.
            if (await RecoverStaleTargetViaAdjacentPageAsync(fromPage, priorSignature, token))
                return true;

            // A disturbed/stale destination is not accepted; the previously
            // accepted pages and checkpoint are kept.
            await LogSafePageTransitionStateAsync(fromPage, priorSignature, "recovery-exhausted", token);
            App.Log($"FRESH SCAN TARGET RECOVERY EXHAUSTED: {fromPage}->{fromPage + 1}; " +
                    $"unverified page not accepted, checkpoint preserved.");
            return false;
        }


        /// <summary>
        /// Takes two reads 650 ms apart, and any failed check returns false at once, including a
        /// blank read with no retry. The marker must equal fromPage + 1 exactly, so an unknown
        /// marker of 0 fails here, which is stricter than the success test in
        /// AdvanceTransactionPageAsync.
        /// </summary>
        private async Task<bool> ConfirmTargetRowTransitionAsync(
            int fromPage, string sourceSignature, CancellationToken token)
        {
            // Two successive destination-page reads with the same non-source
            // signature are required. DOM reads are side-effect-free.
            string confirmedSignature = null;
            for (int i = 0; i < 2; i++)
            {
                token.ThrowIfCancellationRequested();
                var raw = await ExecuteJsonAsync(TransactionScanScript);
                if (string.IsNullOrWhiteSpace(raw)) return false;
                try
                {
                    using var doc = JsonDocument.Parse(raw);
                    var r = doc.RootElement;
                    var currentPage = r.TryGetProperty("currentPage", out var cp) &&
                        cp.TryGetInt32(out var v) ? v : 0;
                    var signature = r.TryGetProperty("signature", out var sg) ? sg.GetString() ?? "" : "";
                    var ready = r.TryGetProperty("pageReady", out var rd) &&
                        rd.ValueKind == JsonValueKind.True;
                    var rows = r.TryGetProperty("transactions", out var tx) &&
                        tx.ValueKind == JsonValueKind.Array ? tx.GetArrayLength() : 0;
                    var visible = r.TryGetProperty("visibleRows", out var vr) &&
                        vr.TryGetInt32(out var rendered) ? rendered : 0;
                    // The visibleRows test has the same meaning as elsewhere: 0 is accepted and
                    // any other value must equal the row count. From the second read on, the
                    // signature must also match the first read.
                    if (!ready || currentPage != fromPage + 1 || rows == 0 ||
                        (visible > 0 && visible != rows) ||
                        signature.Length == 0 || signature == sourceSignature ||
                        (confirmedSignature != null && signature != confirmedSignature))
                        return false;
                    // The first qualifying read fixes the signature that the second read has to
                    // repeat.
                    confirmedSignature = signature;
                }
                catch (JsonException) { return false; }
                // The delay is placed only between the two reads, so a successful check costs a
                // single 650 ms wait.
                if (i == 0) await Task.Delay(650, token);
            }
            return true;
        }

        /// <summary>
        /// Clicks the numbered control for fromPage and waits up to 18 polls for the source page
        /// with its original signature. It then sends one Next click and polls up to 24 times for a
        /// target that also passes ConfirmTargetRowTransitionAsync. Any failure leaves the view
        /// wherever it ended up and returns false.
        /// </summary>
        private async Task<bool> RecoverStaleTargetInPlaceAsync(
            int fromPage, string priorSignature, CancellationToken token)
        {
            // An exact transition back to the last accepted page, followed by one
            // transition to the stale target. Unlike the adjacent-page detour it
            // does not visit a third page. The target must be verified twice.
            if (token.IsCancellationRequested || web?.CoreWebView2 == null) return false;
            var issued = false;
            try
            {
                // The script picks the first pagination-like container holding at least two items
                // whose text is only digits, then finds the item whose text equals the source page
                // number. For a list item it uses the inner button. It refuses to click when the
                // control or its parent is disabled by property, aria-disabled, or a class name
                // containing "disabled".
                var select = "(()=>{\n const target=" + fromPage.ToString(CultureInfo.InvariantCulture) + ";\n" +
                " const scopes=[...document.querySelectorAll('[class*=\"pagination\"],[class*=\"Pagination\"],nav[aria-label*=\"page\"],nav[aria-label*=\"Page\"]')];\n" +
                " const scope=scopes.find(x=>[...x.querySelectorAll('button,a,[role=\"button\"],li')].filter(e=>/^\\d+$/.test((e.textContent||'').trim())).length>=2);\n" +
                " if(!scope)return false;\n" +
                " const candidates=[...scope.querySelectorAll('button,a,[role=\"button\"],li')];\n" +
                " const item=candidates.find(e=>(e.textContent||'').trim()===String(target));\n" +
                " if(!item)return false;\n" +
                " const button=item.matches('li')?(item.querySelector('button,a,[role=\"button\"]')||item):item;\n" +
                " const disabled=e=>!e||[e,e.parentElement].some(n=>n&&(!!n.disabled||n.getAttribute('aria-disabled')==='true'||/disabled/i.test(String(n.className||''))));\n" +
                " if(disabled(button))return false;\n" +
                " button.click();return true;\n" +
                "})()";
                // ExecuteScriptAsync returns the script's value as JSON text, so a boolean true
                // arrives as the string "true".
                issued = (await web.ExecuteScriptAsync(select))
                    .Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                if (!issued) return false;

                // Wait until the source page is confirmed, then send one exact Next
                // click; the target must then be read twice independently.
                var confirmedSource = false;
                for (int i = 0; i < 18 && !token.IsCancellationRequested; i++)
                {
                    await Task.Delay(500, token);
                    var raw = await ExecuteJsonAsync(TransactionScanScript);
                    if (!string.IsNullOrWhiteSpace(raw))
                    {
                        // This parse has no JsonException handler of its own; bad JSON falls to
                        // the general catch below and ends recovery with a logged false.
                        using var doc = JsonDocument.Parse(raw);
                        var r = doc.RootElement;
                        var cp = r.TryGetProperty("currentPage", out var v) && v.TryGetInt32(out var n) ? n : 0;
                        var sg = r.TryGetProperty("signature", out var x) ? x.GetString() ?? "" : "";
                        // The source counts as confirmed only when its exact prior signature comes
                        // back, which shows its original rows are in view again.
                        if (r.TryGetProperty("pageReady", out var rd) && rd.ValueKind == JsonValueKind.True &&
                            cp == fromPage && sg == priorSignature)
                        { confirmedSource = true; break; }
                        // A marker that is neither the source, the target nor unknown means the
                        // view went somewhere else, so recovery stops.
                        if (cp != fromPage && cp != fromPage + 1 && cp != 0) return false;
                    }
                }
                token.ThrowIfCancellationRequested();
                // Short-circuit evaluation means no Next click is sent unless the source was
                // confirmed within the 18 polls.
                var verified = confirmedSource && await ClickNextAsync(fromPage + 1);
                if (!verified) return false;
                for (int i = 0; i < 24 && !token.IsCancellationRequested; i++)
                {
                    await Task.Delay(500, token);
                    var raw = await ExecuteJsonAsync(TransactionScanScript);
                    if (string.IsNullOrWhiteSpace(raw)) continue;
                    using var doc = JsonDocument.Parse(raw);
                    var r = doc.RootElement;
                    var current = r.TryGetProperty("currentPage", out var cp) &&
                        cp.TryGetInt32(out var v) ? v : 0;
                    var sg = r.TryGetProperty("signature", out var x) ? x.GetString() ?? "" : "";
                    var rows = r.TryGetProperty("transactions", out var tx) &&
                        tx.ValueKind == JsonValueKind.Array ? tx.GetArrayLength() : 0;
                    var visible = r.TryGetProperty("visibleRows", out var vr) &&
                        vr.TryGetInt32(out var rendered) ? rendered : 0;
                    var ready = r.TryGetProperty("pageReady", out var rd) &&
                        rd.ValueKind == JsonValueKind.True;
                    // The cheaper single-read checks come first, so the two extra reads of
                    // ConfirmTargetRowTransitionAsync run only on a promising read.
                    verified = ready && current == fromPage + 1 && rows > 0 &&
                        (visible == 0 || visible == rows) && sg.Length > 0 &&
                        sg != priorSignature &&
                        await ConfirmTargetRowTransitionAsync(fromPage, priorSignature, token);
                    if (verified)
                    {
                        App.Log($"FRESH SCAN TARGET RECOVERED IN PLACE: {fromPage}->{fromPage + 1}; source and stable target independently verified.");
                        await Task.Delay(900, token);
                        return true;
                    }
                    // A marker past the target ends the method at once instead of polling on.
                    if (current > fromPage + 1) return false;
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
            catch (Exception ex) { App.Log("FRESH SCAN TARGET RECOVERY UNAVAILABLE: " + ex.GetType().Name); }
            // The deferred message is written only when the first numbered click was actually
            // sent.
            if (issued)
                App.Log($"FRESH SCAN TARGET RECOVERY DEFERRED: {fromPage}->{fromPage + 1}; source/target contents not both verified.");
            return false;
        }

        /// <summary>
        /// Example with fromPage 3: page 4 must be selected already. The method clicks 5 and waits
        /// for a stable signature on 5, then clicks 4 again. It requires page 4 to show a stable
        /// signature different from both page 3's and page 5's, and then passes it through
        /// ConfirmTargetRowTransitionAsync. fromPage below 1 is rejected.
        /// </summary>
        private async Task<bool> RecoverStaleTargetViaAdjacentPageAsync(
            int fromPage, string priorSignature, CancellationToken token)
        {
            // Recovery for a disturbed destination page: verify the target is
            // selected, detour to the adjacent numbered page, select the target
            // again and accept it only after two observations of one stable,
            // distinct row signature.  The intermediate page's rows are never
            // imported.
            var target = fromPage + 1;
            var neighbor = fromPage + 2;
            if (token.IsCancellationRequested ||
                web?.CoreWebView2 == null || fromPage < 1)
                return false;
            // Checks both the transaction-specific and the general HTTP failure status over a
            // 3-minute window, longer than the 90 seconds used by the backoff loop.
            if ((lastRelevantTransactionHttpFailureStatus == 429 &&
                 DateTime.UtcNow - lastRelevantTransactionHttpFailureUtc < TimeSpan.FromMinutes(3)) ||
                (lastMakerWorldHttpFailureStatus == 429 &&
                 DateTime.UtcNow - lastMakerWorldHttpFailureUtc < TimeSpan.FromMinutes(3)))
            {
                App.Log($"FIX36 PAGE DETOUR SKIPPED: {fromPage}->{target}; recent HTTP 429; checkpoint retained.");
                return false;
            }
            try
            {
                var beforeRaw = await ExecuteJsonAsync(TransactionScanScript);
                if (string.IsNullOrWhiteSpace(beforeRaw)) return false;
                using (var before = JsonDocument.Parse(beforeRaw))
                {
                    var r0 = before.RootElement;
                    var current0 = r0.TryGetProperty("currentPage", out var c0) &&
                        c0.TryGetInt32(out var v0) ? v0 : 0;
                    // Detours only when the target is the selected page, so both numbered clicks
                    // start from a known position.
                    if (current0 != target)
                    {
                        App.Log($"FIX36 PAGE DETOUR SKIPPED: selected={current0}, expected={target}; no blind navigation.");
                        return false;
                    }
                }
                await LogSafePageTransitionStateAsync(fromPage, priorSignature, "before-detour", token);
                // On the last page there is no numbered neighbor, so the click script returns
                // false and no detour happens.
                if (!await ClickExactNumberedTransactionPageAsync(neighbor, token))
                {
                    App.Log($"FIX36 PAGE DETOUR UNAVAILABLE: numbered neighbor {neighbor} absent/disabled.");
                    return false;
                }
                // Only the source signature is excluded here; with a null second value, the
                // neighbor only has to differ from the source.
                var neighborSignature = await ObserveStableNumberedTransactionPageAsync(
                    neighbor, priorSignature, null, token);
                if (neighborSignature == null)
                {
                    App.Log($"FIX36 PAGE DETOUR DEFERRED: neighbor {neighbor} not independently verified; no import.");
                    return false;
                }
                if (!await ClickExactNumberedTransactionPageAsync(target, token))
                {
                    App.Log($"FIX36 PAGE DETOUR DEFERRED: target {target} numbered control unavailable.");
                    return false;
                }
                // Source and neighbor signatures are forbidden; the target must
                // remain identical, non-empty and different from both across two
                // observations before the independent transition check passes.
                var targetSignature = await ObserveStableNumberedTransactionPageAsync(
                    target, priorSignature, neighborSignature, token);
                if (targetSignature == null ||
                    !await ConfirmTargetRowTransitionAsync(fromPage, priorSignature, token))
                {
                    App.Log($"FIX36 PAGE DETOUR DEFERRED: target {target} not verified twice; checkpoint preserved.");
                    return false;
                }
                App.Log($"FIX36 PAGE DETOUR VERIFIED: {fromPage}->{neighbor}->{target}; " +
                        $"target stable and different from source/neighbor; adjacent rows NEVER imported.");
                await Task.Delay(900, token);
                return true;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
            catch (Exception ex)
            {
                App.Log("FIX36 PAGE DETOUR UNAVAILABLE: " + ex.GetType().Name + "; checkpoint preserved.");
                return false;
            }
        }


        /// <summary>
        /// Makes up to 22 reads 600 ms apart and returns the signature once two qualifying reads in
        /// a row match; null means it timed out. Here visibleRows must equal the row count exactly,
        /// so a value of 0 fails, unlike the other checks. Example: reads A, A return A on the
        /// second read; A, B, B return B on the third; A, failed read, A needs one more A.
        /// </summary>
        private async Task<string> ObserveStableNumberedTransactionPageAsync(
            int expected, string forbidden, string secondForbidden, CancellationToken token)
        {
            string previous = null;
            var stableCount = 0;
            for (var i = 0; i < 22; i++)
            {
                token.ThrowIfCancellationRequested();
                var raw = await ExecuteJsonAsync(TransactionScanScript);
                if (!string.IsNullOrWhiteSpace(raw))
                {
                    try
                    {
                        using var doc = JsonDocument.Parse(raw);
                        var r = doc.RootElement;
                        var current = r.TryGetProperty("currentPage", out var cpv) &&
                            cpv.TryGetInt32(out var n) ? n : 0;
                        var signature = r.TryGetProperty("signature", out var sv) ? sv.GetString() ?? "" : "";
                        var ready = r.TryGetProperty("pageReady", out var rdy) &&
                            rdy.ValueKind == JsonValueKind.True;
                        var rows = r.TryGetProperty("transactions", out var txv) &&
                            txv.ValueKind == JsonValueKind.Array ? txv.GetArrayLength() : 0;
                        var visible = r.TryGetProperty("visibleRows", out var vrv) &&
                            vrv.TryGetInt32(out var rendered) ? rendered : 0;
                        // Any read that fails a condition, including an excluded signature, resets
                        // the streak, so the two matching reads must come one after the other.
                        if (current == expected && ready && rows > 0 &&
                            visible == rows && signature.Length > 0 &&
                            signature != forbidden && signature != secondForbidden)
                        {
                            stableCount = string.Equals(signature, previous, StringComparison.Ordinal)
                                ? stableCount + 1 : 1;
                            previous = signature;
                            if (stableCount >= 2) return signature;
                        }
                        else { previous = null; stableCount = 0; }
                    }
                    catch (JsonException) { previous = null; stableCount = 0; }
                }
                else { previous = null; stableCount = 0; }
                await Task.Delay(600, token);
            }
            return null;
        }

        /// <summary>
        /// Prefers a button, link or role=button element whose text equals the target, and falls
        /// back to a list item and its inner control. It checks the control and up to two ancestors
        /// for a disabled state, matching "disabled" as a whole word in class names. Targets below
        /// 1 are rejected before any script runs.
        /// </summary>
        private async Task<bool> ClickExactNumberedTransactionPageAsync(int target, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (target < 1 || web?.CoreWebView2 == null) return false;
            // The script revalidates the numbered control and its enabled state at
            // click time.
            var script = "(()=>{\n const target=" + target.ToString(CultureInfo.InvariantCulture) + ";\n" +
                " const scopes=[...document.querySelectorAll('[class*=\"pagination\"],[class*=\"Pagination\"],nav[aria-label*=\"page\"],nav[aria-label*=\"Page\"]')];\n" +
                " const scope=scopes.find(x=>[...x.querySelectorAll('button,a,[role=\"button\"],li')].filter(e=>/^\\d+$/.test((e.textContent||'').trim())).length>=2);\n" +
                " if(!scope)return false;\n" +
                " const numbered=[...scope.querySelectorAll('button,a,[role=\"button\"]')].find(e=>(e.textContent||'').trim()===String(target)) || [...scope.querySelectorAll('li')].find(e=>(e.textContent||'').trim()===String(target));\n" +
                " const button=numbered?.matches('li')?(numbered.querySelector('button,a,[role=\"button\"]')||numbered):numbered;\n" +
                " if(!button)return false;\n" +
                " for(let e=button,k=0;e&&k<3;e=e.parentElement,k++){\n" +
                "   if(!!e.disabled||e.getAttribute('aria-disabled')==='true'||/\\bdisabled\\b/i.test(String(e.className||'')))return false;\n" +
                " }\n button.click();return true;\n})()";
            // The comparison ignores case and surrounding whitespace in the JSON text result.
            var result = await web.ExecuteScriptAsync(script);
            return result.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Logs the selected marker, readiness, row and visible counts, and only whether the
        /// signature equals the source, not the signature or row content. A transaction HTTP status
        /// is included only when recorded within the last 3 minutes. Every failure is logged and
        /// swallowed.
        /// </summary>
        private async Task LogSafePageTransitionStateAsync(
            int sourcePage, string sourceSignature, string stage, CancellationToken token)
        {
            if (token.IsCancellationRequested || web?.CoreWebView2 == null) return;
            try
            {
                var raw = await ExecuteJsonAsync(TransactionScanScript);
                if (string.IsNullOrWhiteSpace(raw)) return;
                using var doc = JsonDocument.Parse(raw);
                var r = doc.RootElement;
                var current = r.TryGetProperty("currentPage", out var cpv) &&
                    cpv.TryGetInt32(out var n) ? n : 0;
                var rows = r.TryGetProperty("transactions", out var tx) &&
                    tx.ValueKind == JsonValueKind.Array ? tx.GetArrayLength() : 0;
                var visible = r.TryGetProperty("visibleRows", out var vr) &&
                    vr.TryGetInt32(out var rendered) ? rendered : 0;
                var signature = r.TryGetProperty("signature", out var sg) ? sg.GetString() ?? "" : "";
                var ready = r.TryGetProperty("pageReady", out var rd) && rd.ValueKind == JsonValueKind.True;
                var httpState = DateTime.UtcNow - lastRelevantTransactionHttpFailureUtc < TimeSpan.FromMinutes(3)
                    ? lastRelevantTransactionHttpFailureStatus.ToString(CultureInfo.InvariantCulture) : "none";
                App.Log($"FIX36 PAGE STATE: stage={stage}, source={sourcePage}, selected={current}, " +
                        $"ready={ready}, rows={rows}/{visible}, sameSource={signature==sourceSignature}, " +
                        $"recentTransactionHttp={httpState}; user data omitted.");
            }
            catch (Exception ex) { App.Log("FIX36 PAGE STATE: unavailable (" + ex.GetType().Name + ")"); }
        }

        /// <summary>
        /// Reads the lowercased title and the first 2500 characters of body text and classifies the
        /// page. The order is a security challenge, then a server error, then sign-in, then a
        /// still-loading document, and otherwise pagination not confirmed. Sign-in needs a sign-in
        /// word in the title and no transactions word (English or German) there.
        /// </summary>
        private async Task LogTransactionPageHealthAsync(int expectedPage, CancellationToken token)
        {
            if (token.IsCancellationRequested || web?.CoreWebView2 == null) return;
            try
            {
                const string script = @"JSON.stringify((()=>{
 const t=(document.title||'').toLowerCase();
 const body=(document.body?.innerText||'').slice(0,2500).toLowerCase();
 const security=/cloudflare|access denied|error 1020|checking your browser/.test(t+' '+body);
 const hostError=/bad gateway|error 502|error 503|service unavailable/.test(t+' '+body);
 const signin=/sign in|log in|anmelden/.test(t)&&!/transactions|transaktionen/.test(t);
 return{security,hostError,signin,loading:document.readyState!=='complete',host:location.hostname};
})())";
                var raw = await ExecuteJsonAsync(script);
                if (string.IsNullOrWhiteSpace(raw)) return;
                using var doc = JsonDocument.Parse(raw); var r = doc.RootElement;
                // GetProperty throws when a field is missing; the catch below logs that as
                // unavailable.
                string reason = r.GetProperty("security").GetBoolean() ? "security-challenge" :
                    r.GetProperty("hostError").GetBoolean() ? "server-unavailable" :
                    r.GetProperty("signin").GetBoolean() ? "possible-login-required" :
                    r.GetProperty("loading").GetBoolean() ? "document-loading" : "pagination-not-confirmed";
                // expectedPage is the source page, so the page that was expected is shown as
                // expectedPage + 1.
                App.Log($"FRESH SCAN PAGE HEALTH: expected={expectedPage + 1}, reason={reason}, " +
                        $"host={(r.TryGetProperty("host", out var host)?host.GetString():"unknown")}; user data not logged.");
            }
            catch (Exception ex) { App.Log("FRESH SCAN PAGE HEALTH: unavailable (" + ex.GetType().Name + ")"); }
        }
    }
}
