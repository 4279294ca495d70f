/*
 * Drives the engine's hosted WebView2 browser. It navigates and waits for that exact navigation to
 * finish, runs injected scripts and unwraps their JSON results, clicks pagination, and proves a
 * final transaction page by reading it repeatedly. Transaction scan results pass through
 * ExecuteJsonAsync, which tags each row with a kind; an unrecognized row instead blanks the page's
 * proof fields, writes a diagnostic file and demands verification. WebView2 event handlers update
 * shared navigation-identity and HTTP-health fields. Shutdown runs RequestStop, then StopAsync
 * waits for background tasks, then Dispose; a nested page source lets catch-up logic open, read
 * and advance transaction pages through the engine.
 */
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;

namespace MakerWorldMonitor
{
    public sealed partial class HiddenMakerWorldEngine : IDisposable
    {
        /// <summary>
        /// Proves that the page reached is really the last one by re-reading the transaction scan
        /// three times, 1.2 seconds apart. Every read must agree on page, total, row count and
        /// signature, be ready, and show neither a numeric next link nor a forward ellipsis. Any
        /// mismatch, missing JSON or parse error returns false at once.
        /// </summary>
        private async Task<bool> VerifyTerminalPageAsync(
            int page,
            int expectedTotal,
            int rows,
            string signature,
            CancellationToken token)
        {
            // Only the claimed last page can be proven. For example, page 5 with expectedTotal 6
            // returns false without any read, as do zero rows or a blank signature.
            if (expectedTotal < 1 || page != expectedTotal || rows <= 0 ||
                string.IsNullOrWhiteSpace(signature))
            {
                return false;
            }

            const int confirmations = 3;
            // Cancellation ends the loop early, and the final return then reports false.
            for (int check = 1; check <= confirmations && !token.IsCancellationRequested; check++)
            {
                // Lost WebView/JSON observations are not proof.
                await Task.Delay(1_200, token);
                string? json = await ExecuteJsonAsync(TransactionScanScript);
                if (string.IsNullOrWhiteSpace(json)) return false;
                try
                {
                    using JsonDocument document = JsonDocument.Parse(json);
                    JsonElement root = document.RootElement;
                    // Missing or non-integer fields fall back to 0. Since page and expectedTotal
                    // are at least 1, a 0 can never pass the comparisons below.
                    int currentPage = root.TryGetProperty("currentPage", out var p) &&
                        p.TryGetInt32(out int pageValue) ? pageValue : 0;
                    int total = root.TryGetProperty("totalPages", out var t) &&
                        t.TryGetInt32(out int totalValue) ? totalValue : 0;
                    int transactions = root.TryGetProperty("transactions", out var items) &&
                        items.ValueKind == JsonValueKind.Array ? items.GetArrayLength() : 0;
                    // A visibleRows of 0 is treated as not reported; otherwise it must equal rows.
                    // For example, rows=20 with visibleRows=19 fails.
                    int visibleRows = root.TryGetProperty("visibleRows", out var visible) &&
                        visible.TryGetInt32(out int visibleValue) ? visibleValue : 0;
                    // A missing signature becomes "", which can never match because a blank
                    // signature was already rejected above.
                    string stableSignature = root.TryGetProperty("signature", out var sig)
                        ? sig.GetString() ?? "" : "";
                    bool pageReady = root.TryGetProperty("pageReady", out var ready) &&
                        ready.ValueKind == JsonValueKind.True;
                    bool numericNext = root.TryGetProperty("numericNextAvailable", out var nextAvailable) &&
                        nextAvailable.ValueKind == JsonValueKind.True;
                    bool forwardEllipsis = root.TryGetProperty("forwardEllipsis", out var foundForward) &&
                        foundForward.ValueKind == JsonValueKind.True;
                    // All of these conditions must hold on each of the three reads, not just on
                    // one.
                    bool valid = pageReady && total == expectedTotal && currentPage == page &&
                        transactions == rows &&
                        (visibleRows == 0 || visibleRows == rows) &&
                        stableSignature == signature && !numericNext && !forwardEllipsis;
                    App.Log($"FINAL PAGE PROOF {check}/{confirmations}: page={page}, detected={currentPage}, total={total}, rows={transactions}, numericNext={numericNext}, accepted={valid}");
                    if (!valid) return false;
                }
                catch (JsonException)
                {
                    return false;
                }
            }

            // Returns true only when all three reads passed and no cancellation cut the loop
            // short.
            return !token.IsCancellationRequested;
        }

