/*
 * Turns the stored transactions into today's and yesterday's point totals and the cumulative chart
 * samples for the current reward cycle. It switches the models panel between its points, rewards,
 * boosts and expenses views, and fills the reward, boost and expense lists. It also builds,
 * updates, reads and checks a SHA-256 scan audit of the saved history. The rebuild and
 * list-refresh methods read state.Transactions under stateLock, and the list refreshes re-post
 * themselves to the Dispatcher when called off the UI thread. SaveScanAudit creates the audit
 * after a scan, UpdateAuditAfterLiveRecords re-hashes it as live records arrive, and ValidateAudit
 * compares it with current state each time it is shown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Brushes = System.Windows.Media.Brushes;

namespace MakerWorldMonitor;

public partial class MainWindow : Window
{
    /// <summary>
    /// An incomplete cycle gets a "≥ +" prefix to mark the amount as a lower bound; for example,
    /// 12.5 with incomplete set becomes "≥ +" followed by the formatted 12.5.
    /// </summary>
    private string FormatCycleReward(decimal amount, bool incomplete) => (incomplete ? "≥ +" : "+") + FormatSummaryPoints(amount);

    /// <summary>
    /// Recomputes the daily figures from the whole transaction set rather than adding to them, so
    /// calling it again gives the same result. Callers can pin the cycle with accountingDate;
    /// otherwise RewardToday() is used.
    /// </summary>
    private void RebuildDailyFromTransactions(DateTime? accountingDate = null)
    {
        DateTime rewardTodayValue = accountingDate ?? RewardToday();
        DateTime rewardYesterdayValue = rewardTodayValue.AddDays(-1);

        // Copies the values under the lock so the LINQ filtering below runs without holding
        // stateLock.
        List<TransactionRecord> rows;
        lock (stateLock)
        {
            rows = state.Transactions.Values.ToList();
        }

        // Only positive rows count as gains, sorted by accounting instant so the cumulative
        // samples built later rise in time order.
        List<TransactionRecord> todayGains = rows
            .Where(t => RewardDate(t) == rewardTodayValue && t.Points > 0)
            .OrderBy(TransactionTime.AccountingInstant)
            .ToList();
        // Yesterday's set leaves out rows whose OccurredAt is DateTime.MinValue; today's set has
        // no such check.
        List<TransactionRecord> yesterdayGains = rows
            .Where(t => t.OccurredAt != DateTime.MinValue && RewardDate(t) == rewardYesterdayValue && t.Points > 0)
            .ToList();

        // Each flag is true when any stored row may fall into that cycle according to
        // TransactionTime.MayAffectCycle.
        todayContainsUnresolved = rows.Any(t => TransactionTime.MayAffectCycle(t, rewardTodayValue, rewardTodayValue));
        yesterdayContainsUnresolved = rows.Any(t => TransactionTime.MayAffectCycle(t, rewardYesterdayValue, rewardYesterdayValue));
        lock (stateLock)
        {
            // Totals use the decimal ExactPoints, while the chart samples below accumulate the
            // double Points.
            state.TodayEarnedExact = todayGains.Sum(t => t.ExactPoints);
            state.LastDayEarnedExact = yesterdayGains.Sum(t => t.ExactPoints);
            // Boost and other totals split on a case-insensitive "boost" Kind, so together they
            // equal TodayEarnedExact.
            state.TodayBoostEarnedExact = todayGains.Where(t => string.Equals(t.Kind, "boost", StringComparison.OrdinalIgnoreCase)).Sum(t => t.ExactPoints);
            state.TodayOtherEarnedExact = todayGains.Where(t => !string.Equals(t.Kind, "boost", StringComparison.OrdinalIgnoreCase)).Sum(t => t.ExactPoints);
            state.DailySamples.Clear();
            double cumulative = 0;
            // A zero sample at the cycle start anchors the chart; gains of 5 and 3 give samples 0,
            // 5 and 8.
            state.DailySamples.Add(new DailySample { Time = ObdazoTimeZones.DisplayRewardCycleStart(rewardTodayValue), Earned = 0 });
            foreach (TransactionRecord row in todayGains)
            {
                cumulative += row.Points;
                state.DailySamples.Add(new DailySample { Time = DisplayTransactionTime(row), Earned = cumulative });
            }
        }
        // The splash stage is advanced only when splashGotTransactions is set, and it is posted
        // because this method may run off the UI thread.
        if (splashGotTransactions) Dispatcher.BeginInvoke(new Action(() => SetSplashStage(6, "Finishing daily analytics...")));

        // RefreshTodayBoosts also calls RefreshTodayRewardsTab, so this one post updates both
        // lists.
        Dispatcher.BeginInvoke(new Action(RefreshTodayBoosts));
    }

    /// <summary>
    /// The points view is the one shown when all three tab flags are false.
    /// </summary>
    private void PointsTab_Click(object sender, RoutedEventArgs e)
    {
        boostsTabActive = false;
        rewardsTabActive = false;
        expensesTabActive = false;
        UpdateModelsTab(true);
        e.Handled = true;
    }

    private void RewardsHistoryButton_Click(object sender, RoutedEventArgs e)
    {
        boostsTabActive = false;
        expensesTabActive = false;
        rewardsTabActive = true;
        UpdateModelsTab(true);
        e.Handled = true;
    }

    private void BoostsTab_Click(object sender, RoutedEventArgs e)
    {
        boostsTabActive = true;
        rewardsTabActive = false;
        expensesTabActive = false;
        UpdateModelsTab(true);
        e.Handled = true;
    }

    private void ExpensesTab_Click(object sender, RoutedEventArgs e)
    {
        boostsTabActive = false;
        rewardsTabActive = false;
        expensesTabActive = true;
        UpdateModelsTab(true);
        e.Handled = true;
    }

    /// <summary>
    /// The title and subtitle are picked with expenses checked first, then rewards, then boosts,
    /// falling back to all models.
    /// </summary>
    private void UpdateModelsTab(bool animate = false)
    {
        // Returns early while ModelsScreen is still null, before any named element is touched.
        if (ModelsScreen == null) return;
        ApplyModelTabPresentation(animate);
        BoostSummaryHeightRow.Height = GridLength.Auto;
        RefreshTabPaint(animate);
        ModelsTitleLabel.Text = expensesTabActive ? ObdazoLocale.Text(language, "ALL EXPENSES", "", "")
            : (rewardsTabActive ? L("TODAY'S REWARDS", "HEUTIGE BELOHNUNGEN", "DZISIEJSZE NAGRODY") :
            boostsTabActive ? L("TODAY'S BOOSTS", "HEUTIGE BOOSTS", "DZISIEJSZE BOOSTY") : L("ALL MODELS", "ALLE MODELLE", "WSZYSTKIE MODELE"));
        ModelsSubtitleLabel.Text = expensesTabActive ? ObdazoLocale.Text(language, "COMPLETE SPENDING HISTORY", "", "") + " / " + ObdazoTimeZones.DisplayZone.Id
            : (rewardsTabActive ? L("VERIFIED REWARD TRANSACTIONS", "BESTÄTIGTE BELOHNUNGEN", "ZWERYFIKOWANE NAGRODY") + " / " + ObdazoTimeZones.DisplayZone.Id :
            boostsTabActive ? L("LIVE BOOST TRANSACTIONS", "LIVE-BOOST-TRANSAKTIONEN", "DZISIEJSZE TRANSAKCJE BOOST") + " / " + ObdazoTimeZones.DisplayZone.Id :
            L("TRANSACTION HISTORY / POINT RANKING", "TRANSAKTIONEN / PUNKTERANGLISTE", "HISTORIA TRANSAKCJI / RANKING"));
        // Both lists are refreshed whichever tab is active, so a later tab switch shows current
        // data.
        RefreshTodayBoosts();
        RefreshExpenseHistory();
    }

    private string RewardKindLocalized(string kind) => ObdazoLocale.RewardKind(language, kind);

    /// <summary>
    /// Touches bound collections and text blocks, so it first moves itself onto the UI thread.
    /// </summary>
    private void RefreshTodayRewardsTab()
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(new Action(RefreshTodayRewardsTab));
            return;
        }
        if (TodayRewardsTabList == null) return;

        DateTime rewardTodayValue = RewardToday();
        List<TransactionRecord> todayRows;
        bool incomplete;
        lock (stateLock)
        {
            // Boost receipts are excluded here and shown by RefreshTodayBoosts instead. The
            // incomplete flag is checked against every positive non-boost row, not only today's.
            TransactionRecord[] all = state.Transactions.Values.Where(t => t.Points > 0 && !IsBoostReceipt(t)).ToArray();
            // Newest first, with ties broken by ordinal Id so the order stays stable between
            // refreshes.
            todayRows = all.Where(t => RewardDate(t) == rewardTodayValue).OrderByDescending(TransactionTime.AccountingInstant).ThenBy(t => t.Id, StringComparer.Ordinal).ToList();
            incomplete = all.Any(t => TransactionTime.MayAffectCycle(t, rewardTodayValue, rewardTodayValue));
        }
        SetRewardTabTotals(TodayRewardCountText, TodayRewardPointsText, TodayRewardsTabList, todayRows, incomplete);

        // The collection is cleared and refilled on every call.
        todayRewardsTab.Clear();
        foreach (TransactionRecord row in todayRows)
            todayRewardsTab.Add(new RewardTabRow
            {
                Time = DisplayTransactionTime(row).ToString("d", DateCulture()) + "\n" + DisplayTransactionTime(row).ToString("t", DateCulture()),
                Kind = RewardKindLocalized(row.Kind),
                Name = string.IsNullOrWhiteSpace(row.Name) ? L("Unspecified model", "Modell nicht angegeben", "Model bez nazwy") : row.Name,
                Points = "+" + FormatLocalizedPoints(row.ExactPoints)
            });
    }

    /// <summary>
    /// Same pattern as the rewards tab, but for rows whose Kind is "boost". It also refreshes the
    /// rewards tab before setting its own totals.
    /// </summary>
    private void RefreshTodayBoosts()
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(new Action(RefreshTodayBoosts)); return; }
        if (TodayBoostsList == null) return;
        DateTime rewardTodayValue = RewardToday();
        List<TransactionRecord> todayRows;
        bool incomplete;
        lock (stateLock)
        {
            TransactionRecord[] allBoostRows = state.Transactions.Values
                .Where(t => t.Points > 0 && IsBoostReceipt(t)).ToArray();
            todayRows = allBoostRows.Where(t => RewardDate(t) == rewardTodayValue).OrderByDescending(TransactionTime.AccountingInstant).ThenBy(t => t.Id, StringComparer.Ordinal).ToList();
            incomplete = allBoostRows.Any(t => TransactionTime.MayAffectCycle(t, rewardTodayValue, rewardTodayValue));
        }
        // The display rows are built before the bound collection is cleared.
        List<BoostStatRow> rows = todayRows.Select(t => new BoostStatRow
        {
            Time = DisplayTransactionTime(t).ToString("t", DateCulture()),
            Name = string.IsNullOrWhiteSpace(t.Name) ? L("Unspecified model", "Modell nicht angegeben", "Model bez nazwy") : t.Name,
            Points = "+" + FormatLocalizedPoints(t.ExactPoints)
        }).ToList();
        todayBoosts.Clear();
        foreach (BoostStatRow row in rows) todayBoosts.Add(row);
        RefreshTodayRewardsTab();
        SetRewardTabTotals(TodayBoostCountText, TodayBoostPointsText, TodayBoostsList, todayRows, incomplete);
    }

    private static bool IsBoostReceipt(TransactionRecord row) => string.Equals(row.Kind, "boost", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Tooltip text that explains the "≥" prefix used when a cycle may be incomplete.
    /// </summary>
    private string PartialRewardTimeHint() =>
        ObdazoLocale.Text(language,
            "≥ excludes rewards whose original time zone is unknown.",
            "", "");

    /// <summary>
    /// Returns null when no legacy accounting policy is stored, which leaves the count and points
    /// tooltips empty in SetRewardTabTotals.
    /// </summary>
    private string? LegacyAccountingHint()
    {
        LegacyAccountingPolicy? policy = state.LegacyAccounting;
        if (policy == null) return null;
        return "FIX61 · " + ObdazoLocale.Text(language, "MAKERWORLD TRANSACTION TIME ZONE", "", "") + " · " + policy.ZoneId;
    }

    /// <summary>
    /// Shared by the rewards and boosts tabs. Three rows totalling 12.5 with incomplete set show "≥
    /// 3" and "≥ +" with the formatted 12.5. The list gets a tooltip only when the totals are
    /// incomplete; otherwise the count and points tooltips show the legacy hint.
    /// </summary>
    private void SetRewardTabTotals(TextBlock count, TextBlock pointsText, ListBox list, List<TransactionRecord> rows, bool incomplete)
    {
        string prefix = incomplete ? "≥ " : "";
        decimal exactTotal = rows.Sum(t => t.ExactPoints);
        count.Text = prefix + rows.Count.ToString("N0", DateCulture());
        pointsText.Text = prefix + "+" + FormatSummaryPoints(exactTotal);
        list.ToolTip = incomplete ? PartialRewardTimeHint() : null;
        pointsText.ToolTip = count.ToolTip = incomplete ? PartialRewardTimeHint() : LegacyAccountingHint();
    }

    /// <summary>
    /// Merges stored expenses with negative transactions into one newest-first list and its totals.
    /// </summary>
    private void RefreshExpenseHistory()
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(new Action(RefreshExpenseHistory)); return; }
        if (ExpensesList == null) return;
        List<TransactionRecord> rows;
        lock (stateLock)
        {
            // The second filter keeps only finite negative amounts, which drops NaN and infinities
            // from both sources.
            rows = state.Expenses.Values.Concat(state.Transactions.Values.Where(t => t.Points < 0))
                .Where(t => t.Points < 0 && double.IsFinite(t.Points)).OrderByDescending(t => t.OccurredAt).ThenBy(t => t.Id, StringComparer.Ordinal).ToList();
        }
        expenseHistoryTab.Clear();
        foreach (TransactionRecord row in rows)
        {
            // DateTime.MinValue is kept as a marker for an unknown time and is shown as a dash.
            DateTime localTime = row.OccurredAt == DateTime.MinValue ? DateTime.MinValue : DisplayTransactionTime(row);
            // The row name prefers Raw, then Name, then a generic label.
            expenseHistoryTab.Add(new RewardTabRow
            {
                Time = localTime == DateTime.MinValue ? "—" : localTime.ToString("d", DateCulture()) + "\n" + localTime.ToString("t", DateCulture()),
                Kind = ObdazoLocale.Text(language, "SPENDING", "", ""),
                Name = string.IsNullOrWhiteSpace(row.Raw) ? (string.IsNullOrWhiteSpace(row.Name) ? ObdazoLocale.Text(language, "EXPENSE", "", "") : row.Name) : row.Raw,
                Points = FormatLocalizedPoints(row.ExactPoints)
            });
        }
        // The totals cover every row in the list, with no date filter.
        TotalExpenseCountText.Text = rows.Count.ToString("N0", DateCulture()); TotalExpensePointsText.Text = FormatSummaryPoints(rows.Sum(t => t.ExactPoints));
    }

    /// <summary>
    /// Builds one line per record from pipe-joined fields, sorted by ordinal Id so dictionary order
    /// does not change the hash. The joined text is UTF-8 encoded and hashed with SHA-256, and the
    /// result is returned as uppercase hex.
    /// </summary>
    private static string AuditHash(IEnumerable<TransactionRecord> rows)
    {
        var canonical = string.Join("\n", rows.OrderBy(t => t.Id, StringComparer.Ordinal)
            .Select(t => $"{t.Id}|{t.AuditAmount}|{t.AuditTimestamp}|{t.Kind}|{t.Name}"));
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(canonical)));
    }

    /// <summary>
    /// Returns null when the verified store reports Blocked or when any read or parse throws.
    /// </summary>
    private ScanAudit? ReadScanAudit()
    {
        try
        {
            if (accountDataFile != null)
            {
                // The account data store is consulted only when accountDataFile is set, and it
                // supplies the audit sidecar.
                VerifiedHistoryStore.ReadResult result = new VerifiedHistoryStore(DataFile)
                    .Read(AuditHash, out _, out ScanAudit? sidecar);
                if (result == VerifiedHistoryStore.ReadResult.Blocked) return null;
                // Only Legacy falls through to the standalone audit file.
                if (result != VerifiedHistoryStore.ReadResult.Legacy) return sidecar;
            }
            // Fallback: deserialize the standalone AuditFile JSON if it exists.
            return File.Exists(AuditFile) ? JsonSerializer.Deserialize<ScanAudit>(File.ReadAllText(AuditFile)) : null;
        }
        catch (Exception ex) { App.Log("AUDIT READ ERROR: " + ex.Message); return null; }
    }

    /// <summary>
    /// Valid only for a completed audit with pages above zero, non-empty history or a verified
    /// empty one, and counts and checksums matching current state. With zero expenses, an empty
    /// checksum is also accepted. One live transaction added without UpdateAuditAfterLiveRecords
    /// changes the count, so the audit is no longer valid.
    /// </summary>
    private bool ValidateAudit(ScanAudit audit) =>
        audit.Completed && (state.Transactions.Count + state.Expenses.Count > 0 || audit.EmptyHistoryVerified)
        && audit.Pages > 0 && audit.TransactionCount == state.Transactions.Count
        && string.Equals(audit.Checksum, AuditHash(state.Transactions.Values), StringComparison.Ordinal)
        && audit.ExpenseCount == state.Expenses.Count
        && (audit.ExpenseCount == 0
            ? string.IsNullOrEmpty(audit.ExpenseChecksum)
                || audit.ExpenseChecksum == VerifiedHistoryStore.ExpenseHash(state.Expenses.Values)
            : audit.ExpenseChecksum == VerifiedHistoryStore.ExpenseHash(state.Expenses.Values));

    /// <summary>
    /// Completed requires pages above zero and equal to expectedPages, so 40 of 41 pages is not
    /// complete. The method only assigns lastScanAudit; nothing here writes it to disk.
    /// </summary>
    private void SaveScanAudit(int pages, int expectedPages, bool verifiedEmpty = false)
    {
        lastScanAudit = new ScanAudit
        {
            Completed = pages > 0 && pages == expectedPages,
            EmptyHistoryVerified = verifiedEmpty,
            Pages = pages,
            TransactionCount = state.Transactions.Count,
            Checksum = AuditHash(state.Transactions.Values),
            ExpenseCount = state.Expenses.Count,
            ExpenseChecksum = state.Expenses.Count > 0
                ? VerifiedHistoryStore.ExpenseHash(state.Expenses.Values) : "",
            CompletedAtUtc = DateTime.UtcNow,
            Account = creatorName
        };
        App.Log($"SCAN AUDIT PREPARED: completed={lastScanAudit.Completed} pages={pages}/{expectedPages}, rows={lastScanAudit.TransactionCount}, SHA256={lastScanAudit.Checksum}");
    }

    /// <summary>
    /// Skips when there is no audit, the import is not complete, or the account differs when
    /// compared case-insensitively. It re-hashes counts and checksums so ValidateAudit keeps
    /// passing after live additions, and leaves Pages and Completed as they were.
    /// </summary>
    private void UpdateAuditAfterLiveRecords()
    {
        if (lastScanAudit == null || !state.ImportComplete || !string.Equals(lastScanAudit.Account, creatorName, StringComparison.OrdinalIgnoreCase)) return;
        lastScanAudit.TransactionCount = state.Transactions.Count;
        lastScanAudit.Checksum = AuditHash(state.Transactions.Values);
        lastScanAudit.ExpenseCount = state.Expenses.Count;
        lastScanAudit.ExpenseChecksum = state.Expenses.Count > 0
            ? VerifiedHistoryStore.ExpenseHash(state.Expenses.Values) : "";
        lastScanAudit.LastLiveUpdateUtc = DateTime.UtcNow;
    }

    /// <summary>
    /// Builds a plain-text version of the report and recomputes validity against current state.
    /// </summary>
    private string ComposeAuditReport(ScanAudit? audit)
    {
        if (audit == null) return L("No full scan report available yet.", "Noch kein vollständiger Scanbericht vorhanden.", "Brak raportu pełnego skanu.");
        bool valid = ValidateAudit(audit);
        return L("Account", "Konto", "Konto") + ": " + audit.Account + "\n" +
               L("Status", "Status", "Status") + ": " + L(valid ? "● LOCAL CHECKSUM OK" : "● INCOMPLETE / CHANGED", "", "") + "\n" +
               L("Pages", "Seiten", "Strony") + ": " + audit.Pages.ToString("N0", DateCulture()) + "\n" +
               L("TRANSACTIONS", "TRANSAKTIONEN", "TRANSAKCJE") + ": " + audit.TransactionCount.ToString("N0", DateCulture()) + "\n" +
               L("Added since full scan", "", "") + ": " + RecordedSinceFullScan().ToString("N0", DateCulture()) + "\n" +
               L("Online page hint (not scanned)", "", "") + ": " + (livePaginationHint > 0 ? livePaginationHint.ToString("N0", DateCulture()) : "—") +
               " (" + (livePaginationObservedUtc == DateTime.MinValue ? "unknown" : FormatUtcAudit(livePaginationObservedUtc)) + ")\n" +
               L("LAST FULL SCAN (UTC)", "LETZTER VOLLSCAN (UTC)", "OSTATNI PEŁNY SKAN (UTC)") + ": " + FormatUtcAudit(audit.CompletedAtUtc) + "\n" +
               L("LAST LIVE UPDATE (UTC)", "LETZTES LIVE-UPDATE (UTC)", "OSTATNIA AKTUALIZACJA (UTC)") + ": " + FormatUtcAudit(audit.LastLiveUpdateUtc) + "\n" +
               "SHA-256: " + audit.Checksum + "\n\n" + L("A local checksum confirms stored data consistency, not the completeness or accuracy of MakerWorld's website.", "Die lokale Prüfsumme bestätigt die gespeicherten Daten, nicht die Vollständigkeit oder Richtigkeit der MakerWorld-Website.", "Lokalna suma kontrolna potwierdza spójność zapisanych danych, nie kompletność ani poprawność strony MakerWorld.");
    }

    /// <summary>
    /// Marks the event handled, then redraws and shows the audit panel.
    /// </summary>
    private void AuditButton_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        RefreshAuditPresentation();
    }

    /// <summary>
    /// The in-memory audit is preferred, and the stored copy is read only when none exists.
    /// </summary>
    private void RefreshAuditPresentation()
    {
        ScanAudit? audit = lastScanAudit ?? ReadScanAudit();
        bool valid = audit != null && ValidateAudit(audit);
        AuditAccountValue.Text = audit?.Account ?? creatorName;
        AuditStatusValue.Text = audit == null
            ? L("NO REPORT YET", "NOCH KEIN BERICHT", "BRAK RAPORTU")
            : (valid
                ? L("● LOCAL CHECKSUM OK", "● LOKALE PRÜFUNG OK", "● SPÓJNOŚĆ DANYCH OK")
                : L("● INCOMPLETE / CHANGED", "● UNVOLLSTÄNDIG / GEÄNDERT", "● NIEPEŁNY / ZMIENIONY"));
        // A valid audit uses the accent resource; anything else, including no audit, uses an amber
        // brush.
        AuditStatusValue.Foreground = valid
            ? (Brush)FindResource("AccentBrightBrush")
            : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F4B45B"));
        AuditPagesValue.Text = audit?.Pages.ToString("N0", DateCulture()) ?? "—";
        AuditOnlinePagesValue.Text = L("Online page hint (not scanned)", "Seitenhinweis (nicht geprüft)", "Strony LIVE (nieprzeskanowane)") + ": " + (livePaginationHint > 0 ? livePaginationHint.ToString("N0", DateCulture()) : "—");
        AuditRowsValue.Text = audit?.TransactionCount.ToString("N0", DateCulture()) ?? "—";
        AuditLastScanValue.Text = audit != null && audit.CompletedAtUtc != DateTime.MinValue ? audit.CompletedAtUtc.ToString("G", DateCulture()) + " UTC" : "—";
        AuditLiveValue.Text = audit != null && audit.LastLiveUpdateUtc != DateTime.MinValue ? audit.LastLiveUpdateUtc.ToString("G", DateCulture()) + " UTC" : "—";
        // A null audit makes Checksum null, so the dash is shown.
        AuditHashValue.Text = string.IsNullOrWhiteSpace(audit?.Checksum) ? "—" : audit.Checksum;
        AuditNoteValue.Text = L("A local checksum confirms stored data consistency, not the completeness or accuracy of MakerWorld's website.", "Die Prüfsumme bestätigt die Konsistenz lokaler Daten, nicht die Vollständigkeit der MakerWorld-Transaktionen.", "Suma kontrolna potwierdza spójność lokalnych danych, ale nie gwarantuje kompletności transakcji MakerWorld.");
        // The line about current history and additions since the full scan is added only for
        // completed audits.
        if (audit != null && audit.Completed) AuditNoteValue.Text += "\n" + L("Current saved history", "Aktuell gespeicherter Verlauf", "Aktualna zapisana historia") + ": " + state.Transactions.Count.ToString("N0", DateCulture()) + "   •   " + L("Added since full scan", "Seit Vollscan ergänzt", "Dodano od pełnego skanu") + ": +" + RecordedSinceFullScan().ToString("N0", DateCulture()) + "   •   " + L("Online page hint (not scanned)", "Seitenhinweis (nicht geprüft)", "Strony LIVE (nieprzeskanowane)") + ": " + (livePaginationHint > 0 ? livePaginationHint.ToString("N0", DateCulture()) : "—");
        // Pause details, with page progress and the pause reason, are added only while
        // historyAuditPhase is "manual_paused".
        if (historyAuditPhase == "manual_paused") AuditNoteValue.Text += "\n" + L("MANUAL RESCAN PAUSED", "", "") + ". " +
            L("Read progress only. Showing the last committed history.", "Lesefortschritt. Angezeigt wird der zuletzt bestätigte Verlauf.", "Postęp odczytu. Wyświetlana jest ostatnia zatwierdzona historia.") + " " +
            F("{0} pages • {1} transactions", historyAuditPage.ToString("N0", DateCulture()) + "/" + historyAuditTotalPages.ToString("N0", DateCulture()), historyAuditUnique) + "\n" +
            L("Technical details", "", "") + ": " + manualAuditPauseReason;
        AuditCopyLabel.Text = L("COPY REPORT", "BERICHT KOPIEREN", "KOPIUJ RAPORT");
        AuditChromeTitle.Text = "●  LANDEREN  /  " + L("SCAN AUDIT", "SCAN-PRÜFUNG", "RAPORT SKANU");
        AuditRescanLabel.Text = L("RESCAN", "NEU SCANNEN", "SKANUJ");
        AuditExportLabel.Text = L("EXPORT", "EXPORT", "EKSPORT");
        AuditImportLabel.Text = L("IMPORT", "IMPORT", "IMPORT");
        // The panel is shown first and then the close button is focused.
        ShowAuditWithMotion();
        AuditCloseButton.Focus();
    }
}
