/*
 * Handles the dashboard's upkeep: the milestone overlay and its sound, a watchdog that rates how
 * old the last profile sync is and asks the embedded engine for a retry, once-a-day verified
 * backups, tap and click navigation across the window, theme and language switching, time-zone
 * refreshes, and lookup of account folders by a hashed creator id. ShowMilestone and
 * UpdateWatchdog re-invoke themselves on the dispatcher when called from another thread. The
 * watchdog shares lastMainSync, recoveryAttemptedSinceLastSync and lastRecoveryAttempt with its
 * recovery path. lastBackupDay keeps unforced backups to one check per day.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DrawingColor = System.Drawing.Color;

namespace MakerWorldMonitor;

public partial class MainWindow : Window
{
    private void ShowMilestone(string label, decimal value)
    {
        // Invoke is synchronous, so a background caller waits until the overlay has been set up on
        // the UI thread.
        if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => ShowMilestone(label, value)); return; }

        MilestoneValueText.Text = value.ToString("N0", DateCulture());
        // The untranslated label is kept, while the text shown is run through L.
        lastMilestoneKey = label;
        MilestoneLabelText.Text = L(label) + " • " + L("MILESTONE UNLOCKED");
        MilestoneOverlay.Visibility = Visibility.Visible;
        // Opacity starts at 0 so the overlay fades in rather than appearing at full strength for a
        // frame.
        MilestoneOverlay.Opacity = 0;

        var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(260));
        MilestoneOverlay.BeginAnimation(OpacityProperty, fadeIn);

        PlayMilestoneSound();

        // The overlay stays for 3.6 s from the start of the 260 ms fade-in, then fades out over
        // 500 ms and is collapsed once that fade completes.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3.6) };
        timer.Tick += (_, _) =>
        {
            // The timer is stopped on its first tick, so the fade-out runs only once.
            StopTransientTimer(timer);
            var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(500));
            fadeOut.Completed += (_, _) => MilestoneOverlay.Visibility = Visibility.Collapsed;
            MilestoneOverlay.BeginAnimation(OpacityProperty, fadeOut);
        };
        StartTransientTimer(timer);
    }

    private void PlayMilestoneSound()
    {
        // No sound at all while night mode is active.
        if (IsNightModeActive()) return;
        try
        {
            // The three ascending tones (frequency in Hz, duration in ms) play on a pool thread
            // because Console.Beep and Thread.Sleep block. The token is checked before each tone,
            // so cancellation stops the tune before the next tone.
            windowTasks.Run("milestone-sound",
                token => Task.Run(
                    () =>
                    {
                        token.ThrowIfCancellationRequested();
                        Console.Beep(880, 70);
                        Thread.Sleep(25);
                        token.ThrowIfCancellationRequested();
                        Console.Beep(1175, 85);
                        Thread.Sleep(25);
                        token.ThrowIfCancellationRequested();
                        Console.Beep(1568, 110);
                    },
                    token));
        }
        catch
        {
        }
    }

    private void UpdateWatchdog()
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(UpdateWatchdog);
            return;
        }

        // MinValue means no sync has happened yet; the waiting message appears only once 3 minutes
        // have passed since startup.
        if (lastMainSync == DateTime.MinValue)
        {
            if ((DateTime.Now - startTime).TotalMinutes >= 3)
            {
                StatusText.Text = L("● WAITING FOR MAKERWORLD DATA", "● WARTE AUF MAKERWORLD-DATEN", "● OCZEKIWANIE NA DANE MAKERWORLD");
            }
            return;
        }

        var age = DateTime.Now - lastMainSync;
        // A negative age means the stored sync time is ahead of the clock. Only one retry is
        // requested until the flag is cleared, and the status text is left unchanged.
        if (age < TimeSpan.Zero)
        {
            if (!recoveryAttemptedSinceLastSync)
            {
                recoveryAttemptedSinceLastSync = true;
                hiddenEngine?.RequestSafeRetry();
                App.Log("CLOCK ADJUSTMENT: future session timestamp; refreshing profile/cash on existing loop, saved history retained.");
            }
            return;
        }

        // Status bands by age: under 6 minutes is fresh, 6 to under 12 is delayed, and 12 or more
        // is stale. For example, an age of 8 minutes shows DATA DELAY with the sync time.
        if (age.TotalMinutes < 6)
        {
            StatusText.Text = L("● PROFILE SYNC", "● PROFIL AKTUALISIERT", "● SYNCHRONIZACJA PROFILU") + "  •  " + lastMainSync.ToString("T", DateCulture());
            return;
        }

        StatusText.Text = age.TotalMinutes < 12
            ? L("● DATA DELAY", "● DATEN VERZÖGERT", "● OPÓŹNIENIE DANYCH") + "  •  " + lastMainSync.ToString("T", DateCulture())
            : L("● DATA STALE • RETRYING", "● DATEN VERALTET • ERNEUTER VERSUCH", "● NIEAKTUALNE DANE • PONAWIANIE");

        // For a stale age, say 15 minutes, recovery runs only if the flag is unset and the last
        // attempt was at least 10 minutes ago. Once set, the flag blocks further recoveries from
        // here.
        if (age.TotalMinutes >= 12 && !recoveryAttemptedSinceLastSync)
        {
            var since = DateTime.Now - lastRecoveryAttempt;
            if (since.TotalMinutes >= 10)
            {
                recoveryAttemptedSinceLastSync = true;
                lastRecoveryAttempt = DateTime.Now;
                RecoverMakerWorld();
            }
        }
    }

    private void RecoverMakerWorld()
    {
        // Before the engine exists, recovery only logs. The flag has already been set by the
        // caller.
        if (hiddenEngine == null)
        {
            App.Log("WATCHDOG: embedded engine not yet initialized; awaiting startup.");
            return;
        }
        hiddenEngine.RequestSafeRetry();
        App.Log("WATCHDOG: scheduled fresh profile/cash reads in the existing WebView2 loop; transaction polling continues normally.");
    }

    private void BackupStateIfNeeded(bool force)
    {
        try
        {
            // These early exits apply even when force is true. Force only skips the empty-state
            // check and the once-per-day checks.
            if (accountDataFile is null) return;
            if (stateWriteBlocked) return;
            // A state with no completed import and no transactions has nothing worth backing up.
            if (!force && !state.ImportComplete && state.Transactions.Count == 0) return;
            // The invariant yyyy-MM-dd day key matches the date part of the backup file names.
            var day = UserNow().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (!force && lastBackupDay == day) return;

            var source = new VerifiedHistoryStore(DataFile);
            // The backup is taken from the committed file on disk, audited with AuditHash, not
            // from the in-memory state.
            var sourceStatus = source.Read(
                txs => AuditHash(txs), out var sourceState, out var sourceAudit);

            // Only a freshly loaded or recovered-previous generation whose audit completed counts
            // as a source.
            if ((sourceStatus != VerifiedHistoryStore.ReadResult.Loaded &&
                 sourceStatus != VerifiedHistoryStore.ReadResult.RecoveredPrevious) ||
                !sourceAudit.Completed) { App.Log("BACKUP SKIPPED: source does not have a verified committed generation"); return; }
            // If memory holds transactions but disk shows none, no backup is made, so an empty
            // file never becomes the day's restore point.
            if (state.Transactions.Count > 0 && sourceState.Transactions.Count == 0) return;

            Directory.CreateDirectory(BackupDir);

            // Each day keeps one successful restore point. Normal changes reuse it.
            if (!force && Directory.GetFiles(BackupDir, "data-v08_" + day + "_*.json").Any(file => source.TryReadVerifiedBackup(
                file, txs => AuditHash(txs), out _, out _)))
            {
                // A verified backup for today already exists, so only the day is recorded.
                lastBackupDay = day;
                return;
            }

            // The yyyy-MM-dd_HHmmss_fff stamp keeps names unique and still matches the day pattern
            // above.
            string backupFile = Path.Combine(BackupDir, $"data-v08_{UserNow():yyyy-MM-dd_HHmmss_fff}.json");
            // On failure lastBackupDay stays unchanged, so the next call tries again.
            if (!source.CreateVerifiedBackup(backupFile, txs => AuditHash(txs), out string backupReason)) throw new IOException("Verified backup failed: " + backupReason);
            lastBackupDay = day;

            App.Log("ACCOUNT BACKUP OK: " + backupFile);
        }
        catch (Exception ex)
        {
            // Every failure is logged here and not rethrown, so backup problems never reach the
            // caller.
            App.Log("BACKUP ERROR: " + ex);
        }
    }

    /// <summary>
    /// Walks up from the hit element through the visual tree, or the logical tree for non-visual
    /// content, and returns true on the first named control or interactive control type.
    /// GoalContentScroll is not counted, so taps on the goal scroller still navigate.
    /// </summary>
    private bool IsInteractiveControl(object originalSource)
    {
        var source = originalSource as DependencyObject;
        while (source is not null)
        {
            if (source == TopModelsList || source == TodayBoostsList || source == ThemeButton || source == ThemePopup
                || source == PetTrack || source == PetImage) return true;
            if (source is ButtonBase or ScrollBar or Thumb or TextBoxBase or Selector
                || (source is ScrollViewer && source != GoalContentScroll) || source is Slider or HwndHost) return true;
            source = source is Visual or Visual3D
                ? VisualTreeHelper.GetParent(source)
                : LogicalTreeHelper.GetParent(source);
        }
        return false;
    }

    private void List_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
    {
        // Handling the feedback stops WPF from shifting the whole window when a touch scroll hits
        // a list's end.
        e.Handled = true;
    }

    private void Window_TouchDown(object sender, TouchEventArgs e)
    {
        // While an overlay or the sign-in surface is visible, touches go to that surface.
        if (AuditOverlay.Visibility == Visibility.Visible || PrivacyOverlay.Visibility == Visibility.Visible
            || AuthBrowserSurface.Visibility == Visibility.Visible) return;
        if (IsInteractiveControl(e.OriginalSource)) return;
        NavigateByPosition(e.GetTouchPoint(this).Position.X);
        e.Handled = true;
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (AuditOverlay.Visibility == Visibility.Visible || PrivacyOverlay.Visibility == Visibility.Visible
            || AuthBrowserSurface.Visibility == Visibility.Visible) return;
        // A press on a control keeps its normal behavior instead of changing screens.
        if (IsInteractiveControl(e.OriginalSource)) return;
        // WPF can also promote the same touch to a mouse event. Ignore stylus-promoted mouse messages
        // so every physical touch creates exactly one screen step regardless of touch timing or drag.
        if (e.StylusDevice is not null) return;
        NavigateByPosition(e.GetPosition(this).X); // whole dashboard is the navigation/action surface
    }

    private void NavigateByPosition(double x)
    {
        // Width is 0 before the first layout, so no direction can be computed.
        if (ActualWidth <= 0) return;
        ChangeScreen(ScreenNavigation.DirectionForX(x, ActualWidth));
    }

    private void ChangeScreen(int direction)
    {
        // Direction 0 means no change. Navigation is also blocked during shutdown, any overlay, or
        // the startup splash.
        if (direction == 0 || shutdownRequested || AuditOverlay.Visibility == Visibility.Visible || PrivacyOverlay.Visibility == Visibility.Visible || AuthBrowserSurface.Visibility == Visibility.Visible || StartupSplash.Visibility == Visibility.Visible)
            return;
        // 5 is passed along with the current screen, matching the five next-screen captions set in
        // ApplyLanguage.
        NavigateToScreen(NavigationTransitionState.Next(currentScreen, direction, 5), direction, true);
    }

    private void ThemeButton_Click(object sender, RoutedEventArgs e)
    {
        ThemePopup.IsOpen = !ThemePopup.IsOpen;
        e.Handled = true;
    }

    private void ThemeOption_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button) return;
        // A button without a Tag falls back to the AMBER theme.
        string themeName = button.Tag?.ToString() ?? "AMBER";
        ApplyTheme(themeName, true);
        state.Theme = themeName;
        ThemePopup.IsOpen = false;
        // State is saved only once the window has loaded.
        if (IsLoaded) SaveState(null);
        e.Handled = true;
    }

    /// <summary>
    /// German and Polish texts default to empty strings when a caller gives only English.
    /// </summary>
    private string L(string en, string de = "", string pl = "") => ObdazoLocale.Text(language, en, de, pl);
    private string FormatLocalizedPoints(decimal value) => PointAmounts.Format(value, DateCulture());
    /// <summary>
    /// Rounds half away from zero, so 2.5 shows as 3.
    /// </summary>
    private string FormatDisplayWholePoints(decimal value) => decimal.Round(value, 0, MidpointRounding.AwayFromZero).ToString("N0", DateCulture());
    private string FormatSummaryPoints(decimal value)
    {
        // Whole values drop the decimals: 12.345 rounds to 12.35 and shows as N2, while 12.001
        // rounds to 12.00, equals its truncation, and shows as 12.
        decimal rounded = decimal.Round(value, 2, MidpointRounding.AwayFromZero);
        return rounded.ToString(rounded == decimal.Truncate(rounded) ? "N0" : "N2", DateCulture());
    }
    private CultureInfo DateCulture() => ObdazoLocale.Culture(language);

    private void ApplyAnalyticsLanguage()
    {
        // A null guard for calls made before the named analytics controls exist.
        if (AnalyticsTitleLabel == null) return;
        AnalyticsTitleLabel.Text = L("7-DAY PERFORMANCE", "7-TAGE-ÜBERSICHT", "WYNIKI Z 7 DNI");
        AnalyticsSubtitleLabel.Text = L("DAILY ANALYTICS  /  GMT", "TAGESSTATISTIK  /  GMT", "STATYSTYKI DZIENNE  /  GMT");
        AnalyticsPrintsLabel.Text = AnalyticsPrintsHeader.Text = L("PRINTS", "DRUCKE", "WYDRUKI");
        AnalyticsDownloadsLabel.Text = AnalyticsDownloadsHeader.Text = L("DOWNLOADS", "DOWNLOADS", "POBRANIA");
        AnalyticsFollowersLabel.Text = AnalyticsFollowersHeader.Text = L("FOLLOWERS", "FOLLOWER", "OBSERWUJĄCY");
        AnalyticsViewsLabel.Text = AnalyticsViewsHeader.Text = L("VIEWS", "AUFRUFE", "WYŚWIETLENIA");
        AnalyticsDateHeader.Text = L("DATE (GMT)", "DATUM (GMT)", "DATA (GMT)");
        RefreshSevenDayAnalytics();
    }

    private void ApplyLanguage()
    {
        App.UiLanguage = language;
        LanguageLabel.Text = language;
        TrayMinimizeButton.ToolTip = L("Minimize to System Tray", "In den Infobereich minimieren", "Minimalizuj do zasobnika");
        FullscreenButton.ToolTip = L("Maximize / Restore (F11 = borderless fullscreen)", "Maximieren / Wiederherstellen (F11 = Vollbild)", "Maksymalizuj / Przywróć (F11 = pełny ekran)");
        ExitApplicationButton.ToolTip = L("Exit application", "Anwendung beenden", "Zamknij aplikację");
        historyWindow?.ApplyLanguage(language);
        // Each Labels entry is looked up by name. Names that are not a TextBlock are skipped. The
        // tooltip repeats the text because it may be cut off with an ellipsis.
        foreach (var (name, values) in Labels)
        {
            if (FindName(name) is TextBlock textBlock)
            {
                textBlock.Text = ObdazoLocale.Text(language, values[0], values[1], values[2]);
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                textBlock.ToolTip = textBlock.Text;
                // Only the cash label and the TodayReward and TodayBoost labels may wrap.
                textBlock.TextWrapping = name == "CashValueLabel" || name.StartsWith("TodayReward", StringComparison.Ordinal) ||
                    name.StartsWith("TodayBoost", StringComparison.Ordinal) ? TextWrapping.Wrap : TextWrapping.NoWrap;
            }
        }
        foreach (var (element, english) in new[] { (ExpensesTabLabel, "EXPENSES"), (ExpensesTimeHeaderLabel, "DATE"), (ExpensesDetailsHeaderLabel, "TRANSACTION"), (ExpensesPointsHeaderLabel, "POINTS"), (TotalExpenseCountLabel, "TOTAL EXPENSE TRANSACTIONS"), (TotalExpensePointsLabel, "TOTAL POINTS SPENT") })
            element.Text = ObdazoLocale.Text(language, english, "", "");
        NextLiveLabel.Text = NavigationLocale.Text(language, 0);
        NextDailyLabel.Text = NavigationLocale.Text(language, 1);
        NextModelsLabel.Text = NavigationLocale.Text(language, 2);
        NextAnalyticsLabel.Text = NavigationLocale.Text(language, 3);
        NextGoalLabel.Text = NavigationLocale.Text(language, 4);
        // After the texts change, each screen is rebuilt so that formatted numbers and dates pick
        // up the new culture.
        RefreshNavigationCaptions();
        UpdateCreatorName();
        UpdateConnectionStatus();
        UpdateFirstScanUi();
        if (DailySubtitleLabel != null)
            DailySubtitleLabel.Text = creatorName + " / " + ObdazoTimeZones.DisplayZone.Id;
        if (GoalSubtitleDynamic != null) GoalSubtitleDynamic.Text = creatorName + " / " + L("TARGET TRACKER", "ZIEL-TRACKER", "ŚLEDZENIE CELU");
        ApplyAnalyticsLanguage();
        RefreshDailyScreen();
        RefreshAnalytics();
        UpdateGoal();
        RefreshTodayBoosts();
        RefreshTopModels();
        UpdateModelsTab(false);
        if (PrivacyOverlay.Visibility == Visibility.Visible) UpdatePrivacyLanguage();
        RefreshPresentationLanguage();
        UpdateNightMode();
    }

    private void ReconnectButton_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        App.Log("AUTH: reconnect requested from dashboard; user interaction only.");
        // Sign-in is started only from this click, never automatically.
        hiddenEngine?.RequestInteractiveSignIn();
    }

    private void TimeZoneSettings_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new TimeZoneSettingsDialog(language, state.Theme) { Owner = this };
        // Only a confirmed dialog (true) refreshes anything. Stored history is re-presented, not
        // rewritten.
        if (ShowWithDashboardDim(dialog) != true) return;
        App.Log($"TIMEZONE PREFERENCES: display={ObdazoTimeZones.DisplayZone.Id}, transactionSource={ObdazoTimeZones.TransactionZone.Id}; no history rewrite");
        RefreshTransactionTimePresentation();
    }

    private void OnTimePreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
    {
        // Only General and Locale preference changes are treated as possible time or region
        // changes.
        if (e.Category is Microsoft.Win32.UserPreferenceCategory.General or Microsoft.Win32.UserPreferenceCategory.Locale)
            OnSystemTimeChanged(sender, e);
    }

    private void OnSystemTimeChanged(object sender, EventArgs e)
    {
        if (Dispatcher.HasShutdownStarted) return;
        // Queued with BeginInvoke because the event may fire off the UI thread. ClearCachedData
        // makes TimeZoneInfo reread the system zone.
        Dispatcher.BeginInvoke(() =>
        {
            if (shutdownRequested) return;
            TimeZoneInfo.ClearCachedData();
            RefreshTransactionTimePresentation();
        });
    }

    private void RefreshTransactionTimePresentation()
    {
        // The daily totals are rebuilt for the reward day of the current UTC time, and the same
        // instant is used to redraw the daily screen.
        var now = DateTime.UtcNow;
        RebuildDailyFromTransactions(MakerWorldRewardDay.FromUtc(now));
        RefreshDailyScreen(now);
        RefreshTodayBoosts();
        UpdateModelsTab(false);
        UpdateCreatorName();
        historyWindow?.SetEntries(GetTodayRewardHistory());
    }

    private void UpdateCreatorName()
    {
        if (CreatorNameText != null)
        {
            CreatorNameText.Text = creatorName;
            // Example: a width of 1200 gives 294 (within 210–345). A 10-character name has a
            // ceiling of 36, and 294/(10×0.64)≈45.9 is clamped to 36. A 25-character name has a
            // ceiling of 25, and 294/16≈18.4 is raised to 19.
            double maximumWidth = Math.Clamp((ActualWidth > 0 ? ActualWidth : Width) * 0.245, 210, 345);
            double ceiling = creatorName.Length > 21 ? 25 : creatorName.Length > 16 ? 30 : 36;
            double fontSize = Math.Clamp(maximumWidth / (Math.Max(1, creatorName.Length) * 0.64), 19, ceiling);
            CreatorNameText.MaxWidth = maximumWidth;
            CreatorNameText.FontSize = fontSize;
        }
        if (DailySubtitleLabel != null) DailySubtitleLabel.Text = creatorName + " / " + ObdazoTimeZones.DisplayZone.Id;
        if (GoalSubtitleDynamic != null) GoalSubtitleDynamic.Text = creatorName + " / " + L("TARGET TRACKER", "ZIEL-TRACKER", "ŚLEDZENIE CELU");
    }
    private static string StableCreatorHash(string id)
    {
        // Returns null for ids that fail CreatorIdentityPolicy. Otherwise it returns the SHA-256
        // of the prefixed UTF-8 id as uppercase hex.
        if (!CreatorIdentityPolicy.IsValidId(id)) return null;
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("MakerWorldUserId-v1:" + id)));
    }

    private static bool IdentityMarkerMatches(string folder, string hash)
    {
        // Requires both the marker file and an ordinal match of the effective hash. Any exception
        // logs only its type and counts as no match.
        try { return (File.Exists(Path.Combine(folder, "creator-stable-id-v3.9.6.txt")) &&
                      string.Equals(CreatorIdentityMarker.EffectiveHash(folder), hash, StringComparison.Ordinal)); }
        catch (Exception ex) { App.Log("ACCOUNT IDENTITY: alias check failed: " + ex.GetType().Name); return false; }
    }

    private string FindStableAccountDirectory(string hash)
    {
        string accounts = Path.Combine(dataDir, "Accounts");
        if (!Directory.Exists(accounts)) return null;
        try
        {
            // Only folders holding the data file or a store manifest are considered. Take(2) is
            // enough to tell one match from several.
            var matches = Directory.EnumerateDirectories(accounts).Where(folder =>
                (File.Exists(Path.Combine(folder, "data-v08.json")) || new VerifiedHistoryStore(
                    Path.Combine(folder, "data-v08.json")).HasManifest) &&
                IdentityMarkerMatches(folder, hash)).Take(2).ToArray();
            // Exactly one match is returned. Zero or several give null, so the caller never has to
            // choose between folders.
            if (matches.Length == 1) return matches[0];
            if (matches.Length > 1) App.Log("ACCOUNT IDENTITY: duplicate identity across account directories; refusing automatic selection");
        }
        catch (Exception ex) { App.Log("ACCOUNT IDENTITY: sidecar lookup failed: " + ex.GetType().Name); }
        return null;
    }

    private void SaveStableAccountIdentity(string hash, string destination)
    {
        if (stateWriteBlocked) return;
        try
        {
            string marker = Path.Combine(Path.GetDirectoryName(destination), "creator-stable-id-v3.9.6.txt");
            // An existing marker is never overwritten. The marker goes beside the destination
            // file.
            if (File.Exists(marker)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(marker));
            File.WriteAllText(marker, hash);
        }
        catch (Exception ex) { App.Log("ACCOUNT IDENTITY: sidecar save failed: " + ex.Message); }
    }

    private void RefreshAuditDisplayName(string name)
    {
        // Skips when there is no valid audit or the name already matches, ignoring case.
        if (lastScanAudit == null || !ValidateAudit(lastScanAudit) ||
            string.Equals(lastScanAudit.Account, name, StringComparison.OrdinalIgnoreCase)) return;
        lastScanAudit.Account = name;
        // A failed save is only logged, and the in-memory label keeps the new name.
        if (!SaveState(null)) App.Log("ACCOUNT IDENTITY: audit label update not committed.");
    }
}
