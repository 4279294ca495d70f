using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace MakerWorldMonitor;

/// <summary>
/// The window's state. The instance constructor (MainWindow.Constructor.cs) and the static constructor
/// (MainWindow.Lifecycle.cs) give the fields their first values; the others start at their defaults.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Each mode has its own animation frames: Idle, Walk, Block, DemandGold, TakeCoin, Damage,
    /// Attack and Death match the frame arrays below.
    /// </summary>
    private enum PetMode { Walk, Idle, Block, DemandGold, TakeCoin, Damage, Attack, Death, Drag, Fall, Squish, TrayMenu }

    // Preferred size of a new window before it is fitted to the work area, and the width below
    // which the header moves its options to a second row.
    private const double PreferredWindowWidth = 1600;
    private const double PreferredWindowHeight = 940;
    private const double HeaderWrapBreakpoint = 1360;

    private static readonly string[] CurrencyLanguages;
    private static readonly Dictionary<string, string[]> CurrencyLabels;
    /// <summary>
    /// One set of brushes for each operational state; the field is static, so every window shares
    /// the same brush instances.
    /// </summary>
    private static readonly Dictionary<OperationalState, (SolidColorBrush Label, SolidColorBrush Dot, SolidColorBrush Fill, SolidColorBrush Border, Color Shadow)> statusPaint;
    /// <summary>
    /// EnterBorderlessFullscreen passes this as the z-order handle to SetWindowPos.
    /// </summary>
    private static readonly IntPtr HwndTopmost;
    private static readonly Dictionary<string, string[]> Labels;

    // State and history persistence.
    private MonitorState state;
    private readonly object stateLock;
    private readonly string dataDir;
    private string? accountDataFile;
    private bool stateWriteBlocked;
    private string blockedStatePath;
    private string stateRecoveryNotice;
    private bool historyCommitFailed;
    private string? committedAccountPath;
    private string? committedAuditJson;
    private string? committedStateJson;
    private bool auxiliaryStateDirty;
    private DateTime lastAuxiliaryCommitUtc;
    private string lastBackupDay;

    // Account identity and the creator header.
    private string creatorName;
    private string? pendingIdentityHash;
    private string? pendingIdentityDestination;
    private string? pendingIdentityCreator;
    private bool identityRecoveryHintShown;
    private string lastAvatarUrl;

    // Hidden engine, sign-in and connection status.
    private HiddenMakerWorldEngine? hiddenEngine;
    private Task? hiddenEngineStartupTask;
    private bool engineAuthenticated;
    private bool engineConnectionLost;
    private bool engineSessionUnavailable;
    private bool interactiveSignInNeeded;
    private bool signOutInProgress;
    private string lastEngineStatus;
    private DateTime lastMainSync;
    private DateTime lastTransactionSync;
    private DateTime lastCashSync;
    private DateTime lastRecoveryAttempt;
    private bool recoveryAttemptedSinceLastSync;
    private bool profileMetricsComplete;
    private bool liveReadinessEstablished;
    private int lastConnectionVisualKey;

    // Startup, splash and the privacy gate.
    private readonly DispatcherTimer splashTimer;
    private DateTime splashStarted;
    private bool splashFinished;
    private bool splashGotProfile;
    private bool splashGotTransactions;
    private bool splashGotCash;
    private DateTime splashReadySinceUtc;
    private DateTime splashOfflineReadySinceUtc;
    private string lastSplashStatusKey;
    private double lastSplashTargetWidth;
    private string startupDiagnosticId;
    private bool startupUsingSavedSnapshot;
    private bool privacyAccepted;
    private bool observingTimeChanges;
    private string lastVerifiedStartupLogKey;
    private DateTime lastVerifiedStartupLogUtc;
    private readonly DateTime startTime;

    // Window lifetime, shutdown and background work.
    private bool shutdownRequested;
    private bool engineStoppedForExit;
    private bool presentationStopped;
    private readonly LifetimeTasks windowTasks;
    private readonly HashSet<DispatcherTimer> transientUiTimers;
    private readonly DispatcherTimer clock;

    // History scan, audit panel and scan dock.
    private ScanAudit? lastScanAudit;
    private string historyAuditPhase;
    private int historyAuditPage;
    private int historyAuditTotalPages;
    private int historyAuditUnique;
    private int historyAuditExpenseUnique;
    private int historyAuditMinimum;
    private string manualAuditPauseReason;
    private Dictionary<string, TransactionRecord>? pendingFullScan;
    private Dictionary<string, TransactionRecord>? pendingFullScanExpenses;
    private int livePaginationHint;
    private DateTime livePaginationObservedUtc;
    private bool scanVerifyingCheckpoint;
    private int scanCheckpointVerifiedPages;
    private int scanCheckpointVerifyTarget;
    private int scanCheckpointStagedTransactions;
    private DateTime scanRetryAfterUtc;
    private Window? scanDockWindow;
    private DateTime scanDockCompletionUntilUtc;
    private bool scanDockPreviouslyVisible;
    private readonly RecentSavedBatch recentlySavedLive;
    private bool catchUpPresentationBaselineEstablished;
    private bool unverifiedStatsMaskApplied;
    private OverlayMotion? auditPresentation;

    // Profile metrics and balance.
    private decimal points;
    private bool balanceStale;
    private int downloads, prints, boosts, likes, followers;

    // Dashboard pages, tabs, lists and status badges.
    private int currentScreen;
    private ViewTransitionController? pageTransitions;
    private ViewTransitionController? tabTransitions;
    private ViewTransitionController? summaryTransitions;
    private DispatcherOperation? pendingScreenRefresh;
    private bool boostsTabActive;
    private bool rewardsTabActive;
    private bool expensesTabActive;
    private readonly ObservableCollection<ModelStatRow> topModels;
    private readonly ObservableCollection<BoostStatRow> todayBoosts;
    private readonly ObservableCollection<RewardTabRow> todayRewardsTab;
    private readonly ObservableCollection<RewardTabRow> expenseHistoryTab;
    private readonly Dictionary<ListBox, TextBlock> emptyHistoryLabels;
    private bool todayContainsUnresolved;
    private bool yesterdayContainsUnresolved;
    private DateTime lastClockDisplayCalendarDate;
    private DateTime lastObservedDisplayDate;
    private DateTime lastObservedMakerWorldCycleDateUtc;
    private string? pendingRewardUiId;
    private double pendingRewardToday;
    private readonly Dictionary<Border, OperationalState> paintedStatusBadges;
    private readonly Dictionary<Window, (Border Overlay, ModalWindowMotion Motion)> modalPresentations;
    private string lastMilestoneKey;

    // Analytics.
    private readonly SortedDictionary<DateTime, DailyEntry> analyticsDays;
    private DateTime lastDisplayedAnalyticsTargetEnd;

    // Rewards: dashboard banners, desktop notifications and the history window.
    private RewardPresentationSettings rewardPresentation;
    private readonly BoundedPresentationQueue<DashboardReward> dashboardRewardQueue;
    private DashboardReward? activeDashboardReward;
    private readonly BoundedPresentationQueue<(double Gain, string Detail, bool IsTest)> pendingNotifications;
    private ThemedNotificationWindow? activeNotification;
    private readonly DispatcherTimer nativeNotificationTimer;
    private readonly RewardVisualAccumulator groupedTray;
    private readonly DispatcherTimer groupedTrayTimer;
    /// <summary>
    /// Zeroed when the window hides to the tray, and read then zeroed by ShowDashboard, so the
    /// return banner counts only rewards from the latest absence.
    /// </summary>
    private int hiddenRewardsCount;
    private double hiddenRewardsPoints;
    private NotificationHistoryWindow? historyWindow;
    private DateTime lastRewardHistoryRefresh;
    private DateTime lastPointToast;
    private double lastPointToastAmount;

    // Tray icon and window modes.
    private WinForms.NotifyIcon? trayIcon;
    private WinForms.ContextMenuStrip? trayMenu;
    private WinForms.ToolStripMenuItem? trayFullscreenItem, trayKioskItem, trayMonitorsItem, trayHistoryItem, trayRewardSettingsItem,
        trayStyledItem, trayNativeItem, trayPointsAnimationTestItem, traySupportItem;
    /// <summary>
    /// Set first by DisposeTray; after that, tray handlers, hiding and restoring do nothing.
    /// </summary>
    private bool trayClosing;
    /// <summary>
    /// True only after HideToTray has hidden the window behind a live tray icon. Any path that
    /// shows the dashboard clears it.
    /// </summary>
    private bool isHiddenToTray;
    private DateTime lastTrayHeartbeatUtc;
    private bool isBorderlessFullscreen;
    /// <summary>
    /// Whether the window should come back maximized. Window_TrayStateChanged updates it outside
    /// kiosk mode, entering kiosk clears it, and leaving kiosk sets it from preKioskWasMaximized.
    /// </summary>
    private bool restoreFullscreen;
    /// <summary>
    /// Captured only on the first entry into kiosk mode, so moving between monitors while in kiosk
    /// keeps the layout from before kiosk.
    /// </summary>
    private Rect preKioskBounds;
    private bool preKioskWasMaximized;
    /// <summary>
    /// Index into WinForms.Screen.AllScreens. EnterBorderlessFullscreen clamps it again, so a
    /// change in the monitor list falls back to the nearest valid index.
    /// </summary>
    private int kioskMonitorIndex;
    private WindowViewportController? viewportController;
    private readonly List<ScrollViewportDiagnostics> scrollViewportDiagnostics;

    // The pixel pet.
    private PetMode petMode;
    private int petFrame;
    private readonly BitmapImage[] petIdleFrames, petWalkFrames, petBlockFrames, petDemandFrames, petCoinFrames,
        petDamageFrames, petAttackFrames, petDeathFrames;
    private readonly DispatcherTimer petTimer;
    private readonly Random petRandom;
    private readonly TranslateTransform petTranslate;
    private readonly TranslateTransform petReactionOffset;
    private readonly ScaleTransform petScale;
    private double petX;
    private int petDirection;
    private DateTime petNextStop;
    private DateTime petIdleUntil;
    private DateTime petRespawnAt;
    private int petCoinLoopsRemaining;
    private DashboardReward? petCoinReward;
    private bool petPendingCoinAnimation;
    private string activePetTheme;

    // Currency and exclusive cash.
    private bool currencyInitialized;
    private bool currencyUpdating;
    private DateTime currencyLastCheckUtc;
    private bool cashStale;

    // Goal editor.
    private bool goalEditorDirty;
    private bool goalEditorExpanded;
    private bool syncingGoalEditor;
    private bool goalPanelsStacked;

    // Language, night mode and header.
    private string language;
    private bool headerIsWrapped;
    private DateTime nightTestUntil;
}
