/*
 * Manages reward notifications for the main window, and runs its construction, startup and
 * two-pass shutdown. A live reward enters through ShowTrayRewardNotification. It is either held in
 * a grouping accumulator that a 30-second timer flushes, or placed straight on
 * pendingNotifications. ShowNextQueuedNotification then shows queued items one at a time, as a
 * themed window or as a native tray balloon gated by a 6-second timer. Reward history is read from
 * state under stateLock and pushed to the tray menu and the history window. The constructor
 * assigns every field before building the UI, and the first Closing event is cancelled until
 * background work has stopped and Close is issued again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MakerWorldMonitor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Any style other than "WINDOWS" selects the themed window. The tray check marks are
        /// refreshed before the choice is persisted.
        /// </summary>
        private void ChangeNotificationStyle(string style)
        {
state.NotificationStyle = style;
            RefreshTrayHistoryState();
            SaveState();
            App.Log("NOTIFICATION STYLE: " + style);
        }

        /// <summary>
        /// Builds today's list from the durable transactions, not from NotificationHistory. It
        /// keeps only positive rewards with a known OccurredAt whose reward day equals today's. The
        /// newest accounting instant comes first, and ties are ordered by ordinal Id, so two
        /// rewards at the same instant with Ids "b" and "a" always list "a" first. The result is a
        /// new list made under the lock, so callers can use it after the lock is released.
        /// </summary>
        private List<NotificationHistoryEntry> GetTodayRewardHistory()
        {
            // The reward day is taken from the UTC clock before the lock is entered, so the work
            // done under the lock stays short.
            DateTime rewardDay = RewardToday();
            lock (stateLock)
            {
                return state.Transactions.Values
                    .Where(t => t.Points > 0
                        && t.OccurredAt != DateTime.MinValue
                        && RewardDate(t) == rewardDay)
                    .OrderByDescending(TransactionTime.AccountingInstant)
                    .ThenBy(t => t.Id, StringComparer.Ordinal)
                    .Select(t => new NotificationHistoryEntry
                    {
                        TransactionId = t.Id,
                        Kind = RewardKindLabel(t.Kind),
                        Model = string.IsNullOrWhiteSpace(t.Name) ? "MakerWorld" : t.Name.Trim(),
                        Points = t.Points,
                        OccurredAt = t.OccurredAt,
                        OccurredAtUtc = t.EventInstantUtc,
                        LegacyDisplayUtc = t.LegacyAccountingUtc,
                        RecordedAt = t.RecordedAt,
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// The count shown is today's reward count from the transactions, not the length of the
        /// stored notification list. Each tray item is touched only if it exists. The two style
        /// items are set from the same comparison, so exactly one of them is checked.
        /// </summary>
        private void RefreshTrayHistoryState()
        {
            int historyCount = GetTodayRewardHistory().Count;
            if (trayHistoryItem != null)
                trayHistoryItem.Text = ObdazoLocale.TrayText(language,"Notification History") + " (" + historyCount + ")";
            if (trayStyledItem != null)
                trayStyledItem.Checked = state.NotificationStyle != "WINDOWS";
            if (trayNativeItem != null)
                trayNativeItem.Checked = state.NotificationStyle == "WINDOWS";
        }

        /// <summary>
        /// Adds newly seen live rewards to the persisted notification list. Entries with
        /// non-positive points or a blank Id are skipped, and so are Ids already in the list; a
        /// repeat within the same batch is caught because earlier items were already inserted.
        /// Saving and UI refresh happen outside the lock, and only when at least one entry was
        /// added.
        /// </summary>
        private void RecordLiveNotifications(List<TransactionRecord> liveEvents)
        {
            int added = 0;
            lock (stateLock)
            {
                state.NotificationHistory ??= new List<NotificationHistoryEntry>();
                // The events are walked from oldest to newest and each is inserted at index 0, so
                // the newest reward ends up first.
                foreach (var tx in liveEvents.OrderBy(t => t.OccurredAt))
                {
                    if (tx.Points <= 0 || string.IsNullOrWhiteSpace(tx.Id)) continue;
                    if (state.NotificationHistory.Any(n => n.TransactionId == tx.Id)) continue;
                    state.NotificationHistory.Insert(0, new NotificationHistoryEntry
                    {
                        TransactionId = tx.Id,
                        Kind = RewardKindLabel(tx.Kind),
                        Model = string.IsNullOrWhiteSpace(tx.Name) ? "MakerWorld" : tx.Name.Trim(),
                        Points = tx.Points,
                        OccurredAt = tx.OccurredAt,
                        OccurredAtUtc = tx.EventInstantUtc,
                        RecordedAt = DateTime.Now,
                    });
                    added++;
                }
                // Keeps only the 50 newest entries at the front. For example, 48 stored entries
                // plus 5 new ones make 53, and the 3 oldest at the end are removed.
                if (state.NotificationHistory.Count > 50)
                    state.NotificationHistory.RemoveRange(50, state.NotificationHistory.Count - 50);
            }
            if (added > 0)
            {
                RefreshTrayHistoryState();
                SaveState();
                // The open history window is given today's list from the transactions, the same
                // source the tray count uses, rather than NotificationHistory.
                historyWindow?.SetEntries(GetTodayRewardHistory());
                App.Log($"NOTIFICATION HISTORY: +{added}, total={state.NotificationHistory.Count}");
            }
        }

        /// <summary>
        /// Allows only one history window: a second request just activates the existing one. The
        /// Closed handler clears the field, so the next request builds a fresh window with current
        /// entries. Topmost follows borderless fullscreen so the window is not hidden behind the
        /// main window. Viewport placement is applied before Show.
        /// </summary>
        private void ShowNotificationHistory()
        {
            if (historyWindow != null)
            {
                historyWindow.Activate();
                return;
            }
            historyWindow = new NotificationHistoryWindow(GetTodayRewardHistory(), state.Theme,language,ShowDashboard);
            historyWindow.Topmost = isBorderlessFullscreen;
            historyWindow.Closed += (_, _) => historyWindow = null;
            DialogViewport.Apply(historyWindow,this);
            historyWindow.Show();
            historyWindow.Activate();
        }





        /// <summary>
        /// Entry point for reward popups. A gain that is NaN, infinite or not positive is ignored,
        /// and so is any call made while the tray is closing. A test skips the suppression check,
        /// the counters and grouping, and goes straight to the queue. A live reward that cannot be
        /// shown automatically returns before the hidden counters change.
        /// </summary>
        private void ShowTrayRewardNotification(double gain, string detail, bool isTest, int rewardCount = 1)
        {
            if (!double.IsFinite(gain) || gain <= 0 || trayClosing) return;
            if (!isTest && !CanShowAutomaticDesktopNotification)
            {
                App.Log($"NOTIFICATION SUPPRESSED: automatic reward +{gain:0.##}; hidden={isHiddenToTray}, visible={IsVisible}");
                return;
            }
            if (!isTest)
            {
                // A rewardCount of zero or less still counts as one reward. For example,
                // rewardCount 0 with gain 2.5 adds 1 to the count and 2.5 to the points.
                hiddenRewardsCount += Math.Max(1, rewardCount);
                hiddenRewardsPoints += gain;
                if (!rewardPresentation.TrayNotifications)
                {
                    App.Log("REWARD POPUP DISABLED: new reward saved; UI notification suppressed.");
                    return;
                }
                if (rewardPresentation.GroupTrayRewards)
                {
                    groupedTray.Add(gain, detail, Math.Max(1, rewardCount));
                    // The timer is started only when it is idle, so the first reward of a burst
                    // fixes the flush time. Rewards arriving at 0 s, 10 s and 25 s are all flushed
                    // together at 30 s.
                    if (!groupedTrayTimer.IsEnabled) groupedTrayTimer.Start();
                    App.Log($"TRAY GROUP PENDING: events={groupedTray.Count}, points={groupedTray.Points:0.##}; flush in <=30s");
                    return;
                }
            }
            EnqueueDesktopReward(gain, detail, isTest);
        }
        /// <summary>
        /// The timer is stopped and the accumulator is drained before the checks. If notifications
        /// are disabled or cannot be shown, the drained group is discarded rather than kept for
        /// later. The summary is queued as a live item, so it passes the same checks again when it
        /// is dequeued.
        /// </summary>
        private void FlushGroupedTrayNotification()
        {
            groupedTrayTimer.Stop();
            var flushed = groupedTray.Drain();
            if (flushed.Count <= 0 || !rewardPresentation.TrayNotifications || !CanShowAutomaticDesktopNotification) return;
            string summaryDetail = RewardVisualAccumulator.Detail(flushed.Count, flushed.Detail);
            EnqueueDesktopReward(flushed.Points, summaryDetail, false);
            App.Log($"TRAY GROUP FLUSH: {flushed.Count} events, +{flushed.Points:0.##} points (UI only)");
        }
        /// <summary>
        /// Queues the item and then tries to show it. If a notification is already displayed, the
        /// show attempt returns at once, so popups never overlap.
        /// </summary>
        private void EnqueueDesktopReward(double gain, string detail, bool isTest)
        {
            pendingNotifications.Enqueue((gain, detail, isTest));
            App.Log($"NOTIFICATION QUEUED: +{gain:0.##}, waiting={pendingNotifications.Count}, style={state.NotificationStyle}, test={isTest}");
            ShowNextQueuedNotification();
        }
        /// <summary>
        /// The queue and the grouped rewards are cleared before the active window is closed. The
        /// Closed handler of that window schedules ShowNextQueuedNotification, and because the
        /// queue is already empty that call finds nothing to show. Errors from Close are ignored,
        /// and the field is cleared either way.
        /// </summary>
        private void CancelQueuedVisualsAfterSettingsChange()
        {
            groupedTrayTimer.Stop();
            groupedTray.Clear();
            pendingNotifications.Clear();
            nativeNotificationTimer.Stop();
            if (activeNotification != null) { try { activeNotification.Close(); } catch { } activeNotification = null; }
            // Dashboard reward visuals are dropped only when dashboard animations are now turned
            // off.
            if (!rewardPresentation.DashboardAnimations) DropDashboardRewardVisualsOnTrayHide();
            App.Log("REWARD SETTINGS: pending presentation effects cleared; durable transactions untouched.");
        }

        /// <summary>
        /// Shows at most one notification at a time. It waits while a themed window is open or
        /// while the native timer runs after a balloon. When automatic popups are not allowed, the
        /// queue is rebuilt with only its test items, in their original order, so live items are
        /// dropped rather than shown later.
        /// </summary>
        private void ShowNextQueuedNotification()
        {
            if (trayClosing || activeNotification != null || nativeNotificationTimer.IsEnabled || pendingNotifications.Count == 0) return;
            if (!CanShowAutomaticDesktopNotification)
            {
                var testsOnly = pendingNotifications.Where(n => n.IsTest).ToArray();
                pendingNotifications.Clear();
                foreach (var item in testsOnly) pendingNotifications.Enqueue(item);
                if (pendingNotifications.Count == 0) return;
            }
            var next = pendingNotifications.Dequeue();
            if (!next.IsTest && !rewardPresentation.TrayNotifications)
            {
                // A live item is skipped when tray notifications are off, by moving straight to
                // the next one. The recursion depth is bounded by the queue length.
                ShowNextQueuedNotification();
                return;
            }
            if (!next.IsTest && !CanShowAutomaticDesktopNotification)
            {
                App.Log($"NOTIFICATION CANCELLED ON RESTORE: +{next.Gain:0.##}; hiddenToTray={isHiddenToTray}, visible={IsVisible}");
                // The next attempt is posted to the dispatcher instead of being made by direct
                // recursion.
                Dispatcher.BeginInvoke(new Action(ShowNextQueuedNotification));
                return;
            }
            if (state.NotificationStyle == "WINDOWS")
            {
                ShowNativeNotification(next.Gain, next.Detail,next.IsTest);
                // The running timer blocks the next item for 6 seconds, which covers the 5-second
                // balloon timeout.
                nativeNotificationTimer.Start();
                return;
            }
            try
            {
                activeNotification = new ThemedNotificationWindow(next.Gain, next.Detail, next.IsTest,state.Theme,language, ShowDashboard);
                activeNotification.Closed += (_, _) =>
                {
                    activeNotification = null;
                    // The next notification is posted rather than opened directly, so it is not
                    // created inside the closing window's event.
                    Dispatcher.BeginInvoke(new Action(ShowNextQueuedNotification));
                };
                activeNotification.Show();
                App.Log($"THEMED NOTIFICATION: +{next.Gain} {(next.IsTest ? "test" : "live")}");
            }
            catch (Exception ex)
            {
                App.Log("THEMED NOTIFICATION ERROR: " + ex);
                activeNotification = null;
                // If the themed window fails to build or show, the same item falls back to a
                // native balloon and is gated by the same timer.
                ShowNativeNotification(next.Gain,next.Detail,next.IsTest);
                nativeNotificationTimer.Start();
            }
        }

        /// <summary>
        /// Repeats the gain and visibility checks because it is also called directly from
        /// ShowNextQueuedNotification. Nothing is shown without a tray icon. Points use the
        /// "#,0.##" pattern in the display culture, so 1234.5 appears as "1,234.5" under a culture
        /// that uses comma grouping. Balloon errors are logged, not rethrown.
        /// </summary>
        private void ShowNativeNotification(double gain, string detail, bool isTest)
        {
            if (gain <= 0) return;
            if (!isTest && !CanShowAutomaticDesktopNotification) return;
            if (trayIcon == null) return;
            string pts = gain.ToString("#,0.##", DateCulture());
            string reason = string.IsNullOrWhiteSpace(detail) ? "MakerWorld reward" : detail.Trim();
            // A 200-character detail keeps its first 170 characters plus an ellipsis.
            if (reason.Length > 170) reason = reason[..170] + "…";
            // The title is chosen from the untranslated text: a test title, a boost title when the
            // reason starts with "BOOST" in any case, or a new-reward title. L receives English,
            // German and Polish variants.
            string title = "MakerWorld — " + (isTest ? L("TEST NOTIFICATION","TESTBENACHRICHTIGUNG","POWIADOMIENIE TESTOWE") : reason.StartsWith("BOOST",StringComparison.OrdinalIgnoreCase) ? L("NEW BOOST RECEIVED","NEUER BOOST","NOWY BOOST") : L("NEW REWARD","NEUE BELOHNUNG","NOWA NAGRODA"));
            // Localization runs only after the BOOST prefix test, because that test relies on the
            // source text.
            reason=ObdazoLocale.RewardDetail(language,reason);
            try
            {
                trayIcon.ShowBalloonTip(5000, title, "+" + pts + " " + L("POINTS","PUNKTE","PUNKTY") + "\n" + reason, System.Windows.Forms.ToolTipIcon.Info);
                App.Log($"NATIVE NOTIFICATION: +{gain} {(isTest ? "test" : "live")}");
            }
            catch (Exception ex)
            {
                App.Log("NATIVE NOTIFICATION ERROR: " + ex);
            }
        }

        /// <summary>
        /// The controller receives a lambda rather than a value, so it reads the current fullscreen
        /// state each time it asks. Every managed scroll viewer gets its own diagnostics object.
        /// All of them are disposed, and the list cleared, when the window closes.
        /// </summary>
        private void InitializeViewportManagement()
        {
            viewportController = new WindowViewportController(
                this,
                RootGrid,
                () => isBorderlessFullscreen,
                UpdateResponsiveHeader,
                App.Log);
            ScrollViewer[] managedScrollViewers =
            [
                DashboardMetricsScroll,
                DailyScreenBodyScroll,
                ModelsScreenBodyScroll,
                AnalyticsScreenBodyScroll,
                GoalContentScroll,
            ];
            foreach (ScrollViewer scrollViewer in managedScrollViewers)
                scrollViewportDiagnostics.Add(new ScrollViewportDiagnostics(scrollViewer, App.Log));

            Closed += (_,_) =>
            {
                viewportController?.Dispose();
                foreach (ScrollViewportDiagnostics diagnostic in scrollViewportDiagnostics) diagnostic.Dispose();
                scrollViewportDiagnostics.Clear();
            };
        }

        private bool IdentityConflictPending => pendingIdentityHash != null;

        private string ActiveAccountFile => Path.Combine(dataDir, "active-account-v1.4.0.txt");

        private string privacyAcceptanceFile => Path.Combine(dataDir, "privacy-accepted-free-v1.txt");

        /// <summary>
        /// The audit file sits beside DataFile, so it follows the per-account folder when one is
        /// active, while the other two files stay in the data directory root.
        /// </summary>
        private string AuditFile => Path.Combine(Path.GetDirectoryName(DataFile), "scan-audit-v1.4.0.json");

        /// <summary>
        /// The timer is tracked so StopWindowActivity can stop it at shutdown. A HashSet keeps a
        /// timer started twice from being listed twice.
        /// </summary>
        private void StartTransientTimer(DispatcherTimer timer)
        {
            transientUiTimers.Add(timer);
            timer.Start();
        }

        private void StopTransientTimer(DispatcherTimer timer)
        {
            timer.Stop();
            transientUiTimers.Remove(timer);
        }

        /// <summary>
        /// Called at the start of the Closing sequence and again in Closed. The startup diagnostic
        /// is cancelled only when Loaded has assigned its Id; until then the Id stays the empty
        /// string set in the constructor.
        /// </summary>
        private void StopWindowActivity()
        {
            if (startupDiagnosticId.Length > 0)
                ActionDiagnostics.Cancel(startupDiagnosticId, "application-shutdown");
            StopSmoothNavigation();
            clock.Stop();
            splashTimer.Stop();
            petTimer.Stop();
            foreach (DispatcherTimer timer in transientUiTimers) timer.Stop();
            transientUiTimers.Clear();
            StopSplashVisuals();
            StopDashboardRewards();
            windowTasks.Cancel();
        }

        /// <summary>
        /// A balance counts as verified only when it was initialized and its source was verified.
        /// </summary>
        private bool HasVerifiedBalance => state.BalanceInitialized && state.BalanceSourceVerified;

        /// <summary>
        /// Shows a dash until the balance is verified. A stale balance gets a trailing " *", so a
        /// stale balance of 1234 prints its formatted value followed by " *". balanceStale starts
        /// true in the constructor.
        /// </summary>
        private string BalanceText
        {
            get
            {
                if (!HasVerifiedBalance) return "—";
                return FormatDisplayWholePoints(points) + (balanceStale ? " *" : "");
            }
        }

        private int? ActiveGoal => state.PointGoal;

        private static DateTime UserNow() => ObdazoTimeZones.CurrentDisplayTime();

        /// <summary>
        /// The reward day is derived from UTC, so its boundary does not move with the local clock
        /// or the display time zone.
        /// </summary>
        private static DateTime RewardToday() => MakerWorldRewardDay.FromUtc(DateTime.UtcNow);

        private static DateTime RewardDate(TransactionRecord tx) => TransactionTime.RewardDate(tx);
        // The reward day when known; null when unknown but possibly inside the last 30 days; else MinValue.
        private static DateTime? RewardDate(TransactionRecord tx, DateTime today) => TransactionTime.AccountingInstant(tx).HasValue ? RewardDate(tx) : TransactionTime.MayAffectCycle(tx, today.AddDays(-29), today) ? null : DateTime.MinValue;

        /// <summary>
        /// Display time combines OccurredAt with the accounting instant when one exists, converted
        /// to the display zone.
        /// </summary>
        private static DateTime DisplayTransactionTime(TransactionRecord tx) =>
            TransactionTime.Display(tx.OccurredAt, TransactionTime.AccountingInstant(tx), ObdazoTimeZones.DisplayZone);

        /// <summary>
        /// Without an account-specific file, the shared data file in the data directory is used.
        /// BackupDir applies the same choice to the backups folder.
        /// </summary>
        private string DataFile => accountDataFile ?? Path.Combine(dataDir, "data-v08.json");

        private string BackupDir
        {
            get
            {
                if (accountDataFile == null) return Path.Combine(dataDir, "Backups");
                return Path.Combine(Path.GetDirectoryName(accountDataFile), "Backups");
            }
        }

        private string ScanUi(string key) => FirstScanLocale.Text(language, key);

        /// <summary>
        /// Every field is assigned before InitializeComponent and before any method that reads it.
        /// The order after that matters: the UI and tray are built, LoadState runs, and only then
        /// are the theme, language and creator name taken from the loaded state. Until then, state
        /// is an empty MonitorState and language is "EN".
        /// </summary>
        public MainWindow()
        {
            emptyHistoryLabels = new Dictionary<ListBox, TextBlock>();
            startupDiagnosticId = "";
            analyticsDays = new SortedDictionary<DateTime, DailyEntry>();
            lastDisplayedAnalyticsTargetEnd = DateTime.MinValue;
            lastEngineStatus = "";
            lastSplashStatusKey = "Initializing LandeRen...";
            lastMilestoneKey = "PRINTS";
            modalPresentations = new Dictionary<Window, (Border, ModalWindowMotion)>();
            paintedStatusBadges = new Dictionary<Border, OperationalState>();
            dashboardRewardQueue = new BoundedPresentationQueue<DashboardReward>();
            // Reward presentation settings come from their own store, separate from the monitor
            // state file.
            rewardPresentation = RewardPresentationSettingsStore.Load();
            groupedTray = new RewardVisualAccumulator();
            // Length of the grouping window for tray rewards.
            groupedTrayTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            kioskMonitorIndex = -1;
            pendingNotifications = new BoundedPresentationQueue<(double Gain, string Detail, bool IsTest)>();
            // Gap between native balloons. It is one second longer than the 5000 ms balloon
            // timeout.
            nativeNotificationTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
            scrollViewportDiagnostics = new List<ScrollViewportDiagnostics>();
            clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            lastRewardHistoryRefresh = DateTime.MinValue;
            // 125 ms gives eight ticks per second. The frame arrays hold eight images each, except
            // the damage animation, which holds four.
            petTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(125) };
            topModels = new ObservableCollection<ModelStatRow>();
            todayBoosts = new ObservableCollection<BoostStatRow>();
            todayRewardsTab = new ObservableCollection<RewardTabRow>();
            expenseHistoryTab = new ObservableCollection<RewardTabRow>();
            lastVerifiedStartupLogKey = "";
            lastVerifiedStartupLogUtc = DateTime.MinValue;
            petTranslate = new TranslateTransform();
            petReactionOffset = new TranslateTransform();
            petScale = new ScaleTransform(1, 1);
            petRandom = new Random();
            petIdleFrames = new BitmapImage[8];
            petWalkFrames = new BitmapImage[8];
            petBlockFrames = new BitmapImage[8];
            petDemandFrames = new BitmapImage[8];
            petCoinFrames = new BitmapImage[8];
            petDamageFrames = new BitmapImage[4];
            petAttackFrames = new BitmapImage[8];
            petDeathFrames = new BitmapImage[8];
            activePetTheme = "";
            petDirection = 1;
            petNextStop = DateTime.MinValue;
            petIdleUntil = DateTime.MinValue;
            petRespawnAt = DateTime.MinValue;
            // Guards reads and writes of state.Transactions and state.NotificationHistory across
            // threads.
            stateLock = new object();
            windowTasks = new LifetimeTasks(App.Log);
            transientUiTimers = new HashSet<DispatcherTimer>();
            historyAuditPhase = "waiting";
            manualAuditPauseReason = "";
            // Both values are treated as stale until a sync clears the flags.
            balanceStale = true;
            cashStale = true;
            recentlySavedLive = new RecentSavedBatch();
            lastConnectionVisualKey = -1;
            lastPointToast = DateTime.MinValue;
            lastPointToastAmount = -1;
            nightTestUntil = DateTime.MinValue;
            lastMainSync = DateTime.MinValue;
            lastTransactionSync = DateTime.MinValue;
            lastCashSync = DateTime.MinValue;
            lastRecoveryAttempt = DateTime.MinValue;
            lastBackupDay = "";
            lastAuxiliaryCommitUtc = DateTime.MinValue;
            startTime = DateTime.Now;
            dataDir = AppPaths.DataDirectory;
            blockedStatePath = "";
            stateRecoveryNotice = "";
            state = new MonitorState();
            splashTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
            splashReadySinceUtc = DateTime.MinValue;
            splashOfflineReadySinceUtc = DateTime.MinValue;
            lastSplashTargetWidth = -1;
            scanRetryAfterUtc = DateTime.MinValue;
            scanDockCompletionUntilUtc = DateTime.MinValue;
            lastTrayHeartbeatUtc = DateTime.MinValue;
            creatorName = "CREATOR";
            language = "EN";
            lastAvatarUrl = "";

            // InitializeViewportManagement needs RootGrid and the scroll viewers, so it must
            // follow InitializeComponent.
            InitializeComponent();
            InitializeViewportManagement();
            InitializeSmoothNavigation();
            ObdazoUiSkin.RoundClip(AuditDialogLayout, 21);
            Assembly assembly = typeof(MainWindow).Assembly;
            string publicVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            // The window title includes the informational version only when the assembly carries
            // one.
            Title = string.IsNullOrEmpty(publicVersion) ? "LandeRen" : "LandeRen " + publicVersion;
            App.Log("MainWindow startup: version=" + assembly.GetName().Version?.ToString() + " publicVersion=" + publicVersion);
            InitializeDashboardRewards();
            ConfigureWindowPlacement();
            InitializeTray();
            StateChanged += Window_TrayStateChanged;
            InitializePixelPet();
            TopModelsList.ItemsSource = topModels;
            TodayBoostsList.ItemsSource = todayBoosts;
            TodayRewardsTabList.ItemsSource = todayRewardsTab;
            ExpensesList.ItemsSource = expenseHistoryTab;
            LoadState();
            // Runs after InitializeTray and LoadState, so the tray items exist and today's
            // transactions are loaded.
            RefreshTrayHistoryState();
            PrepareGoalPreference();
            ApplyTheme(state.Theme, true);
            // The stored language is normalized before ApplyLanguage uses it. A blank creator name
            // falls back to "CREATOR".
            language = ObdazoLocale.Normalize(state.Language);
            creatorName = string.IsNullOrWhiteSpace(state.CreatorName) ? "CREATOR" : state.CreatorName;
            ApplyLanguage();
            UpdateCreatorName();
            LoadCachedProfileMetrics();
            UpdateModelsTab(false);
            RefreshTopModels();
            RefreshDailyScreen();
            RefreshCashPanel();
            RefreshAnalytics();
            LoadDailyAnalyticsCache();
            UpdateNightMode();
            BackupStateIfNeeded(false);

            // The static system events are subscribed once, guarded by observingTimeChanges. They
            // are removed in Closed, because a static event keeps its subscriber reachable.
            Loaded += (_, _) =>
            {
                App.Log("Window Loaded");
                if (!observingTimeChanges)
                {
                    Microsoft.Win32.SystemEvents.TimeChanged += OnSystemTimeChanged;
                    Microsoft.Win32.SystemEvents.UserPreferenceChanged += OnTimePreferenceChanged;
                    observingTimeChanges = true;
                }
                if (scanDockWindow == null)
                    InitializeHistoryScanDock();
                // When state writes are blocked for an account file, a verified backup is offered
                // first. The day, the balance and the daily totals are then rebuilt from what was
                // loaded.
                if (stateWriteBlocked && accountDataFile != null)
                {
                    OfferVerifiedBackupRecovery(DataFile);
                    EnsureCurrentDay(null);
                    if (state.BalanceInitialized)
                        points = state.LastObservedBalance;
                    RebuildDailyFromTransactions(null);
                    UpdateHistoryAuditStatus();
                }
                if (stateWriteBlocked && !string.IsNullOrWhiteSpace(stateRecoveryNotice))
                {
                    // The notice is cleared before the dialog opens, so it appears only once. The
                    // dialog is posted to the dispatcher so it opens after Loaded finishes.
                    string notice = stateRecoveryNotice;
                    stateRecoveryNotice = "";
                    Dispatcher.BeginInvoke(new Action(() =>
                        ThemedDialog.Inform(this, L("DATABASE RECOVERY", "DATENBANK-WIEDERHERSTELLUNG", "ODZYSKIWANIE BAZY"), L(notice, "", ""), L("OK", "OK", "ROZUMIEM"))));
                }
                splashStarted = DateTime.UtcNow;
                startupDiagnosticId = ActionDiagnostics.NewId("STARTUP");
                // Startup is expected to reach a ready state within 125 seconds, as tracked under
                // this diagnostic Id.
                ActionDiagnostics.Expect(startupDiagnosticId, "startup-ready", TimeSpan.FromSeconds(125), "Verified monitoring, owned scan in progress, saved-history restoration or evidenced offline fallback");
                StartSplashVisuals();
                SetSplashStage(1, "Initializing LandeRen...");
                splashTimer.Tick += (_, _) => UpdateSplash();
                splashTimer.Start();
                UpdateGoal();
                UpdateResponsiveHeader();
                // Privacy acceptance is recorded only by the file existing. With it, the hidden
                // engine starts and the handler returns; without it, the privacy gate is shown
                // instead.
                privacyAccepted = File.Exists(privacyAcceptanceFile);
                if (privacyAccepted)
                {
                    // A fully verified saved session only moves the splash to stage 2. The engine
                    // still starts as usual.
                    if (!stateWriteBlocked && state.ImportComplete && lastScanAudit != null && ValidateAudit(lastScanAudit) && accountDataFile != null)
                    {
                        App.Log("STARTUP FIX44: verified local history loaded behind splash; waiting for private owner and SYSTEM LIVE before dashboard.");
                        SetSplashStage(2, "VERIFYING SAVED SESSION");
                    }
                    StartHiddenEngine();
                    return;
                }
                ShowPrivacyGate();
            };
            SizeChanged += (_, _) =>
            {
                UpdateResponsiveHeader();
                UpdateGoal();
                UpdateCreatorName();
                RepositionHistoryScanDock();
            };
            LocationChanged += (_, _) => RepositionHistoryScanDock();
            IsVisibleChanged += (_, _) => RefreshHistoryScanDockVisibility();
            StateChanged += (_, _) =>
            {
                RepositionHistoryScanDock();
                RefreshHistoryScanDockVisibility();
            };
            // The first close request is cancelled before any await, because the handler is async
            // and the cancel flag is read when it first yields. shutdownRequested makes further
            // close requests during shutdown do nothing. Background tasks get 2 seconds and engine
            // startup gets 5 seconds before the engine is stopped. Errors are only logged, and the
            // finally block always marks the engine stopped and issues Close again, so the second
            // pass only saves the window placement.
            Closing += async (_, e) =>
            {
                if (engineStoppedForExit)
                {
                    SaveWindowPlacement();
                    return;
                }
                e.Cancel = true;
                if (shutdownRequested) return;
                shutdownRequested = true;
                StopWindowActivity();
                try
                {
                    await windowTasks.StopAsync(TimeSpan.FromSeconds(2));
                    if (hiddenEngine != null)
                    {
                        hiddenEngine.RequestStop();
                        if (hiddenEngineStartupTask != null)
                        {
                            try
                            {
                                await hiddenEngineStartupTask.WaitAsync(TimeSpan.FromSeconds(5));
                            }
                            catch (TimeoutException)
                            {
                                // The 5-second wait ending only stops the waiting. StopAsync is
                                // still awaited afterwards.
                                App.Log("SHUTDOWN: startup cancellation timed out; closing guarded WebView2");
                            }
                            catch (OperationCanceledException)
                            {
                            }
                            catch (Exception startupError)
                            {
                                App.Log("SHUTDOWN: startup completion: " + startupError.GetType().Name);
                            }
                        }
                        await hiddenEngine.StopAsync();
                    }
                }
                catch (Exception ex)
                {
                    App.Log("SHUTDOWN: engine cancellation: " + ex.GetType().Name);
                }
                finally
                {
                    engineStoppedForExit = true;
                    // Shutdown can begin during the awaits above, so the dispatcher state is
                    // checked before posting and again inside the posted action.
                    if (!Dispatcher.HasShutdownStarted && !Dispatcher.HasShutdownFinished)
                    {
                        try
                        {
                            // Background priority lets work already queued finish before the
                            // repeated Close runs.
                            await Dispatcher.InvokeAsync(() =>
                            {
                                if (Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished) return;
                                try
                                {
                                    Close();
                                }
                                catch (InvalidOperationException closeError)
                                {
                                    App.Log("SHUTDOWN: deferred close failed: " + closeError.GetType().Name);
                                }
                            }, DispatcherPriority.Background);
                        }
                        catch (OperationCanceledException)
                        {
                            App.Log("SHUTDOWN: dispatcher closed before deferred close");
                        }
                    }
                }
            };
            // Runs only after the second, uncancelled close. Settings are saved after all timers
            // and visuals have stopped. Errors from disposing the engine or closing the dock are
            // ignored, so the rest of the cleanup still runs.
            Closed += (_, _) =>
            {
                if (observingTimeChanges)
                {
                    Microsoft.Win32.SystemEvents.TimeChanged -= OnSystemTimeChanged;
                    Microsoft.Win32.SystemEvents.UserPreferenceChanged -= OnTimePreferenceChanged;
                }
                StopWindowActivity();
                DisposeTray();
                splashTimer.Stop();
                StopSplashVisuals();
                petTimer.Stop();
                StopDashboardRewards();
                SaveState();
                try { hiddenEngine?.Dispose(); } catch { }
                try { scanDockWindow?.Close(); } catch { }
                scanDockWindow = null;
            };
            // Runs every second. The history window and the tray count refresh at most every 20
            // seconds; the first tick refreshes at once because the last refresh time starts at
            // MinValue. A heartbeat is logged every 5 minutes while the window is hidden to the
            // tray. When the batch of recently saved rewards expires, the audit status is updated.
            clock.Tick += (_, _) =>
            {
                ClockText.Text = UserNow().ToString("G", DateCulture());
                ProcessClock();
                RefreshAnalyticsWindowIfNeeded();
                if (DateTime.UtcNow - lastRewardHistoryRefresh > TimeSpan.FromSeconds(20))
                {
                    lastRewardHistoryRefresh = DateTime.UtcNow;
                    historyWindow?.SetEntries(GetTodayRewardHistory());
                    RefreshTrayHistoryState();
                }
                UpdateFirstScanUi();
                UpdateConnectionStatus();
                if (isHiddenToTray && DateTime.UtcNow - lastTrayHeartbeatUtc >= TimeSpan.FromMinutes(5))
                {
                    lastTrayHeartbeatUtc = DateTime.UtcNow;
                    App.Log($"TRAY HEARTBEAT: hidden={isHiddenToTray}, live={IsMakerWorldLive()}, sessionExpired={interactiveSignInNeeded}, lastTransactionSyncLocal={(lastTransactionSync == DateTime.MinValue ? "never" : lastTransactionSync.ToString("O"))}; no history writes.");
                }
                if (recentlySavedLive.ExpireIfNeeded(DateTime.UtcNow))
                    UpdateHistoryAuditStatus();
                TryStartDashboardReward();
            };
            clock.Start();
            // The clock text is set right away instead of waiting one second for the first tick.
            ClockText.Text = UserNow().ToString("G", DateCulture());
        }
    }
}
