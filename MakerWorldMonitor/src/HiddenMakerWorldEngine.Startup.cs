/*
 * Starts a hidden WebView2 browser host, reads account points from it, and runs scheduled
 * analytics reads. StartAsync creates the host on the UI dispatcher and opens one WebView2
 * environment. It starts the main view and, if it can, a second tiny analytics view on the same
 * environment. It then wires handlers that track navigation identity, MakerWorld HTTP failures and
 * browser process crashes, and finally authenticates. RunAnalyticsAsync uses the analytics view,
 * or the main view when that one is missing. ScrapePrivateAccountAsync turns the JSON returned by
 * a page script into an AccountRead.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace MakerWorldMonitor;

public sealed partial class HiddenMakerWorldEngine : IDisposable
{
    /// <summary>
    /// Returns without doing anything unless the user is signed in, no identity conflict is
    /// pending, a profile URL is known and a browser core exists.
    /// </summary>
    async Task RunAnalyticsAsync(CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        if (!authenticated || identityConflictPending() || string.IsNullOrWhiteSpace(profileUrl) || (analyticsWeb ?? web)?.CoreWebView2 is null) return;
        // When the schedule refuses a ticket, no read happens and Finish is not called.
        if (!analyticsSchedule.TryBegin(DateTime.UtcNow, out var ticket)) return;
        bool accepted = false;
        try
        {
            accepted = await ReadAnalyticsWindowAsync(ticket, token);
        }
        finally
        {
            // Runs once for each granted ticket, even after an exception or cancellation. The read
            // counts as a success only if it was accepted and the token was not cancelled.
            bool recorded = analyticsSchedule.Finish(ticket, accepted && !token.IsCancellationRequested, DateTime.UtcNow);
            App.Log($"ANALYTICS SCHEDULE FIX53: target={ticket.EndUtc:yyyy-MM-dd}, accepted={recorded}, nextCheckMs={analyticsSchedule.WaitDelay(DateTime.UtcNow).TotalMilliseconds:F0}");
        }
    }

    async Task<AccountRead> ScrapePrivateAccountAsync()
    {
        string json = await ExecuteJsonAsync(PrivateAccountScript);
        // Empty script output is reported as unavailable and not authenticated, with a zero total.
        if (string.IsNullOrWhiteSpace(json)) return new AccountRead(false, 0m, false, true, false, null, null);
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            bool isAuthenticated = root.TryGetProperty("authenticated", out var authElement) && authElement.ValueKind == JsonValueKind.True;
            // A balance counts as found only if totalPoints parses, is not negative, and the
            // script also set balanceFound to true.
            bool balanceFound = PointAmounts.TryRead(root, "totalPoints", out decimal total) && total >= 0m && root.TryGetProperty("balanceFound", out var balanceElement) && balanceElement.ValueKind == JsonValueKind.True;
            bool unavailable = root.TryGetProperty("unavailable", out var unavailableElement) && unavailableElement.ValueKind == JsonValueKind.True;
            bool securityBlock = root.TryGetProperty("securityBlock", out var securityElement) && securityElement.ValueKind == JsonValueKind.True;
            decimal? regular = PointAmounts.TryRead(root, "regularPoints", out decimal regularValue) ? regularValue : null;
            decimal? exclusive = PointAmounts.TryRead(root, "exclusivePoints", out decimal exclusiveValue) ? exclusiveValue : null;
            // Checked only when both parts are present. For example, total 120 with regular 100
            // and exclusive 20 passes, but exclusive 25 clears balanceFound.
            if (regular.HasValue && exclusive.HasValue)
                balanceFound = balanceFound && regular >= 0m && exclusive >= 0m && regular <= total && total - regular == exclusive;
            return new AccountRead(isAuthenticated, total, balanceFound, unavailable, securityBlock, regular, exclusive);
        }
        catch
        {
            // Any JSON or read failure gives the same result as empty output.
            return new AccountRead(false, 0m, false, true, false, null, null);
        }
    }

    public async Task StartAsync()
    {
        CancellationToken token = cts.Token;
        try
        {
            historyImported = false;
            Directory.CreateDirectory(userDataFolder);
            // The WPF host controls must be created on the dispatcher thread.
            await Application.Current.Dispatcher.InvokeAsync(CreateHost);
            token.ThrowIfCancellationRequested();
            // Once history is already imported, the sign-in surface stays invisible and ignores
            // clicks.
            if (historyAlreadyImportedAtStartup)
            {
                authSurface.Opacity = 0d;
                authSurface.IsHitTestVisible = false;
            }
            // If CreateHost produced no view, startup stops here with no error.
            if (web is null) return;
            var environment = await WebViewRuntime.OpenAsync(userDataFolder, token);
            token.ThrowIfCancellationRequested();
            // WaitAsync caps startup at StartupLimit. A timeout throws, and the outer handler
            // reports it.
            await web.EnsureCoreWebView2Async(environment).WaitAsync(WebViewRuntime.StartupLimit, token);
            token.ThrowIfCancellationRequested();
            web.CoreWebView2.Settings.AreDevToolsEnabled = false;
            web.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            web.CoreWebView2.Settings.IsStatusBarEnabled = false;
            try
            {
                // The analytics view is 1x1 and unfocusable, placed in row 1 of the sign-in
                // surface. It uses the same environment, so it shares the main view's profile.
                analyticsWeb = new WebView2
                {
                    Width = 1d,
                    Height = 1d,
                    Focusable = false,
                    IsHitTestVisible = false,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Bottom
                };
                Grid.SetRow(analyticsWeb, 1);
                authSurface.Children.Add(analyticsWeb);
                await analyticsWeb.EnsureCoreWebView2Async(environment).WaitAsync(WebViewRuntime.StartupLimit, token);
                token.ThrowIfCancellationRequested();
                analyticsWeb.CoreWebView2.Settings.AreDevToolsEnabled = false;
                analyticsWeb.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                analyticsWeb.CoreWebView2.WebResourceResponseReceived += AnalyticsResponseReceived;
                // The analytics view refuses popups and downloads. It cancels any navigation that
                // is not https to makerworld.com or one of its subdomains.
                analyticsWeb.CoreWebView2.NewWindowRequested += (_, a) => a.Handled = true;
                analyticsWeb.CoreWebView2.DownloadStarting += (_, a) => a.Cancel = true;
                analyticsWeb.CoreWebView2.NavigationStarting += (_, a) =>
                {
                    if (!Uri.TryCreate(a.Uri, UriKind.Absolute, out var uri) || !uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase) || !IsDomainOrSubdomain(uri.Host, "makerworld.com"))
                        a.Cancel = true;
                };
                App.Log("ANALYTICS: isolated WebView2 initialized with existing MakerWorld browser profile.");
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
            catch (Exception ex)
            {
                App.Log("ANALYTICS: dedicated browser unavailable; sequential fallback after history scan. " + ex.GetType().Name);
                // In the fallback, analytics responses are watched on the main view instead. With
                // analyticsWeb null, RunAnalyticsAsync reads through the main view.
                try { analyticsWeb?.Dispose(); } catch { }
                analyticsWeb = null;
                web.CoreWebView2.WebResourceResponseReceived += AnalyticsResponseReceived;
            }
            web.CoreWebView2.WebResourceResponseReceived += (_, e) =>
            {
                try
                {
                    if (!Uri.TryCreate(e.Request.Uri, UriKind.Absolute, out var uri) || !IsDomainOrSubdomain(uri.Host, "makerworld.com")) return;
                    int code = e.Response.StatusCode;
                    // Only 401, 403, 429 and status 500 or higher are recorded. For example, 404
                    // is ignored and 503 is recorded.
                    if (code != 429 && code != 401 && code != 403 && code < 500) return;
                    lastMakerWorldHttpFailureUtc = DateTime.UtcNow;
                    lastMakerWorldHttpFailureStatus = code;
                    // Transaction-related paths also get their own failure time and status.
                    bool transactionRelated = IsTransactionRelatedResourcePath(uri.AbsolutePath);
                    if (transactionRelated)
                    {
                        lastRelevantTransactionHttpFailureUtc = DateTime.UtcNow;
                        lastRelevantTransactionHttpFailureStatus = code;
                    }
                    // Observe returns a line only when it has something to log.
                    string? telemetry = httpFailureTelemetry.Observe(code, SafeResourceCategory(uri.AbsolutePath), DateTime.UtcNow);
                    if (telemetry != null) App.Log(telemetry);
                    // The summary log line is limited to one every 30 seconds. The failure fields
                    // above are still updated on every failure.
                    if (DateTime.UtcNow - lastTransactionHttpFailureLogUtc < TimeSpan.FromSeconds(30)) return;
                    lastTransactionHttpFailureLogUtc = DateTime.UtcNow;
                    App.Log($"MAKERWORLD HTTP HEALTH: status={code}, resource={SafeResourceCategory(uri.AbsolutePath)}, " + $"transactionRelated={transactionRelated}; paths, queries, response bodies and credentials omitted.");
                }
                catch (Exception ex)
                {
                    App.Log("MAKERWORLD HTTP HEALTH: diagnostic unavailable (" + ex.GetType().Name + ")");
                }
            };
            web.CoreWebView2.ProcessFailed += (_, e) =>
            {
                // Raising the epoch and clearing readiness marks any identity check still in
                // progress as stale after a crash.
                identityNavigationEpoch++;
                identityNavigationReady = false;
                App.Log("WEBVIEW2 PROCESS HEALTH: kind=" + e.ProcessFailedKind.ToString() + "; no credentials logged; active scan remains unverified on failure.");
            };
            web.CoreWebView2.NavigationCompleted += (_, e) =>
            {
                // Only the latest started navigation can set readiness, so a late completion from
                // an older navigation has no effect.
                if (e.NavigationId == currentNavigationId) identityNavigationReady = e.IsSuccess;
                string error = e.WebErrorStatus.ToString();
                // Successful and cancelled navigations are not failures.
                if (e.IsSuccess || error == "OperationCanceled") return;
                // Unknown errors are counted within a 45-second window. With the window open, the
                // first one only warns and the second marks MakerWorld unavailable. For example,
                // failures at 0s and 20s trip it. A failure 60s after the window began resets the
                // count to 1.
                if (error == "Unknown")
                {
                    if (DateTime.UtcNow - firstAmbiguousFailureUtc > TimeSpan.FromSeconds(45))
                    {
                        ambiguousNavigationFailures = 0;
                        firstAmbiguousFailureUtc = DateTime.UtcNow;
                    }
                    ambiguousNavigationFailures++;
                    App.Log($"WEBVIEW2 NAVIGATION WARNING: WebErrorStatus={error}; attempts={ambiguousNavigationFailures}; host=makerworld.com; no credentials logged.");
                    if (ambiguousNavigationFailures < 2) return;
                }
                // Any other error status marks MakerWorld unavailable at once.
                MarkMakerWorldUnavailable("webview-navigation-" + error, false);
            };
            web.CoreWebView2.WebMessageReceived += OnOwnerProfileMenuClick;
            await web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(OwnerMenuClickObserverScript);
            token.ThrowIfCancellationRequested();
            // Pins a frozen, read-only property on each top-level document holding its URL and
            // time-origin stamp.
            await web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("if(window.top===window) Object.defineProperty(window,'__gwIdentityDocument49',{\n value:Object.freeze({url:location.href,stamp:String(performance.timeOrigin)}),writable:false,configurable:false});");
            token.ThrowIfCancellationRequested();
            // A source change also raises the epoch, so it invalidates earlier identity reads.
            web.CoreWebView2.SourceChanged += (_, _) =>
            {
                identityNavigationEpoch++;
                UpdateCurrentOrigin();
            };
            // Each navigation raises the epoch, records its id and clears readiness before it is
            // checked. Whether sign-in is still in progress is passed on to
            // IsAllowedMainNavigation.
            web.CoreWebView2.NavigationStarting += (_, args) =>
            {
                identityNavigationEpoch++;
                currentNavigationId = args.NavigationId;
                identityNavigationReady = false;
                bool signingIn = !authenticated;
                if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out var uri) || !IsAllowedMainNavigation(uri, signingIn))
                {
                    args.Cancel = true;
                    App.Log("WEBVIEW2: blocked top-level navigation to host: " + (uri?.Host ?? "invalid-uri"));
                }
            };
            // Popups never open a new window. An allowed target is loaded in the main view
            // instead.
            web.CoreWebView2.NewWindowRequested += (_, args) =>
            {
                args.Handled = true;
                if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out var uri) || !IsAllowedMainNavigation(uri, !authenticated))
                {
                    App.Log("WEBVIEW2: blocked popup host: " + (uri?.Host ?? "invalid-uri"));
                    return;
                }
                web.CoreWebView2.Navigate(args.Uri);
            };
            web.CoreWebView2.DownloadStarting += (_, args) =>
            {
                args.Cancel = true;
                App.Log("WEBVIEW2: blocked browser download");
            };
            // The host is hidden before authentication begins.
            HideHost();
            await AuthenticateAndStartAsync(token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex)
        {
            App.Log("HIDDEN ENGINE START ERROR: " + ex);
            // If the browser core never started or runtime discovery failed, the host is hidden
            // and the HResult is shown as eight hex digits. Otherwise the exception message is
            // shown.
            if (!disposed && (web?.CoreWebView2 is null || WebViewRuntime.DiscoveryFailure(ex)))
            {
                HideHost();
                status("HIDDEN ENGINE ERROR  •  WEBVIEW2 STARTUP 0x" + ex.HResult.ToString("X8"));
            }
            else
            {
                status("HIDDEN ENGINE ERROR  •  " + ex.Message);
            }
        }
    }
}
