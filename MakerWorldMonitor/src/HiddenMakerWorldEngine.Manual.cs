/*
 * Drives sign-in and account binding for a hidden WebView2 browser, then starts the background
 * loops for one creator profile. AuthenticateAndStartAsync runs the steps in order:
 * EnsureLoginAsync sets `authenticated`, then the private-owner proof and the owner-menu restore
 * are retried while the saved snapshot stays on screen, then per-creator scan state is prepared.
 * Web messages reach OnOwnerProfileMenuClick, which records a canonical owner URL, a timestamp and
 * an epoch. AwaitUserOpenedProfileAsync binds a profile only when OwnerProfileWitnessMatches
 * accepts the opened page. LogoutAsync cancels both loops, wipes the browser profile and identity
 * file, resets the shared flags and restarts the sequence on a new cancellation source.
 */
using Microsoft.Web.WebView2.Core;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MakerWorldMonitor;

public sealed partial class HiddenMakerWorldEngine : IDisposable
{
    // Durable observation only. No account identity/key is created from it.
    private void OnOwnerProfileMenuClick(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        // Malformed JSON, a non-object root or a non-string "kind" all throw inside this try. The
        // catch only logs the exception type, so nothing propagates out of the WebView2 event
        // handler.
        try
        {
            // Messages are dropped until login and the private-session check have both passed and
            // the sender origin passes IsOwnerMenuSelectionOrigin, so no observation is recorded
            // before then.
            if (!authenticated || !privateSessionVerified || !IsOwnerMenuSelectionOrigin(e.Source)) return;
            using var document = JsonDocument.Parse(e.WebMessageAsJson);
            var root = document.RootElement;
            // Only messages with kind "gw-owner-menu-click-v1" and a url property are accepted;
            // every other shape returns without touching state.
            if (!root.TryGetProperty("kind", out var kind) ||
                kind.GetString() != "gw-owner-menu-click-v1" ||
                !root.TryGetProperty("url", out var urlValue)) return;
            var to = urlValue.GetString();
            // The URL must pass the creator-URL parser and absolute-URI parsing, and must have no
            // user info, query or fragment. A URL carrying a query string is rejected outright
            // rather than trimmed.
            if (!TryParseCreatorUrl(to, out _) ||
                !Uri.TryCreate(to, UriKind.Absolute, out var parsed) ||
                !string.IsNullOrEmpty(parsed.UserInfo) ||
                !string.IsNullOrEmpty(parsed.Query) ||
                !string.IsNullOrEmpty(parsed.Fragment)) return;

            // GetLeftPart(UriPartial.Path) keeps only scheme, host, port and path, giving the
            // canonical form that profile URLs are stored in elsewhere in this class.
            verifiedPrivateOwnerUrl = parsed.GetLeftPart(UriPartial.Path);
            ownerMenuSelectionUtc = DateTime.UtcNow;
            // Each accepted selection increments this epoch; LogoutAsync increments it as well.
            ownerWitnessEpoch++;
            App.Log("ACCOUNT BINDING FIX35: human selected a creator link from the signed-in account menu after private-session verification; awaiting matching profile URL; no history writes yet.");
        }
        catch (Exception observationError)
        {
            App.Log("ACCOUNT BINDING FIX35: owner menu observation ignored (" + observationError.GetType().Name + ")");
        }
    }