        /// <summary>
        /// Clicks the control leading to targetPage and returns true only when the script reports a
        /// click. The target number is inserted with invariant culture so the script always
        /// receives plain digits.
        /// </summary>
        private async Task<bool> ClickNextAsync(int targetPage)
        {
            // The pagination scope is the first container holding at least two numeric items. The
            // disabled check walks the element and up to two ancestors. When no forward control is
            // found, next is undefined and disabled() returns true, so the script reports false.
            // The MUI arrow is used only when exactly two arrows sit first and last.
            string script = @"(()=>{
 const target=__TARGET__;
 const scopes=[...document.querySelectorAll('[class*=""pagination""],[class*=""Pagination""],nav[aria-label*=""page""],nav[aria-label*=""Page""]')];
 const scope=scopes.find(x=>[...x.querySelectorAll('button,a,[role=""button""],li')].filter(e=>/^\d+$/.test((e.textContent||'').trim())).length>=2);
 if(!scope)return false;
 const els=[...scope.querySelectorAll('button,a,[role=""button""]')];
 const disabled=e=>{for(let n=e,k=0;n&&k<3;n=n.parentElement,k++)if(!!n.disabled||n.getAttribute('aria-disabled')==='true'||/\bdisabled\b/i.test(String(n.className||'')))return true;return!e;};
 // Numeric next-page control. Check the actual clickable child and its parent
 // (MakerWorld may mark only <li> as disabled during an in-flight fetch).
 const numbered=[...scope.querySelectorAll('button,a,[role=""button""]')].find(e=>(e.textContent||'').trim()===String(target)) || [...scope.querySelectorAll('li')].find(e=>(e.textContent||'').trim()===String(target));
 const numberButton=numbered?.matches('li')?(numbered.querySelector('button,a,[role=""button""]')||numbered):numbered;
 if(numberButton){if(disabled(numberButton))return false;numberButton.click();return true;}
 // A real forward button, never an arbitrary ellipsis/sibling <li>.
 const fwd=/\b(next|nächste|weiter|następna|dalej|suivant|siguiente|successiva|próxima|следующая)\b/i;
 const back=/\b(previous|prev|zurück|wstecz|back|précédente|anterior)\b/i;
 const label=e=>`${e.getAttribute('aria-label')||''} ${e.getAttribute('title')||''}`;
 const arrows=els.filter(e=>e.classList.contains('MuiPaginationItem-previousNext'));
 const muiNext=arrows.length===2&&arrows[0]===els[0]&&arrows[1]===els.at(-1)?arrows[1]:null;
 const next=muiNext||els.find(e=>e.getAttribute('rel')==='next')||els.find(e=>fwd.test(label(e))&&!back.test(label(e)))||els.find(e=>['›','>','→','»'].includes((e.textContent||'').trim()));
 if(disabled(next))return false;
 next.click();return true;
})()".Replace("__TARGET__", targetPage.ToString(CultureInfo.InvariantCulture));

