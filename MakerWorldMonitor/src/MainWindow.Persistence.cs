/*
 * Loads, verifies, saves and rolls back the per-account monitor state, and derives the goal card,
 * reward averages and milestone notices from it. LoadState resolves the account's data file from
 * the active-account pointer and reads it through VerifiedHistoryStore or a legacy JSON path,
 * setting stateWriteBlocked when verification fails or only an older generation is readable.
 * SaveState commits under stateLock; on success RememberDurableSnapshot keeps serialized copies in
 * memory, and on failure RollBackFailedSave puts those copies back so RAM matches the last
 * committed generation. OfferVerifiedBackupRecovery clears a block only after the user approves a
 * verified backup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MakerWorldMonitor;

public partial class MainWindow : Window
{
    /// <summary>
    /// Refreshes the goal panel from the verified balance and ActiveGoal, keeps the target editor
    /// in step with the goal unless the user is editing it, and always finishes by refreshing the
    /// gift card wallet.
    /// </summary>
    private void UpdateGoal()
    {
        // Returns early while GoalCurrentText is still null, so a call before the controls exist
        // does nothing.
        if (GoalCurrentText == null) return;

        // An unverified balance counts as zero and a negative one is clamped to zero, so progress
        // can never go below 0%.
        decimal current = HasVerifiedBalance ? Math.Max(0m, points) : 0m;
        GoalCurrentText.Text = BalanceText;
        // The property pattern treats a null, zero or negative goal alike as no target.
        bool hasTarget = ActiveGoal is > 0;
        GoalTitleLabel.Text = L("POINT GOAL", "PUNKTZIEL", "CEL PUNKTOWY");
        GoalCurrentPanel.Visibility = Visibility.Visible;
        GoalProgressPanel.Visibility = hasTarget ? Visibility.Visible : Visibility.Collapsed;
        GoalClearButton.IsEnabled = hasTarget;
        NoGoalHintText.Visibility = hasTarget ? Visibility.Collapsed : Visibility.Visible;
        TargetLabel.Text = hasTarget ? L("TARGET", "ZIEL", "CEL") : L("TARGET NOT SET", "KEIN ZIEL", "BRAK CELU");
        PointsTargetLabel.Text = L("POINTS TARGET", "PUNKTEZIEL", "CEL PUNKTOWY");
        PointsTargetLabel.Visibility = hasTarget ? Visibility.Visible : Visibility.Collapsed;
        GoalTargetText.Visibility = hasTarget ? Visibility.Visible : Visibility.Collapsed;
        RemainingLabel.Visibility = hasTarget ? Visibility.Visible : Visibility.Collapsed;
        GoalRemainingText.Visibility = hasTarget ? Visibility.Visible : Visibility.Collapsed;
        NoGoalHintText.Text = GoalLocale.Text(
            language,
            4);
        // The editor is overwritten only when there are no pending edits and it does not have
        // keyboard focus, so typing is never replaced mid-edit.
        if (!goalEditorDirty && !GoalTargetEditor.IsKeyboardFocusWithin)
        {
            // Invariant culture gives plain digits with no separators, e.g. a goal of 25000
            // becomes "25000"; a null goal gives an empty editor.
            string editorText = ActiveGoal?.ToString(
                CultureInfo.InvariantCulture) ?? "";
            if (GoalTargetEditor.Text != editorText)
            {
                // syncingGoalEditor marks this assignment as a programmatic sync; the finally
                // resets it even if setting Text throws.
                syncingGoalEditor = true;
                try { GoalTargetEditor.Text = editorText; }
                finally { syncingGoalEditor = false; }
            }
        }
        // Without a target or a verified balance, the numbers and bar are blanked and the font is
        // reset to its largest size.
        if (!hasTarget || !HasVerifiedBalance)
        {
            GoalTargetText.Text = "";
            GoalTargetText.FontSize = 67;
            GoalRemainingText.Text = "";
            GoalPercentText.Text = "";
            GoalEtaText.Text = "";
            GoalProgressBar.Width = 0;
            UpdateGiftCardWallet();
            return;
        }
        // The null-forgiving access is safe because hasTarget already proved ActiveGoal holds a
        // value above zero, which also keeps the division below from dividing by zero.
        int target = ActiveGoal!.Value;
        // Example: target 10000 and current 2500 give remaining 7500 and ratio 0.25; current 12000
        // gives remaining 0 and a ratio clamped to 1.
        decimal remaining = Math.Max(0m, target - current);
        double ratio = Math.Clamp((double)current / target, 0, 1);

        GoalTargetText.Text = target.ToString("N0", DateCulture());
        // Font size steps down for long numbers: 100,000,000 or more uses 37, 1,000,000 or more
        // uses 48, anything smaller 67; e.g. 2,500,000 uses 48.
        GoalTargetText.FontSize = target >= 100000000 ? 37 : target >= 1000000 ? 48 : 67;
        GoalRemainingText.Text = FormatSummaryPoints(remaining);
        // The percentage is hidden once the goal is reached.
        GoalPercentText.Visibility = remaining == 0 ? Visibility.Collapsed : Visibility.Visible;
        GoalPercentText.Text = ratio.ToString("P1", DateCulture());

        // Bar width is track width times ratio; a 400 px track at ratio 0.25 gives 100 px. A null
        // track or a zero ActualWidth before layout gives 0.
        double width = Math.Max(0, GoalProgressTrack?.ActualWidth ?? 0) * ratio;
        GoalProgressBar.Width = width;
        GoalPercentText.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        GoalPercentText.Margin = new Thickness(0);
        UpdateGiftCardWallet();
    }

    /// <summary>
    /// Reads a state file and reports whether it is usable. A file named data-v08.json that has a
    /// manifest is judged only by the store's Read, where Loaded and RecoveredPrevious both count
    /// as success; any other file is parsed as raw JSON. Every exception is logged and turned into
    /// false.
    /// </summary>
    private bool TryReadState(string path, out MonitorState loaded)
    {
        // Assigned first so the out parameter is set before any early return or exception.
        loaded = new MonitorState();
        try
        {
            if (string.Equals(
                    Path.GetFileName(path),
                    "data-v08.json",
                    StringComparison.OrdinalIgnoreCase))
            {
                var generational = new VerifiedHistoryStore(path);
                if (generational.HasManifest)
                {
                    var generationalResult = generational.Read(AuditHash, out loaded, out _);
                    return generationalResult is
                        VerifiedHistoryStore.ReadResult.Loaded or
                        VerifiedHistoryStore.ReadResult.RecoveredPrevious;
                }
            }

            // The structure is checked before deserializing, so a root that is not an object, or a
            // Transactions value that is missing, null or an array, is rejected; {"Transactions":
            // []} returns false.
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            if (doc.RootElement.ValueKind != JsonValueKind.Object ||
                !doc.RootElement.TryGetProperty("Transactions", out var txs) ||
                txs.ValueKind != JsonValueKind.Object)
                return false;
            var parsed = JsonSerializer.Deserialize<MonitorState>(doc.RootElement);
            if (parsed?.Transactions == null) return false;
            loaded = parsed;
            return true;
        }
        catch (Exception ex)
        {
            App.Log("STATE VALIDATION FAILED: " + path + " " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Looks in the Backups folder beside the damaged file for data-v08_*.json copies, newest write
    /// time first, and returns the first one the store verifies against AuditHash. False when the
    /// folder is missing or no candidate verifies.
    /// </summary>
    private bool TryRecoverAccountState(string damagedFile, out MonitorState recovered)
    {
        recovered = new MonitorState();
        string backups = Path.Combine(
            Path.GetDirectoryName(damagedFile)!,
            "Backups");
        if (!Directory.Exists(backups)) return false;
        var store = new VerifiedHistoryStore(damagedFile);
        foreach (string candidate in Directory.EnumerateFiles(
                     backups,
                     "data-v08_*.json")
                 .OrderByDescending(File.GetLastWriteTimeUtc))
        {
            if (store.TryReadVerifiedBackup(
                    candidate,
                    AuditHash,
                    out MonitorState s,
                    out _))
            {
                recovered = s;
                App.Log("BACKUP VERIFIED: generation receipt, account, paired SHA-256 and full audit: " + Path.GetFileName(candidate));
                return true;
            }
        }
        App.Log("BACKUP AUTO-RESTORE REFUSED: no same-account generation-signed backup; old JSON-only copies preserved.");
        return false;
    }

    /// <summary>
    /// Offers the user the newest verified backup for the current account's damaged file and, if
    /// approved, restores it and re-reads the store. At most one backup is offered per call, since
    /// every path after a verified candidate returns.
    /// </summary>
    private bool OfferVerifiedBackupRecovery(string damagedFile)
    {
        // Acts only when damagedFile is the current account's file and writes are already blocked;
        // otherwise returns false without prompting.
        if (string.IsNullOrWhiteSpace(damagedFile) ||
            !string.Equals(
                accountDataFile,
                damagedFile,
                StringComparison.OrdinalIgnoreCase) ||
            !stateWriteBlocked)
            return false;

        string backupDir = Path.Combine(
            Path.GetDirectoryName(damagedFile)!,
            "Backups");
        if (!Directory.Exists(backupDir)) return false;

        var store = new VerifiedHistoryStore(damagedFile)
        {
            MaintenanceLog = App.Log
        };
        // Candidates that fail verification are skipped silently; the first verified one is
        // offered.
        foreach (string candidate in Directory.EnumerateFiles(
                         backupDir,
                         "data-v08_*.json")
                     .OrderByDescending(File.GetLastWriteTimeUtc))
        {
            if (!store.TryReadVerifiedBackup(
                    candidate,
                    AuditHash,
                    out var verified,
                    out ScanAudit verifiedAudit))
                continue;

            // The prompt adds the backup's file name, transaction count, account and full path to
            // the localized warning so the user can judge what would be restored.
            string choice = L(
                "A damaged history store was detected. A checksum-verified backup is available. Restore only this verified backup? The damaged manifest and data will be archived, not deleted.\n\n",
                "Ein beschädigter History-Speicher wurde erkannt. Ein SHA-256-geprüftes Backup ist verfügbar. Diese Sicherung wiederherstellen? Die beschädigten Dateien werden archiviert.\n\n",
                "Wykryto uszkodzony magazyn historii. Znaleziono kopię zweryfikowaną SHA-256. Przywrócić WYŁĄCZNIE tę kopię? Uwaga: backup może nie zawierać ostatnich nagród. Uszkodzone pliki pozostaną w archiwum.\n\n")
                + "\n\n" + Path.GetFileName(candidate)
                + "\n" + verified.Transactions.Count.ToString("N0", DateCulture())
                + " " + L("TRANSACTIONS", "TRANSAKTIONEN", "TRANSAKCJE")
                + "\n" + verifiedAudit.Account
                + "\n" + candidate;
            // No is the default button, and any answer other than Yes leaves the history
            // read-only.
            if (MessageBox.Show(
                    this,
                    choice,
                    "LandeRen — " +
                    L("VERIFIED BACKUP RECOVERY", "", ""),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                App.Log("PRE-STABLE BACKUP RESTORE DECLINED: history remains read-only");
                return false;
            }

            // Success needs both the restore and an immediate re-read returning Loaded;
            // RecoveredPrevious does not count. State is taken from that re-read, so memory
            // matches what is now on disk.
            if (store.RestoreVerifiedBackupWithConsent(
                    candidate,
                    AuditHash,
                    true,
                    out string reason) &&
                store.Read(AuditHash, out MonitorState committed,
                    out ScanAudit auditRead) ==
                VerifiedHistoryStore.ReadResult.Loaded)
            {
                state = committed;
                lastScanAudit = auditRead;
                // The block is cleared and a fresh snapshot taken, so later failed saves roll back
                // to the restored history rather than the damaged one.
                stateWriteBlocked = false;
                blockedStatePath = "";
                RememberDurableSnapshot();
                stateRecoveryNotice = "";
                App.Log("PRE-STABLE BACKUP RESTORE COMPLETE: " +
                        state.Transactions.Count +
                        " verified rows; user-approved");
                return true;
            }
            // When the restore succeeds but the re-read does not, the logged reason is whatever
            // the restore call set.
            App.Log("PRE-STABLE BACKUP RESTORE FAILED: " + reason);
            MessageBox.Show(
                this,
                L(
                    "Recovery failed. Existing history was preserved. Do not remove AppData.",
                    "Wiederherstellung fehlgeschlagen. Bestehende Daten sind erhalten geblieben.",
                    "Odzyskiwanie nie powiodło się. Zachowano dotychczasowe dane. Nie usuwaj AppData."),
                "LANDEREN",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        App.Log(
            "PRE-STABLE BACKUP RECOVERY: no verified same-account backup available, writes remain blocked");
        return false;
    }

    /// <summary>
    /// Resolves the account data file, loads state through the verified store or the legacy reader,
    /// and decides whether writes are blocked, then derives the day, balance, daily totals and
    /// pagination hints from the loaded state. Any exception blocks writes for DataFile.
    /// </summary>
    private void LoadState()
    {
        try
        {
            Directory.CreateDirectory(dataDir);
            if (File.Exists(ActiveAccountFile))
            {
                // The pointer file must hold exactly 16 hex characters naming the account folder;
                // anything else is ignored and accountDataFile stays as it was.
                string ledgerGeneration = File.ReadAllText(ActiveAccountFile).Trim();
                if (ledgerGeneration.Length == 16 &&
                    ledgerGeneration.All(Uri.IsHexDigit))
                {
                    string candidate = Path.Combine(
                        dataDir,
                        "Accounts",
                        ledgerGeneration,
                        "data-v08.json");
                    // A manifest alone is enough to adopt the candidate, so a store whose data
                    // file is missing still goes through verified reading.
                    if (File.Exists(candidate) ||
                        new VerifiedHistoryStore(candidate).HasManifest)
                        accountDataFile = candidate;
                }
            }

            if (accountDataFile != null &&
                new VerifiedHistoryStore(DataFile).HasManifest)
            {
                var store = new VerifiedHistoryStore(DataFile);
                var result = store.Read(AuditHash, out MonitorState loaded,
                    out ScanAudit loadedAudit);
                // On Blocked the state is not replaced and no snapshot is taken, so every save is
                // refused until recovery.
                if (result == VerifiedHistoryStore.ReadResult.Blocked)
                {
                    stateWriteBlocked = true;
                    blockedStatePath = DataFile;
                    App.Log("CRITICAL: history manifest exists but no verified generation is readable; legacy mirrors NOT trusted.");
                    stateRecoveryNotice = L(
                        "History storage is damaged. Writes are blocked until you approve a verified backup. Keep all AppData files.",
                        "Der History-Speicher ist beschädigt. Schreibzugriffe bleiben bis zur genehmigten Wiederherstellung gesperrt. Alle AppData-Dateien aufbewahren.",
                        "Magazyn historii jest uszkodzony. Zapis zablokowany do czasu zatwierdzenia zweryfikowanego backupu. Zachowaj wszystkie pliki AppData.");
                }
                else
                {
                    // Only a clean Loaded read runs historical time recovery, which may replace
                    // loaded and loadedAudit with committed versions before they are adopted.
                    if (result == VerifiedHistoryStore.ReadResult.Loaded)
                        RecoverVerifiedHistoryTime(
                            store,
                            ref loaded,
                            ref loadedAudit);
                    state = loaded;
                    lastScanAudit = loadedAudit;
                    // An older generation is shown but kept read-only; the snapshot below still
                    // records it, so a rollback returns to this generation.
                    if (result == VerifiedHistoryStore.ReadResult.RecoveredPrevious)
                    {
                        stateWriteBlocked = true;
                        blockedStatePath = DataFile;
                        stateRecoveryNotice = L(
                            "Previous history recovered. Writes are blocked until verified manual recovery. Preserve all AppData.",
                            "Vorheriger Verlauf wiederhergestellt. Schreibzugriffe bis zur geprüften Wiederherstellung gesperrt. AppData sichern.",
                            "Odzyskano starszą historię. Zapis zablokowany do zweryfikowanego odzyskania. Zachowaj całe AppData.");
                        App.Log("FIX16 RECOVERY READ ONLY: previous verified history generation selected; writes and retention blocked.");
                    }
                    RememberDurableSnapshot();
                }
            }
            else if (File.Exists(DataFile))
            {
                // Legacy path when no manifest exists. The audit check applies only when there are
                // transactions and the import is complete; an empty or unfinished history loads
                // writable even without an audit.
                if (TryReadState(DataFile, out MonitorState loadedLegacy))
                {
                    state = loadedLegacy;
                    lastScanAudit = ReadScanAudit();
                    if (state.Transactions.Count > 0 && state.ImportComplete &&
                        (lastScanAudit == null ||
                         !ValidateAudit(lastScanAudit)))
                    {
                        stateWriteBlocked = true;
                        blockedStatePath = DataFile;
                        App.Log("LEGACY AUDIT MISMATCH: read-only, files preserved for manual recovery.");
                    }
                    RememberDurableSnapshot();
                }
                else
                {
                    // Writes are blocked before recovery is tried, and the block and notice stay
                    // even when a verified backup replaces the state in memory.
                    stateWriteBlocked = true;
                    blockedStatePath = DataFile;
                    if (accountDataFile != null &&
                        TryRecoverAccountState(
                            DataFile,
                            out MonitorState recovered))
                        state = recovered;
                    stateRecoveryNotice = L(
                        "The local database could not be safely restored. Changes will NOT be saved. Keep the original and backups; do not reset AppData.",
                        "Die lokale Datenbank konnte nicht sicher wiederhergestellt werden. Änderungen werden NICHT gespeichert. Original und Backups behalten.",
                        "Nie udało się bezpiecznie odzyskać bazy. Nowe dane NIE będą zapisywane. Zachowaj oryginał i kopie; nie usuwaj AppData.");
                    App.Log("CRITICAL: corrupt state recovery result; writeBlocked=" + stateWriteBlocked);
                }
            }

            // An account that reached here writable with no snapshot, such as one with no data
            // file yet, gets its current state as the baseline so a first failed save rolls back
            // instead of blocking.
            if (accountDataFile != null && !stateWriteBlocked &&
                committedAccountPath == null)
                RememberDurableSnapshot();

            EnsureCurrentDay();

            // The displayed balance is restored only when a balance was ever recorded.
            if (state.BalanceInitialized)
                points = state.LastObservedBalance;

            RebuildDailyFromTransactions();

            // A stored page count of zero or less yields a hint of 0.
            livePaginationHint = state.LastObservedOnlinePages > 0
                ? state.LastObservedOnlinePages
                : 0;
            livePaginationObservedUtc = state.LastObservedOnlinePagesUtc;
            App.Log($"Loaded state: {state.Transactions.Count} tx, today +{state.TodayEarned}, import {state.ImportPage}/{state.ImportTotalPages}");
        }
        catch (Exception ex)
        {
            App.Log("LOAD STATE ERROR: " + ex);
            // Whatever state was assigned before the failure stays in memory, but it can no longer
            // be saved.
            stateWriteBlocked = true;
            blockedStatePath = DataFile;
        }
    }


    /// <summary>
    /// Only logs; no backup history is merged.
    /// </summary>
    private void RecoverHistoryFromBackups()
    {
        App.Log("BACKUP HISTORY MERGE DISABLED: requires a verified generation pair.");
    }

    /// <summary>
    /// Asks the store to recover historical transaction times, logs a deferral or the outcome
    /// counts, and adopts the committed state and audit only when both come back. For a local pass
    /// whose legacy accounting is still unset it then tries to commit the legacy accounting
    /// projection. Returns true when either step produced something that was adopted.
    /// </summary>
    private bool RecoverVerifiedHistoryTime(
        VerifiedHistoryStore store,
        ref MonitorState loaded,
        ref ScanAudit audit,
        HistoricalTimeRecovery.AuditRows? online = null)
    {
        var result = store.RecoverHistoricalTime(
            AuditHash,
            out MonitorState? committed,
            out ScanAudit? committedAudit,
            out string? deferred,
            online);
        // Counts are logged only when at least one is nonzero, so a pass with nothing to report
        // stays quiet.
        if (deferred != null)
            App.Log("HISTORICAL TIME RECOVERY DEFERRED: " + deferred);
        else if (result.Confirmed + result.Recovered +
                 result.Ambiguous + result.NeedsEvidence > 0)
            App.Log(string.Format(
                CultureInfo.InvariantCulture,
                "HISTORICAL TIME RECOVERY: confirmed={0}, recovered={1}, ambiguous={2}, needsEvidence={3}, applied={4}.",
                result.Confirmed,
                result.Recovered,
                result.Ambiguous,
                result.NeedsEvidence,
                result.Applied));
        bool usable = committed != null && committedAudit != null;
        if (usable)
        {
            loaded = committed!;
            audit = committedAudit!;
        }

        // The accounting projection runs only when time recovery was not deferred, no online rows
        // were given and loaded.LegacyAccounting is null, so it happens at most once per history.
        if (deferred == null && online == null &&
            loaded.LegacyAccounting == null)
        {
            if (store.PreserveLegacyAccounting(
                    dataDir,
                    AuditHash,
                    out MonitorState? accountedLoaded,
                    out ScanAudit? accountedAudit,
                    out string? accountingDeferred) &&
                accountedLoaded != null && accountedAudit != null)
            {
                loaded = accountedLoaded;
                audit = accountedAudit;
                App.Log("LEGACY ACCOUNTING: verified historical projection committed; source UTC evidence retained separately.");
                // Returning here reports success even when the time recovery step itself produced
                // nothing.
                return true;
            }
            if (accountingDeferred != null)
                App.Log("LEGACY ACCOUNTING DEFERRED: " + accountingDeferred);
        }
        return usable;
    }

    /// <summary>
    /// Stores serialized copies of state and audit as the last committed baseline; serializing
    /// means later changes to the live objects do not alter it. The baseline is tied to the current
    /// account path and nothing is stored when no account is resolved.
    /// </summary>
    private void RememberDurableSnapshot()
    {
        if (accountDataFile == null) return;
        committedStateJson = JsonSerializer.Serialize(state);
        committedAuditJson = lastScanAudit == null
            ? null : JsonSerializer.Serialize(lastScanAudit);
        committedAccountPath = accountDataFile;
    }

    /// <summary>
    /// Restores the last committed baseline into memory after a failed or refused save. The
    /// baseline is used only when it belongs to the current account; otherwise writes for DataFile
    /// are blocked instead.
    /// </summary>
    private void RollBackFailedSave()
    {
        if (committedStateJson != null &&
            string.Equals(committedAccountPath, accountDataFile,
                StringComparison.OrdinalIgnoreCase))
        {
            // A snapshot that deserializes to null falls back to an empty state.
            state = JsonSerializer.Deserialize<MonitorState>(committedStateJson)
                    ?? new MonitorState();
            lastScanAudit = committedAuditJson == null
                ? null
                : JsonSerializer.Deserialize<ScanAudit>(committedAuditJson);
            // The points display is refreshed only when the restored state has a recorded balance.
            if (state.BalanceInitialized)
            {
                points = state.LastObservedBalance;
                PointsText.Text = BalanceText;
            }
            App.Log("PERSISTENCE ROLLBACK: restored last acknowledged RAM snapshot; disk generation unchanged.");
            return;
        }

        stateWriteBlocked = true;
        blockedStatePath = DataFile;
        App.Log("PERSISTENCE BLOCKED: no durable RAM baseline for this account.");
    }

    /// <summary>
    /// Throttled save: reports success without writing when no account is resolved, the import is
    /// not complete, or the last successful commit was under 15 minutes ago. A commit 14 minutes
    /// ago skips; one 15 minutes ago saves. Any full SaveState success restarts the window.
    /// </summary>
    private bool SaveAuxiliaryState()
    {
        if (accountDataFile == null || !state.ImportComplete) return true;
        if (lastAuxiliaryCommitUtc != DateTime.MinValue &&
            DateTime.UtcNow - lastAuxiliaryCommitUtc <
                TimeSpan.FromMinutes(15)) return true;
        return SaveState();
    }

    /// <summary>
    /// Commits state and audit through the verified store under stateLock, passing
    /// expectedLedgerGeneration on to the store's Commit. A blocked path, a failed commit and an
    /// exception all set historyCommitFailed, roll memory back to the baseline and refresh the
    /// connection status before returning false.
    /// </summary>
    private bool SaveState(string? expectedLedgerGeneration = null)
    {
        // Without an account nothing is written, rolled back or flagged.
        if (accountDataFile == null)
            return false;
        lock (stateLock)
        {
            // The block applies only when it was recorded for this same DataFile.
            if (stateWriteBlocked && string.Equals(
                    blockedStatePath,
                    DataFile,
                    StringComparison.OrdinalIgnoreCase))
            {
                historyCommitFailed = true;
                App.Log("SAVE BLOCKED: account requires manual recovery: " + DataFile);
                RollBackFailedSave();
                UpdateConnectionStatus();
                return false;
            }
            try
            {
                var store = new VerifiedHistoryStore(DataFile)
                {
                    MaintenanceLog = App.Log
                };
                if (!store.Commit(state, lastScanAudit, AuditHash,
                        out string failure,
                        expectedLedgerGeneration))
                {
                    historyCommitFailed = true;
                    App.Log("HISTORY COMMIT FAILED: " + failure);
                    RollBackFailedSave();
                    UpdateConnectionStatus();
                    return false;
                }

                // The baseline is refreshed only after the commit succeeds; legacy mirrors are
                // refreshed last.
                RememberDurableSnapshot();
                historyCommitFailed = false;
                lastAuxiliaryCommitUtc = DateTime.UtcNow;
                auxiliaryStateDirty = false;
                store.RefreshLegacyMirrors(state, lastScanAudit, App.Log);
                return true;
            }
            catch (Exception ex)
            {
                historyCommitFailed = true;
                App.Log("HISTORY COMMIT ERROR: " + ex);
                RollBackFailedSave();
                UpdateConnectionStatus();
                return false;
            }
        }
    }


    /// <summary>
    /// Recomputes the 7- and 30-day averages, the best day and the goal ETA. Calls from other
    /// threads are forwarded to the UI thread with a synchronous Invoke.
    /// </summary>
    private void RefreshAnalytics()
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(RefreshAnalytics);
            return;
        }

        List<TransactionRecord> transactions;
        // Positive transactions are copied under stateLock so the sums below run without holding
        // the lock.
        lock (stateLock)
            transactions = state.Transactions.Values
                .Where(t => t.Points > 0)
                .ToList();

        DateTime today = RewardToday();

        // Points inside the inclusive window are summed and divided by a fixed 7, rounded to two
        // places; 350 points in the window give 50.00 even if fewer than 7 days had rewards.
        decimal avg7 = Math.Round(transactions.Sum(t =>
            AnalyticsPartition.RewardPointsInclusive(
                t.ExactPoints, t.Points,
                RewardDate(t, today), today, 7)) / 7m, 2);
        decimal avg30 = Math.Round(transactions.Sum(t =>
            AnalyticsPartition.RewardPointsInclusive(
                t.ExactPoints, t.Points,
                RewardDate(t, today), today, 30)) / 30m, 2);

        // Best day considers only transactions with an accounting instant, grouped by reward date
        // and summed by ExactPoints; e.g. two rewards of 40 and 60 on one day make a 100-point
        // day.
        var best = transactions
            .Where(t => TransactionTime.AccountingInstant(t).HasValue)
            .GroupBy(RewardDate)
            .Select(g => new
            {
                Day = g.Key,
                Points = g.Sum(x => x.ExactPoints)
            })
            .OrderByDescending(x => x.Points)
            .FirstOrDefault();
        // A window is marked incomplete when any reward date falls in it as incomplete; this picks
        // the matching tooltip.
        bool avg7Incomplete = transactions.Any(
            t => AnalyticsPartition.IncludesIncomplete(
                RewardDate(t, today), today, 7));
        bool avg30Incomplete = transactions.Any(
            t => AnalyticsPartition.IncludesIncomplete(
                RewardDate(t, today), today, 30));
        if (Analytics7Text != null)
        {
            Analytics7Text.Text = FormatCycleReward(avg7, avg7Incomplete);
            Analytics7Text.ToolTip = avg7Incomplete ? PartialRewardTimeHint() : LegacyAccountingHint();
        }
        if (Analytics30Text != null)
        {
            Analytics30Text.Text = FormatCycleReward(avg30, avg30Incomplete);
            Analytics30Text.ToolTip = avg30Incomplete ? PartialRewardTimeHint() : LegacyAccountingHint();
        }
        // Best day is marked incomplete when any transaction lacked an accounting instant, since
        // those were left out of the grouping above.
        bool bestIncomplete = transactions.Any(
            t => !TransactionTime.AccountingInstant(t).HasValue);
        if (AnalyticsBestText != null)
        {
            AnalyticsBestText.Text = best == null
                ? "—"
                : FormatCycleReward(best.Points, bestIncomplete);
            AnalyticsBestText.ToolTip = bestIncomplete ? PartialRewardTimeHint() : LegacyAccountingHint();
        }
        if (BestDayDateText != null)
        {
            BestDayDateText.Text = best == null
                ? "—"
                : best.Day.ToString("dd MMM yyyy", DateCulture()).ToUpperInvariant();
            BestDayDateText.ToolTip = bestIncomplete ? PartialRewardTimeHint() : LegacyAccountingHint();
        }

        // Earning rate prefers a complete 7-day average above 0.01, then a complete 30-day
        // average, else 0; an incomplete 7-day window with a 30-day average of 12.5 gives 12.5.
        decimal current = HasVerifiedBalance ? Math.Max(0m, points) : 0m;
        decimal remaining = Math.Max(0m, (ActiveGoal ?? 0) - current);
        double earningRate = (double)(!avg7Incomplete && avg7 > 0.01m
            ? avg7
            : !avg30Incomplete ? avg30 : 0m);
        // ETA cases are checked in order: unverified balance, goal reached, no usable rate,
        // calculated estimate, then a localized fallback when the calculator fails.
        if (GoalEtaText != null && ActiveGoal is > 0)
        {
            if (!HasVerifiedBalance)
                GoalEtaText.Text = "—";
            else if (remaining <= 0)
                GoalEtaText.Text = L("GOAL REACHED", "ZIEL ERREICHT", "CEL OSIĄGNIĘTY");
            else if (earningRate <= 0.01)
                GoalEtaText.Text = L("ETA • WAITING FOR DATA", "ETA • WARTE AUF DATEN", "ETA • OCZEKIWANIE NA DANE");
            else if (GoalEtaCalculator.TryCalculate(
                         today,
                         remaining,
                         earningRate,
                         out int days,
                         out DateTime estimatedDate))
            {
                GoalEtaText.Text = F("~{0} days to goal • {1}", days.ToString("N0", DateCulture()), estimatedDate.ToString("d", DateCulture()));
            }
            else
                GoalEtaText.Text = GoalLocale.Text(
                    language,
                    5);
        }
    }
    /// <summary>
    /// Any unrecognized kind, including an empty one, falls back to the generic label.
    /// </summary>
    private static string RewardKindLabel(string kind) => kind switch
    {
        "boost" => "BOOST",
        "print_profile" => "PRINT REWARD",
        "model_reward" => "MODEL REWARD",
        "daily_profile_reward" => "DAILY PROFILE REWARD",
        _ => "MAKERWORLD REWARD"
    };

    /// <summary>
    /// A blank name is replaced by a fixed label; otherwise the name is trimmed.
    /// </summary>
    private string BuildEventDetail(TransactionRecord tx)
    {
        string item = string.IsNullOrWhiteSpace(tx.Name)
            ? "MakerWorld"
            : tx.Name.Trim();
        return RewardKindLabel(tx.Kind) + "  •  " + item;
    }

    private void ShowPointEvent(double gain, string detail, bool sound)
    {
        // Zero and negative gains produce no notice; the dashboard always queues the reward, while
        // the tray notice depends on CanShowAutomaticDesktopNotification.
        if (gain <= 0) return;

        QueueDashboardReward(gain, detail, true, false, 1);
        if (CanShowAutomaticDesktopNotification)
            ShowTrayRewardNotification(gain, detail, false, 1);
    }

    /// <summary>
    /// The first call records the current floor of each counter as the baseline without any notice
    /// and saves. Later calls raise each stored milestone when its floor grows, e.g. downloads
    /// 12,345 over a stored 11000 become 12000; a falling counter never lowers a milestone. All
    /// raised milestones are stored, only the largest is shown, and one save covers them.
    /// </summary>
    private void CheckMilestones()
    {
        if (!state.MilestonesInitialized)
        {
            state.MilestonesInitialized = true;
            state.DownloadMilestone = FloorStep(downloads, 1000);
            state.PrintMilestone = FloorStep(prints, 1000);
            state.BoostMilestone = FloorStep(boosts, 100);
            state.LikeMilestone = FloorStep(likes, 1000);
            state.FollowerMilestone = FloorStep(followers, 100);
            // The balance is floored to a thousand, so 23,456.7 becomes 23000; an unverified
            // balance gives 0.
            state.PointMilestone = HasVerifiedBalance ? points - (points % 1000m) : 0m;
            SaveState();
            return;
        }

        var achieved = new List<(string Name, decimal Value)>();

        int downloadStep = FloorStep(downloads, 1000);
        if (downloadStep > state.DownloadMilestone)
        {
            state.DownloadMilestone = downloadStep;
            achieved.Add(("DOWNLOADS", downloadStep));
        }

        int printStep = FloorStep(prints, 1000);
        if (printStep > state.PrintMilestone)
        {
            state.PrintMilestone = printStep;
            achieved.Add(("PRINTS", printStep));
        }

        int boostStep = FloorStep(boosts, 100);
        if (boostStep > state.BoostMilestone)
        {
            state.BoostMilestone = boostStep;
            achieved.Add(("BOOSTS", boostStep));
        }

        int likeStep = FloorStep(likes, 1000);
        if (likeStep > state.LikeMilestone)
        {
            state.LikeMilestone = likeStep;
            achieved.Add(("LIKES", likeStep));
        }

        int followerStep = FloorStep(followers, 100);
        if (followerStep > state.FollowerMilestone)
        {
            state.FollowerMilestone = followerStep;
            achieved.Add(("FOLLOWERS", followerStep));
        }

        decimal pointStep = HasVerifiedBalance ? points - (points % 1000m) : 0m;
        if (pointStep > state.PointMilestone)
        {
            state.PointMilestone = pointStep;
            achieved.Add(("POINT BALANCE", pointStep));
        }

        if (achieved.Count > 0)
        {
            // With several milestones at once, the one with the largest value is shown, e.g.
            // PRINTS 3000 wins over FOLLOWERS 500.
            var latest = achieved.OrderByDescending(x => x.Value).First();
            ShowMilestone(latest.Name, latest.Value);
            SaveState();
        }
    }

    /// <summary>
    /// Rounds down to a multiple of step, and values of zero or less give 0; 2750 with step 1000
    /// gives 2000.
    /// </summary>
    private static int FloorStep(int value, int step)
    {
        if (value <= 0) return 0;
        return (value / step) * step;
    }
}
