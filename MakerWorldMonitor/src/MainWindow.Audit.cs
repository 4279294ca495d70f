/*
 * Runs the main window's transaction-audit panel and its daily reward-cycle cards. The audit
 * buttons do one of three things: ask the hidden engine to reset its history import for a full
 * rescan, export transactions and expenses taken under stateLock as JSON, or read a JSON file and
 * merge its missing rows for the same account. After a merge the state is saved, then the daily
 * totals, top models and analytics are rebuilt. A status line turns the historyAuditPhase string
 * into localized text. ProcessClock calls EnsureCurrentDay, which moves the day key to the 22:00
 * UTC reward cycle and carries a verified closing snapshot forward as the day-start balance. When
 * the cycle or the local calendar date changes, ProcessClock refreshes the screens, and
 * RefreshDailyScreen fills the day cards from that state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Drawing;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Color = System.Windows.Media.Color;


namespace MakerWorldMonitor;

public partial class MainWindow : System.Windows.Window
{
    /// <summary>
    /// The guards run in a fixed order: an engine must exist, no scan may be running, and the user
    /// must confirm. Only after ResetHistoryImport succeeds does the panel close and the request
    /// get logged, so any earlier exit leaves the scan state untouched.
    /// </summary>
    private void AuditReconcile_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (hiddenEngine == null)
        {
            ThemedDialog.Inform(this, L("SCAN AUDIT", "SCAN-PRÜFUNG", "RAPORT SKANU"),
                L("Connect to MakerWorld first.", "Bitte zuerst MakerWorld verbinden.", "Najpierw połącz się z MakerWorld."),
                L("OK", "OK", "OK"));
            return;
        }

        // Only these four phases count as a running scan. Phases such as retry_wait, manual_paused
        // or incomplete let a new rescan start.
        if (historyAuditPhase is "start" or "progress" or "resume" or "verify_progress")
        {
            ThemedDialog.Inform(this, L("RESCAN ALREADY RUNNING", "RESCAN LÄUFT BEREITS", "RESCAN JUŻ TRWA"),
                L("Wait for the current scan to finish or close safely.", "Bitte aktuellen Scan beenden oder sicher schließen.", "Poczekaj na zakończenie skanu lub zamknij bezpiecznie."),
                L("OK", "OK", "OK"));
            return;
        }

        // The confirmation text changes when the engine reports a pending pagination rebase, so
        // the user is told that the old checkpoint will be archived.
        string detail = hiddenEngine.HasPendingPaginationRebase
            ? L("MakerWorld's first page changed while scanning. Starting a new audit will ARCHIVE the old unverified checkpoint, not delete your verified history.",
                "Die erste Seite von MakerWorld hat sich geändert. Ein neuer Scan ARCHIVIERT den alten ungeprüften Checkpoint; die geprüfte Historie bleibt erhalten.",
                "Pierwsza strona MakerWorld zmieniła się podczas skanowania. Nowy audyt ZARCHIWIZUJE stary niezweryfikowany checkpoint, nie usunie zatwierdzonej historii.")
            : L("This may take several minutes. Saved history will not be deleted.",
                "Dies kann einige Minuten dauern. Gespeicherte Daten bleiben erhalten.",
                "Może to potrwać kilka minut. Zapisana historia nie zostanie usunięta.");
        if (!ThemedDialog.Ask(this,
            L("RECHECK TRANSACTIONS?", "TRANSAKTIONEN NEU PRÜFEN?", "PONOWIĆ SKANOWANIE?"),
            L("Recheck the entire transaction history?",
              "Gesamten Transaktionsverlauf erneut prüfen?",
              "Sprawdzić ponownie całą historię transakcji?"),
            detail,
            L("RESCAN", "NEU SCANNEN", "SKANUJ"),
            L("CANCEL", "ABBRECHEN", "ANULUJ")))
        {
            return;
        }

        // A false result stops here, before the panel closes. The user sees the blocked message
        // and can retry once disk access works.
        if (!hiddenEngine.ResetHistoryImport())
        {
            ThemedDialog.Inform(this,
                L("RESCAN BLOCKED", "RESCAN BLOCKIERT", "RESCAN ZABLOKOWANY"),
                L("Unable to archive the previous checkpoint. Please check disk access; verified history has not been changed.",
                  "Der vorherige Checkpoint konnte nicht archiviert werden. Bitte den Datenträger prüfen. Die Historie bleibt unverändert.",
                  "Nie udało się zarchiwizować poprzedniego checkpointu. Sprawdź dostęp do dysku. Zweryfikowana historia nie została zmieniona."),
                L("OK", "OK", "OK"));
            return;
        }
        CloseAuditWithMotion();
        App.Log("USER REQUESTED FULL TRANSACTION RECONCILIATION; local history preserved.");
        StatusText.Text = "● " + L("Full history rescan requested", "", "");
    }

    private void AuditExport_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        try
        {
            // The default file name uses local time, for example
            // obdazo-transactions-20240105-231500.json.
            var dialog = new SaveFileDialog { Title = L("Export transaction audit", "", ""), Filter = L("JSON files", "", "") + " (*.json)|*.json", FileName = "obdazo-transactions-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".json" };
            if (dialog.ShowDialog(this) != true) return;
            TransactionRecord[] transactions, expenses;
            // Both value collections are copied into arrays while the lock is held, so serialising
            // and writing the file can run outside the lock against a fixed set of rows.
            lock (stateLock) { transactions = state.Transactions.Values.ToArray(); expenses = state.Expenses.Values.ToArray(); }
            File.WriteAllText(dialog.FileName, OfflineAuditImport.Export(state.CreatorName, transactions, expenses), Encoding.UTF8);
            // The logged count covers transactions only; expenses are written to the file but not
            // counted here.
            App.Log($"TRANSACTION AUDIT EXPORTED: {transactions.Length} rows");
            ThemedDialog.Inform(this, L("EXPORT COMPLETE", "EXPORT ABGESCHLOSSEN", "EKSPORT GOTOWY"), L("Transaction audit exported.", "Transaktionsbericht exportiert.", "Wyeksportowano raport transakcji."), "OK");
        }
        catch (Exception ex)
        {
            App.Log("AUDIT EXPORT ERROR: " + ex.Message);
            ThemedDialog.Inform(this, L("EXPORT ERROR", "EXPORTFEHLER", "BŁĄD EKSPORTU"), ex.Message, L("OK", "", ""));
        }
    }

    private void AuditImport_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        try
        {
            var dialog = new OpenFileDialog { Title = L("Import transaction audit", "Transaktionsbericht importieren", "Importuj raport transakcji"), Filter = L("JSON files", "", "") + " (*.json)|*.json" };
            if (dialog.ShowDialog(this) != true) return;
            // The JsonDocument is disposed when the method returns, after every use of root below.
            using var document = OfflineAuditImport.ReadDocument(dialog.FileName);
            var root = document.RootElement;
            List<TransactionRecord> imported;
            string expectedAccount;
            string expectedPath;
            int missingBefore;
            // The first locked pass refuses to import unless an account file exists and no
            // identity conflict, write block or shutdown is pending. It also records the account
            // name and data-file path, which are later passed to MergeForAccount together with the
            // accountDataFile current at merge time.
            lock (stateLock)
            {
                if (accountDataFile == null || IdentityConflictPending || stateWriteBlocked || shutdownRequested)
                    throw new InvalidDataException("Import requires an active verified account");
                expectedAccount = state.CreatorName;
                expectedPath = accountDataFile;
                // Existing transactions and expenses are passed to Read as one combined sequence.
                imported = OfflineAuditImport.Read(root, expectedAccount, state.Transactions.Values.Concat(state.Expenses.Values));
                missingBefore = OfflineAuditImport.CountMissing(state, imported);
            }
            // A file that yields no records ends the import silently, with no dialog.
            if (imported.Count == 0) return;
            if (missingBefore == 0)
            {
                ThemedDialog.Inform(this, L("ALREADY UP TO DATE", "BEREITS AKTUELL", "DANE AKTUALNE"),
                    L("No missing transactions were found.", "Keine fehlenden Transaktionen gefunden.", "Nie znaleziono brakujących transakcji."), "OK");
                return;
            }
            if (!ThemedDialog.Ask(this, L("RECONCILE HISTORY?", "VERLAUF ABGLEICHEN?", "UZUPEŁNIĆ HISTORIĘ?"),
                string.Format(DateCulture(), L("Add {0} missing transactions from this file?", "{0} fehlende Transaktionen aus dieser Datei hinzufügen?", "Dodać {0} brakujących transakcji z tego pliku?"), missingBefore),
                L("Only records from the same account are accepted. Existing entries remain unchanged. No reward notifications will be sent.",
                  "Nur Daten desselben Kontos. Bestehende Einträge bleiben unverändert. Keine Benachrichtigungen.",
                  "Tylko dane tego samego konta. Istniejące wpisy pozostaną bez zmian. Bez powiadomień o nagrodach."),
                L("IMPORT", "IMPORTIEREN", "IMPORTUJ"), L("CANCEL", "ABBRECHEN", "ANULUJ"))) return;
            int merged;
            // The confirmation dialog ran outside the lock, so the writability checks are repeated
            // before the merge touches state.
            lock (stateLock)
            {
                if (IdentityConflictPending || stateWriteBlocked || shutdownRequested)
                    throw new InvalidDataException("Account is no longer writable; import cancelled");
                merged = OfflineAuditImport.MergeForAccount(state, imported, expectedAccount, expectedPath, accountDataFile);
                if (merged > 0)
                {
                    // The stored audit counts and checksums are refreshed only when an audit
                    // exists and the import was marked complete, keeping them in step with the
                    // merged collections. With no expenses, the expense checksum is an empty
                    // string.
                    if (lastScanAudit != null && state.ImportComplete)
                    {
                        lastScanAudit.TransactionCount = state.Transactions.Count;
                        lastScanAudit.Checksum = AuditHash(state.Transactions.Values);
                        lastScanAudit.ExpenseCount = state.Expenses.Count;
                        lastScanAudit.ExpenseChecksum = state.Expenses.Count > 0 ? VerifiedHistoryStore.ExpenseHash(state.Expenses.Values) : "";
                    }
                    // If SaveState fails, the exception goes to the catch below, which logs it and
                    // shows the generic error. The UI rebuild after the lock is skipped.
                    if (!SaveState()) throw new IOException("Verified history commit failed; import rolled back");
                }
            }
            // The daily totals are rebuilt first, so the top-model, daily-screen and analytics
            // refreshes that follow read the merged ledger.
            if (merged > 0)
            {
                RebuildDailyFromTransactions();
                RefreshTopModels();
                RefreshDailyScreen();
                RefreshAnalytics();
                // The imported phase makes the status line show the offline reconciliation message
                // with the new transaction count.
                historyAuditPhase = "imported";
                historyAuditUnique = state.Transactions.Count;
                // The LandeRen is an independent account session. Importing a file from another
                // profile must not reverse the account switch or leave the comparison screen stuck.
                // Resume polling on the active WebView2 so fresh live rewards are visible immediately.
                hiddenEngine?.ResumeLiveAfterOfflineImport();
                App.Log("IMPORT: live monitoring resume requested without restarting LandeRen.");
                UpdateHistoryAuditStatus();
                AuditButton_Click(sender, e);
            }
            // This log line and the completion dialog also run when the merge added nothing, in
            // which case the dialog reports zero.
            App.Log($"OFFLINE TRANSACTION RECONCILIATION: added={merged}, imported={imported.Count}, account={state.CreatorName}");
            ThemedDialog.Inform(this, L("IMPORT COMPLETE", "IMPORT ABGESCHLOSSEN", "IMPORT GOTOWY"), string.Format(DateCulture(), L("Added {0} missing transactions.", "{0} fehlende Transaktionen hinzugefügt.", "Dodano {0} brakujących transakcji."), merged), "OK");
        }
        catch (Exception ex)
        {
            // The log gets the full exception, including its stack trace, while the user only sees
            // a fixed message.
            App.Log("AUDIT IMPORT ERROR: " + ex);
            ThemedDialog.Inform(this, L("IMPORT ERROR", "IMPORTFEHLER", "BŁĄD IMPORTU"), L("The import could not finish. See the log for technical details.", "", ""), L("OK", "", ""));
        }
    }

    private void AuditClose_Click(object sender, RoutedEventArgs e)
    {
        CloseAuditWithMotion();
        e.Handled = true;
    }

    private void AuditCopy_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The in-memory audit is used when present; otherwise the saved one is read. A
            // clipboard failure is only logged, and the label keeps its old text.
            System.Windows.Clipboard.SetText(ComposeAuditReport(lastScanAudit ?? ReadScanAudit()));
            AuditCopyLabel.Text = L("COPIED ✓", "KOPIERT ✓", "SKOPIOWANO ✓");
        }
        catch (Exception ex) { App.Log("AUDIT CLIPBOARD ERROR: " + ex.Message); }
        e.Handled = true;
    }

    private void RefreshTopModels()
    {
        // Calls from other threads are re-run on the UI thread, because the method refills
        // topModels and updates status controls.
        if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(RefreshTopModels); return; }
        // Historical MakerWorld rows can legally have an empty title. Group only genuine names so
        // diagnostics represent distinct designs; the row count remains number of transactions.
        var rows = state.Transactions.Values
            .Where(t => t.Points > 0 && !string.IsNullOrWhiteSpace(t.Name))
            .GroupBy(t => t.Name.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => new { Name = g.First().Name.Trim(), Count = g.Count(), Points = g.Sum(x => x.ExactPoints) })
            .OrderByDescending(x => x.Points).ThenByDescending(x => x.Count).ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Given the grouping above, rows titled "Benchy" and " benchy " fall into one group named
        // after the first row's trimmed title. Groups are ordered by total points, then by row
        // count, then by name. Rows with zero points or a blank title never appear.
        topModels.Clear();
        int rank = 1;
        foreach (var row in rows)
        {
            topModels.Add(new ModelStatRow
            {
                Rank = rank.ToString("00"),
                Name = row.Name,
                Count = row.Count.ToString("N0", DateCulture()),
                Points = "+" + FormatSummaryPoints(row.Points)
            });
            rank++;
        }
        // The status line is refreshed because its complete-phase footer shows the transaction
        // count.
        UpdateHistoryAuditStatus();
    }

    private int RecordedSinceFullScan()
    {
        // This counts only when the last audit finished and has a completion time. Otherwise it
        // returns 0.
        return lastScanAudit != null && lastScanAudit.Completed && lastScanAudit.CompletedAtUtc != default
            ? LiveHistoryStatus.CountRecordedAfterScan(state.Transactions.Values.Select(t => t.RecordedAt), lastScanAudit.CompletedAtUtc)
            : 0;
    }

    private string LiveHistoryShortFooter()
    {
        var labels = HistoryFooterLocale.For(language);
        // With 1234 transactions this gives "●  1,234" followed by the localized word, using the
        // grouping separator of DateCulture. The saved suffix is appended only while
        // recentlySavedLive reports itself visible.
        string text = "●  " + state.Transactions.Count.ToString("N0", DateCulture()) + " " + labels.Transactions;
        if (recentlySavedLive.IsVisible(DateTime.UtcNow))
            text += "   •   +" + recentlySavedLive.Count.ToString("N0", DateCulture()) + " " + labels.Saved;
        return text;
    }

    private void UpdateHistoryAuditStatus()
    {
        // The method returns early if the status control does not exist yet.
        if (TransactionsStatusText == null) return;
        // The live audit's page total is preferred, with the stored import total as the fallback.
        // At page 3 of 40 the text is "3/40"; with no total, a waiting message is shown instead.
        int total = historyAuditTotalPages > 0 ? historyAuditTotalPages : state.ImportTotalPages;
        string pages = total > 0
            ? historyAuditPage.ToString("N0", DateCulture()) + "/" + total.ToString("N0", DateCulture())
            : L("Waiting for page count…", "", "");
        // Any phase not listed, including an empty one, shows the waiting text.
        TransactionsStatusText.Text = historyAuditPhase switch
        {
            "start" => L("FRESH SCAN STARTING FROM PAGE 1", "NEUER SCAN AB SEITE 1", "NOWY SKAN OD STRONY 1"),
            "resume" or "verify_progress" => ScanUi("VERIFYING SAVED HISTORY") + "  •  " + scanCheckpointVerifiedPages.ToString("N0", DateCulture()) + "/" + scanCheckpointVerifyTarget.ToString("N0", DateCulture()),
            "progress" => L("FRESH SCAN", "NEUER SCAN", "NOWY SKAN") + "  •  " + L("PAGE", "SEITE", "STRONA") + $" {pages}  •  {historyAuditUnique.ToString("N0", DateCulture())} " + L("TRANSACTIONS", "TRANSAKTIONEN", "TRANSAKCJI"),
            "retry_wait" => ScanUi("AUTOMATIC RETRY SCHEDULED") + "  •  " + pages,
            // MakerWorld has more/network retries or Obdazo verification failed. A scan is manual
            // and safe to retry immediately, so do not render this as a background-sync error.
            "manual_paused" => L("MANUAL RESCAN PAUSED", "MANUELLER RESCAN PAUSIERT", "RĘCZNY RESCAN WSTRZYMANY") + "  •  " + pages + "  •  " + L("VERIFIED HISTORY SAFE", "VERIFIZIERTER VERLAUF SICHER", "ZWERYFIKOWANA HISTORIA BEZPIECZNA"),
            "incomplete" => L("SCAN NOT VERIFIED", "SCAN NICHT BESTÄTIGT", "SKAN NIEPOTWIERDZONY") + " " + pages + "  •  " + (state.Transactions.Count > 0 ? L("SAVED HISTORY PRESERVED", "VERLAUF GESICHERT", "HISTORIA ZACHOWANA") : L("NO VERIFIED HISTORY YET", "NOCH KEIN BESTÄTIGTER VERLAUF", "BRAK ZWERYFIKOWANEJ HISTORII")),
            "imported" => L("OFFLINE RECONCILIATION COMPLETE", "OFFLINE-ABGLEICH ABGESCHLOSSEN", "UZUPEŁNIONO HISTORIĘ OFFLINE") + "  •  " + historyAuditUnique.ToString("N0", DateCulture()) + " " + L("TRANSACTIONS", "TRANSAKTIONEN", "TRANSAKCJI") + "  •  " + L("HISTORY PRESERVED", "VERLAUF GESICHERT", "HISTORIA ZACHOWANA"),
            "reconcile_diff" => L("RECHECK", "ABGLEICH", "PORÓWNANIE") + ": " + historyAuditUnique.ToString("N0", DateCulture()) + " " + L("FOUND", "GEFUNDEN", "ZNALEZIONO") + "  •  " + L("SAVED HISTORY PRESERVED", "VERLAUF GESICHERT", "HISTORIA ZACHOWANA") + "  •  " + L("EXPORT TO COMPARE", "EXPORT", "EKSPORT"),
            "complete" => LiveHistoryShortFooter(),
            _ => L("WAITING FOR FRESH TRANSACTION SCAN", "WARTE AUF NEUEN SCAN", "OCZEKIWANIE NA NOWY SKAN")
        };
        // Every phase uses the same muted brush, so no phase is coloured as an error.
        TransactionsStatusText.Foreground = (System.Windows.Media.Brush)FindResource("ModalMutedBrush");
        UpdateSourceStatusBadges();
    }

    private void EnsureCurrentDay(DateTime? utcNow = null)
    {
        var rewardDay = MakerWorldRewardDay.FromUtc(utcNow ?? DateTime.UtcNow);
        string dayKey = rewardDay.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        // When the stored rule version differs, the day key and all snapshot fields are cleared.
        // The next check then treats the day as new, and no snapshot taken under the old rule can
        // become a day start.
        if (state.AccountingDayRuleVersion != MakerWorldRewardDay.RuleVersion)
        {
            state.AccountingDayRuleVersion = MakerWorldRewardDay.RuleVersion;
            state.DayKey = "";
            state.PreviousDaySnapshotKey = "";
            state.PreviousDaySnapshot = 0m;
            state.Snapshot2359 = 0m;
            state.Snapshot2359ReadUtc = DateTime.MinValue;
            App.Log("FIX61 REWARD CYCLE MIGRATED: daily accounting follows 22:00 UTC; calendar and transaction presentation remain local; ledger preserved");
        }
        // The method can be called on every tick: once the key matches the current reward day, it
        // does nothing.
        if (state.DayKey == dayKey) return;
        var previousDay = rewardDay.AddDays(-1);
        // A closing snapshot becomes the new day start only when the close source is verified, its
        // read time is a UTC value inside the closing minute, and that minute belongs to the
        // reward day just ended. Otherwise the old snapshot fields stay, and HasVerifiedDayStart
        // rejects them because their key no longer matches.
        if (state.CloseSourceVerified
            && state.Snapshot2359ReadUtc.Kind == DateTimeKind.Utc
            && MakerWorldRewardDay.IsClosingMinuteUtc(state.Snapshot2359ReadUtc)
            && MakerWorldRewardDay.FromUtc(state.Snapshot2359ReadUtc) == previousDay)
        {
            state.DayStartSourceVerified = true;
            state.PreviousDaySnapshot = state.Snapshot2359;
            state.PreviousDaySnapshotKey = previousDay.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        state.DayKey = dayKey;
        // Without a verified start for the previous day, the day-start balance is 0 rather than an
        // estimate.
        state.DayStartBalance = HasVerifiedDayStart(previousDay) ? state.PreviousDaySnapshot : 0m;
        RebuildDailyFromTransactions(rewardDay);
    }

    private bool HasVerifiedDayStart(DateTime previousDate)
    {
        // Both checks must hold: the verified flag alone is not enough, and the snapshot key must
        // equal the previous reward day written as yyyy-MM-dd.
        return state.DayStartSourceVerified && state.PreviousDaySnapshotKey == previousDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private void ProcessClock()
    {
        ProcessClock(DateTime.UtcNow);
    }

    private void ProcessClock(DateTime utcNow)
    {
        var oldDay = state.DayKey;
        // Market progress must follow Obdazo's/MakerWorld's 22:00 UTC cycle, while
        // calendar captions and history timestamps deliberately stay in local time.
        var displayCalendarDate = ObdazoTimeZones.DisplayCalendarDateFromUtc(utcNow);
        // The first call, when the field still holds MinValue, does not count as a calendar
        // change, so startup alone does not force a refresh.
        bool calendarPresentationChanged = lastClockDisplayCalendarDate != DateTime.MinValue && lastClockDisplayCalendarDate != displayCalendarDate;
        lastClockDisplayCalendarDate = displayCalendarDate;
        EnsureCurrentDay(utcNow);
        // The reward cycle and the local date change at different moments, so each can trigger its
        // own refresh of analytics, the daily screen, boosts and the open history window.
        if (oldDay != state.DayKey || calendarPresentationChanged)
        {
            RefreshAnalytics();
            RefreshDailyScreen(utcNow);
            RefreshTodayBoosts();
            // Notification History belongs to the current live window; a midnight turnaround must
            // therefore replace its list (including the rollover host boundary marker) instead of
            // leaving the previous real day on screen until the next reward arrives.
            if (historyWindow != null)
                historyWindow.SetEntries(GetTodayRewardHistory());
            if (calendarPresentationChanged)
                App.Log($"FIX61 CALENDAR PRESENTATION REFRESH: localDate={displayCalendarDate:yyyy-MM-dd}; rewardCycle={state.DayKey}; ledger unchanged");
        }
        // These run on every tick, whether or not the day changed.
        UpdateNightMode();
        UpdateWatchdog();
        BackupStateIfNeeded(false);
    }


    private void AddDailySample(bool force)
    {
        EnsureSampleDayOnly();
        var current = state.TodayEarned;
        // Unless forced, a sample is skipped when today's total differs from the last sample by
        // less than 0.001, so a steady total adds no rows.
        if (!force && state.DailySamples.Count > 0 && Math.Abs(state.DailySamples[^1].Earned - current) < 0.001) return;
        state.DailySamples.Add(new DailySample { Time = UserNow(), Earned = current });
        // The list keeps at most 200 samples by dropping the oldest. At 203 samples, the first 3
        // are removed.
        if (state.DailySamples.Count > 200) state.DailySamples.RemoveRange(0, state.DailySamples.Count - 200);
    }

    private void EnsureSampleDayOnly()
    {
        // Samples are timestamped; old samples are simply left to retention.
    }

    /// <summary>
    /// Calls from other threads are re-run on the UI thread before the current UTC time is passed
    /// to the overload.
    /// </summary>
    private void RefreshDailyScreen() { if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(RefreshDailyScreen); return; } RefreshDailyScreen(DateTime.UtcNow); }

    private void RefreshDailyScreen(DateTime utcNow)
    {
        // The day is checked first, so the cards below read the key and snapshots for the current
        // reward cycle.
        EnsureCurrentDay(utcNow);
        CurrentPointsText.Text = BalanceText;
        // Only a real, source-verified boundary belongs in the stat card. Never persist or show an
        // estimate from "current balance minus today", because spending/corrections would make a
        // plausible-looking but false start.
        DateTime displayDay = MakerWorldRewardDay.FromUtc(utcNow);
        bool hasDayStart = HasVerifiedDayStart(displayDay.AddDays(-1));
        // There are three outcomes: a verified snapshot, an estimate marked with "≈", or a dash.
        // The estimate needs a verified balance that is not stale and was read within the last 12
        // minutes and not in the future, loaded transactions, no unresolved rewards, a
        // non-negative total, and a balance at least as large as today's earnings. For example, a
        // balance of 1000 with 70 earned today shows about 930.
        if (hasDayStart)
        {
            SnapshotText.Text = FormatSummaryPoints(state.PreviousDaySnapshot);
            SnapshotText.ToolTip = L("Verified balance before the 22:00 UTC MakerWorld reward-cycle boundary.", "Bestätigtes Guthaben vor dem MakerWorld-Zykluswechsel um 22:00 UTC.", "Potwierdzone saldo przed granicą cyklu MakerWorld o 22:00 UTC.");
        }
        else if (HasVerifiedBalance && !balanceStale && state.LastBalanceReadUtc <= utcNow && state.LastBalanceReadUtc > utcNow.AddMinutes(-12) && splashGotTransactions && !todayContainsUnresolved && state.TodayEarned >= 0 && points >= state.TodayEarnedExact)
        {
            SnapshotText.Text = "≈ " + FormatSummaryPoints(points - state.TodayEarnedExact);
            SnapshotText.ToolTip = L("Estimate: current balance minus today's rewards. Spending or corrections may change the true start.", "Schätzung: aktuelles Guthaben minus heutige Punkte. Ausgaben oder Korrekturen können abweichen.", "Szacunek: obecne saldo minus dzisiejsze punkty. Wydatki lub korekty mogą zmienić rzeczywisty stan.");
        }
        else { SnapshotText.Text = "—"; SnapshotText.ToolTip = L("Waiting for a verified balance and today's transactions.", "Warten auf den verifizierten Stand und heutige Transaktionen.", "Oczekiwanie na potwierdzone saldo i dzisiejsze transakcje."); }
        // Yesterday's card is formatted by the same method as today's, and its unresolved flag
        // marks it the same way.
        LastDayText.Text = FormatCycleReward(state.LastDayEarnedExact, yesterdayContainsUnresolved);
        // Keep the market day on Obdazo/MakerWorld's UTC boundary,
        // but display the date where the user lives. Yesterday is always today minus one
        // calendar day; never infer it from the current hour/date boundary.
        var todayDate = ObdazoTimeZones.DisplayCalendarDateFromUtc(utcNow);
        // The captions use the local calendar date in DateCulture, upper-cased. Yesterday is
        // always that date minus one day, so it does not depend on the 22:00 UTC boundary.
        TodayDateText.Text = todayDate.ToString("dd MMMM yyyy", DateCulture()).ToUpperInvariant();
        YesterdayDateText.Text = todayDate.AddDays(-1).ToString("dd MMMM yyyy", DateCulture()).ToUpperInvariant();
        var dailyDateHint = L("TODAY/YESTERDAY and DAY START follow MakerWorld cycles changing at 22:00 UTC. Displayed calendar dates and transaction times remain local.", "HEUTE/GESTERN und TAGESSTART folgen MakerWorld-Zyklen ab 22:00 UTC. Kalenderdaten und Transaktionszeiten bleiben lokal.", "TODAY/YESTERDAY i DAY START dotyczą cykli MakerWorld od 22:00 UTC. Daty kalendarzowe i godziny transakcji pozostają lokalne.");
        string legacyAccountingHint = LegacyAccountingHint();
        if (legacyAccountingHint != null) dailyDateHint += "\n" + legacyAccountingHint;
        TodayDateText.ToolTip = dailyDateHint;
        var unresolvedHint = L("≥ excludes rewards whose original time zone is unknown.", "≥ schließt Prämien mit unbekannter ursprünglicher Zeitzone aus.", "≥ pomija nagrody bez ustalonej strefy źródłowej.");
        // The note about unknown time zones is added only to cards whose totals leave out such
        // rewards.
        TodayEarnedLabel.ToolTip = todayContainsUnresolved ? dailyDateHint + "\n" + unresolvedHint : dailyDateHint;
        LastDayText.ToolTip = yesterdayContainsUnresolved ? unresolvedHint : dailyDateHint;
        DayStartLabel.ToolTip = dailyDateHint;
        // Today's Earned is a first-class KPI card, not the hero's internal live gain.
        // Therefore it must not use the hero's tiny live-batch sizing rule: Polish's
        // "+70 POINT" and German's "+70 PUNKTE" are longer than English "+70 POINTS",
        // so locale-specific sizing made them truncate before the full word finished.
        // Use the daily amount's own length to keep precise zero-decimal values intact.
        string todayText = FormatCycleReward(state.TodayEarnedExact, todayContainsUnresolved);
        HeroTodayText.Text = todayText;
        // The font size depends on text length: 10 or more characters gives 49, 8 or 9 gives 60,
        // and shorter text gives 76. A 10-character text such as "+70 PUNKTE" gets 49.
        HeroTodayText.FontSize = todayText.Length >= 10 ? 49 : todayText.Length >= 8 ? 60 : 76;
        LastDayText.FontSize = LastDayText.Text.Length >= 10 ? 49 : LastDayText.Text.Length >= 8 ? 60 : 76;
        HeroGainText.Text = todayText;
        // These diagnostic entries record the ledger value next to each displayed text, so a
        // mismatch between cards can be traced.
        ActionDiagnostics.Changed("DASHBOARD.TODAY", $"ledger={state.TodayEarnedExact}; hero={HeroGainText.Text}; daily={HeroTodayText.Text}; screen={currentScreen}");
        ActionDiagnostics.Changed("DASHBOARD.TOTAL", $"source={points}; hero={PointsText.Text}; daily={CurrentPointsText.Text}; screen={currentScreen}");
        ActionDiagnostics.Changed("DASHBOARD.YESTERDAY", $"cycle={state.DayKey}; ledger={state.LastDayEarnedExact}; daily={LastDayText.Text}");
        ActionDiagnostics.Changed("DASHBOARD.DAY_START", $"cycle={state.DayKey}; verified={hasDayStart}; daily={SnapshotText.Text}");
        ConfirmPendingRewardUi();
        // The hero gain text has its own smaller size scale, applied after ConfirmPendingRewardUi
        // runs. A 5-character text gets 40.
        HeroGainText.FontSize = todayText.Length switch { <= 4 => 46, <= 6 => 40, <= 8 => 34, _ => 29 };
        UpdateGoal();
    }


    private void PrepareGoalPreference()
    {
        // The flag makes this run once per state. The goal is set only when transactions exist and
        // is otherwise left null, and a later user choice is not overwritten here.
        if (state.GoalPreferenceInitialized) return;
        state.PointGoal = state.Transactions.Count > 0 ? 25414 : null;
        state.GoalPreferenceInitialized = true;
    }
}