    /// <summary>
    /// Returns early without starting any loop in three cases: login is not reached, the token is
    /// cancelled, or no creator profile ends up bound.
    /// </summary>
    private async Task AuthenticateAndStartAsync(CancellationToken token)
    {
        status("HIDDEN ENGINE  •  CHECKING SAVED SESSION");
        await EnsureLoginAsync(token);
        // EnsureLoginAsync also returns normally when its polling loop ends on cancellation,
        // without setting `authenticated`, so both conditions are checked here.
        if (!authenticated || token.IsCancellationRequested) return;

        // One counter serves both retry loops, so the value passed to OfflineBackoff keeps rising
        // across them instead of starting at 1 again.
        int ownerProbeFailures = 0;
        while (!await VerifyPrivateOwnerAsync(token))
        {
            // An already-verified saved account must not be downgraded because a
            // later MakerWorld/private-profile probe is temporarily unavailable.  Never
            // select//wait for a new account here, never navigate to a new account and
            // never write/delete identity or account-bound analytics.  Keep the saved
            // snapshot on screen, keep WebView2/cookies intact, pause collection passively
            // and retry the same verified owner in the background.
            HideHost();
            status("HIDDEN ENGINE  •  ACCOUNT OWNER UNVERIFIED — HISTORY READ ONLY");
            App.Log("ACCOUNT BINDING FIX49: private proof deferred; saved snapshot retained; background retry scheduled.");
            // Task.Delay throws OperationCanceledException when the token is cancelled, which ends
            // the whole sequence. EnsureLoginAsync re-checks the session before the next proof
            // attempt.
            await Task.Delay(OfflineBackoff(++ownerProbeFailures), token);
            await EnsureLoginAsync(token);
        }
        status("HIDDEN ENGINE  •  IDENTIFYING CREATOR");
        // Anchor on the private site's own account menu, not a public research guess.
        // Only the same verified owner's MakerWorld creator ID is followed. Another
        // account is never selected, paged, deleted through or written to.
        var ownerRestore = await TryRestoreSavedOwnerFromPrivateMenuAsync(token);
        // Deferred and Cancelled both keep this loop going. ThrowIfCancellationRequested is what
        // ends it when the token itself has been cancelled.
        while (ownerRestore is OwnerRestoreOutcome.Deferred or OwnerRestoreOutcome.Cancelled)
        {
            // OFFLINE/UNVERIFIED is deliberately not treated like logout/corruption.
            // Keep the saved snapshot and cookies; wait a bounded amount and retest the
            // SAME private account proof in the background.  A genuine logout still sends
            // issue != null.  Different account => Conflict; identity corruption => hard fail.
            token.ThrowIfCancellationRequested();
            HideHost();
            status("HIDDEN ENGINE  •  ACCOUNT OWNER UNVERIFIED — HISTORY READ ONLY");
            await Task.Delay(OfflineBackoff(++ownerProbeFailures), token);
            await EnsureLoginAsync(token);
            // The menu restore is re-attempted only after the owner proof succeeds again;
            // otherwise the outcome stays Deferred and the loop waits another round.
            ownerRestore = await VerifyPrivateOwnerAsync(token)
                ? await TryRestoreSavedOwnerFromPrivateMenuAsync(token)
                : OwnerRestoreOutcome.Deferred;
        }
        // A conflict shows a notice but does not return; execution continues into the manual
        // profile selection below.
        if (ownerRestore == OwnerRestoreOutcome.Conflict)
        {
            // Never write over another MakerWorld account's storage.
            ThemedDialog.Inform(
                Application.Current.MainWindow,
                TL("ACCOUNT VERIFICATION REQUIRED", "KONTOBESTÄTIGUNG ERFORDERLICH", "WYMAGANA WERYFIKACJA KONTA"),
                ObdazoLocale.Text(getLanguage(), "Conflicting MakerWorld account IDs. History remains read-only. Keep your AppData backup and verify the account before continuing.", "", ""),
                TL("OK", "OK", "ROZUMIEM"));
        }
        // Older/incomplete installs and ambiguous/stale menu metadata may not have a
        // verified same-account private link everywhere. Keep the established safe path:
        // user selects the creator profile, and _waitForCreator still rejects a different account.
        if (ownerRestore is not OwnerRestoreOutcome.Restored and not OwnerRestoreOutcome.Cancelled)
        {
            App.Log("ACCOUNT RESTORE FIX40: verified saved owner-menu link unavailable; continuing safe manual FIX35 selection.");
            // AwaitUserOpenedProfileAsync returns early only when this flag is false and
            // profileUrl is set. Setting the flag first stops a leftover profileUrl from ending
            // the wait at once.
            manualProfileRequired = true;
            await NavigateAsync("https://makerworld.com/de/", token);
            await AwaitUserOpenedProfileAsync(token);
        }
        // profileUrl comes from the restore path or from manual selection. If neither produced
        // one, for example because identification cleared it, no loop is started.
        if (string.IsNullOrWhiteSpace(profileUrl) || token.IsCancellationRequested) return;
        if (!TryParseCreatorUrl(profileUrl, out var verifiedCreator)) return;
        // The hash is the first 16 hex characters (64 bits) of SHA-256 over the lowercased creator
        // name. "ABC" and "abc" therefore map to the same marker file and the same log tag.
        var creatorHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(verifiedCreator.ToLowerInvariant()))).Substring(0, 16);
        // The scan-done marker sits beside the WebView2 profile folder with the creator hash in
        // its name, so each creator bound on this machine has its own marker.
        historyScanMarker = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(userDataFolder)!, "fresh-scan-v1.5.7.8-pagination-audit-" + creatorHash + ".done");
        historyImported = hasVerifiedSnapshot();
        // A verified saved-snapshot relaunch already loaded its Balance in the
        // first MakerWorld Billing pass.  Do not immediately repeat no-cache Billing;
        // automatic evidence stays off and rare foreground safety remains for stale sessions.
        catchUpPending = historyImported;

        // A user-requested full rescan must survive process/update restarts. Keep the
        // saved snapshot visible, but do not resume the expensive GetSubTask sweep until
        // the user deliberately presses RESCAN again.
        freshScanPausedUntilManualRetry = RestoreManualScanPause();
        PublishPausedAuditAfterRestart();
        // Only when no verified snapshot exists is an empty, incomplete history pushed to the UI.
        // The view then shows page 0 of 0 marked incomplete rather than an import that will not
        // start.
        if (!historyImported && freshScanPausedUntilManualRetry)
        {
            App.Log("FRESH SCAN PAUSE RESTORED: manual RESCAN required; no automatic full scan.");
            applyTransactions("{\"transactions\":[],\"historyScan\":\"incomplete\",\"importPage\":0,\"importTotalPages\":0,\"importComplete\":false}");
        }

        // Resetting to DateTime.MinValue means no transaction page is recorded as fetched for this
        // binding yet.
        lastSuccessfulTransactionPageUtc = DateTime.MinValue;
        App.Log("ACCOUNT HUB: verified creator=" + creatorHash + ", snapshot=" + historyImported + ", catchUp=" + catchUpPending);

        HideHost();
        status("HIDDEN ENGINE AUTHENTICATED");
        // ResetAnalyticsForOwner runs before either loop is created, so both loops start from the
        // reset state.
        ResetAnalyticsForOwner();
        // Static analytics are independent. They can hydrate before
        // Billing verification together with Prints; owner-scoped event history stays later.
        if (analyticsWeb is not null) analyticsTask = RunIndependentAnalyticsLoopAsync(token);
        // Both loop tasks are stored unawaited; LogoutAsync is where they are awaited.
        runLoopTask = RunLoopAsync(token);
    }


    // Starts a completely clean account session while keeping all verified MakerWorld
    // transactions on disk. This covers different user, same user, balance belongs to
    // another account, and recovery after a changed password.
    public async Task LogoutAsync()
    {
        // Returns without doing anything after disposal or before the WebView2 core exists,
        // because the profile wipe below needs CoreWebView2.
        if (disposed || web?.CoreWebView2 is null) return;

        status("HIDDEN ENGINE  •  SIGNING OUT");
        ResetAnalyticsForOwner();
        ownerWitnessEpoch++; identityNavigationEpoch++;

        // Cancelling first lets the running loops see the token and finish. Their cancellation
        // exceptions are swallowed and other errors only logged, so logout always reaches the
        // wipe.
        cts.Cancel();
        if (runLoopTask is not null)
        {
            try { await runLoopTask; }
            catch (OperationCanceledException) { }
            catch (Exception ex) { App.Log("LOGOUT old loop: " + ex.Message); }
        }
        if (analyticsTask is not null)
        {
            try { await analyticsTask; }
            catch (OperationCanceledException) { }
            catch (Exception ex) { App.Log("LOGOUT analytics: " + ex.GetType().Name); }
            analyticsTask = null;
        }

        try
        {
            // AllProfile clears the cookies and stored site data of the WebView2 profile. If the
            // call throws, only the cookies are deleted.
            await web.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.AllProfile);
        }
        catch (Exception ex)
        {
            App.Log("LOGOUT profile wipe fallback: " + ex.Message);
            web.CoreWebView2.CookieManager.DeleteAllCookies();
        }

        // With the identity file gone, the next EnsureLoginAsync treats the start as a first
        // account connection, provided no history was imported at startup and the existing history
        // count is zero.
        try { if (File.Exists(identityFile)) File.Delete(identityFile); }
        catch (Exception ex) { App.Log("LOGOUT cache: " + ex.Message); }

        // Every session flag returns to the logged-out state before the new token source exists.
        // The restarted sequence therefore begins unbound, with manual profile selection required.
        profileUrl = null;
        verifiedPrivateOwnerUrl = null;
        privateSessionVerified = false;
        ownerMenuSelectionUtc = DateTime.MinValue;
        authenticated = false;
        manualProfileRequired = true;
        historyImported = false;
        catchUpPending = false;
        freshScanPausedUntilManualRetry = false;
        historyScanMarker = "";

        // Errors from disposing the old source are ignored; all later work uses the new source's
        // token.
        try { cts.Dispose(); } catch { }
        cts = new CancellationTokenSource();
        App.Log("ACCOUNT HUB: local browser session removed by explicit Logout.");
        // The relogin task is stored, not awaited, so LogoutAsync completes once the wipe is done
        // while authentication restarts in the background.
        reauthenticationTask = ResumeAfterLogoutAsync(cts.Token);
    }

    /// <summary>
    /// Cancellation through this method's own token ends quietly. Any other exception is logged in
    /// full and shown in the status line, so the background task never faults unobserved.
    /// </summary>
    private async Task ResumeAfterLogoutAsync(CancellationToken token)
    {
        try
        {
            await AuthenticateAndStartAsync(token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex)
        {
            App.Log("ACCOUNT HUB relogin: " + ex.ToString());
            status("HIDDEN ENGINE ERROR  •  " + ex.Message);
        }
    }

    /// <summary>
    /// Runs once per profile parent folder: once the marker file exists, every later call returns
    /// immediately.
    /// </summary>
    private void PrepareOneTimeRelogin()
    {
        var profileParent = System.IO.Path.GetDirectoryName(userDataFolder)!;
        System.IO.Directory.CreateDirectory(profileParent);
        var marker = System.IO.Path.Combine(profileParent, "one-time-relogin-v1.2.9.done");
        if (File.Exists(marker)) return;

        if (System.IO.Directory.Exists(userDataFolder))
        {
            // The old profile folder is moved, not deleted, to a sibling folder named with the
            // local timestamp. Its cookies and site data are kept as a backup while the profile
            // path is left empty.
            var backup = System.IO.Path.Combine(profileParent, "WebView2-before-relogin-" + DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            System.IO.Directory.Move(userDataFolder, backup);
            App.Log("One-time session reset: old WebView2 profile backed up to " + backup);
        }
        if (File.Exists(identityFile)) File.Delete(identityFile);
        // The marker is written last. If the move or delete above throws, no marker exists and the
        // reset is attempted again on the next call.
        File.WriteAllText(marker, "One-time login reset performed: " + DateTime.Now.ToString("O"));
    }

    /// <summary>
    /// Finds the controls built by CreateHost by child index: header child 0 is the title, 1 the
    /// origin label, 2 the instructions. Each bar holds its text at 0 and its button at 1, so
    /// changing the order in CreateHost changes what these lookups hit.
    /// </summary>
    public void ApplyLanguage()
    {
        // Returns when the host has not been built yet, since there is then no header to relabel.
        if (authSurface.Children.Count == 0 || authSurface.Children[0] is not StackPanel header) return;
        if (header.Children[0] is TextBlock title) title.Text = AuthUi("TITLE");
        if (header.Children[2] is TextBlock body) body.Text = AuthUi("INSTRUCTIONS");
        if (profileSelectionBar?.Children[0] is TextBlock prompt)
            prompt.Text = TL("After login, click your avatar and username. Wait here on your profile.", "Nach dem Login Avatar und Benutzernamen anklicken. Auf dem Profil bleiben.", "Po zalogowaniu kliknij awatar i nick. Pozostań na stronie profilu.");
        if (profileSelectionBar?.Children[1] is Button ready)
            ready.Content = TL("CHECK PROFILE", "PROFIL PRÜFEN", "SPRAWDŹ PROFIL");
        if (loginCheckBar?.Children[0] is TextBlock help) help.Text = AuthUi("HELP");
        if (loginCheckBar?.Children[1] is Button check) check.Content = AuthUi("CHECK");
        // The origin label is refreshed through UpdateCurrentOrigin because its text depends on
        // the current host as well as the language.
        UpdateCurrentOrigin();
    }

    /// <summary>
    /// Builds a two-row grid: an auto-height header and the WebView2 filling the remaining height.
    /// Each call creates a new WebView2 and clears the previous children; nothing is built after
    /// disposal, shutdown or cancellation.
    /// </summary>
    private void CreateHost()
    {
        if (disposed || shutdownStarted || cts.IsCancellationRequested) return;
        web = new Microsoft.Web.WebView2.Wpf.WebView2 { HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, VerticalAlignment = System.Windows.VerticalAlignment.Stretch };
        authSurface.Children.Clear();
        authSurface.RowDefinitions.Clear();
        authSurface.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        authSurface.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        // Make the login surface fully opaque.
        authSurface.Background = new SolidColorBrush(Color.FromRgb(7, 18, 13));

        var header = new StackPanel { Background = new SolidColorBrush(Color.FromRgb(12, 33, 25)) };
        header.Children.Add(new TextBlock { Text = AuthUi("TITLE"), TextWrapping = TextWrapping.Wrap, Foreground = new SolidColorBrush(Color.FromRgb(0, 208, 132)), FontSize = 23, FontWeight = FontWeights.Black, Margin = new Thickness(24, 14, 24, 2) });
        originLabel = new TextBlock { Text = AuthUi("CURRENT_MW"), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.LightGreen, FontSize = 13, Margin = new Thickness(24, 0, 24, 4), FontWeight = FontWeights.SemiBold };
        header.Children.Add(originLabel);
        header.Children.Add(new TextBlock { Text = AuthUi("INSTRUCTIONS"), Foreground = Brushes.White, FontSize = 14, Margin = new Thickness(24, 0, 24, 10), TextWrapping = TextWrapping.Wrap });
        profileSelectionBar = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Visibility = Visibility.Collapsed };
        profileSelectionBar.Children.Add(new TextBlock { Text = TL("After login, click your avatar and username. Wait here on your profile.", "Nach dem Login Avatar und Benutzernamen anklicken. Auf dem Profil bleiben.", "Po zalogowaniu kliknij awatar i nick. Pozostań na stronie profilu."), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White, Margin = new Thickness(24, 11, 14, 11), VerticalAlignment = VerticalAlignment.Center });
        var profileDone = new Button { Content = TL("CHECK PROFILE", "PROFIL PRÜFEN", "SPRAWDŹ PROFIL"), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(24, 0, 24, 12), Padding = new Thickness(18, 8, 18, 8), Background = new SolidColorBrush(Color.FromRgb(0, 208, 132)), Foreground = Brushes.Black, FontWeight = FontWeights.Bold };
        profileDone.Click += ConfirmOwnProfile_Click;
        profileSelectionBar.Children.Add(profileDone);
        header.Children.Add(profileSelectionBar);
        loginCheckBar = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Visibility = Visibility.Collapsed };
        loginCheckBar.Children.Add(new TextBlock { Text = AuthUi("HELP"), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White, Margin = new Thickness(24, 8, 14, 12), VerticalAlignment = VerticalAlignment.Center });
        var loginCheckButton = new Button { Content = AuthUi("CHECK"), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(24, 0, 24, 12), Padding = new Thickness(18, 8, 18, 8), Background = new SolidColorBrush(Color.FromRgb(0, 208, 132)), Foreground = Brushes.Black, FontWeight = FontWeights.Bold };
        // The button completes loginCheckTcs, which EnsureLoginAsync races against its 3-second
        // timer. When no round is waiting the field is null and the click does nothing.
        loginCheckButton.Click += (_, _) => loginCheckTcs?.TrySetResult(true);
        loginCheckBar.Children.Add(loginCheckButton);
        header.Children.Add(loginCheckBar);
        Grid.SetRow(header, 0);
        Grid.SetRow(web, 1);
        authSurface.Children.Add(header);
        authSurface.Children.Add(web);
        authSurface.Visibility = Visibility.Visible;
        // 125 is the same z-index HideHost restores; ShowLoginHost raises it to 170.
        Panel.SetZIndex(authSurface, 125);
    }


    /// <summary>
    /// Matches the domain itself or any subdomain, ignoring case. The leading dot stops
    /// "notmakerworld.com" from matching "makerworld.com".
    /// </summary>
    private static bool IsDomainOrSubdomain(string host, string baseDomain) => host.Equals(baseDomain, StringComparison.OrdinalIgnoreCase) || host.EndsWith("." + baseDomain, StringComparison.OrdinalIgnoreCase);
    private string AuthUi(string key) => SignInLocale.Text(getLanguage(), key);

    /// <summary>
    /// Only https origins can get a green label. Plain http always falls through to the UNKNOWN
    /// text with the host appended, shown in orange.
    /// </summary>
    private void UpdateCurrentOrigin()
    {
        if (originLabel is null || web?.Source is not { } source) return;
        var sourceHost = source.Host;
        var secure = source.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        var inOfficialMakerWorld = secure && IsDomainOrSubdomain(sourceHost, "makerworld.com");
        var inOfficialBambu = secure && IsDomainOrSubdomain(sourceHost, "bambulab.com");
        // Checks run in order: MakerWorld, then bambulab.com, then IsTrustedSignInHost. Only the
        // provider and unknown texts include the host name.
        originLabel.Text = inOfficialMakerWorld ? AuthUi("CURRENT_MW")
            : inOfficialBambu ? AuthUi("CURRENT_BAMBU")
            : secure && IsTrustedSignInHost(sourceHost) ? AuthUi("CURRENT_PROVIDER") + sourceHost
            : AuthUi("UNKNOWN") + " " + sourceHost;
        originLabel.Foreground = inOfficialMakerWorld || inOfficialBambu || (secure && IsTrustedSignInHost(sourceHost)) ? Brushes.LightGreen : Brushes.Orange;
    }
    private void HideHost()
    {
        if (profileSelectionBar is not null) profileSelectionBar.Visibility = Visibility.Collapsed;
        if (loginCheckBar is not null) loginCheckBar.Visibility = Visibility.Collapsed;
        authSurface.Visibility = Visibility.Collapsed;
        // Opacity, hit-testing and z-index are put back to the defaults that ShowLoginHost also
        // expects.
        authSurface.Opacity = 1;
        authSurface.IsHitTestVisible = true;
        Panel.SetZIndex(authSurface, 125);
    }

    private void ShowLoginHost()
    {
        authSurface.Opacity = 1;
        authSurface.IsHitTestVisible = true;
        authSurface.Visibility = Visibility.Visible;
        // Raising the z-index from 125 to 170 is the only layering difference between the shown
        // and hidden states.
        Panel.SetZIndex(authSurface, 170);
    }
    /// <summary>
    /// Sets `authenticated` when the private transactions page shows a signed-in account. Otherwise
    /// it shows the login surface and polls about every 3 seconds until sign-in is verified or the
    /// token is cancelled.
    /// </summary>
    private async Task EnsureLoginAsync(CancellationToken token)
    {
        // Fresh install must never probe a private MakerWorld page before login. The
        // user never types credentials in this app; they sign in once in WebView2 and
        // the encrypted local Chromium cookies automatically authenticate all later
        // launches. Existing installs keep the faster protected-page detection.
        var firstAccountConnection = !File.Exists(identityFile) && !historyAlreadyImportedAtStartup && existingHistoryCount == 0;
        if (firstAccountConnection)
        {
            App.Log("LOGIN FLOW: first account connection; opening MakerWorld landing page without private-page probe.");
            await NavigateAsync("https://makerworld.com/de/", token);
        }
        else
        {
            await NavigateAsync(TransactionsUrl, token);
            // A fixed 2-second wait lets the page render before it is scraped.
            await Task.Delay(2000, token);
            var account = await ScrapePrivateAccountAsync();
            // Retries while the page is unavailable or, for an install with imported history,
            // while no signed-in account is shown. An install without imported history whose page
            // loads but shows no sign-in leaves the loop and goes to the login surface.
            while ((account.Unavailable || (historyAlreadyImportedAtStartup && !account.Authenticated)) && !token.IsCancellationRequested)
            {
                // The page loaded for a previously imported install but shows no signed-in
                // account. ConfirmSignInRequiredAsync must agree before this is treated as a real
                // sign-out.
                var unexpectedSignIn = !account.Unavailable && historyAlreadyImportedAtStartup;
                if (unexpectedSignIn) unexpectedSignIn = await ConfirmSignInRequiredAsync(token);
                if (unexpectedSignIn)
                {
                    // A verified owner who is deliberately asked to sign in should see
                    // the actual login surface. Do not show login over an offline page
                    // or keep destructive account-bound history in the meantime.
                    HideHost();
                    status("HIDDEN ENGINE  •  SESSION EXPIRED — SIGN IN WHEN READY");
                    // Waits for an explicit sign-in request. The break that follows leads to the
                    // visible login surface below, because `account` is still not authenticated.
                    await interactiveSignInRequests.WaitAsync(token);
                    token.ThrowIfCancellationRequested();
                    break;
                }
                MarkMakerWorldUnavailable("saved-session-verification", account.SecurityBlock);
                // The failure count is capped at 10 and passed, together with the security-block
                // flag, to OfflineRecoveryPolicy.RetryDelay.
                offlineProbeFailures = Math.Min(10, offlineProbeFailures + 1);
                var backoff = OfflineRecoveryPolicy.RetryDelay(offlineProbeFailures, account.SecurityBlock);
                App.Log(account.SecurityBlock
                    ? "WEBVIEW2: access blocked by host security; keeping existing session, waiting before retry"
                    : "WEBVIEW2: MakerWorld temporarily unavailable; session retained, retry scheduled");
                status("HIDDEN ENGINE  •  MAKERWORLD TEMPORARILY UNAVAILABLE");
                HideHost();
                await Task.Delay(backoff, token);
                // Without a local network the page is not reloaded, so the same unavailable result
                // goes round the loop again after the next delay.
                if (HasLocalNetwork())
                {
                    await NavigateAsync(TransactionsUrl, token, true);
                    await Task.Delay(2000, token);
                    account = await ScrapePrivateAccountAsync();
                }
            }
            if (account.Authenticated)
            {
                // Restored state is marked only when a balance was found; `authenticated` is set
                // either way.
                if (account.BalanceFound) MarkMakerWorldRestored();
                authenticated = true;
                status("HIDDEN ENGINE AUTHENTICATED");
                return;
            }
        }

        // No valid encrypted session. First-time and expired-session cases both open
        // the REAL MakerWorld page, visibly. The user returns here after logging in.
        authenticated = false;
        // Forcing manual selection means a profile URL must be bound again after this sign-in.
        manualProfileRequired = true;
        status("HIDDEN ENGINE  •  LOGIN REQUIRED");
        ShowLoginHost();
        if (loginCheckBar is not null) loginCheckBar.Visibility = Visibility.Visible;
        // First-run explanation shown ONLY when actually needed: first account
        // connection, or after evidence showed the saved session is no longer valid.
        ThemedDialog.Inform(
            Application.Current.MainWindow,
            WelcomeLocale.Text(getLanguage(), "WELCOME_TITLE"),
            WelcomeLocale.Text(getLanguage(), "WELCOME_STEPS"),
            WelcomeLocale.Text(getLanguage(), "WELCOME_ACTION"));
        token.ThrowIfCancellationRequested();
        // A first connection already navigated to the landing page above, so only the
        // expired-session case navigates here.
        if (!firstAccountConnection) await NavigateAsync("https://makerworld.com/de/", token);

        while (!token.IsCancellationRequested)
        {
            bool manualCheck = false;
            // Each round gets a new completion source. RunContinuationsAsynchronously keeps the
            // button's TrySetResult from running this method's continuation inline inside the
            // click handler.
            loginCheckTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Whichever finishes first wins: a button press sets manualCheck, otherwise the
            // 3-second delay leads to an automatic check. Cancellation makes the delay throw.
            if (await Task.WhenAny(loginCheckTcs.Task, Task.Delay(TimeSpan.FromSeconds(3), token)) == loginCheckTcs.Task) manualCheck = true;
            // Clearing the field makes later button presses do nothing until the next round
            // creates a new source.
            loginCheckTcs = null;
            token.ThrowIfCancellationRequested();

            bool autoCandidate = false;
            if (!manualCheck)
            {
                // This is only a non-invasive observation of URLs MakerWorld itself
                // produced. It never edits a password field and never submits a form.
                try { autoCandidate = await ExecuteJsonAsync(LoginCompleteCandidateScript) == "true"; }
                catch (Exception ex) { App.Log("LOGIN readiness: " + ex.Message); }
            }

            if (manualCheck || autoCandidate)
            {
                status("HIDDEN ENGINE  •  VERIFYING SIGN-IN");
                // Verification reloads TransactionsUrl, waits 1.9 seconds and scrapes it, the same
                // test used for the saved session.
                await NavigateAsync(TransactionsUrl, token);
                await Task.Delay(1900, token);
                var account = await ScrapePrivateAccountAsync();
                if (account.Unavailable)
                {
                    MarkMakerWorldUnavailable("login-verification", account.SecurityBlock);
                    App.Log("WEBVIEW2: login verification deferred; MakerWorld page unavailable, cookies retained");
                    // An unavailable page waits 2 minutes on a security block and 30 seconds
                    // otherwise, then returns to the landing page and keeps polling.
                    await Task.Delay(account.SecurityBlock ? TimeSpan.FromMinutes(2) : TimeSpan.FromSeconds(30), token);
                    await NavigateAsync("https://makerworld.com/de/", token);
                    continue;
                }
                if (account.Authenticated)
                {
                    if (account.BalanceFound) MarkMakerWorldRestored();
                    authenticated = true;
                    if (loginCheckBar is not null) loginCheckBar.Visibility = Visibility.Collapsed;
                    status("HIDDEN ENGINE AUTHENTICATED");
                    return;
                }
                status("HIDDEN ENGINE  •  LOGIN NOT VERIFIED YET");
                // Not signed in yet: the landing page is reopened and the next 3-second round
                // begins.
                await NavigateAsync("https://makerworld.com/de/", token);
            }
        }
    }

    /// <summary>
    /// Polls every 500 ms. A profile is bound only when the same creator URL is seen on two
    /// consecutive polls, the owner-menu witness matches, and creator identification succeeds.
    /// </summary>
    private async Task AwaitUserOpenedProfileAsync(CancellationToken token)
    {
        ShowLoginHost();
        if (loginCheckBar is not null) loginCheckBar.Visibility = Visibility.Collapsed;
        if (profileSelectionBar is not null) profileSelectionBar.Visibility = Visibility.Visible;
        status("HIDDEN ENGINE  •  WAITING FOR USER TO OPEN CREATOR PROFILE");
        App.Log("PROFILE: waiting for user to click avatar and own username; automatic account-menu clicks disabled.");

        try
        {
            string? lastSeen = null;
            int stable = 0;
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(500, token);
                // Polls are skipped while explicitProfileConfirmationInProgress is set.
                if (explicitProfileConfirmationInProgress) continue;
                // The wait ends once another path has bound a profile and cleared
                // manualProfileRequired.
                if (!manualProfileRequired && profileUrl is not null) return;

                var current = web?.Source?.ToString();
                if (!TryParseCreatorUrl(current, out var creatorName))
                {
                    lastSeen = null;
                    stable = 0;
                    continue;
                }

                // The first sighting of a URL counts 1 and the same URL (ignoring case) on the
                // next poll counts 2, so binding needs roughly one second on one page. Any
                // non-creator URL resets the count to 0.
                stable = string.Equals(current, lastSeen, StringComparison.OrdinalIgnoreCase) ? stable + 1 : 1;
                lastSeen = current;
                if (stable >= 2)
                {
                    // Without a matching witness the count resets, so after a later menu selection
                    // the page must again be seen on two polls in a row.
                    if (!OwnerProfileWitnessMatches(current))
                    {
                        // A creator page alone is not usable authority. Do not bind a
                        // watcher to whichever account page happens to be displayed.
                        status("HIDDEN ENGINE  •  SELECT YOUR VERIFIED ACCOUNT PROFILE");
                        App.Log("ACCOUNT BINDING FIX35: creator page lacks matching user-initiated account-menu selection; no storage writes.");
                        lastSeen = null; stable = 0; continue;
                    }
                    // profileUrl is set in scheme-host-path form before the creator ID is read,
                    // and cleared again if identification fails.
                    profileUrl = new Uri(current!).GetLeftPart(UriPartial.Path);
                    var stableCreatorId = await ReadStableCreatorIdAsync();
                    // On a conflict or a rejected identification this returns without saving. The
                    // null profileUrl then makes AuthenticateAndStartAsync return without starting
                    // any loop.
                    if (stableCreatorIdConflict || !creatorIdentified(creatorName, stableCreatorId, false))
                    {
                        profileUrl = null;
                        status("HIDDEN ENGINE  •  ACCOUNT OWNER UNVERIFIED — HISTORY READ ONLY");
                        return;
                    }
                    // The profile is saved only after every check has passed;
                    // manualProfileRequired is cleared after the save.
                    SaveConfirmedProfile(profileUrl, stableCreatorId, lastCreatorIdentity.Kind);
                    manualProfileRequired = false;
                    App.Log("PROFILE: signed-in owner menu selection matched opened creator page; account-bound storage may start.");
                    return;
                }
            }
        }
        finally { if (profileSelectionBar is not null) profileSelectionBar.Visibility = Visibility.Collapsed; }
    }
}