            // ExecuteScriptAsync returns the script result as JSON text, so the boolean arrives as
            // true or false. Any other result counts as no click.
            return (await web.ExecuteScriptAsync(script)).Trim()
                .Equals("true", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Navigates to url and waits up to 25 seconds for that navigation to complete. A same-URL
        /// request, compared case-insensitively, is skipped unless forceReload is set. A timeout is
        /// only logged and the method returns normally, as it does after a failed navigation.
        /// Callers therefore cannot tell either case from success here.
        /// </summary>
        private async Task NavigateAsync(string url, CancellationToken token, bool forceReload = false)
        {
            token.ThrowIfCancellationRequested();
            // During shutdown this throws a cancellation even when the token itself is not
            // cancelled, so callers unwind along their normal cancellation path.
            if (disposed || shutdownStarted) throw new OperationCanceledException(token);

            string current = web?.Source?.ToString() ?? "";
            if (!forceReload && string.Equals(current, url, StringComparison.OrdinalIgnoreCase)) return;

            // RunContinuationsAsynchronously keeps the awaiting code from running inline inside
            // the WebView2 event handler that completes the source.
            TaskCompletionSource<bool> completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
            // The source is published so that RequestStop and Dispose can cancel a wait that is
            // still in progress.
            navTcs = completion;
            EventHandler<CoreWebView2NavigationStartingEventArgs> navigationStarting = null!;
            EventHandler<CoreWebView2NavigationCompletedEventArgs> navigationCompleted = null!;
            CoreWebView2 core = web?.CoreWebView2 ??
                throw new InvalidOperationException("WebView2 is not initialized.");
            // Only the id captured by this call's NavigationStarting handler can complete the
            // wait. A navigation that was already under way finishes with a different id and is
            // ignored.
            ulong? expectedNavigation = null;

            // If several navigations start while subscribed, the most recent id wins.
            navigationStarting = (_, e) => expectedNavigation = e.NavigationId;
            navigationCompleted = (_, e) =>
            {
                if (expectedNavigation == e.NavigationId && !completion.Task.IsCompleted)
                    completion.TrySetResult(e.IsSuccess);
            };
            core.NavigationStarting += navigationStarting;
            core.NavigationCompleted += navigationCompleted;

            try
            {
                // The WPF control is touched through the application dispatcher because it can
                // only be changed on its UI thread.
                await Application.Current.Dispatcher.InvokeAsync(() => web.Source = new Uri(url));
                using CancellationTokenSource timeout =
                    CancellationTokenSource.CreateLinkedTokenSource(token);
                timeout.CancelAfter(TimeSpan.FromSeconds(25));
                // If RequestStop cancels the completion source while the caller's token is still
                // live, the resulting cancellation falls into the timeout branch below.
                try { await completion.Task.WaitAsync(timeout.Token); }
                catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
                catch (OperationCanceledException)
                {
                    App.Log("WEBVIEW2 NAVIGATION TIMEOUT: host=makerworld.com");
                }
            }
            finally
            {
                // The handlers are removed on every exit path so later navigations cannot reach
                // this stale source. navTcs is cleared only if no newer call has replaced it.
                core.NavigationStarting -= navigationStarting;
                core.NavigationCompleted -= navigationCompleted;
                if (ReferenceEquals(navTcs, completion)) navTcs = null;
            }
        }

        /// <summary>
        /// Reads profile metrics only when authenticated and the current page's creator equals the
        /// creator parsed from profileUrl; otherwise it returns null. It returns the JSON together
        /// with a completeness flag. A complete result whose source is profile-dom is relabelled
        /// verified-profile-dom.
        /// </summary>
        private async Task<(string? Json, bool Exact)?> ScrapeProfileAsync()
        {
            Uri? currentSource = web?.Source;
            if (!authenticated || currentSource == null ||
                !TryParseCreatorUrl(profileUrl, out string? expectedProfileCreator) ||
                !TryParseCreatorUrl(currentSource.ToString(), out string? actualProfileCreator) ||
                !string.Equals(expectedProfileCreator, actualProfileCreator, StringComparison.OrdinalIgnoreCase))
            {
                App.Log("PROFILE AVATAR: skipped metadata probe outside confirmed own profile");
                return null;
            }

            string? refreshed = await ExecuteJsonAsync(ProfileScript);
            if (string.IsNullOrWhiteSpace(refreshed)) return null;

            using JsonDocument refreshedDocument = JsonDocument.Parse(refreshed);
            JsonElement root = refreshedDocument.RootElement;
            bool complete = ProfileMetricValidation.IsComplete(root);
            if (!complete)
            {
                // This key list only feeds the log line. Completeness itself comes from
                // ProfileMetricValidation.IsComplete, and a key counts as missing here when it is
                // absent or not a number.
                IEnumerable<string> missing = new[] { "totalDownloads", "totalPrints",
                    "totalBoosts", "totalLikes", "totalFollowers" }
                    .Where(key => !root.TryGetProperty(key, out JsonElement value) ||
                                  value.ValueKind != JsonValueKind.Number);
                App.Log("PROFILE SCRAPER: incomplete profile stats; missing=" +
                        string.Join(",", missing) + "; URL=" + (web?.Source?.ToString() ?? "unknown"));
            }
            string source = root.TryGetProperty("profileSource", out JsonElement sourceProperty) &&
                            sourceProperty.ValueKind == JsonValueKind.String
                ? sourceProperty.GetString() ?? "none"
                : "none";
            bool avatarCandidate = root.TryGetProperty("creatorAvatarUrl", out JsonElement avatarProperty) &&
                                   avatarProperty.ValueKind == JsonValueKind.String &&
                                   !string.IsNullOrWhiteSpace(avatarProperty.GetString());
            App.Log($"PROFILE AVATAR: metadata source={source}, imageCandidate={avatarCandidate}, usefulMetrics={complete}");
            if (source == "profile-dom" && complete)
            {
                // The text is reparsed as a mutable JsonObject because JsonDocument is read-only;
                // only profileSource changes.
                JsonObject? markedProfile = JsonNode.Parse(refreshed)?.AsObject();
                if (markedProfile != null)
                {
                    markedProfile["profileSource"] = "verified-profile-dom";
                    refreshed = markedProfile.ToJsonString();
                }
            }
            return (refreshed, complete);
        }

        /// <summary>
        /// Runs a script and unwraps its result. ExecuteScriptAsync JSON-encodes the value, so a
        /// script returning a JSON string comes back quoted, and deserializing it as a string
        /// yields the inner JSON. A missing or null result, and any exception, all give null. Only
        /// TransactionScanScript output gets the row checks below.
        /// </summary>
        private async Task<string?> ExecuteJsonAsync(string script)
        {
            if (web?.CoreWebView2 == null) return null;

            string raw = await web.ExecuteScriptAsync(script);
            if (string.IsNullOrWhiteSpace(raw) || raw == "null") return null;

            try
            {
                string? json = JsonSerializer.Deserialize<string>(raw);
                // Results of other scripts are returned without being parsed or checked.
                if (script != TransactionScanScript || json == null) return json;

                JsonObject root = JsonNode.Parse(json)!.AsObject();
                // A scan result without a transactions array is treated the same as no result at
                // all.
                if (root["transactions"] is not JsonArray transactions) return null;
                // When the script already reported diagnostic.unreadable, the per-row loop is
                // skipped entirely.
                JsonNode? unreadable = root["diagnostic"]?["unreadable"];
                // Each row receives its kind from TransactionIdentity.TrySourceKind. The first row
                // that is not an object or has no recognized kind stops the loop, and the rows
                // tagged before it are then discarded below.
                for (int i = 0; i < transactions.Count && unreadable == null; i++)
                {
                    if (transactions[i] is not JsonObject transaction ||
                        !TransactionIdentity.TrySourceKind(transaction, out string kind))
                    {
                        unreadable = new JsonObject
                        {
                            ["reason"] = "unrecognized-receipt",
                            ["row"] = i + 1,
                            ["raw"] = ((string?)transactions[i]?["raw"] ?? "")[..Math.Min(1200, ((string?)transactions[i]?["raw"] ?? "").Length)]
                        };
                        break;
                    }
                    transaction["kind"] = kind;
                }
                // Proof fields are blanked so that later checks fail. For example,
                // VerifyTerminalPageAsync needs pageReady true and a non-blank signature.
                if (unreadable != null)
                {
                    // Missing receipt semantics are never ordinary emptiness or
                    // empty-state proof.
                    root["pageReady"] = false;
                    root["endVerified"] = false;
                    root["emptyStateConfirmed"] = false;
                    root["transactions"] = new JsonArray();
                    root["signature"] = "";
                    root["diagnostic"]!["reason"] = (string?)unreadable["reason"] ?? "unreadable-receipt";
                    // The diagnostic file is written only when a scan marker path exists and the
                    // session is both private-verified and authenticated.
                    if (!string.IsNullOrWhiteSpace(historyScanMarker) &&
                        privateSessionVerified && authenticated)
                    {
                        string diagnosticPath = historyScanMarker + ".unrecognized-receipt.json";
                        string sanitized = new JsonObject
                        {
                            ["reason"] = (string)unreadable["reason"]!,
                            ["page"] = root["currentPage"]?.DeepClone(),
                            ["row"] = unreadable["row"]?.DeepClone(),
                            ["source"] = unreadable["raw"]?.DeepClone()
                        }.ToJsonString();
                        // An unchanged diagnostic at the same path is not rewritten, so repeated
                        // polls of the same bad row do not touch the disk each time.
                        if (sanitized != lastUnreadableReceipt || diagnosticPath != lastUnreadablePath)
                        {
                            try
                            {
                                // The content is written to a .tmp file and then moved over the
                                // target with overwrite, so the final path never holds a
                                // half-written file.
                                File.WriteAllText(diagnosticPath + ".tmp", sanitized);
                                File.Move(diagnosticPath + ".tmp", diagnosticPath, true);
                                // The last-written values are remembered only after a successful
                                // write, so a failed write is attempted again on the next scan.
                                lastUnreadableReceipt = sanitized;
                                lastUnreadablePath = diagnosticPath;
                                App.Log("TRANSACTION SOURCE: unreadable receipt preserved. History verification paused.");
                            }
                            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
                            {
                                App.Log("TRANSACTION SOURCE: diagnostic write unavailable.");
                            }
                        }
                        // Verification is demanded and the status set on every unreadable scan in
                        // a verified session, even when the file write was skipped.
                        transactionHealth.RequireVerification();
                        status("MAKERWORLD  •  TRANSACTION FORMAT UNVERIFIED");
                    }
                }
                return root.ToJsonString();
            }
            catch { return null; }
        }

        /// <summary>
        /// After an offline import, this marks history as imported and schedules a page-one
        /// catch-up. The last attempt is reset to DateTime.MinValue, so any time-since-last-attempt
        /// check sees the largest possible gap.
        /// </summary>
        public void ResumeLiveAfterOfflineImport()
        {
            historyImported = true;
            catchUpPending = true;
            lastCatchUpAttempt = DateTime.MinValue;
            App.Log("OFFLINE IMPORT: page-one catch-up scheduled; local history remains untouched.");
        }

        /// <summary>
        /// Prepares a manual rescan. With a verified snapshot and the changed-scan marker present,
        /// the staged checkpoint is quarantined first. If its file still exists afterwards, the
        /// method returns false and changes nothing else. Otherwise it releases the fresh-scan
        /// pause, requests a manual reconcile and returns true.
        /// </summary>
        public bool ResetHistoryImport()
        {
            bool hadVerifiedSnapshot = hasVerifiedSnapshot();
            if (hadVerifiedSnapshot && File.Exists(ChangedManualScanMarker))
            {
                FirstScanCheckpoint.Quarantine(
                    historyScanMarker, "new-verified-pagination-baseline");
                if (File.Exists(FirstScanCheckpoint.PathFor(historyScanMarker)))
                {
                    App.Log("MANUAL RESCAN BLOCKED: could not archive shifted checkpoint; no staging files removed.");
                    return false;
                }
                // A failure to delete the marker is only logged; the rescan still proceeds.
                try { File.Delete(ChangedManualScanMarker); }
                catch (Exception error) { App.Log("RESCAN REBASE MARKER REMOVE ERROR: " + error.GetType().Name); }
                App.Log("MANUAL RESCAN: user-approved new pagination baseline; archived previous staged checkpoint.");
            }

            // historyImported records whether a verified snapshot existed before this reset.
            historyImported = hadVerifiedSnapshot;
            manualReconcileRequested = true;
            catchUpPending = false;
            freshScanPausedUntilManualRetry = false;
            try { if (File.Exists(FreshScanPauseFile)) File.Delete(FreshScanPauseFile); }
            catch (Exception error) { App.Log("RESCAN PAUSE RELEASE ERROR: " + error.GetType().Name); }
            lastFullHistoryAttempt = DateTime.MinValue;
            return true;
        }

        /// <summary>
        /// Signals shutdown without waiting and does nothing after the first call. It cancels the
        /// token source and any pending NavigateAsync wait; an already-disposed token source is
        /// ignored.
        /// </summary>
        public void RequestStop()
        {
            if (disposed || shutdownStarted) return;
            shutdownStarted = true;
            analyticsSchedule.Stop();
            try { cts.Cancel(); } catch (ObjectDisposedException) { }
            navTcs?.TrySetCanceled();
        }

        /// <summary>
        /// Waits up to 8 seconds for whichever background tasks exist, then disposes regardless. A
        /// task still running after the timeout keeps seeing the cancellation.
        /// </summary>
        public async Task StopAsync()
        {
            if (disposed) return;
            RequestStop();

            Task[] awaited = new[] { runLoopTask, analyticsTask, reauthenticationTask }
                .Where(t => t != null).Cast<Task>().ToArray();
            // Awaiting WhenAll rethrows only the first task failure, and only its type name is
            // logged.
            try { await Task.WhenAll(awaited).WaitAsync(TimeSpan.FromSeconds(8)); }
            catch (TimeoutException)
            {
                App.Log("ENGINE SHUTDOWN: bounded wait elapsed; cancellation remains active");
            }
            catch (OperationCanceledException) { }
            catch (Exception error)
            {
                App.Log("ENGINE SHUTDOWN: " + error.GetType().Name);
            }

            Dispose();
        }

        /// <summary>
        /// Final teardown, which runs only once. It repeats the stop signals so that calling
        /// Dispose alone still cancels work. Each release step has its own try, so one failure
        /// cannot skip the rest.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            shutdownStarted = true;
            analyticsSchedule.Stop();
            try { cts.Cancel(); } catch (ObjectDisposedException) { }
            navTcs?.TrySetCanceled();
            try { analyticsWeb?.Dispose(); } catch { }
            try { web?.Dispose(); } catch { }
            try { authSurface.Children.Clear(); authSurface.Visibility = Visibility.Collapsed; } catch { }
        }

