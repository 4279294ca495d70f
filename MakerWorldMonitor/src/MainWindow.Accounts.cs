/*
 * Activates a creator account and then keeps the main window's connection status, cached profile
 * counts, language and history-scan dock in step with it. OnCreatorIdentified hashes the
 * lowercased creator name into a per-account directory, or uses the directory that already owns
 * the stable identity hash. It then checks the identity marker file and takes one of three paths:
 * a refresh of the already active account, a load or migration of saved data, or a fresh isolated
 * state. After that it resets the session flags, reads the scan audit, repaints the screens and
 * saves. The methods share the fields state, accountDataFile, stateWriteBlocked, blockedStatePath,
 * lastScanAudit and historyAuditPhase. UpdateFirstScanUi decides whether the scan panel shows, and
 * it relies on InitializeHistoryScanDock having created the dock window first.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using WinForms = System.Windows.Forms;
using Drawing = System.Drawing;

namespace MakerWorldMonitor;

public partial class MainWindow : Window
{
    /// <summary>
    /// Returns true only when the account was committed and saved, writes are not blocked and no
    /// identity conflict is pending. Every identity rejection returns false before state,
    /// accountDataFile or the active-account file is touched.
    /// </summary>
    private bool OnCreatorIdentified(string value, string? stableId = null, bool allowNullArtifactRepair = false)
    {
        value = value.Trim();
        // The name is trimmed before this check. An empty name, a name over 80 characters, or one
        // with either slash is refused with no side effects at all.
        if (value.Length == 0 || value.Length > 80 || value.Contains('/') || value.Contains('\\')) return false;
        // The key is the first 16 hex characters (64 bits) of SHA-256 over the lowercased UTF-8
        // name, so "Alice" and "ALICE" resolve to the same account directory.
        var key = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(
            value.ToLowerInvariant()))).Substring(0, 16);
        var accountDirectory = System.IO.Path.Combine(dataDir, "Accounts", key);
        var file = System.IO.Path.Combine(accountDirectory, "data-v08.json");
        var stablePayload = StableCreatorHash(stableId);
        // When no stable identifier is supplied, the whole marker-based identity check is skipped
        // and the account is chosen by name alone.
        if (stablePayload != null)
        {
            var owner = FindStableAccountDirectory(stablePayload);
            // If another directory already holds this stable hash, that directory is used instead
            // of the name-derived one, so the data follows the immutable identity rather than the
            // display name.
            if (owner != null) file = System.IO.Path.Combine(owner, "data-v08.json");
            var isolatedDirectory = System.IO.Path.GetDirectoryName(file)!;
            var marker = System.IO.Path.Combine(isolatedDirectory, "creator-stable-id-v3.9.6.txt");
            // A repair is tried only when the caller allows it, the marker exists, it carries the
            // null artifact, and it does not already match the stable hash.
            if (allowNullArtifactRepair && File.Exists(marker) && CreatorIdentityMarker.HasNullArtifact(isolatedDirectory) &&
                !IdentityMarkerMatches(isolatedDirectory, stablePayload))
            {
                // Owner-proven repair: the exact v3.9.10 parser defect
                // wrote /users/null even while profile.identity.userId/handle
                // contained the stable MakerWorld identifier. This never treats
                // an empty marker as a wildcard. The repair requires an already
                // selected immutable account, its immutable identifier, and the
                // already-verified ledger for this exact creator. The original
                // sidecar remains as audit evidence and is never overwritten.
                var activeOwner = !stateWriteBlocked && new VerifiedHistoryStore(file).HasManifest &&
                    TryReadState(file, out var ownerState) && string.Equals(ownerState.CreatorName, value, StringComparison.OrdinalIgnoreCase);
                // Owner proof needs all three: writes are not blocked, the store has a manifest,
                // and the saved state reads back with the same creator name, compared
                // case-insensitively. If the proof or the correction fails, selection is refused.
                if (!activeOwner || !CreatorIdentityMarker.TryCorrectNullArtifact(isolatedDirectory, stablePayload, activeOwner))
                {
                    App.Log("ACCOUNT IDENTITY FIX49: legacy null artifact cannot be corrected safely; selection denied.");
                    return false;
                }
                App.Log("ACCOUNT IDENTITY FIX49: exact legacy null parser artifact corrected after independent owner proof; original sidecar retained.");
            }
            // This is true only when the marker exists and matches the supplied stable hash. A
            // missing marker is never treated as a match.
            var expectedGlobal = File.Exists(marker) && IdentityMarkerMatches(isolatedDirectory, stablePayload);
            // A marker that exists but names a different identity always ends in false. Only the
            // log and dialog differ, depending on whether the conflicting file is the one already
            // open for this name.
            if (File.Exists(marker) && !expectedGlobal)
            {
                if (string.Equals(accountDataFile, file, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(state.CreatorName, value, StringComparison.OrdinalIgnoreCase))
                {
                    // Never silently cross to the global account with a
                    // different immutable identity.
                    pendingIdentityHash = stablePayload;
                    // The conflicting hash, destination and creator are remembered so a later
                    // manual verification can act on them. The account files themselves are left
                    // untouched.
                    pendingIdentityDestination = file;
                    pendingIdentityCreator = value;
                    App.Log("ACCOUNT IDENTITY: stable ID mismatch quarantined; automatic merging blocked; no IDs or stable hash prefixes logged.");
                    // identityRecoveryHintShown makes the dialog appear at most once per session,
                    // however often the same conflict is seen again.
                    if (!identityRecoveryHintShown)
                    {
                        identityRecoveryHintShown = true;
                        App.Log($"ACCOUNT IDENTITY: SMALL LEDGER RECOVERY REQUIRED; records={state.Transactions.Count}; awaiting manual support verification without modifying account files.");
                        // BeginInvoke queues the dialog, so this method returns false at once
                        // instead of waiting for the user to close it.
                        Dispatcher.BeginInvoke(() => ThemedDialog.Inform(this, L("ACCOUNT VERIFICATION REQUIRED", "KONTOBESTÄTIGUNG ERFORDERLICH", "WYMAGANA WERYFIKACJA KONTA"),
                            L("Conflicting MakerWorld account IDs. History remains read-only. Keep your AppData backup and verify the account before continuing.",
                              "", ""), L("OK", "OK", "ROZUMIEM")));
                    }
                }
                else
                {
                    App.Log("ACCOUNT IDENTITY: conflicting creator id; account selection denied");
                }
                return false;
            }
            // Without a marker, existing data (a file or a manifest) is accepted only if it reads
            // back with the same creator name. An empty directory without data falls through, and
            // the marker is written later by SaveStableAccountIdentity.
            if (!File.Exists(marker) && (File.Exists(file) || new VerifiedHistoryStore(file).HasManifest) &&
                (!TryReadState(file, out var ownerCandidate) ||
                 !string.Equals(ownerCandidate.CreatorName, value, StringComparison.OrdinalIgnoreCase)))
            {
                // Pre-v3.9.6 directories had no immutable marker. Only a readable
                // profile file with a matching name is accepted as proof.
                App.Log("ACCOUNT IDENTITY: legacy database owner not confirmed; no automatic reassignment");
                return false;
            }
        }
        // Once the marker is proven to match, any earlier quarantined identity is cleared, because
        // the conflict no longer applies.
        if (stablePayload != null && IdentityMarkerMatches(System.IO.Path.GetDirectoryName(file)!, stablePayload))
        {
            pendingIdentityHash = pendingIdentityDestination = pendingIdentityCreator = null;
        }
        // Paths are compared case-insensitively, so the same directory reached through different
        // casing is still treated as the active account.
        if (string.Equals(accountDataFile, file, StringComparison.OrdinalIgnoreCase))
        {
            // Re-committing the already active account must not erase current
            // session progress. Treat it as an identity refresh only: no account
            // switch, snapshot load or reload is performed here.
            creatorName = value;
            state.CreatorName = value;
            PrepareGoalPreference();
            lastScanAudit = ReadScanAudit();
            // A stable hash lets the audit stay valid even when its stored account name differs,
            // for example after the creator renamed themselves. Without a stable hash the names
            // must match.
            var activeChecksumOk = lastScanAudit != null && ValidateAudit(lastScanAudit) &&
                (string.Equals(lastScanAudit.Account, value, StringComparison.OrdinalIgnoreCase) || stablePayload != null);
            // The audit's display name is refreshed only for stable identities whose checksum
            // validated.
            if (activeChecksumOk && stablePayload != null && lastScanAudit != null) RefreshAuditDisplayName(value);
            if (stablePayload != null) SaveStableAccountIdentity(stablePayload, file);
            // ImportComplete follows the audit check here. A missing or invalid audit turns an
            // active account back into "needs scan" without discarding its transactions.
            state.ImportComplete = activeChecksumOk;
            if (activeChecksumOk)
            {
                historyAuditPhase = "complete";
                historyAuditPage = lastScanAudit!.Pages;
                historyAuditUnique = lastScanAudit.TransactionCount;
                state.ImportTotalPages = state.ImportPage = lastScanAudit.Pages;
            }
            livePaginationHint = state.LastObservedOnlinePages;
            livePaginationObservedUtc = state.LastObservedOnlinePagesUtc;
            UpdateCreatorName();
            RestoreCachedCreatorAvatar();
            UpdateHistoryAuditStatus();
            LoadDailyAnalyticsCache();
            // Without a stable hash nothing is persisted on this path and ok stays true. With one,
            // the marker update above is followed by a full SaveState.
            var ok = stablePayload == null || SaveState();
            App.Log("ACCOUNT HUB: active account checksum restored=" + activeChecksumOk);
            return ok && !stateWriteBlocked && !IdentityConflictPending;
        }
        // The directory is created before any store is opened, so a new account's first save has
        // somewhere to go.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file)!);
        // Saved data counts as present if either the plain file or the verified store's manifest
        // exists.
        if (File.Exists(file) || new VerifiedHistoryStore(file).HasManifest)
        {
            var store = new VerifiedHistoryStore(file);
            var verified = store.Read(AuditHash, out var loadedState, out var loadedAudit);
            // Both verified outcomes adopt the stored state and audit. Only the older
            // RecoveredPrevious generation also blocks writes, so the current generation is never
            // overwritten by data built on an older one.
            if (verified is VerifiedHistoryStore.ReadResult.Loaded or VerifiedHistoryStore.ReadResult.RecoveredPrevious)
            {
                if (verified == VerifiedHistoryStore.ReadResult.Loaded)
                {
                    // One-time bounded non-destructive rebuild of
                    // cents/non-catalog rows from the store's last verified
                    // generation. Best-effort, idempotent, never a ledger edit.
                    RecoverVerifiedHistoryTime(store, ref loadedState, ref loadedAudit);
                }
                state = loadedState;
                lastScanAudit = loadedAudit;
                accountDataFile = file;
                // Records the loaded snapshot as the durable baseline before any session edits are
                // made to it.
                RememberDurableSnapshot();
                if (verified == VerifiedHistoryStore.ReadResult.RecoveredPrevious)
                {
                    stateWriteBlocked = true;
                    blockedStatePath = file;
                    App.Log("ACCOUNT RECOVERY: previous verified generation selected; history read only.");
                }
            }
            else if (verified == VerifiedHistoryStore.ReadResult.Legacy &&
                     TryReadState(file, out var snapshot))
            {
                // One-time migration from v3.9.12: a legacy snapshot without a
                // manifest is loaded; a complete snapshot whose checksum does not
                // agree with the stored audit stays read-only.
                state = snapshot;
                accountDataFile = file;
                lastScanAudit = ReadScanAudit();
                // Only a finished import with rows can be blocked here. For example,
                // ImportComplete true with 250 transactions and no audit blocks writes, while an
                // empty legacy ledger is never blocked.
                if (state.ImportComplete && state.Transactions.Count > 0 &&
                    (lastScanAudit == null || !ValidateAudit(lastScanAudit)))
                {
                    stateWriteBlocked = true;
                    blockedStatePath = file;
                    App.Log("ACCOUNT LEGACY AUDIT MISMATCH: writes blocked.");
                }
                RememberDurableSnapshot();
            }
            else
            {
                // Preserve and never overwrite a damaged database. The normal
                // history/audit fallback path below provides only what can be
                // verified without silently replacing account facts.
                accountDataFile = file;
                // Writes are blocked before any recovery is attempted, so nothing later in this
                // method can overwrite the damaged file. Recovered data, or an empty state, is
                // shown read-only.
                stateWriteBlocked = true;
                blockedStatePath = file;
                state = TryRecoverAccountState(file, out var recovered) ? recovered : new MonitorState();
                // The modal notice runs before the backup offer, so the user learns of the damage
                // before being asked to consent to a restore.
                ThemedDialog.Inform(this,
                    L("DATABASE WRITE BLOCKED", "DATENBANK GESPERRT", "ZAPIS BAZY ZABLOKOWANY"),
                    L("The account database is damaged and could not be restored safely. New data cannot be saved. Preserve your AppData files.", "Die Kontodatenbank ist beschädigt. Neue Daten können nicht gespeichert werden. AppData-Dateien aufbewahren.", "Baza konta jest uszkodzona i nie udało się jej odzyskać. Nowe dane nie mogą zostać zapisane. Zachowaj pliki AppData."),
                    L("OK", "OK", "ROZUMIEM"));
                if (OfferVerifiedBackupRecovery(file))
                    App.Log("ACCOUNT HUB: verified account backup restored after explicit consent");
                App.Log($"CRITICAL: account database recovery; writeBlocked={stateWriteBlocked} key={key}");
            }
            App.Log("ACCOUNT HUB: account-specific saved data loaded for key " + key);
        }
        else if (accountDataFile == null && string.Equals(state.CreatorName, value, StringComparison.OrdinalIgnoreCase))
        {
            // Migrate the legacy root database to the first successfully activated account only.
            App.Log("ACCOUNT HUB: matching legacy account migrated for key " + key);
        }
        else
        {
            // A brand-new creator must not inherit the previous account's ledger,
            // costs, presentation state or backup context.
            state = new MonitorState { Theme = state.Theme, Language = state.Language, NightMode = state.NightMode };
            // The counters are zeroed and the stale flags set so that the previous creator's
            // figures are not shown for the new account. The fresh state keeps only theme,
            // language and night mode.
            followers = likes = boosts = prints = downloads = 0;
            points = 0;
            cashStale = balanceStale = true;
            App.Log("ACCOUNT HUB: new, isolated account initialized for key " + key);
        }

        // From here on, all three load paths share the same reset. Session readiness, splash
        // progress and sync timestamps start over, so HasFreshMakerWorldData stays false until
        // this account's own fetches complete.
        ResetAccountRewardPresentation();
        liveReadinessEstablished = false;
        profileMetricsComplete = false;
        splashGotCash = splashGotTransactions = splashGotProfile = false;
        lastMainSync = lastTransactionSync = lastCashSync = DateTime.MinValue;
        catchUpPresentationBaselineEstablished = false;
        ResetGoalEditorForAccount();
        ResetCreatorIdentity();
        accountDataFile = file;
        // The committed snapshot cache is kept only when it belongs to the same path, so one
        // account's committed JSON is never compared against another account.
        if (!string.Equals(committedAccountPath, file, StringComparison.OrdinalIgnoreCase))
        {
            committedAccountPath = committedAuditJson = committedStateJson = null;
        }
        // Reaching this point means the identity was accepted, so any quarantined conflict from an
        // earlier attempt is dropped.
        pendingIdentityHash = pendingIdentityDestination = pendingIdentityCreator = null;
        if (stablePayload != null) SaveStableAccountIdentity(stablePayload, file);
        // A write block set for this file, whether above or earlier, survives. Only a block that
        // belonged to a different account is lifted.
        if (!string.Equals(blockedStatePath, file, StringComparison.OrdinalIgnoreCase)) stateWriteBlocked = false;
        lastBackupDay = "";
        lastAuxiliaryCommitUtc = DateTime.MinValue;
        auxiliaryStateDirty = false;
        // The backup is not forced, so whether one is taken depends on BackupStateIfNeeded's own
        // rules for the newly selected file.
        BackupStateIfNeeded(force: false);
        LoadDailyAnalyticsCache();
        // Windows and notifications tied to the previous account are closed or cleared, so none of
        // them show the old account's data.
        historyWindow?.Close();
        pendingNotifications.Clear();
        activeNotification?.Close();
        RefreshTrayHistoryState();
        PrepareGoalPreference();
        ForceGoalEditorFromAccount();
        // The active-account file stores only the directory name, which is the 16-hex key or the
        // stable owner's directory name, never the creator name.
        File.WriteAllText(ActiveAccountFile, System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(file)!));
        // A negative stored balance is shown as zero.
        points = Math.Max(0m, state.LastObservedBalance);
        PointsText.Text = BalanceText;
        creatorName = value;
        state.CreatorName = value;
        RestoreCachedCreatorAvatar();
        // Any pending full scan belonged to the previous account and is discarded, so its rows
        // cannot be merged into this one.
        pendingFullScan = null;
        pendingFullScanExpenses = null;
        // A newly selected account starts with neutral session facts.
        historyAuditPhase = "waiting";
        historyAuditUnique = historyAuditPage = 0;
        lastScanAudit = ReadScanAudit();
        // Same acceptance rule as the refresh path: the audit must validate and either name this
        // creator or come with a stable identity. Otherwise ImportComplete is forced false and a
        // full scan is required.
        if (lastScanAudit == null || !ValidateAudit(lastScanAudit) ||
            (!string.Equals(lastScanAudit.Account, value, StringComparison.OrdinalIgnoreCase) && stablePayload == null))
        {
            App.Log("ACCOUNT HUB: no verified account-specific scan checksum; full scan required.");
            state.ImportComplete = false;
        }
        else
        {
            if (stablePayload != null) RefreshAuditDisplayName(value);
            historyAuditPhase = "complete";
            historyAuditPage = lastScanAudit.Pages;
            historyAuditUnique = lastScanAudit.TransactionCount;
            state.ImportTotalPages = state.ImportPage = lastScanAudit.Pages;
            state.ImportComplete = true;
        }
        livePaginationHint = state.LastObservedOnlinePages;
        livePaginationObservedUtc = state.LastObservedOnlinePagesUtc;
        LoadCachedProfileMetrics();
        // Daily figures are rebuilt from the loaded transactions rather than trusted from a cache,
        // before the screens are refreshed.
        RebuildDailyFromTransactions();
        UpdateCreatorName();
        UpdateConnectionStatus();
        UpdateNightMode();
        RefreshTopModels();
        RefreshDailyScreen();
        RefreshAnalytics();
        RefreshCashPanel();
        UpdateGoal();
        // Even after a successful save, a write block or pending identity conflict makes the
        // selection report false.
        return SaveState() && !stateWriteBlocked && !IdentityConflictPending;
    }

    /// <summary>
    /// Loads the last saved profile counters into the fields and the text blocks, formatted with
    /// the display culture's grouping.
    /// </summary>
    private void LoadCachedProfileMetrics()
    {
        // A sync time of MinValue means no profile was ever read for this account, so the counters
        // are zeroed and a dash is shown instead of zero.
        if (state.LastProfileMetricsSync == DateTime.MinValue)
        {
            downloads = prints = boosts = likes = followers = 0;
            LikesText.Text = FollowersText.Text = DownloadsText.Text = PrintsText.Text = BoostsText.Text = "—";
            return;
        }
        // Cached counts that are not all multiples of 100 cannot be rounded
        // approximations, so they are marked as exact.
        if (!state.CachedProfileExact &&
            (state.CachedDownloads % 100 != 0 || state.CachedPrints % 100 != 0 ||
             state.CachedLikes % 100 != 0 || state.CachedFollowers % 100 != 0))
        {
            state.CachedProfileExact = true;
        }
        downloads = state.CachedDownloads;
        prints = state.CachedPrints;
        boosts = state.CachedBoosts;
        likes = state.CachedLikes;
        followers = state.CachedFollowers;
        DownloadsText.Text = downloads.ToString("N0", DateCulture());
        PrintsText.Text = prints.ToString("N0", DateCulture());
        BoostsText.Text = boosts.ToString("N0", DateCulture());
        LikesText.Text = likes.ToString("N0", DateCulture());
        FollowersText.Text = followers.ToString("N0", DateCulture());
    }

    /// <summary>
    /// Every condition must hold. A verified new-creator history can stand in for live readiness,
    /// profile completeness and a recent main sync, but recent transaction and cash reads are
    /// always required. A pending catch-up blocks the result unless allowRoutineCatchUp is set.
    /// </summary>
    private bool HasFreshMakerWorldData(bool allowRoutineCatchUp = false)
    {
        var utcNow = DateTime.UtcNow;
        return !IdentityConflictPending &&
               (allowRoutineCatchUp || !(hiddenEngine?.IsCatchUpPending ?? false)) &&
               (HasVerifiedNewCreatorHistory() || liveReadinessEstablished ||
                ((hiddenEngine?.HasFreshAnalytics ?? false) && !(hiddenEngine?.IsAnalyticsRefreshing ?? false))) &&
               !historyCommitFailed && !stateWriteBlocked &&
               state.ImportComplete &&
               (HasVerifiedNewCreatorHistory() || profileMetricsComplete) &&
               splashGotTransactions && splashGotCash &&
               (HasVerifiedNewCreatorHistory() || StartupReadinessPolicy.IsRecentSessionRead(lastMainSync, utcNow)) &&
               StartupReadinessPolicy.IsRecentSessionRead(lastTransactionSync, utcNow) &&
               StartupReadinessPolicy.IsRecentSessionRead(lastCashSync, utcNow);
    }

    private bool IsMakerWorldLive()
        => GlobalOperationalState() == OperationalState.Live;

    /// <summary>
    /// Shows the last verified sync, taken from the transaction sync time and the audit, in the
    /// display time zone with the culture's short "g" pattern. MinValue becomes the "not yet
    /// verified" text.
    /// </summary>
    private string LastVerifiedSyncForDisplay()
    {
        var verified = StartupReadinessPolicy.LastVerifiedSyncUtc(lastTransactionSync, lastScanAudit);
        return verified == DateTime.MinValue
            ? L("not yet verified", "noch nicht verifiziert", "brak potwierdzonej synchronizacji")
            : TimeZoneInfo.ConvertTimeFromUtc(verified, ObdazoTimeZones.DisplayZone).ToString("g", DateCulture());
    }

    /// <summary>
    /// Returns early until the status controls exist, so it is safe to call before the window
    /// content is loaded.
    /// </summary>
    private void UpdateConnectionStatus()
    {
        if (CreatorDeskLabel == null || ConnectionDot == null) return;
        var liveState = GlobalOperationalState();
        var connected = liveState == OperationalState.Live;
        // Readiness latches: once Live is seen it stays true until OnCreatorIdentified resets it
        // for a new account.
        if (connected) liveReadinessEstablished = true;
        var disconnected = liveState == OperationalState.Offline;
        var previousFallback = startupUsingSavedSnapshot;
        startupUsingSavedSnapshot = StartupPresentationPolicy.RetainSavedSnapshot(startupUsingSavedSnapshot, liveState);
        ActionDiagnostics.Changed("SYSTEM.OPERATIONAL",
            $"state={liveState}; savedFallback={startupUsingSavedSnapshot}; " +
            $"authenticated={engineAuthenticated}; cash={CashOperationalState()}; " +
            $"transactions={TransactionsOperationalState()}; historyRows={state.Transactions.Count}");
        // Logs only the one transition from using the saved snapshot to no longer using it.
        if (previousFallback && !startupUsingSavedSnapshot)
            App.Log("STARTUP RECOVERY FIX56: delayed verified synchronization completed; saved fallback cleared; SYSTEM LIVE.");
        // The scanning label applies only when there is neither a completed import nor any audit,
        // so a rescan over verified history still shows the normal state.
        var scanning = (!state.ImportComplete && lastScanAudit == null) &&
            historyAuditPhase is "start" or "progress" or "incomplete" or "resume" or "verify_progress" or "retry_wait";
        var historyError = historyCommitFailed || stateWriteBlocked;
        // Order of precedence: a history write error wins over connected, which wins over
        // disconnected, then scanning, then the generic syncing label.
        var connectionText = historyError
            ? L("HISTORY WRITE ERROR", "", "")
            : connected ? L("CONNECTED", "VERBUNDEN", "POŁĄCZONO")
            : disconnected ? L("DISCONNECTED", "GETRENNT", "ROZŁĄCZONO")
            : scanning ? ScanUi("HISTORY SYNC...")
            : OperationalLabel(OperationalState.Syncing, false);
        CreatorDeskLabel.Text = "MAKERWORLD — " + connectionText;
        if (ReconnectActionLabel != null) ReconnectActionLabel.Text = L("SIGN IN", "ANMELDEN", "ZALOGUJ");
        if (ReconnectButton != null) ReconnectButton.Visibility = interactiveSignInNeeded ? Visibility.Visible : Visibility.Collapsed;
        if (OfflineLastSyncLabel != null)
        {
            // The offline line appears only when there is verified history to describe. Without a
            // completed import it stays hidden even while offline.
            OfflineLastSyncLabel.Visibility = (disconnected || historyError) && state.ImportComplete ? Visibility.Visible : Visibility.Collapsed;
            if ((disconnected || historyError) && state.ImportComplete)
                OfflineLastSyncLabel.Text = (disconnected
                    ? L("OFFLINE · Saved data · Last sync: ", "OFFLINE · Gespeicherte Daten · Letzter Sync: ", "OFFLINE · Zapisane dane · Ostatnia synchronizacja: ")
                    : L("HISTORY WRITE ERROR", "", "") + " · ") + LastVerifiedSyncForDisplay();
        }
        if (SystemStatusBadge != null)
        {
            PaintOperationalBadge(SystemStatusBadge, SystemLiveLabel, SystemStatusDot, liveState, system: true);
        }
        var visualKey = (int)liveState;
        // Brushes are reassigned only when the operational state changes, tracked through the
        // cached integer of the state.
        if (lastConnectionVisualKey != visualKey)
        {
            ConnectionDot.Fill = statusPaint[liveState].Dot;
            CreatorDeskLabel.Foreground = statusPaint[liveState].Label;
            lastConnectionVisualKey = visualKey;
        }
        UpdateSourceStatusBadges();
        UpdateAccountDataNotice();
    }
    /// <summary>
    /// Toggles the popup and marks the click handled so it does not reach parent handlers.
    /// </summary>
    private void LanguageButton_Click(object sender, RoutedEventArgs e)
    {
        LanguagePopup.IsOpen = !LanguagePopup.IsOpen;
        e.Handled = true;
    }

    private void LanguageOption_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button) return;
        // The button's Tag is normalized before use. The choice is stored in the account state and
        // persisted by SaveState.
        language = ObdazoLocale.Normalize(button.Tag?.ToString());
        state.Language = language;
        LanguagePopup.IsOpen = false;
        ApplyLanguage();
        SaveState();
        e.Handled = true;
    }

    /// <summary>
    /// Moves the scan panel into a borderless, transparent window owned by the main window that
    /// never takes focus. The panel is detached first because a WPF element can have only one
    /// parent.
    /// </summary>
    private void InitializeHistoryScanDock()
    {
        if (InitialScanPanel.Parent is System.Windows.Controls.Panel oldParent)
        {
            oldParent.Children.Remove(InitialScanPanel);
        }
        InitialScanPanel.Margin = new Thickness(0);
        InitialScanPanel.Width = double.NaN;
        InitialScanPanel.MaxWidth = double.PositiveInfinity;
        InitialScanPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        InitialScanPanel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
        scanDockWindow = new Window
        {
            Owner = this,
            Title = "LandeRen — " + ScanUi("HISTORY SYNC..."),
            Icon = Icon,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            ShowInTaskbar = false,
            ShowActivated = false,
            Width = 740,
            Height = 134,
            Content = InitialScanPanel
        };
        // Sharing the main window's resources lets the panel's styles and brushes resolve in the
        // new window.
        scanDockWindow.Resources = Resources;
        // Nulling the field on close makes the later reposition and visibility calls return
        // quietly instead of touching a closed window.
        scanDockWindow.Closed += (_, _) => scanDockWindow = null;
    }

    private void RepositionHistoryScanDock()
    {
        if (scanDockWindow == null || !IsLoaded || WindowState == WindowState.Minimized) return;
        var work = SystemParameters.WorkArea;
        // The width follows the main window but is at least 500 and at most the work area minus
        // 16. For example, a 400-wide window gives 500.
        var width = Math.Min(Math.Max(500, ActualWidth), Math.Max(500, work.Width - 16));
        var left = Math.Max(work.Left + 8,
            Math.Min(Left + (ActualWidth - width) / 2, work.Right - width - 8));
        var belowTop = Top + ActualHeight + 7;
        var aboveTop = Top - scanDockWindow.Height - 7;
        // The dock goes below the window if it fits, otherwise above, otherwise it overlaps the
        // window's bottom edge, always kept 8 inside the work area. For example, with a work area
        // from 0 to 1040, Top 100 and height 800, below ends at 1041, which is over 1032, and
        // above starts at -41, so the top becomes min(748, 898), which is 748.
        var top = belowTop + scanDockWindow.Height <= work.Bottom - 8
            ? belowTop
            : aboveTop >= work.Top + 8
                ? aboveTop
                : Math.Max(work.Top + 8,
                    Math.Min(Top + ActualHeight - scanDockWindow.Height - 18,
                        work.Bottom - scanDockWindow.Height - 8));
        scanDockWindow.Width = width;
        scanDockWindow.Left = left;
        scanDockWindow.Top = top;
    }

    private void RefreshHistoryScanDockVisibility()
    {
        if (scanDockWindow == null) return;
        // The dock shows only while the main window is visible and not minimized, the panel is
        // visible, and no shutdown has been requested.
        var show = IsVisible && WindowState != WindowState.Minimized &&
                   InitialScanPanel.Visibility == Visibility.Visible && !shutdownRequested;
        if (show)
        {
            // The dock is repositioned before it is shown, so it never appears at a stale
            // position.
            RepositionHistoryScanDock();
            if (!scanDockWindow.IsVisible) scanDockWindow.Show();
        }
        else if (scanDockWindow.IsVisible)
        {
            scanDockWindow.Hide();
        }
    }

    private void ApplyInitialImportPlaceholders()
    {
        // Masks only while nothing is verified. Once an import completes or any audit exists, the
        // real figures stay on screen.
        if (state.ImportComplete || lastScanAudit != null) return;
        HeroGainText.Text = HeroTodayText.Text = LastDayText.Text = SnapshotText.Text =
            Analytics7Text.Text = Analytics30Text.Text = AnalyticsBestText.Text = BestDayDateText.Text =
            TodayBoostCountText.Text = TodayBoostPointsText.Text = TodayRewardCountText.Text = TodayRewardPointsText.Text = "—";
        // This flag tells UpdateFirstScanUi to refresh the real figures once scanning stops.
        unverifiedStatsMaskApplied = true;
    }

    private void UpdateFirstScanUi()
    {
        // This method may be called from background threads and reposts itself to the UI thread
        // before touching any controls.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(UpdateFirstScanUi);
            return;
        }
        if (InitialScanPanel == null) return;
        var unverified = !state.ImportComplete && lastScanAudit == null;
        // A scan-like phase shows the panel only for unverified history, a pending full scan, or a
        // resume or verify pass over a completed import.
        var scanning = historyAuditPhase is "start" or "progress" or "incomplete" or "resume" or "verify_progress" or "retry_wait" &&
            (unverified || pendingFullScan != null ||
             (state.ImportComplete && historyAuditPhase is "resume" or "verify_progress"));
        var shownScan = scanning;
        // On the step from scanning to a verified finish, a "verified" banner is shown for three
        // seconds. A later call after that moment collapses it.
        if (scanDockPreviouslyVisible && !shownScan && state.ImportComplete &&
            historyAuditPhase == "complete")
        {
            scanDockCompletionUntilUtc = DateTime.UtcNow.AddSeconds(3);
            InitialScanHeading.Text = L("HISTORY VERIFIED", "VERLAUF VERIFIZIERT", "HISTORIA ZWERYFIKOWANA");
            InitialScanDetail.Text = F("{0} pages • {1} transactions", state.ImportTotalPages, state.Transactions.Count);
            InitialScanPercent.Text = "100%";
            InitialScanStatus.Text = "";
            InitialScanWarning.Text = "";
            InitialScanWarning.Visibility = Visibility.Collapsed;
            InitialScanFill.Width = (InitialScanFill.Parent as FrameworkElement)?.ActualWidth ?? 0;
            InitialScanExitButton.Visibility = Visibility.Collapsed;
        }
        else if (shownScan)
        {
            InitialScanExitButton.Visibility = Visibility.Visible;
        }
        else if (historyAuditPhase == "manual_paused")
        {
            scanDockCompletionUntilUtc = DateTime.MinValue;
        }
        scanDockPreviouslyVisible = shownScan;
        var render = shownScan || DateTime.UtcNow < scanDockCompletionUntilUtc;
        InitialScanPanel.Visibility = render ? Visibility.Visible : Visibility.Collapsed;
        RefreshHistoryScanDockVisibility();
        if (NightDimOverlay != null) NightDimOverlay.Opacity = 0.58;
        if (!shownScan)
        {
            // When scanning stops, figures that were masked by placeholders are recomputed from
            // the real data once.
            if (unverifiedStatsMaskApplied)
            {
                unverifiedStatsMaskApplied = false;
                RefreshDailyScreen();
                RefreshTodayBoosts();
                RefreshAnalytics();
            }
            return;
        }
        var verifyingCheckpoint = scanVerifyingCheckpoint && historyAuditPhase is "resume" or "verify_progress";
        var page = Math.Max(0, historyAuditPage);
        var totalPages = Math.Max(0, historyAuditTotalPages);
        var verifiedPages = Math.Clamp(scanCheckpointVerifiedPages, 0,
            Math.Max(0, scanCheckpointVerifyTarget));
        // Progress is capped at 99 so that 100% appears only in the completion banner. For
        // example, page 45 of 60 gives 75, and page 60 of 60 gives 99. A zero target or total
        // gives 0.
        var percent = verifyingCheckpoint
            ? scanCheckpointVerifyTarget > 0
                ? Math.Clamp((int)Math.Floor(100.0 * verifiedPages / scanCheckpointVerifyTarget), 0, 99)
                : 0
            : totalPages > 0
                ? Math.Clamp((int)Math.Floor(100.0 * Math.Min(page, totalPages) / totalPages), 0, 99)
                : 0;
        var total = (InitialScanFill.Parent as FrameworkElement)?.ActualWidth ?? 0;
        // The fill is left alone until its parent has a measured width.
        if (total > 0) InitialScanFill.Width = total * percent / 100.0;
        var headingKey = verifyingCheckpoint ? "VERIFYING SAVED HISTORY"
            : historyAuditPhase == "retry_wait" ? "RETRYING CONNECTION"
            : historyAuditPhase == "incomplete" ? "RETRYING CONNECTION"
            : historyAuditPhase == "resume" ? "RESUMING HISTORY"
            : historyAuditPhase == "start" ? "PREPARING HISTORY"
            : "SCANNING HISTORY";
        InitialScanHeading.Text = ScanUi(headingKey);
        InitialScanExitLabel.Text = ScanUi("CLOSE SAFELY");
        InitialScanStatus.Text = verifyingCheckpoint ? ScanUi("CHECKING SAVED PAGES")
            : historyAuditPhase == "retry_wait"
                ? string.Format(DateCulture(), SignInLocale.Text(language, "RETRY_AT"), scanRetryAfterUtc > DateTime.MinValue
                    ? TimeZoneInfo.ConvertTimeFromUtc(scanRetryAfterUtc, ObdazoTimeZones.DisplayZone).ToString("HH:mm", DateCulture())
                    : "—")
            : historyAuditPhase == "incomplete" ? ScanUi("AUTOMATIC RETRY SCHEDULED")
            : historyAuditPhase == "resume" ? ScanUi("RESUMING SAVED SCAN")
            : historyAuditPhase == "start" ? ScanUi("PREPARING SCAN")
            : ScanUi("SAFE TO CLOSE AND RESUME");
        // During a retry wait with staged rows, the staged count is shown instead of the unique
        // count, so the detail line reflects what is already held.
        InitialScanDetail.Text = verifyingCheckpoint
            ? string.Format(DateCulture(), ScanUi("VERIFYING DETAIL"), verifiedPages, scanCheckpointVerifyTarget, scanCheckpointStagedTransactions)
            : totalPages > 0
                ? string.Format(DateCulture(), ScanUi("SCANNING DETAIL"),
                    page,
                    totalPages,
                    (historyAuditPhase == "retry_wait" && scanCheckpointStagedTransactions > 0)
                        ? scanCheckpointStagedTransactions : historyAuditUnique)
                : ScanUi("LOADING PAGE COUNT");
        InitialScanPercent.Text = (percent / 100.0).ToString("P0", DateCulture());
        InitialScanWarning.Visibility = Visibility.Visible;
        // The warning text changes with whether any verified history exists yet.
        InitialScanWarning.Text = unverified
            ? ScanUi("UNVERIFIED HISTORY WARNING")
            : L("Previously verified history remains safe during rescan.", "Die zuvor geprüfte Historie bleibt beim neuen Scan erhalten.", "Poprzednio zweryfikowana historia pozostaje bezpieczna podczas skanu.");
        // Important: do not replace scanning completion-state values with
        // estimates. Only mask display channels that are still unverified.
        if (unverified)
        {
            ApplyInitialImportPlaceholders();
        }
        // The splash is updated only until it has finished.
        if (!splashFinished) UpdateSplash();
    }

    /// <summary>
    /// Marks clicks on the scan panel handled so they do not bubble to handlers above it.
    /// </summary>
    private void InitialScanPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) => e.Handled = true;
}
