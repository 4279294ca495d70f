/*
 * Runs the background MakerWorld engine and applies what it reports to this window.
 * StartHiddenEngine passes the engine fixed start values and delegates that copy ledger data under
 * stateLock. It also gives the engine a status callback, posted to the dispatcher, which sets the
 * connection flags and splash stage, and an identity callback that runs OnCreatorIdentified on the
 * UI thread. ApplySync takes profile JSON, applies metrics only from complete reports without
 * letting rounded labels replace exact cached values, and saves the cache. Sign-out saves state
 * and clears every account-scoped field before it asks the engine to log out, and
 * signOutInProgress holds back stale status text while that runs. The creator avatar is cached as
 * a PNG in the account's own data directory.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WpfSize = System.Windows.Size;
using WpfPoint = System.Windows.Point;
using WpfColor = System.Windows.Media.Color;
using Microsoft.Web.WebView2.Core;

namespace MakerWorldMonitor;

public partial class MainWindow
{
    private void StartHiddenEngine()
    {
        // A second call while an engine exists returns at once, so only one engine reads and
        // writes the shared state.
        if (hiddenEngine != null) return;
        // While state writes are blocked, no engine is created at all; the splash closes and the
        // status refreshes so the window does not wait on a splash that would never finish.
        if (stateWriteBlocked)
        {
            App.Log("HISTORY READ ONLY: monitoring paused until verified recovery; no automatic full scan.");
            CloseSplash(); UpdateConnectionStatus(); return;
        }
        // Import flag, row count and creator name are passed as values fixed now, while language
        // and ledger access go in as delegates read later. The key delegate returns a new ordinal
        // HashSet of transaction and expense ids built under stateLock. The record delegate builds
        // new TransactionRecord objects field by field, so the engine gets a list it can hold
        // without the lock.
        hiddenEngine = new HiddenMakerWorldEngine(
            dataDir, AuthBrowserSurface,
            state.ImportComplete, state.Transactions.Count, state.CreatorName,
            () => language,
            HasVerifiedActiveHistoryForEngine,
            () => { lock (stateLock) return new HashSet<string>(state.Transactions.Keys.Concat(state.Expenses.Keys), StringComparer.Ordinal); },
            () => { lock (stateLock) return state.Transactions.Values.Concat(state.Expenses.Values).Select(t => new TransactionRecord { Id=t.Id, Raw=t.Raw, Name=t.Name, Kind=t.Kind, SourceProfileTitle=t.SourceProfileTitle, Points=t.Points, SourcePoints=t.SourcePoints, OriginalTimestamp=t.OriginalTimestamp, RecordedAt=t.RecordedAt, OccurredAtUtc=t.OccurredAtUtc, TimeBasis=t.TimeBasis, HistoricalTimeProof=t.HistoricalTimeProof, LegacyAccountingUtc=t.LegacyAccountingUtc, LegacyTimeIssue=t.LegacyTimeIssue }).ToList(); },
            ReadCatchUpBaseline,
            ApplySync, ApplyTransactions, ApplyCash, ApplyDailyAnalytics,
            (text) => Dispatcher.BeginInvoke(new Action(() =>
            {
                // Status text comes from the engine side and is queued with BeginInvoke, so
                // updates that arrive after shutdown is requested are dropped when they run.
                if (shutdownRequested) return;

                // Block any non-login status updates from the engine while a sign-out is in progress
                // so they cannot overwrite the login state before the view has fully cleared.
                if (signOutInProgress && !text.Contains("LOGIN REQUIRED")) 
                {
                    return;
                }

                // lastEngineStatus keeps the raw text, and the status bar shows it after it passes
                // through EngineStatusText.
                lastEngineStatus = text;
                StatusText.Text = "● " + EngineStatusText(text);
                if (text.Contains("AUTHENTICATED")) { engineAuthenticated = true; engineConnectionLost = false; }
                if (text.Contains("CONNECTION LOST") || text.Contains("MAKERWORLD UNAVAILABLE")) engineConnectionLost = true;
                if (text.Contains("CONNECTION RESTORED")) engineConnectionLost = false;
                if (text.Contains("SESSION EXPIRED")) interactiveSignInNeeded = true;
                if (text.Contains("SESSION EXPIRED") || text.Contains("LOGIN REQUIRED")) engineSessionUnavailable = true;
                if (text.Contains("AUTHENTICATED") || text.Contains("CONNECTION RESTORED")) engineSessionUnavailable = false;
                if (text.Contains("AUTHENTICATED") || text.Contains("CONNECTION RESTORED") || text.Contains("LOGIN REQUIRED")) interactiveSignInNeeded = false;
                if (text.Contains("LOGIN REQUIRED") || text.Contains("SESSION EXPIRED") || text.Contains("ENGINE ERROR"))
                {
                    engineAuthenticated = false;
                    engineConnectionLost = true; liveReadinessEstablished = false;
                }
                // An unverified owner is treated as not authenticated but not as a lost
                // connection, so the status shows a verification problem rather than an outage.
                if (text.Contains("OWNER UNVERIFIED"))
                {
                    engineAuthenticated = false;
                    engineConnectionLost = false; liveReadinessEstablished = false;
                }
                // The connection status is redrawn after all flags are settled and before the
                // splash stage is chosen.
                UpdateConnectionStatus();
                // Only the first matching branch runs, so "LOGIN REQUIRED" wins over any "ERROR"
                // text in the same message.
                if (text.Contains("LOGIN REQUIRED"))
                {
                    SetSplashStage(2, "Sign in to MakerWorld in the embedded browser...");
                }
                else if (text.Contains("OWNER UNVERIFIED") || text.Contains("IDENTIFYING CREATOR") || text.Contains("CREATOR PROFILE NOT RESOLVED"))
                {
                    SetSplashStage(3, "Verifying the signed-in account owner...");
                }
                // After a sign-out nothing verified is left to reveal: the splash gives way so the
                // header's SIGN IN can open the login page.
                else if (text.Contains("SESSION EXPIRED")) CloseSplash();
                else if (text.Contains("WEBVIEW2 STARTUP"))
                {
                    CloseSplash();
                    // The last space-separated word of the engine text is appended in parentheses
                    // after the localized repair hint.
                    StatusText.Text = L("Microsoft WebView2 could not start. Run LandeRen Setup to repair it.", "Microsoft WebView2 konnte nicht starten. Führe das LandeRen-Setup zur Reparatur aus.", "Microsoft WebView2 nie uruchomił się. Uruchom instalator LandeRen, aby naprawić środowisko.") + " (" + text.Split(' ').Last() + ")";
                }
                else if (text.Contains("ERROR"))
                {
                    SetSplashStage(2, "Waiting for MakerWorld connection...");
                }
            })),
            (name, stableId, allowNullArtifactRepair) =>
            {
                // The engine may call this off the UI thread. Invoke blocks until
                // OnCreatorIdentified returns, so the engine receives its bool result.
                if (!Dispatcher.CheckAccess())
                    return Dispatcher.Invoke(() => OnCreatorIdentified(name, stableId, allowNullArtifactRepair));
                return OnCreatorIdentified(name, stableId, allowNullArtifactRepair);
            },
            () => IdentityConflictPending);
        // The startup task is stored, not awaited, so this method returns while the engine is
        // still starting.
        hiddenEngineStartupTask = hiddenEngine.StartAsync();
    }

    /// <summary>
    /// Reads the ledger from disk, not the in-memory state, and returns null unless an account is
    /// selected, writes are allowed, no identity conflict is pending, the import is complete, the
    /// audit validates and its account matches creatorName ignoring case. A non-null baseline
    /// carries the account directory, its folder name, the fingerprint, all transactions plus
    /// expenses, and the empty-history flag.
    /// </summary>
    private CatchUpBaseline ReadCatchUpBaseline()
    {
        lock (stateLock)
        {
            if (accountDataFile == null || stateWriteBlocked || IdentityConflictPending) return null;
            var store = new VerifiedHistoryStore(DataFile);
            var fingerprint = store.ReadLedgerGeneration(AuditHash, out var st, out var audit);
            if (fingerprint == null || !st.ImportComplete
                || !ValidateAudit(audit) || !string.Equals(audit.Account, creatorName, StringComparison.OrdinalIgnoreCase))
                return null;
            var accountDir = Path.GetDirectoryName(DataFile)!;
            return new CatchUpBaseline(accountDir, Path.GetFileName(accountDir), fingerprint,
                st.Transactions.Values.Concat(st.Expenses.Values).ToArray(),
                audit.EmptyHistoryVerified);
        }
    }
    /// <summary>
    /// Runs the checks in order, logs the first one that fails, and returns false, which the log
    /// lines call a full scan. On success it stores the audit in lastScanAudit, and it may restore
    /// ImportComplete.
    /// </summary>
    private bool HasVerifiedActiveHistoryForEngine()
    {
        lock (stateLock)
        {
            if (accountDataFile == null)
            {
                App.Log("HISTORY STARTUP: no selected account; full scan required.");
                return false;
            }
            var liveAudit = ReadScanAudit();
            if (liveAudit == null)
            {
                App.Log("HISTORY STARTUP: missing account-specific scan audit; full scan required.");
                return false;
            }
            if (!string.Equals(liveAudit.Account, creatorName, StringComparison.OrdinalIgnoreCase))
            {
                App.Log("HISTORY STARTUP: audit owner differs from authenticated creator; full scan required.");
                return false;
            }
            if (!ValidateAudit(liveAudit))
            {
                App.Log($"HISTORY STARTUP: audit invalid; completed={liveAudit.Completed}, savedRows={state.Transactions.Count}, auditRows={liveAudit.TransactionCount}; full scan required.");
                return false;
            }
            // The audit is cached only after it has passed the owner and checksum checks.
            lastScanAudit = liveAudit;
            if (!state.ImportComplete)
            {
                // A valid, checksum-matched and account-bound audit is stronger than a stale in-memory flag.
                // ImportComplete controls only the first-install onboarding, never ownership or history contents.
                state.ImportComplete = true;
                App.Log("HISTORY STARTUP: restored ImportComplete from verified audit; history unchanged.");
            }
            // Throttles the success log. The line is written only when creator, checksum, row
            // count or page count change, or when 30 minutes have passed. For example, repeated
            // calls with the same audit every minute log once per half hour.
            var verifiedKey = $"{creatorName}|{liveAudit.Checksum}|{liveAudit.TransactionCount}|{liveAudit.Pages}";
            if (!string.Equals(lastVerifiedStartupLogKey, verifiedKey, StringComparison.Ordinal) || DateTime.UtcNow - lastVerifiedStartupLogUtc > TimeSpan.FromMinutes(30))
            {
                App.Log($"HISTORY STARTUP: verified account snapshot accepted; rows={liveAudit.TransactionCount}, pages={liveAudit.Pages}; smart catch-up enabled.");
                lastVerifiedStartupLogKey = verifiedKey;
                lastVerifiedStartupLogUtc = DateTime.UtcNow;
            }
            return true;
        }
    }

    /// <summary>
    /// Resets acceptance and disables Continue until PrivacyScroll_Changed sees the end of the
    /// notice. The scroll starts at the top so that check starts fresh.
    /// </summary>
    private void ShowPrivacyGate()
    {
        privacyAccepted = false;
        PrivacyOverlay.Visibility = Visibility.Visible;
        PrivacyContinueButton.IsEnabled = false;
        PrivacyScroll.ScrollToTop();
        UpdatePrivacyLanguage();
    }

    private void UpdatePrivacyLanguage()
    {
        PrivacyTitle.Text = L("PRIVACY & SECURITY", "DATENSCHUTZ & SICHERHEIT", "PRYWATNOŚĆ I BEZPIECZEŃSTWO");
        PrivacySubtitle.Text = L("How this local dashboard works", "So funktioniert dieses lokale Dashboard", "Jak działa ten lokalny dashboard");
        // A non-null notice from ObdazoLocale.PrivacyNotice for the current language takes
        // precedence. Otherwise L picks among the built-in English, German and Polish texts.
        PrivacyBody.Text =
            ObdazoLocale.PrivacyNotice(language) ?? L(
            "1. OFFICIAL SIGN-IN\nSign in within the official MakerWorld website embedded inside this application via Microsoft WebView2. MakerWorld handles your password and any two-factor authentication (2FA). The dashboard does not create its own password form.\n\n2. WHAT THE APP READS\nAfter sign-in, it reads creator statistics, your private MakerWorld points transaction table, and Exclusive Cash information to display your dashboard.\n\n3. LOCAL STORAGE\nBrowser cookies and login session are held by your local WebView2 profile. Dashboard transactions, account-specific snapshots and settings are stored on this computer. Logging out clears the embedded browser session; it does not delete your saved dashboards.\n\n4. NETWORK ACTIVITY\nThe app must contact makerworld.com to sign in and collect data. The app does not run a localhost HTTP server. Internet communication with MakerWorld is still required.\n\n5. PASSWORDS AND VERIFICATION CODES\nThe app does not intentionally read, record or transmit login passwords or 2FA codes to the dashboard developer. Web content is handled by MakerWorld and WebView2. Do not enter credentials unless the embedded page clearly belongs to makerworld.com.\n\n6. LIMITATIONS\nThis dashboard is an independent unofficial tool. MakerWorld may change its site, page layout or login flow. A scan report verifies local consistency; it cannot guarantee MakerWorld's underlying data is correct.\n\n7. YOUR CHOICE\nContinue only if you understand the above. You can close the app without logging in.",
            "1. OFFIZIELLE ANMELDUNG\nDie Anmeldung erfolgt direkt auf der eingebetteten MakerWorld-Website über Microsoft WebView2. Passwort und Zwei-Faktor-Code (2FA) werden von MakerWorld verarbeitet.\n\n2. AUSGELESENE DATEN\nNach der Anmeldung liest die App Creator-Statistiken, deine private Punkte-Transaktionsliste und Exclusive-Cash-Informationen.\n\n3. LOKALE SPEICHERUNG\nBrowser-Cookies und Sitzung verbleiben im lokalen WebView2-Profil. Transaktionen, Kontodaten und Einstellungen werden auf diesem PC gespeichert. Logout löscht die Browsersitzung, nicht die gespeicherten Dashboard-Daten.\n\n4. INTERNETVERBINDUNG\nDie App verbindet sich mit makerworld.com. Die alte lokale HTTP-Schnittstelle ist deaktiviert. Die Internetverbindung zu MakerWorld bleibt erforderlich.\n\n5. PASSWÖRTER UND CODES\nDie App soll Passwörter und 2FA-Codes weder auslesen noch aufzeichnen oder an den Entwickler senden. Die eingebettete Website muss eindeutig makerworld.com sein.\n\n6. EINSCHRÄNKUNGEN\nDies ist eine unabhängige inoffizielle App. Änderungen an MakerWorld können den Import beeinflussen. Der Prüfbericht kontrolliert die lokale Konsistenz, nicht die Wahrheit der Serverdaten.\n\n7. DEINE ENTSCHEIDUNG\nFahre nur fort, wenn du diese Punkte verstanden hast.",
            "1. OFICJALNE LOGOWANIE\nLogujesz się na prawdziwej stronie MakerWorld osadzonej przez Microsoft WebView2. MakerWorld obsługuje Twoje hasło i kod uwierzytelniania dwuetapowego (2FA). Dashboard nie tworzy własnego formularza hasła.\n\n2. JAKIE DANE ODCZYTUJEMY\nPo zalogowaniu aplikacja pobiera statystyki twórcy, prywatną tabelę transakcji punktowych i informacje Exclusive Cash.\n\n3. ZAPIS LOKALNY\nSesja i pliki cookie są zachowywane w profilu WebView2 na tym komputerze. Historia, migawki i ustawienia są zapisywane lokalnie, osobno dla każdego konta. Logout usuwa sesję przeglądarki, ale nie dane dashboardu.\n\n4. DOSTĘP DO INTERNETU\nAplikacja łączy się z makerworld.com, aby się logować i pobierać statystyki. Stary lokalny serwer HTTP jest wyłączony. Aplikacja nadal łączy się przez internet z MakerWorld.\n\n5. HASŁA I KODY 2FA\nDashboard nie powinien odczytywać, zapisywać ani wysyłać haseł i kodów 2FA do twórcy programu. Sprawdzaj, czy osadzona strona pochodzi z makerworld.com.\n\n6. OGRANICZENIA\nTo niezależne, nieoficjalne narzędzie. MakerWorld może zmienić układ strony lub logowanie. Raport skanu potwierdza spójność lokalnego odczytu, nie poprawność samych danych serwera.\n\n7. TWOJA DECYZJA\nKontynuuj tylko, jeśli rozumiesz zasady działania aplikacji.");
        PrivacyScrollHint.Text = L("Scroll to the bottom to continue.", "Zum Fortfahren ganz nach unten scrollen.", "Przewiń do końca, aby kontynuować.");
        PrivacyContinueButton.Content = L("I UNDERSTAND — CONTINUE", "VERSTANDEN — WEITER", "ROZUMIEM — DALEJ");
    }

    private void PrivacyScroll_Changed(object sender, ScrollChangedEventArgs e)
    {
        // Scroll events while the overlay is hidden leave the button alone.
        if (PrivacyOverlay.Visibility != Visibility.Visible) return;
        // The button enables when the notice fits (no more than 5 px of scrollable height) or
        // when the view sits within 3 px of the bottom. The small tolerance covers fractional
        // offsets at the end. A notice short enough to fit without scrolling therefore enables
        // the button at once.
        PrivacyContinueButton.IsEnabled = PrivacyScroll.ScrollableHeight <= 5 || PrivacyScroll.VerticalOffset >= PrivacyScroll.ScrollableHeight - 3;
    }

    private void PrivacyContinue_Click(object sender, RoutedEventArgs e)
    {
        // Checks the enabled state again, so acceptance is recorded only after the scroll
        // condition has held.
        if (!PrivacyContinueButton.IsEnabled) return;
        // The data directory may not exist on first run, so it is created before the acceptance
        // file is written.
        Directory.CreateDirectory(dataDir);
        // The acceptance file holds the UTC moment in round-trip "O" format.
        File.WriteAllText(privacyAcceptanceFile, DateTime.UtcNow.ToString("O"));
        privacyAccepted = true;
        PrivacyOverlay.Visibility = Visibility.Collapsed;
        // The splash timing restarts here, so it counts from acceptance and not from window
        // creation.
        splashStarted = DateTime.UtcNow;
        StartHiddenEngine();
        e.Handled = true;
    }

    /// <summary>
    /// Sign-out order is: confirm, save, clear the view, then await the engine logout.
    /// signOutInProgress stops re-entry and keeps non-login engine status from repainting the old
    /// account until the finally block clears it.
    /// </summary>
    private async void LogoutButton_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (signOutInProgress || hiddenEngine == null) return;
        var accepted = ThemedDialog.Ask(
            this,
            L("SIGN OUT?", "ABMELDEN?", "WYLOGOWAĆ SIĘ?"),
            L("Do you want to sign out of your MakerWorld account?", "Möchtest du dich von deinem MakerWorld-Konto abmelden?", "Czy chcesz wylogować się ze swojego konta MakerWorld?"),
            L("Your local transaction history and settings will remain saved on this computer.", "Deine lokale Transaktionshistorie und Einstellungen bleiben auf diesem Computer gespeichert.", "Lokalna historia transakcji i ustawienia pozostaną zapisane na tym komputerze."),
            L("SIGN OUT", "ABMELDEN", "WYLOGUJ"),
            L("CANCEL", "ABBRECHEN", "ANULUJ"));
        if (!accepted) return;
        signOutInProgress = true;
        try
        {
            // Saving must come first, because ResetForAccountSwitch replaces state and clears
            // accountDataFile, and the current account's data would be lost after that.
            SaveState();
            ResetForAccountSwitch();
            await hiddenEngine.LogoutAsync();
        }
        catch (Exception ex)
        {
            // Failures from the save, reset or logout are logged in full and shown to the user
            // with only the exception message. They are not rethrown.
            App.Log("LOGOUT ERROR: " + ex);
            ThemedDialog.Inform(this, L("SIGN OUT ERROR", "ABMELDEFEHLER", "BŁĄD WYLOGOWANIA"), ex.Message,
                L("Close", "Schließen", "Zamknij"));
        }
        finally { signOutInProgress = false; }
    }

    /// <summary>Clears the displayed account before the next login. No data is deleted: the previous
    /// account remains under its own directory.</summary>
    private void ResetForAccountSwitch()
    {
        // Close any fullscreen overlay first. Old sparkles are account-scoped and must not survive a switch.
        ResetAccountRewardPresentation();
        // Every account-scoped field is returned to its empty or "never" value before the next
        // login.
        startupUsingSavedSnapshot = false;
        accountDataFile = null;
        analyticsDays.Clear();
        RefreshSevenDayAnalytics();
        // Deleting the active-account marker leaves no account selected; a failure here is logged
        // and does not stop the reset.
        try { if (File.Exists(ActiveAccountFile)) File.Delete(ActiveAccountFile); }
        catch (Exception ex) { App.Log("ACCOUNT HUB active-key cleanup: " + ex.Message); }
        historyWindow?.Close();
        recentlySavedLive.Clear();
        ResetGoalEditorForAccount();
        pendingNotifications.Clear();
        activeNotification?.Close();
        // Theme, language, notification style and night mode survive the switch; all account
        // data starts empty.
        state = new MonitorState { Theme = state.Theme, Language = state.Language, NotificationStyle = state.NotificationStyle, NightMode = state.NightMode };
        RefreshTrayHistoryState();
        // "CREATOR" is the placeholder name shown until an account is identified again.
        creatorName = "CREATOR";
        ResetCreatorIdentity();
        downloads = prints = boosts = likes = followers = 0;
        points = 0;
        // Balance and cash count as stale until fresh engine data arrives.
        balanceStale = cashStale = true;
        engineAuthenticated = false; liveReadinessEstablished = false;
        engineConnectionLost = false;
        engineSessionUnavailable = false;
        profileMetricsComplete = false;
        // DateTime.MinValue marks each sync as never having happened.
        lastMainSync = lastTransactionSync = lastCashSync = DateTime.MinValue;
        splashGotProfile = splashGotTransactions = splashGotCash = false;
        historyAuditPhase = "waiting"; historyAuditPage = historyAuditUnique = 0;
        scanVerifyingCheckpoint = false; scanRetryAfterUtc = DateTime.MinValue;
        scanCheckpointVerifyTarget = scanCheckpointVerifiedPages = scanCheckpointStagedTransactions = 0;
        unverifiedStatsMaskApplied = false;
        pendingFullScan = null; pendingFullScanExpenses = null;
        lastScanAudit = null;
        livePaginationHint = 0; livePaginationObservedUtc = DateTime.MinValue;
        splashFinished = false;
        splashReadySinceUtc = splashOfflineReadySinceUtc = DateTime.MinValue;
        splashStarted = DateTime.UtcNow;
        StartupSplash.Visibility = Visibility.Visible;
        // Passing null to BeginAnimation removes any running width animation, so setting Width to
        // 0 takes effect. A target of -1 forces the next splash target to be applied.
        SplashProgressBar.BeginAnimation(WidthProperty, null);
        SplashProgressBar.Width = 0; lastSplashTargetWidth = -1; SplashPercentText.Text = "0%";
        StartSplashVisuals(); splashTimer.Start();
        topModels.Clear();
        todayBoosts.Clear();
        DownloadsText.Text = PrintsText.Text = BoostsText.Text = LikesText.Text = FollowersText.Text = PointsText.Text = "—";
        LoadCachedProfileMetrics();
        // These views are redrawn only after every field has been reset, so each one draws the
        // cleared values.
        UpdateCreatorName(); RefreshTopModels(); RefreshDailyScreen(); RefreshCashPanel(); RefreshAnalytics(); UpdateGoal();
    }

    // --- data from the background WebView (always shows the profile values) ---

    private void ApplySync(string body)
    {
        // Reports that arrive after shutdown has been requested are ignored before any parsing.
        if (shutdownRequested) return;
        try
        {
            // The document is used inside the synchronous Dispatcher.Invoke below, so root stays
            // valid until the using disposes it after Invoke returns.
            using var doc = JsonDocument.Parse(body);
            var root = doc.RootElement;
            Dispatcher.Invoke(() =>
            {
                if (root.TryGetProperty("creatorName", out var cn) && cn.ValueKind == JsonValueKind.String)
                {
                    // If the payload names a creator and OnCreatorIdentified rejects it, the whole
                    // report is dropped.
                    if (!OnCreatorIdentified(cn.GetString() ?? "", null, false)) return;
                }
                // While ownership is unproven, no profile value reaches the UI.
                if (IdentityConflictPending)
                {
                    App.Log("ACCOUNT IDENTITY: profile data held until private history proves account ownership");
                    return;
                }
                // Only a report that ProfileMetricValidation treats as complete counts toward
                // splash progress, the metric cache and the sync time.
                var exact = ProfileMetricValidation.IsComplete(root);
                if (exact)
                {
                    splashGotProfile = true;
                    profileMetricsComplete = true;
                    SetSplashStage(4, "Loading creator statistics...");
                }
                // profileSource identifies whether it is exact data or a label from the DOM.
                var usesExactProfile = root.TryGetProperty("profileSource", out var ps)
                    && ps.ValueKind == JsonValueKind.String && ps.GetString() == "next-data";
                bool AcceptMetric(string key)
                {
                    // A rounded DOM label must never replace a cached exact value.
                    if (!exact) return false;
                    return usesExactProfile || !state.CachedProfileExact;
                }
                if (exact && !AcceptMetric("totalDownloads"))
                    App.Log("PROFILE METRICS FIX41: rounded DOM ignored; cached exact values retained, lastExactUtc=" + (state.LastProfileMetricsSync == DateTime.MinValue ? "unknown" : state.LastProfileMetricsSync.ToUniversalTime().ToString("O")));
                if (AcceptMetric("totalDownloads")) Set(root, "totalDownloads", ref downloads, DownloadsText);
                if (AcceptMetric("totalPrints")) Set(root, "totalPrints", ref prints, PrintsText);
                if (AcceptMetric("totalBoosts")) Set(root, "totalBoosts", ref boosts, BoostsText);
                // balanceStale: the reported balance is temporarily unreliable; keep the last known value
                // until a later read refreshes it.
                if (root.TryGetProperty("balanceStale", out var bs) && bs.ValueKind == JsonValueKind.True)
                    balanceStale = true;
                var oldPoints = points;
                // A negative or unreadable total leaves the balance unchanged. A valid one clears
                // balanceStale even if this same payload set it, so a payload with balanceStale
                // and totalPoints 120 ends not stale.
                if (PointAmounts.TryRead(root, "totalPoints", out var newPoints) && newPoints >= 0)
                {
                    points = newPoints;
                    balanceStale = false;
                    // A missing regular or exclusive part is stored as null. The dirty flag is
                    // OR-ed, so earlier unsaved changes stay marked.
                    decimal? regularPoints = PointAmounts.TryRead(root, "regularPoints", out var rp) ? rp : null;
                    decimal? exclusivePoints = PointAmounts.TryRead(root, "balanceExclusivePoints", out var ep) ? ep : null;
                    auxiliaryStateDirty |= state.RegularPoints != regularPoints || state.BalanceExclusivePoints != exclusivePoints;
                    state.RegularPoints = regularPoints;
                    state.BalanceExclusivePoints = exclusivePoints;
                    if (newPoints != oldPoints)
                        ActionDiagnostics.Event("BALANCE", "PROFILE_POINTS.CHANGE", $"before={oldPoints}; after={newPoints}; visual={PointsText.Text}; screen={currentScreen}");
                    // TrackBalance runs for every valid total, including one equal to the old
                    // value.
                    TrackBalance(oldPoints, newPoints);
                }
                // The balance text and stale tooltip are refreshed even when no new total was
                // read.
                PointsText.Text = BalanceText;
                PointsText.ToolTip = balanceStale
                    ? L("STALE", "VERALTET", "NIEAKTUALNE")
                    : null;
                if (AcceptMetric("totalLikes")) Set(root, "totalLikes", ref likes, LikesText);
                if (AcceptMetric("totalFollowers")) Set(root, "totalFollowers", ref followers, FollowersText);
                if (exact)
                {
                    App.Log($"PROFILE UI REFRESH: downloads={downloads}, prints={prints}, likes={likes}, followers={followers}; screen={currentScreen}");
                    if (currentScreen == 0) MainScreen.InvalidateVisual();
                }
                // Identity and avatar details are taken only from complete reports whose source is
                // "next-data" or "verified-profile-dom".
                if (exact && root.TryGetProperty("profileSource", out var ps2) && ps2.ValueKind == JsonValueKind.String &&
                    (ps2.GetString() == "next-data" || ps2.GetString() == "verified-profile-dom"))
                {
                    UpdateCreatorIdentity(root);
                }
                // Refresh the sync time ONLY when a complete profile report reached the UI.
                if (exact)
                {
                    // lastMainSync uses local time and changes only for complete reports.
                    lastMainSync = DateTime.Now;
                    if (AcceptMetric("totalDownloads"))
                    {
                        // The cache is marked changed on its first fill, when any count differs,
                        // or when its exactness flag flips. An unchanged report therefore does not
                        // trigger a save.
                        var profileChanged = state.LastProfileMetricsSync == DateTime.MinValue || state.CachedDownloads != downloads || state.CachedPrints != prints || state.CachedBoosts != boosts || state.CachedLikes != likes || state.CachedFollowers != followers || state.CachedProfileExact != usesExactProfile;
                        state.CachedDownloads = downloads; state.CachedPrints = prints; state.CachedBoosts = boosts;
                        state.CachedLikes = likes; state.CachedFollowers = followers; state.CachedProfileExact = usesExactProfile; state.LastProfileMetricsSync = DateTime.Now;
                        if (profileChanged) auxiliaryStateDirty = true;
                    }
                    if (auxiliaryStateDirty) SaveAuxiliaryState();
                }
                // Reset for every report that gets this far, whether or not it was complete.
                recoveryAttemptedSinceLastSync = false;
                CheckMilestones(); CurrentPointsText.Text = BalanceText; UpdateGoal(); RefreshDailyScreen(); RefreshAnalytics();
                UpdateConnectionStatus();
            });
        }
        catch (Exception ex) { App.Log("SYNC ERROR: " + ex); }
    }

    /// <summary>
    /// The avatar cache sits next to the account's data file. It is null when no account is
    /// selected or the creator name is blank.
    /// </summary>
    private string? AvatarCacheFile()
    {
        if (accountDataFile == null || string.IsNullOrWhiteSpace(state.CreatorName)) return null;
        return Path.Combine(Path.GetDirectoryName(accountDataFile)!, "creator-avatar-cache.png");
    }

    private void RestoreCachedCreatorAvatar()
    {
        var cache = AvatarCacheFile();
        if (cache == null || !File.Exists(cache)) return;
        try
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(cache, UriKind.Absolute);
            // OnLoad reads the whole file during EndInit, so the file is not kept open. The decode
            // width caps memory, and Freeze makes the bitmap immutable.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.DecodePixelWidth = 192;
            bitmap.EndInit();
            bitmap.Freeze();
            CreatorAvatarBrush.ImageSource = bitmap;
            CreatorAvatarFrame.Visibility = Visibility.Visible;
            App.Log("PROFILE AVATAR: restored account-specific local image cache");
        }
        catch (Exception ex) { App.Log("PROFILE AVATAR: cached image unreadable: " + ex.GetType().Name); }
    }

    private void StoreCreatorAvatarCache(BitmapSource image)
    {
        var cache = AvatarCacheFile();
        if (cache == null) return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(cache)!);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            // The image is written to a temporary file and then moved over the cache, so a failed
            // write leaves the previous image whole.
            var tmp = cache + ".tmp";
            using (var stream = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
                encoder.Save(stream);
            File.Move(tmp, cache, true);
            App.Log("PROFILE AVATAR: cached current creator avatar");
        }
        catch (Exception ex) { App.Log("PROFILE AVATAR: cache write failed: " + ex.GetType().Name); }
    }

    /// <summary>
    /// Each control is null-checked, so this also works when a named element has not been created.
    /// </summary>
    private void ResetCreatorIdentity()
    {
        lastAvatarUrl = "";
        if (CreatorAvatarBrush != null) CreatorAvatarBrush.ImageSource = null;
        if (CreatorAvatarFrame != null) CreatorAvatarFrame.Visibility = Visibility.Collapsed;
        if (CreatorLevelBadge != null) CreatorLevelBadge.Visibility = Visibility.Collapsed;
    }
}