        private static readonly TimeSpan CashFailureRetryInterval = TimeSpan.FromSeconds(25);
        /// <summary>
        /// Records failed responses from makerworld.com and its subdomains. Only 429, 401, 403 and
        /// any 5xx count, so a 404 is ignored while a 503 is recorded. Transaction-related paths
        /// also update their own fields. The failure fields update every time, but the detailed log
        /// line is written at most once per 30 seconds.
        /// </summary>
        private void OnWebResourceResponseReceived(object? sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            try
            {
                if (!Uri.TryCreate(e.Request.Uri, UriKind.Absolute, out Uri? resourceUri) ||
                    !IsDomainOrSubdomain(resourceUri.Host, "makerworld.com"))
                {
                    return;
                }

                int statusCode = e.Response.StatusCode;
                if (statusCode != 429 && statusCode != 401 && statusCode != 403 && statusCode < 500) return;

                lastMakerWorldHttpFailureUtc = DateTime.UtcNow;
                lastMakerWorldHttpFailureStatus = statusCode;
                bool transactionRelated = IsTransactionRelatedResourcePath(resourceUri.AbsolutePath);
                if (transactionRelated)
                {
                    lastRelevantTransactionHttpFailureUtc = DateTime.UtcNow;
                    lastRelevantTransactionHttpFailureStatus = statusCode;
                }
                // The telemetry object decides when a summary is due; a null result means nothing
                // is logged now.
                string? telemetrySummary = httpFailureTelemetry.Observe(statusCode, SafeResourceCategory(resourceUri.AbsolutePath), DateTime.UtcNow);
                if (telemetrySummary != null) App.Log(telemetrySummary);
                if (DateTime.UtcNow - lastTransactionHttpFailureLogUtc < TimeSpan.FromSeconds(30)) return;
                lastTransactionHttpFailureLogUtc = DateTime.UtcNow;
                App.Log($"MAKERWORLD HTTP HEALTH: status={statusCode}, resource={SafeResourceCategory(resourceUri.AbsolutePath)}, " +
                        $"transactionRelated={transactionRelated}; paths, queries, response bodies and credentials omitted.");
            }
            catch (Exception error)
            {
                App.Log("MAKERWORLD HTTP HEALTH: diagnostic unavailable (" + error.GetType().Name + ")");
            }
        }

