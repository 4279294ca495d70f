/*
 * Runs a hidden WebView2 engine that keeps a creator's MakerWorld profile stats, cash balance,
 * private point transactions and seven-day analytics current, passing results to callbacks such as
 * applySync, applyCash and applyTransactions. RunLoopAsync is the main scheduler. It backs off
 * while no network interface is up, and it probes transactions first when recovering from an
 * unavailable state. Otherwise it refreshes profile and cash on five-minute timers, then reads
 * transactions and analytics. Analytics can run on a separate view through
 * RunIndependentAnalyticsLoopAsync. ReadAnalyticsWindowAsync publishes an expected date range and
 * a waiter in shared fields, and AnalyticsResponseReceived completes that waiter from the matching
 * model.json response.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Application = System.Windows.Application;

namespace MakerWorldMonitor;

public sealed partial class HiddenMakerWorldEngine : IDisposable
{
    /// <summary>
    /// Loops until the token is cancelled. OperationCanceledException from any await ends the loop,
    /// while any other exception is logged, shown in the status line and followed by a 20-second
    /// pause before the next pass.
    /// </summary>
    private async Task RunLoopAsync(CancellationToken token)
    {
        // Marks the startup pass. On that pass profile and cash run unconditionally, the
        // closing-minute shortcut is skipped, and transactions are read before analytics is
        // allowed to start.
        bool first = true;
        while (!token.IsCancellationRequested)
        {
            try
            {
                if (!HasLocalNetwork())
                {
                    MarkMakerWorldUnavailable("network-interface-down", false);
                    // The failure count is capped at 10, so the backoff computed from it stops
                    // growing: after 12 consecutive offline passes OfflineBackoff still receives
                    // 10.
                    offlineProbeFailures = Math.Min(10, offlineProbeFailures + 1);
                    nextOfflineProbeUtc = DateTime.UtcNow + OfflineBackoff(offlineProbeFailures);
                    // Throttles the offline heartbeat to one log line per five minutes;
                    // lastOfflineHeartbeatUtc is updated only here.
                    if (DateTime.UtcNow - lastOfflineHeartbeatUtc > TimeSpan.FromMinutes(5))
                    {
                        lastOfflineHeartbeatUtc = DateTime.UtcNow;
                        App.Log(
                            "OFFLINE FIRST: no network interface; browser remains hidden, " +
                            "saved snapshot untouched, background retry scheduled.");
                    }

                    // Sleeps for the same backoff and restarts the pass; a cancellation during the
                    // delay throws and is caught below to break the loop.
                    await Task.Delay(OfflineBackoff(offlineProbeFailures), token);
                    continue;
                }

                // While unavailable and before the scheduled probe time, the loop only sleeps in
                // 5-second steps, so cancellation is noticed promptly without touching the site.
                if (makerWorldUnavailable && DateTime.UtcNow < nextOfflineProbeUtc)
                {
                    await Task.Delay(TimeSpan.FromSeconds(5), token);
                    continue;
                }

                // Recovery probes private transactions before anything else, and only when history
                // was already imported, so cached data stays in place if the probe fails.
                if (makerWorldUnavailable && historyImported)
                {
                    App.Log(
                        "OFFLINE FIRST RECOVERY: probing private transactions first; cached profile and history retained.");
                    await RunTransactionsTodayAsync(token);

                    // If the probe left the flag set, waits another backoff, using at least the
                    // one-failure step through Math.Max, and tries again.
                    if (makerWorldUnavailable)
                    {
                        await Task.Delay(
                            OfflineBackoff(Math.Max(1, offlineProbeFailures)), token);
                        continue;
                    }

                    // Resetting both timestamps to MinValue makes profile and cash due on this
                    // same pass; clearing first keeps the startup ordering from running again.
                    lastProfile = DateTime.MinValue;
                    lastCash = DateTime.MinValue;
                    first = false;
                }

                var closingUtc = DateTime.UtcNow;
                // During the reward day's closing minute, only transactions are read, every 5
                // seconds, and profile, cash and analytics are skipped. This is not done on the
                // startup pass, so profile and cash still load first.
                if (MakerWorldRewardDay.IsClosingMinuteUtc(closingUtc) && !first)
                {
                    await RunTransactionsTodayAsync(token);
                    await Task.Delay(TimeSpan.FromSeconds(5), token);
                    continue;
                }

                // The watchdog request is consumed once. Resetting all three timestamps makes
                // profile and cash due and also bypasses the cash failure-retry throttle.
                if (safeRetryRequested)
                {
                    safeRetryRequested = false;
                    lastProfile = DateTime.MinValue;
                    lastCash = DateTime.MinValue;
                    lastCashAttemptUtc = DateTime.MinValue;
                    App.Log("WATCHDOG: refreshing profile and cash on the existing polling loop.");
                }

                // lastProfile advances only when RunProfileAsync returns true, so an unverified
                // profile read is retried on the next pass rather than after five minutes.
                if (first || (DateTime.Now - lastProfile) >= TimeSpan.FromMinutes(5))
                {
                    // Writable ledger authority is the private transaction head and the
                    // creator-dashboard scan. Profile numbers are useful display
                    // telemetry, but a flaky/skipped conversion profile page must not
                    // prevent a completed creator dashboard from committing rows.
                    if (await RunProfileAsync(token))
                        lastProfile = DateTime.Now;
                }
                // Cash is due when it was never verified or its last verification is five minutes
                // old.
                if (first || lastCash == DateTime.MinValue ||
                    (DateTime.Now - lastCash) >= TimeSpan.FromMinutes(5))
                {
                    // Independently of being due, attempts are spaced by CashFailureRetryInterval
                    // so a failing read is not repeated on every 5-second pass.
                    if (lastCashAttemptUtc == DateTime.MinValue ||
                        DateTime.UtcNow - lastCashAttemptUtc >= CashFailureRetryInterval)
                    {
                        bool cashVerified = false;
                        try
                        {
                            cashVerified = await RunCashAsync(token);
                        }
                        catch (OperationCanceledException) when (token.IsCancellationRequested)
                        {
                            throw;
                        }
                        catch (Exception exception)
                        {
                            App.Log("CASH: read failed; " + exception.Message);
                        }

                        // The attempt time is recorded whatever the outcome; it drives both the
                        // retry throttle above and the shortened loop delay below.
                        lastCashAttemptUtc = DateTime.UtcNow;
                        if (cashVerified)
                        {
                            lastCash = DateTime.Now;
                            App.Log("CASH: verified; next regular refresh in five minutes.");
                        }
                        else
                        {
                            App.Log("CASH: not verified; retry eligible after 25 seconds.");
                        }
                    }
                }
                if (first)
                {
                    // Times the startup transaction pass. The logged verified flag is whether any
                    // transaction page has ever succeeded, not only during this pass.
                    var startupPriorityWatch = Stopwatch.StartNew();
                    App.Log(
                        "STARTUP PRIORITY: profile and cash processed; " +
                        "checking private transactions before seven-day analytics.");
                    await RunTransactionsTodayAsync(token);
                    App.Log(
                        $"STARTUP PRIORITY: initial private transaction pass finished in " +
                        $"{startupPriorityWatch.Elapsed.TotalSeconds:F1}s, verified=" +
                        $"{lastSuccessfulTransactionPageUtc != DateTime.MinValue}.");

                    // Identity resolution is independent of both the profile scrape
                    // timer and the long Chrome analytics round trip. Run one immediate
                    // profile/cash turn when the account witness arrives.
                    if (safeRetryRequested)
                    {
                        // When safeRetryRequested became set during the awaits above, the pass
                        // ends early without analytics. The next iteration consumes the flag at
                        // the watchdog step and refreshes profile and cash at once.
                        first = false;
                        App.Log("ACCOUNT IDENTITY: authenticated alias resolved; immediate profile/cash refresh requested");
                        continue;
                    }
                }
                // The independent analytics reader owns bulk rows while it is alive.
                var analyticsDue = analyticsSchedule.IsDue(DateTime.UtcNow);
                // Records whether analytics ran on the shared browser this pass, which decides
                // below whether the browser is sent back to the transactions page.
                bool analyticsAttempted = false;
                // Analytics runs here only when no dedicated analytics view exists and the
                // schedule is due. On the startup pass it also needs at least one successful
                // transaction page first.
                if (analyticsWeb is null && analyticsDue &&
                    (!first || lastSuccessfulTransactionPageUtc != DateTime.MinValue))
                {
                    analyticsAttempted = true;
                    if (first)
                    {
                        App.Log(
                            "STARTUP PRIORITY: private transactions verified; " +
                            "loading seven-day analytics afterward.");
                    }
                    await RunAnalyticsAsync(token);
                }
                else if (first && analyticsWeb is null)
                {
                    App.Log(
                        "STARTUP PRIORITY: analytics postponed because private " +
                        "transaction readiness is not yet verified.");
                }
                // After startup analytics, the shared browser is moved back to TransactionsUrl. On
                // later passes transactions are read every pass instead.
                if (first && analyticsAttempted && authenticated && !token.IsCancellationRequested)
                    await NavigateAsync(TransactionsUrl, token, false);
                else if (!first)
                {
                    await RunTransactionsTodayAsync(token);
                }

                first = false;
                // The status line shows a waiting state until the profile has been verified at
                // least once.
                status(lastProfile == DateTime.MinValue
                    ? "HIDDEN ENGINE  •  WAITING FOR PROFILE STATS"
                    : "HIDDEN ENGINE SYNC  •  " + DateTime.Now.ToString("HH:mm:ss"));
                // Base sleep is 5 seconds inside the reward day's fast-poll window and 60 seconds
                // otherwise.
                TimeSpan delay = MakerWorldRewardDay.ShouldFastPollUtc(DateTime.UtcNow)
                    ? TimeSpan.FromSeconds(5)
                    : TimeSpan.FromSeconds(60);
                // While cash is still due, the sleep is shortened to the remaining retry interval.
                // For example, with a 25-second interval and a last attempt 10 seconds ago, the
                // delay becomes 15 seconds; an already elapsed interval gives 1 second.
                if (lastCashAttemptUtc != DateTime.MinValue &&
                    (lastCash == DateTime.MinValue ||
                     DateTime.Now - lastCash >= TimeSpan.FromMinutes(5)))
                {
                    var cashRetryDelay = CashFailureRetryInterval -
                        (DateTime.UtcNow - lastCashAttemptUtc);
                    if (cashRetryDelay <= TimeSpan.Zero)
                        cashRetryDelay = TimeSpan.FromSeconds(1);
                    if (cashRetryDelay < delay)
                        delay = cashRetryDelay;
                }

                // When analytics shares the main browser, the loop wakes at the next analytics
                // boundary, or within 1 second if a run is already due.
                if (analyticsWeb is null)
                {
                    var analyticsDelay =
                        AnalyticsRefreshScheduler.NextBoundaryUtc(DateTime.UtcNow) -
                        DateTime.UtcNow;
                    if (analyticsDelay > TimeSpan.Zero && analyticsDelay < delay)
                        delay = analyticsDelay;
                    if (analyticsSchedule.IsDue(DateTime.UtcNow) &&
                        delay > TimeSpan.FromSeconds(1))
                    {
                        delay = TimeSpan.FromSeconds(1);
                    }
                }

                await Task.Delay(delay, token);
            }
            catch (OperationCanceledException) { break; }
            catch (Exception exception)
            {
                // The full exception goes to the log and only its message to the status line; a
                // cancelled pause ends the loop through the bare catch.
                App.Log("HIDDEN ENGINE LOOP ERROR: " + exception);
                status("HIDDEN ENGINE RETRY  •  " + exception.Message);
                try { await Task.Delay(TimeSpan.FromSeconds(20), token); }
                catch { break; }
            }
        }
    }

    // Captures MakerWorld's own seven-day model.json from the already authenticated
    // Chrome session. No bearer token is synthesized, copied, stored or serialized.
    private async void AnalyticsResponseReceived(
        object? sender, CoreWebView2WebResourceResponseReceivedEventArgs args)
    {
        // Copies the shared fields into locals because ReadAnalyticsWindowAsync clears them in its
        // finally block. With no read waiting, the handler returns at once. Being async void, it
        // catches everything itself.
        var waiter = analyticsResponseWaiter;
        var expectedStart = analyticsExpectedStart;
        var expectedEnd = analyticsExpectedEnd;
        if (waiter is null || expectedStart is null || expectedEnd is null) return;

        try
        {
            var uri = new Uri(args.Request.Uri);
            // Only makerworld.com responses whose path ends in /model.json are considered; every
            // other resource is ignored.
            if (!uri.Host.Equals("makerworld.com", StringComparison.OrdinalIgnoreCase) ||
                !uri.AbsolutePath.EndsWith("/model.json", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string query = uri.Query;
            // A query is dropped only when it carries a startDate or endDate that differs from the
            // expected one. A query with a different startDate is rejected, while one without any
            // startDate passes this check.
            if ((query.Contains("startDate=", StringComparison.OrdinalIgnoreCase) &&
                 !query.Contains("startDate=" + expectedStart, StringComparison.OrdinalIgnoreCase)) ||
                (query.Contains("endDate=", StringComparison.OrdinalIgnoreCase) &&
                 !query.Contains("endDate=" + expectedEnd, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            App.Log($"ANALYTICS model.json HTTP {args.Response.StatusCode}, host={uri.Host}, " +
                    $"path={uri.AbsolutePath}");

            // 304 for an already-cached identical URL carries no body. This worker
            // normally requests a changed trailing seven-day range and waits for 200.
            if (args.Response.StatusCode != 200) return;
            // Reads the response body through WebView2; a null stream is logged and the waiter
            // keeps waiting for another response or its timeout.
            await using var stream = await args.Response.GetContentAsync();
            if (stream is null) { App.Log("ANALYTICS: response stream is empty"); return; }

            using var reader = new StreamReader(stream);
            string json = await reader.ReadToEndAsync();
            // Parsing checks the payload shape. Malformed JSON throws and is logged by the catch
            // below without completing the waiter.
            using var document = JsonDocument.Parse(json);
            if (!HasAnalyticsDateList(document.RootElement))
            {
                App.Log("ANALYTICS: model.json did not contain pageProps.statisticalData.dateList");
                return;
            }

            App.Log($"ANALYTICS: captured {json.Length} chars of dated model.json");
            // TrySetResult lets the first matching response win; later duplicates for the same
            // waiter are ignored.
            waiter.TrySetResult(json);
        }
        catch (Exception exception)
        {
            App.Log("ANALYTICS capture: " + exception);
        }
    }

    private static bool HasAnalyticsDateList(JsonElement root)
    {
        // Each level's ValueKind is checked before TryGetProperty, because
        // JsonElement.TryGetProperty throws on non-object elements. The method returns true only
        // for an array at pageProps.statisticalData.dateList.
        return root.ValueKind == JsonValueKind.Object &&
               root.TryGetProperty("pageProps", out var pageProps) &&
               pageProps.ValueKind == JsonValueKind.Object &&
               pageProps.TryGetProperty("statisticalData", out var statisticalData) &&
               statisticalData.ValueKind == JsonValueKind.Object &&
               statisticalData.TryGetProperty("dateList", out var dateList) &&
               dateList.ValueKind == JsonValueKind.Array;
    }

    /// <summary>
    /// Drives analytics on the dedicated view until cancellation. Each pass runs only when the
    /// session is authenticated, has no identity conflict, has a profile, has a live CoreWebView2
    /// and has a local network.
    /// </summary>
    private async Task RunIndependentAnalyticsLoopAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                bool available = authenticated &&
                                  !identityConflictPending() &&
                                  !string.IsNullOrWhiteSpace(profileUrl) &&
                                  analyticsWeb?.CoreWebView2 is not null &&
                                  HasLocalNetwork();
                if (available) await RunAnalyticsAsync(token);

                // An available reader waits for the schedule's next slot; an unavailable one
                // rechecks at the scheduler's clock interval.
                var delay = available
                    ? analyticsSchedule.WaitDelay(DateTime.UtcNow)
                    : AnalyticsRefreshScheduler.ClockCheckInterval;
                // A zero or negative delay is raised to 250 ms so an overdue schedule cannot spin
                // the loop.
                if (delay <= TimeSpan.Zero) delay = TimeSpan.FromMilliseconds(250);
                // Waits up to the delay on analyticsRefreshRequests, so a signal there can start
                // the next pass sooner.
                await analyticsRefreshRequests.WaitAsync(delay, token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { break; }
            catch (Exception exception)
            {
                // Disposal or cancellation ends the loop silently. Other failures log only the
                // exception type and wait one clock interval before retrying.
                if (disposed || token.IsCancellationRequested) break;
                App.Log("ANALYTICS: independent reader failed: " + exception.GetType().Name);
                try { await analyticsRefreshRequests.WaitAsync(AnalyticsRefreshScheduler.ClockCheckInterval, token); }
                catch (OperationCanceledException) { break; }
            }
        }
    }

    private async Task<bool> ReadAnalyticsWindowAsync(
        AnalyticsRefreshScheduler.Ticket ticket, CancellationToken token)
    {
        // The window is seven calendar days inclusive, ending on the ticket's end date: an end on
        // the 10th gives a start on the 4th.
        var endUtc = ticket.EndUtc;
        string start = endUtc.AddDays(-6).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        string end = endUtc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        // RunContinuationsAsynchronously keeps the awaiting code from running inline inside the
        // WebView2 response handler that completes the waiter.
        var waiter = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);

        // The expected range and waiter are published before navigation starts, so the response
        // handler can match the response this navigation triggers.
        analyticsExpectedStart = start;
        analyticsExpectedEnd = end;
        analyticsResponseWaiter = waiter;
        try
        {
            string url = "https://makerworld.com/en/my/data-overview/model" +
                         $"?startDate={start}&endDate={end}";
            App.Log("ANALYTICS: navigating to " + url);
            if (analyticsWeb is null)
            {
                var current = web?.Source?.ToString();
                // Without a dedicated view, the main browser is used. When it already shows this
                // exact URL, it is reloaded so a fresh model.json request is made.
                if (string.Equals(current, url, StringComparison.OrdinalIgnoreCase))
                {
                    await Application.Current.Dispatcher.InvokeAsync(ReloadAnalyticsPage);
                }
                else
                {
                    await NavigateAsync(url, token, false);
                }
            }
            else await Application.Current.Dispatcher.InvokeAsync(() =>
                analyticsWeb.Source = new Uri(url));

            // Waits at most 18 seconds for a captured response; cancellation during the delay is
            // rethrown just after.
            var completed = await Task.WhenAny(waiter.Task, Task.Delay(TimeSpan.FromSeconds(18), token));
            token.ThrowIfCancellationRequested();

            if (completed == waiter.Task) return ProcessAnalyticsJson(await waiter.Task);

            // model.json is cacheable. If the native response cannot be copied, fall
            // back to the dashboard's own Next.js data rather than leaving a hole.
            string? dataJson;
            // Fallback: reads the page's embedded data instead. When the dedicated view returns a
            // JSON string literal, it is unwrapped once, and a failed unwrap keeps the raw text.
            if (analyticsWeb is not null)
            {
                dataJson = await Application.Current.Dispatcher.InvokeAsync(ReadAnalyticsPageData).Task.Unwrap();
                if (dataJson is not null && dataJson.StartsWith('"'))
                    try { dataJson = JsonSerializer.Deserialize<string>(dataJson); }
                    catch { }
            }
            else
            {
                dataJson = await ExecuteJsonAsync(AnalyticsDataScript);
            }
            token.ThrowIfCancellationRequested();
            // Empty output or the literal null counts as no data. Parse errors reach the general
            // catch and yield false.
            if (!string.IsNullOrWhiteSpace(dataJson) &&
                dataJson != "null")
            {
                using var document = JsonDocument.Parse(dataJson);
                if (HasAnalyticsDateList(document.RootElement))
                {
                    App.Log("ANALYTICS: recovered dateList from embedded __NEXT_DATA__");
                    return ProcessAnalyticsJson(dataJson);
                }
            }

            App.Log("ANALYTICS: no complete dateList after 18s; bounded retry, last displayed data retained");
            return false;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch (Exception exception)
        {
            App.Log("ANALYTICS: " + exception);
            return false;
        }
        finally
        {
            // Clears the shared fields only if no newer read has replaced this waiter, so an
            // overlapping read keeps its own expectations.
            if (analyticsResponseWaiter == waiter)
            {
                analyticsResponseWaiter = null;
                analyticsExpectedStart = null;
                analyticsExpectedEnd = null;
            }
        }
    }

    /// <returns>True when the profile scraper verified the five displayed stats.</returns>
    private async Task<bool> RunProfileAsync(CancellationToken token)
    {
        // Returns true once stats were handed to applySync. Without a profile URL it first waits
        // for the user to open one, and it gives up if none resolves.
        if (string.IsNullOrWhiteSpace(profileUrl))
        {
            await AwaitUserOpenedProfileAsync(token);
        }

        if (string.IsNullOrWhiteSpace(profileUrl))
        {
            status("HIDDEN ENGINE  •  CREATOR PROFILE NOT RESOLVED");
            return false;
        }

        await NavigateAsync(profileUrl, token, false);

        (string Json, bool Exact)? best = null;
        // Makes up to five scrape attempts, waiting 2.3 s before the first and 1.5 s before each
        // later one, about 8.3 s of waiting at most.
        for (int attempt = 0; attempt < 5 && !token.IsCancellationRequested; attempt++)
        {
            await Task.Delay(attempt == 0 ? 2300 : 1500, token);
            var result = await ScrapeProfileAsync();
            // Results not flagged Exact are discarded. An exact result whose profileSource is
            // next-data is applied immediately.
            if (result is not { Exact: true }) continue;
            using var result_document = JsonDocument.Parse(result.Value.Json);
            if (result_document.RootElement.TryGetProperty(
                    "profileSource", out var source) &&
                source.ValueKind == JsonValueKind.String &&
                source.GetString() == "next-data")
            {
                App.Log("PROFILE METRICS FIX40: exact Next.js counts accepted.");
                App.Log("PROFILE: fresh creator metrics received.");
                applySync(result.Value.Json);
                return true;
            }

            // A rounded DOM value waits until every bounded exact attempt is exhausted.
            best = result;
        }

        // If no next-data result arrived, the last other exact result is applied as a provisional
        // value and still counts as success.
        if (best is not null)
        {
            App.Log("PROFILE METRICS FIX40: exact source unavailable; rounded DOM fallback is provisional.");
            applySync(best.Value.Json);
            return true;
        }

        App.Log("PROFILE: authenticated profile opened but five stats were not found; will retry.");
        status("HIDDEN ENGINE  •  PROFILE STATS PENDING");
        return false;
    }

    private async Task<bool> RunCashAsync(CancellationToken token)
    {
        // Brackets the read with a health ticket. The owner is captured up front so a profile
        // switch during the awaits can be detected before applying results.
        long ticket = cashHealth.Begin();
        string owner = profileUrl;
        bool verified = false;
        bool unavailable = false;
        activePrivateRead = "cash";
        try
        {
            verified = await ReadCashAsync(owner, token);
            // After an unverified read, an account scrape decides whether the failure is reported
            // as site unavailability or as an ordinary failure.
            if (!verified && !token.IsCancellationRequested)
            {
                var account = await ScrapePrivateAccountAsync();
                unavailable = account.Unavailable || !HasLocalNetwork();
            }
            return verified;
        }
        finally
        {
            activePrivateRead = "";
            // Cancellation always counts as failure. The stale-cash marker is sent only if not
            // cancelled and the profile still belongs to the captured owner.
            if (verified && !token.IsCancellationRequested)
                cashHealth.Verified(ticket, DateTime.UtcNow);
            else
            {
                cashHealth.Failed(ticket, unavailable || !HasLocalNetwork());
                if (!token.IsCancellationRequested && SameOwnerProfile(owner, profileUrl))
                    applyCash("{\"cashStale\":true}");
            }
        }
    }

    private async Task<bool> ReadCashAsync(string owner, CancellationToken token)
    {

        // Returns false without navigating when unauthenticated, in identity conflict or without
        // an owner.
        if (!authenticated || identityConflictPending() || string.IsNullOrWhiteSpace(owner))
            return false;
        // Opens the cash page and waits 2.2 s before running the extraction script.
        await NavigateAsync(CashUrl, token, false);
        await Task.Delay(2200, token);
        string json = await ExecuteJsonAsync(CashScript);
        if (string.IsNullOrWhiteSpace(json) || json == "null") return false;

        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        // Accepts only an object with valuesFound true and both exclusivePoints and cashUsd
        // readable and non-negative.
        if (root.ValueKind != JsonValueKind.Object ||
            !root.TryGetProperty("valuesFound", out var valuesFound) ||
            valuesFound.ValueKind != JsonValueKind.True ||
            !PointAmounts.TryRead(root, "exclusivePoints", out var exclusive) ||
            !PointAmounts.TryRead(root, "cashUsd", out var cash) ||
            exclusive < 0m || cash < 0m)
        {
            return false;
        }

        token.ThrowIfCancellationRequested();
        // Identity and owner are rechecked after the awaits; the final result is whatever
        // applyCash returns for the JSON.
        return authenticated &&
               !identityConflictPending() &&
               SameOwnerProfile(owner, profileUrl) &&
               applyCash(json);
    }

    private async Task<bool> ConfirmCatchUpHeadUnchangedAsync(
        string? expectedSignature, CancellationToken token)
    {
        // Re-open the private table immediately before a brief marker is retired. A
        // commit, failed pagination or first-page signature change is ambiguous and
        // must not make either older marker eligible for pruning.
        if (string.IsNullOrWhiteSpace(expectedSignature)) return false;
        // Reloads the transactions page, waits 1.8 s, then takes two samples 900 ms apart.
        await NavigateAsync(TransactionsUrl, token, true);
        await Task.Delay(1800, token);
        for (int sample = 0; sample < 2; sample++)
        {
            string json = await ExecuteJsonAsync(TransactionScanScript);
            if (string.IsNullOrWhiteSpace(json)) return false;
            try
            {
                using var document = JsonDocument.Parse(json);
                var root = document.RootElement;
                // A missing or non-integer currentPage reads as 0, which is accepted together with
                // page 1.
                int page = root.TryGetProperty("currentPage", out var currentPage) &&
                           currentPage.TryGetInt32(out int parsedPage) ? parsedPage : 0;
                string signature = root.TryGetProperty("signature", out var signatureElement)
                                   ? signatureElement.GetString() ?? ""
                                   : "";
                bool ready = root.TryGetProperty("pageReady", out var readyElement) &&
                             readyElement.ValueKind == JsonValueKind.True;
                int rows = root.TryGetProperty("transactions", out var transactions) &&
                           transactions.ValueKind == JsonValueKind.Array
                    ? transactions.GetArrayLength()
                    : 0;
                // Each sample must be ready, have at least one row, be on the first page and carry
                // exactly the expected signature; any mismatch returns false.
                if (!ready || rows == 0 || (page != 0 && page != 1) ||
                    !string.Equals(signature, expectedSignature, StringComparison.Ordinal))
                {
                    App.Log("SMART CATCH-UP HEAD CHANGED/UNREADY: staged batch not committed.");
                    return false;
                }
            }
            catch (JsonException) { return false; }
            if (sample == 0) await Task.Delay(900, token);
        }
        token.ThrowIfCancellationRequested();
        // Finishes only if the session is still authenticated and private-verified and the browser
        // is still on the private points page.
        return authenticated && privateSessionVerified &&
               IsPrivatePointsPage(web?.Source);
    }

    private static JsonArray EarnedOnly(JsonArray signedTransactions)
    {
        // Keeps deep copies of rows with positive points. Any row that is not an object or whose
        // points are not a finite number throws and withholds the whole page. A string-typed
        // points value such as "5" fails because ToJsonString keeps its quotes.
        var earned = new JsonArray();
        foreach (var node in signedTransactions)
        {
            var transaction = node as JsonObject;
            if (transaction is null ||
                !double.TryParse(transaction["points"]?.ToJsonString(), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out var points) ||
                !double.IsFinite(points))
            {
                throw new InvalidOperationException("Malformed signed transaction; withholding page");
            }
            if (points > 0) earned.Add(node!.DeepClone());
        }
        return earned;
    }

    private static JsonArray SpendingOnly(JsonArray signedTransactions)
    {
        // Keeps deep copies of rows with negative points. Unlike EarnedOnly, a zero amount is also
        // treated as malformed: -3.5 is kept, 2 is skipped and 0 throws.
        var spending = new JsonArray();
        foreach (var node in signedTransactions)
        {
            var transaction = node as JsonObject;
            if (transaction is null ||
                !double.TryParse(transaction["points"]?.ToJsonString(), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out var points) ||
                !double.IsFinite(points) || points == 0)
            {
                throw new InvalidOperationException("Malformed signed transaction; withholding page");
            }
            if (points < 0) spending.Add(node!.DeepClone());
        }
        return spending;
    }

    private async Task RunTransactionsTodayAsync(CancellationToken token)
    {
        // The pass counts as verified only if the pipeline moved lastSuccessfulTransactionPageUtc
        // to a new non-minimum value; an unchanged timestamp reports failure.
        long ticket = transactionHealth.Begin();
        var before = lastSuccessfulTransactionPageUtc;
        activePrivateRead = "transactions";
        try
        {
            await RunPipelineAsync(token);
        }
        finally
        {
            activePrivateRead = "";
            if (!token.IsCancellationRequested && authenticated &&
                !identityConflictPending() &&
                lastSuccessfulTransactionPageUtc != DateTime.MinValue &&
                lastSuccessfulTransactionPageUtc != before)
            {
                transactionHealth.Verified(ticket, lastSuccessfulTransactionPageUtc);
            }
            else transactionHealth.Failed(ticket, !HasLocalNetwork());
        }
    }

    private async Task<bool> TryReadVerifiedEmptyHistoryAsync(CancellationToken token)
    {
        // Runs only for a verified private session on the owner's points page, with no known
        // transactions, no paused full scan and no saved checkpoint pages. False means this path
        // was not taken.
        if (!authenticated || !privateSessionVerified || identityConflictPending() ||
            !SameOwnerProfile(verifiedPrivateOwnerUrl, profileUrl) ||
            !IsPrivatePointsPage(web?.Source) ||
            getKnownTransactionIds().Count != 0 || IsFullScanPaused) return false;

        // Without an existing verified snapshot, the owner witness must also match before an empty
        // ledger may be created.
        bool existing = hasVerifiedSnapshot();
        if (!existing && !OwnerProfileWitnessMatches(profileUrl)) return false;
        if (FirstScanCheckpoint.Load(historyScanMarker, CurrentScanAccountKey)?
                .Pages.Count > 0) return false;

        // Capture the explicit navigation epoch and source account witness epoch
        // before the first durable await. Identical copied handles/alias mismatches
        // must defeat this quiet maintenance path instead of being compared late.
        long navigation = identityNavigationEpoch;
        // Captures the navigation epoch, witness epoch and owner before any await;
        // PrivateSessionStillCurrent compares against them before and after each script call.
        long witness = ownerWitnessEpoch;
        string owner = profileUrl;

        string? firstDocument = null;
        try
        {
            // Needs three samples, 900 ms apart, that are all empty pages with identical canonical
            // text; any difference aborts.
            for (int sample = 0; sample < 3; sample++)
            {
                token.ThrowIfCancellationRequested();
                if (!PrivateSessionStillCurrent(navigation, witness, owner)) return false;
                string json = await ExecuteJsonAsync(TransactionScanScript);
                if (string.IsNullOrWhiteSpace(json) ||
                    !PrivateSessionStillCurrent(navigation, witness, owner)) return false;
                using var document = JsonDocument.Parse(json);
                string canonical;
                if (!EmptyHistoryPolicy.IsEmptyPage(document.RootElement, out canonical) ||
                    (firstDocument is not null &&
                     !string.Equals(canonical, firstDocument, StringComparison.Ordinal)))
                {
                    return false;
                }

                firstDocument = canonical;
                if (sample < 2) await Task.Delay(900, token);
            }

            // A final account scrape must show authentication, availability, no security block and
            // a found balance before anything is applied.
            var account = await ScrapePrivateAccountAsync();
            if (!PrivateSessionStillCurrent(navigation, witness, owner) ||
                !account.Authenticated || account.Unavailable ||
                account.SecurityBlock || !account.BalanceFound)
            {
                return false;
            }
            // The balance is applied before the ledger writes, which happen in order: a start
            // marker only for a new ledger, then the completion message.
            applySync(account.BalanceMessage);

            // Refresh/create the ledger before the dedicated History [0/0] terminal so
            // the marker's account/owner contract binds to the just-supported empty
            // state. Acknowledge the terminal only after the whole JS round trip; a
            // conflict/identity/cancellation loser retains its unresolved prior state.
            if (!existing &&
                !applyTransactions(
                    "{\"transactions\":[],\"expenses\":[],\"historyScan\":\"start\"," +
                    "\"importPage\":0,\"importTotalPages\":1}"))
            {
                return false;
            }

            if (!applyTransactions(existing
                    ? "{\"transactions\":[],\"expenses\":[],\"dataReady\":true}"
                    : "{\"transactions\":[],\"expenses\":[],\"historyScan\":\"complete\"," +
                      "\"emptyHistoryVerified\":true,\"importPage\":1,\"importTotalPages\":1," +
                      "\"historyUnique\":0,\"historyExpenseUnique\":0,\"importComplete\":true," +
                      "\"dataReady\":true}") ||
                !hasVerifiedSnapshot())
            {
                // A rejected commit pauses fresh scans until a manual retry and persists that
                // pause. It returns true because the path was handled even though nothing was
                // acknowledged.
                freshScanPausedUntilManualRetry = true;
                PersistFreshScanPause("empty-history-commit-rejected");
                App.Log("EMPTY HISTORY FIX60: durable acknowledgement withheld; previous state retained.");
                return true;
            }

            // On success it marks history imported, records a verified transaction time, completes
            // catch-up and deletes the first-scan checkpoint.
            historyImported = true;
            manualReconcileRequested = false;
            lastSuccessfulTransactionPageUtc = DateTime.UtcNow;
            MarkCatchUpComplete();
            FirstScanCheckpoint.Delete(historyScanMarker);
            App.Log("EMPTY HISTORY FIX60: three explicit empty-table samples, private recheck and durable account audit verified; watching private page 1.");
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    private void ScheduleFirstScanRetry(FirstScanCheckpoint checkpoint)
    {
        // Failures are capped at 6. Minutes follow min(60, 5·2^min(4, f−1)): 5, 10, 20, 40, then
        // 60 for the fifth and sixth failures.
        checkpoint.ConsecutiveFailures = Math.Min(6, checkpoint.ConsecutiveFailures + 1);
        int minutes = Math.Min(60, 5 * (int)Math.Pow(2,
            Math.Min(4, checkpoint.ConsecutiveFailures - 1)));
        checkpoint.RetryAfterUtc = DateTime.UtcNow.AddMinutes(minutes);
        // Saving may fail; the retry time is then kept only in memory, and the log says so.
        bool checkpointDurable = checkpoint.Save(historyScanMarker);
        App.Log($"FIRST SCAN RETRY AFTER: {checkpoint.RetryAfterUtc:O} UTC, attempts=" +
                $"{checkpoint.ConsecutiveFailures}, pages=" +
                $"{checkpoint.Pages.Count}; {(checkpointDurable ? "durable" : "RAM ONLY; checkpoint write failed")} 5-60 minute exponential cooldown, verified ledger unchanged.");
    }
}