        /// <summary>
        /// A browser process failure advances the identity epoch and clears readiness, so any step
        /// holding an older epoch value can see that the page changed under it.
        /// </summary>
        private void OnWebViewProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
        {
            identityNavigationEpoch++;
            identityNavigationReady = false;
            App.Log("WEBVIEW2 PROCESS HEALTH: kind=" + e.ProcessFailedKind +
                    "; no credentials logged; active scan remains unverified on failure.");
        }

        /// <summary>
        /// Readiness changes only for the navigation id recorded in OnWebNavigationStarting.
        /// Successes and OperationCanceled are ignored. Other errors mark MakerWorld unavailable
        /// immediately, except Unknown, which needs two occurrences inside a 45-second window. For
        /// example, Unknown at 0s is only logged and a second at 10s marks unavailable, but one at
        /// 60s starts a new window.
        /// </summary>
        private void OnWebNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.NavigationId == currentNavigationId) identityNavigationReady = e.IsSuccess;
            string webError = e.WebErrorStatus.ToString();
            if (e.IsSuccess || webError == "OperationCanceled") return;
            if (webError == "Unknown")
            {
                if (DateTime.UtcNow - firstAmbiguousFailureUtc > TimeSpan.FromSeconds(45))
                {
                    ambiguousNavigationFailures = 0;
                    firstAmbiguousFailureUtc = DateTime.UtcNow;
                }
                ambiguousNavigationFailures++;
                App.Log($"WEBVIEW2 NAVIGATION WARNING: WebErrorStatus={webError}; attempts={ambiguousNavigationFailures}; host=makerworld.com; no credentials logged.");
                // One transient WebView2 "Unknown" is not proof that MakerWorld is
                // unavailable.
                if (ambiguousNavigationFailures < 2) return;
            }
            MarkMakerWorldUnavailable("webview-navigation-" + webError, false);
        }

        /// <summary>
        /// A source change also advances the identity epoch before the origin is refreshed.
        /// </summary>
        private void OnWebSourceChanged(object? sender, CoreWebView2SourceChangedEventArgs _)
        {
            identityNavigationEpoch++;
            UpdateCurrentOrigin();
        }

        /// <summary>
        /// Every top-level navigation starts a new epoch, records its id and stays not ready until
        /// its matching completion. Before authentication, URLs are judged as an authentication
        /// operation. A blocked navigation is logged by host only.
        /// </summary>
        private void OnWebNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs args)
        {
            identityNavigationEpoch++;
            currentNavigationId = args.NavigationId;
            identityNavigationReady = false;
            bool authenticationOperation = !authenticated;
            if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out Uri? uri) ||
                !IsAllowedMainNavigation(uri, authenticationOperation))
            {
                args.Cancel = true;
                string host = uri?.Host ?? "invalid-uri";
                App.Log("WEBVIEW2: blocked top-level navigation to host: " + host);
            }
        }

        /// <summary>
        /// Popups never open a new window. Setting Handled suppresses the window, and an allowed
        /// URL is loaded in the main view instead, where OnWebNavigationStarting checks it again.
        /// </summary>
        private void OnWebNewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            args.Handled = true;
            if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out Uri? uri) ||
                !IsAllowedMainNavigation(uri, !authenticated))
            {
                App.Log("WEBVIEW2: blocked popup host: " + (uri?.Host ?? "invalid-uri"));
                return;
            }

            web.CoreWebView2.Navigate(args.Uri);
        }

        /// <summary>
        /// Lets catch-up logic drive the engine's browser. IsCurrent is rechecked at each step and
        /// requires the bound delegate to be true, no pending identity conflict, no manual
        /// reconcile request, and a page time zone whose rules match TransactionZone.
        /// </summary>
        private sealed class CatchUpPageSource : ICatchUpPageSource
        {
            private readonly HiddenMakerWorldEngine engine;
            private readonly Func<bool> bound;
            private readonly TimeZoneInfo pageZone;

            public CatchUpPageSource(HiddenMakerWorldEngine engine, Func<bool> bound, TimeZoneInfo zone)
            {
                this.engine = engine;
                this.bound = bound;
                pageZone = zone;
            }

            public bool IsCurrent => bound() && !engine.identityConflictPending() &&
                                      !engine.manualReconcileRequested &&
                                      HiddenMakerWorldEngine.SameTimeRules(pageZone, ObdazoTimeZones.TransactionZone);

            /// <summary>
            /// Force-reloads the transactions page, waits 1.5 seconds and reads the account. If it
            /// is not authenticated, unavailable or security-blocked, the source is stale, or the
            /// page is not the private points page, it throws a cancellation; otherwise it applies
            /// the balance.
            /// </summary>
            public async Task OpenFirstAsync(CancellationToken token)
            {
                await engine.NavigateAsync(TransactionsUrl, token, forceReload: true);
                await Task.Delay(1500, token);
                AccountRead account = await engine.ScrapePrivateAccountAsync().WaitAsync(token);
                if (!account.Authenticated || account.Unavailable || account.SecurityBlock || !IsCurrent ||
                    !IsPrivatePointsPage(engine.web?.Source))
                    throw new OperationCanceledException();
                engine.applySync(account.BalanceMessage);
            }

            /// <summary>
            /// Pauses 600 ms, then advances from the current page's number and signature. It
            /// returns false when the source is no longer current.
            /// </summary>
            public async Task<bool> AdvanceAsync(CatchUpPage current, CancellationToken token)
            {
                await Task.Delay(600, token);
                return IsCurrent && await engine.AdvanceTransactionPageAsync(
                    current.Number, current.Signature, token, 2).WaitAsync(token);
            }

            /// <summary>
            /// Makes up to eight reads 600 ms apart until two consecutive reads compare equal. It
            /// returns null once the source is stale or has left the points page, or when no stable
            /// pair appears. The log keeps the last rejection reason and the last seen visible and
            /// accepted counts.
            /// </summary>
            public async Task<CatchUpPage?> ReadStableAsync(int page, CancellationToken token)
            {
                CatchUpPage? previous = null;
                string last = "webview-result-absent";
                int visible = 0, accepted = 0;
                for (int i = 0; i < 8 && IsCurrent; i++)
                {
                    string? json = await engine.ExecuteJsonAsync(TransactionScanScript).WaitAsync(token);
                    token.ThrowIfCancellationRequested();
                    if (!IsCurrent || !HiddenMakerWorldEngine.IsPrivatePointsPage(engine.web?.Source)) return null;
                    CatchUpPage? read = CatchUpPage.Read(json, page);
                    // Two consecutive reads must be identical.
                    if (read != null && read == previous) return read;
                    if (read != null) last = "awaiting-stable-repeat";
                    else if (!string.IsNullOrEmpty(json) && json.Length <= CatchUpPage.MaxBytes)
                    {
                        try
                        {
                            using JsonDocument document = JsonDocument.Parse(json);
                            JsonElement root = document.RootElement;
                            last = HiddenMakerWorldEngine.PageRejection(root, page);
                            if (root.ValueKind == JsonValueKind.Object)
                            {
                                if (root.TryGetProperty("visibleRows", out JsonElement v) && v.TryGetInt32(out int vn)) visible = vn;
                                if (root.TryGetProperty("transactions", out JsonElement txs) && txs.ValueKind == JsonValueKind.Array) accepted = txs.GetArrayLength();
                            }
                        }
                        catch (JsonException) { last = "invalid-json"; }
                    }
                    // A null read also overwrites previous, so a good read that follows a failed
                    // one still needs a repeat.
                    previous = read;
                    await Task.Delay(600, token);
                }
                App.Log($"SMART CATCH-UP PAGE NOT READY: page={page}; reason={last}; visible={visible}; accepted={accepted}.");
                return null;
            }

            /// <summary>
            /// Between staged batches, this demands verification, shows the reconciling status and
            /// logs the page count, then pauses 1.25 seconds; it writes no data itself.
            /// </summary>
            public async Task YieldBatchAsync(int pages, CancellationToken token)
            {
                engine.transactionHealth.RequireVerification();
                engine.status("HIDDEN ENGINE  •  RECONCILING TRANSACTION GAP");
                App.Log($"SMART CATCH-UP CHECKPOINT: {pages} staged pages; verification continues without a ledger write.");
                await Task.Delay(1250, token);
            }
        }
    }
}
