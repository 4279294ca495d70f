/*
 * Runs the window's system-tray life and its full-screen modes. InitializeTray builds the
 * notification icon and a WinForms context menu whose clicks are posted to the WPF dispatcher.
 * HideToTray and ShowDashboard move the window between tray and screen, while the maximize and
 * borderless (kiosk) routines switch layouts on a chosen monitor. These methods share the flags
 * isHiddenToTray, isBorderlessFullscreen, restoreFullscreen and trayClosing and the saved
 * pre-kiosk bounds; DisposeTray sets trayClosing first so that later tray and window-state calls
 * return early. Small helpers also size the navigation panels and repaint the model tabs.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using WinForms = System.Windows.Forms;
using WpfColor = System.Windows.Media.Color;
using WpfControls = System.Windows.Controls;

namespace MakerWorldMonitor;

public partial class MainWindow
{
    /// <summary>
    /// Caps widths from the available space. The exit label gets 28% but at least 80, the live
    /// panel gets what the label leaves minus 16, the models panel 62% and the others 72%, and no
    /// panel goes below 150. For 1000 that is 280, 704, 620 and 720; for 200 the label is 80 and
    /// every panel floors at 150. Buttons inside a panel get that panel's cap.
    /// </summary>
    private void UpdateNavigationWidths(double available)
    {
        ExitLabel.MaxWidth = Math.Max(80, available * .28);
        ExitLabel.TextWrapping = TextWrapping.Wrap;
        foreach (var host in new[] { NavigationLivePanel, NavigationDailyPanel, NavigationModelsPanel, NavigationAnalyticsPanel, NavigationGoalPanel })
        {
            host.MaxWidth = Math.Max(150, host == NavigationLivePanel
                ? available - ExitLabel.MaxWidth - 16
                : available * (host == NavigationModelsPanel ? .62 : .72));
            foreach (var button in host.Children.OfType<Button>()) button.MaxWidth = host.MaxWidth;
        }
    }

    private void ApplyModelTabPresentation(bool animate)
    {
        // Expenses wins over rewards, rewards over boosts, and points (0) is used when no flag is
        // set; the same index goes to both transition hosts.
        var target = expensesTabActive ? 3 : rewardsTabActive ? 1 : boostsTabActive ? 2 : 0;
        // Show runs only when a host is on another index, so repeated calls do not restart a
        // transition. With no host created, the null-conditional call does nothing. Animating also
        // needs UiAnimationsAllowed.
        if (tabTransitions?.Current != target) tabTransitions?.Show(target, 0, animate && UiAnimationsAllowed);
        if (summaryTransitions?.Current != target) summaryTransitions?.Show(target, 0, animate && UiAnimationsAllowed);
    }

    private void RefreshTabPaint(bool animate)
    {
        // A non-animated repaint is skipped while a tab transition is running, so it does not
        // overwrite brushes mid-transition.
        if (!animate && tabTransitions?.IsRunning == true) return;
        // The points tab is active exactly when none of the other three flags is set, which
        // matches the fallback index in ApplyModelTabPresentation.
        SetTabBrush(PointsTabBorder, PointsTabLabel, !boostsTabActive && !rewardsTabActive && !expensesTabActive, animate);
        SetTabBrush(RewardsTabBorder, RewardsHistoryButtonLabel, rewardsTabActive, animate);
        SetTabBrush(BoostsTabBorder, BoostsTabLabel, boostsTabActive, animate);
        SetTabBrush(ExpensesTabBorder, ExpensesTabLabel, expensesTabActive, animate);
    }

    private void SetTabBrush(Border border, TextBlock label, bool active, bool animate)
    {
        // Active tabs use the theme accent resources; inactive tabs get a freshly built
        // fixed-colour background and gray text.
        Brush badgeColor = active ? (Brush)FindResource("AccentDarkBrush") : new SolidColorBrush(Color.FromRgb(18, 22, 19));
        Brush badgeText = active ? (Brush)FindResource("AccentBrush") : Brushes.Gray;
        // Without animation, or when UiAnimationsAllowed is false, the brushes are swapped at
        // once.
        if (!animate || !UiAnimationsAllowed)
        {
            border.Background = badgeColor;
            label.Foreground = badgeText;
            return;
        }
        // The animated path casts both targets to SolidColorBrush, so the accent resources must be
        // solid brushes or this throws. GetAnimationBaseValue reads the colour without any running
        // animation, and that colour is handed to UiBrushMotion.Towards with 160 and true.
        border.Background = UiBrushMotion.Towards(border.Background, (Color)((SolidColorBrush)badgeColor).GetAnimationBaseValue(SolidColorBrush.ColorProperty), 160, true);
        label.Foreground = UiBrushMotion.Towards(label.Foreground, (Color)((SolidColorBrush)badgeText).GetAnimationBaseValue(SolidColorBrush.ColorProperty), 160, true);
    }

    /// <summary>
    /// Adds a settings card with a wrapped title and hint on the left and an on/off button in an
    /// auto-width right column; the texts come from UiMotionLocale for the current language.
    /// </summary>
    private void AddMotionPreference(StackPanel content, ObdazoUiSkin skin)
    {
        var labels = UiMotionLocale.For(language);
        var grid = new Grid { Margin = new Thickness(0, 18, 0, 4) };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var text = new StackPanel { Margin = new Thickness(0, 0, 16, 0) };
        text.Children.Add(new TextBlock { Text = labels.Title, Foreground = skin.Text, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        text.Children.Add(new TextBlock { Text = labels.Hint, Foreground = skin.Muted, FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 5, 0, 0) });
        grid.Children.Add(text);
        var button = skin.Button("", false, 38, false);
        button.MinWidth = 90;
        // The label reads UiMotionRuntime.UserEnabled on each call, so it follows the flag after
        // every click.
        void UpdateLabel() => button.Content = UiMotionRuntime.UserEnabled ? labels.On : labels.Off;
        UpdateLabel();
        Grid.SetColumn(button, 1);
        grid.Children.Add(button);
        button.Click += (s, e) =>
        {
            // The preference is saved before it applies, so a failed save leaves the switch as shown.
            UiMotionPreferenceStore.Save(MotionPreferenceFile, !UiMotionRuntime.UserEnabled);
            UiMotionRuntime.UserEnabled = !UiMotionRuntime.UserEnabled;
            UpdateLabel();
            // Both tab refreshes pass animate false, so the tabs snap to the current page under
            // the new preference.
            ApplyModelTabPresentation(false);
            RefreshTabPaint(false);
        };
        content.Children.Add(new Border
        {
            Child = grid,
            Background = skin.SectionBackground,
            BorderBrush = skin.Border,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(20, 0, 20, 14),
            Margin = new Thickness(0, 0, 0, 14)
        });
    }


    /// <summary>
    /// All four conditions must hold: the window is hidden to tray, it is not visible, a tray icon
    /// exists and is shown, and no teardown is in progress.
    /// </summary>
    private bool CanShowAutomaticDesktopNotification => isHiddenToTray && !IsVisible && trayIcon?.Visible == true && !trayClosing;

    private void InitializeTray()
    {
        // The native notification timer acts one-shot: each tick stops it before showing the next
        // queued notification.
        nativeNotificationTimer.Tick += (_, _) => { nativeNotificationTimer.Stop(); ShowNextQueuedNotification(); };
        groupedTrayTimer.Tick += (_, _) => FlushGroupedTrayNotification();
        try
        {
            trayMenu = new WinForms.ContextMenuStrip();
            // Actions are queued with Dispatcher.BeginInvoke rather than run inside the WinForms
            // click handler. These first two items must stay at indexes 0 and 1, because
            // RefreshTrayLanguage relabels them by position.
            trayMenu.Items.Add("Open Dashboard", null, (_, _) => Dispatcher.BeginInvoke(ShowDashboard));
            trayMenu.Items.Add("Hide to Tray", null, (_, _) => Dispatcher.BeginInvoke(HideToTray));
            trayMenu.Items.Add(new WinForms.ToolStripSeparator());
            trayFullscreenItem = new WinForms.ToolStripMenuItem("Maximize (with top bar)");
            // Always ends maximized with the title bar. It leaves kiosk mode first, shows the
            // window, and toggles only when the window is not already maximized, so a maximized
            // window is not restored.
            trayFullscreenItem.Click += (_, _) =>
                Dispatcher.BeginInvoke(() =>
                {
                    if (isBorderlessFullscreen) LeaveBorderlessFullscreen();
                    ShowDashboard();
                    if (WindowState != WindowState.Maximized) ToggleFullscreen();
                });
            trayMenu.Items.Add(trayFullscreenItem);
            trayKioskItem = new WinForms.ToolStripMenuItem("Fullscreen - NO bars (F11)");
            trayKioskItem.Click += (_, _) => Dispatcher.BeginInvoke(ToggleBorderlessFullscreen);
            trayMenu.Items.Add(trayKioskItem);
            trayMonitorsItem = new WinForms.ToolStripMenuItem("Fullscreen on monitor...");
            trayMenu.Items.Add(trayMonitorsItem);
            // The monitor list and all labels are rebuilt on every open, so screen and language
            // changes appear without extra wiring.
            trayMenu.Opening += (_, _) => { RebuildMonitorMenu(); RefreshTrayLanguage(); };
            trayMenu.Items.Add(new WinForms.ToolStripSeparator());
            trayHistoryItem = new WinForms.ToolStripMenuItem("Notification History (0)");
            trayHistoryItem.Click += (_, _) => Dispatcher.BeginInvoke(ShowNotificationHistory);
            trayMenu.Items.Add(trayHistoryItem);
            trayRewardSettingsItem = new WinForms.ToolStripMenuItem("Notifications & Rewards...");
            trayRewardSettingsItem.Click += (_, _) => Dispatcher.BeginInvoke(OpenRewardSettings);
            trayMenu.Items.Add(trayRewardSettingsItem);

            var styleMenu = new WinForms.ToolStripMenuItem("Notification Style");
            trayStyledItem = new WinForms.ToolStripMenuItem("Dashboard Theme (default)");
            trayNativeItem = new WinForms.ToolStripMenuItem("Windows Native");

            trayStyledItem.Click += (_, _) => Dispatcher.BeginInvoke(() => ChangeNotificationStyle("DASHBOARD"));
            trayNativeItem.Click += (_, _) => Dispatcher.BeginInvoke(() => ChangeNotificationStyle("WINDOWS"));

            styleMenu.DropDownItems.Add(trayStyledItem);
            styleMenu.DropDownItems.Add(trayNativeItem);
            trayMenu.Items.Add(styleMenu);
            // Calls ShowTrayRewardNotification with fixed sample values so the chosen notification
            // style can be tried.
            trayMenu.Items.Add("Test Notification", null, (_, _) => Dispatcher.BeginInvoke(() => ShowTrayRewardNotification(12, "BOOST  •  Spider-Man Popcorn Bowl", true, 1)));
            trayPointsAnimationTestItem = new WinForms.ToolStripMenuItem("Test Points Animation");
            trayPointsAnimationTestItem.Click += (_, _) => Dispatcher.BeginInvoke(TestDashboardReward);
            trayMenu.Items.Add(trayPointsAnimationTestItem);
            trayMenu.Items.Add(new WinForms.ToolStripSeparator());
            // Its text is set only in RefreshTrayLanguage, so it stays empty until that runs.
            traySupportItem = new WinForms.ToolStripMenuItem();
            traySupportItem.Click += (_, _) =>
            {
                try { Process.Start(new ProcessStartInfo { FileName = "https://donate.example/landeren", UseShellExecute = true }); }
                catch (Exception ex) { App.Log("Ko-fi browser launch failed: " + ex.GetType().Name); }
            };
            trayMenu.Items.Add(traySupportItem);
            trayMenu.Items.Add("Exit Application", null, (_, _) => Dispatcher.BeginInvoke(Close));

            // The executable's own icon is preferred; if the process path is missing or extraction
            // throws, the generic application icon is used.
            System.Drawing.Icon? exeIcon = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(Environment.ProcessPath))
                    exeIcon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath);
            }
            catch (Exception iconEx)
            {
                App.Log("Tray icon extraction fallback: " + iconEx.Message);
            }

            trayIcon = new WinForms.NotifyIcon
            {
                Icon = exeIcon ?? System.Drawing.SystemIcons.Application,
                Text = "LandeRen",
                ContextMenuStrip = trayMenu,
                Visible = true
            };
            trayIcon.DoubleClick += (_, _) => Dispatcher.BeginInvoke(ShowDashboard);
            trayIcon.BalloonTipClicked += (_, _) => Dispatcher.BeginInvoke(ShowDashboard);
            // Any path that makes the window visible drops pending tray notifications, not only
            // ShowDashboard.
            IsVisibleChanged += (_, _) => { if (IsVisible) OnDashboardVisibleForNotifications(); };
            RefreshWindowControlStates();
        }
        catch (Exception ex)
        {
            // On failure, the half-built icon and menu are disposed and set to null. A null
            // trayIcon makes HideToTray fall back to an ordinary minimize.
            App.Log("TRAY INIT ERROR: " + ex);
            try { trayIcon?.Dispose(); } catch { }
            trayIcon = null;
            try { trayMenu?.Dispose(); } catch { }
            trayMenu = null;
        }
    }


    private void RefreshTrayLanguage()
    {
        // Does nothing before InitializeTray has built the menu, or after DisposeTray has cleared
        // it.
        if (trayMenu is null) return;
        if (traySupportItem is not null) traySupportItem.Text = ObdazoLocale.VoluntarySupport(language);
        trayMenu.Items[0].Text = TrayText("Open Dashboard");
        trayMenu.Items[1].Text = TrayText("Hide to Tray");
        if (trayFullscreenItem is not null)
            trayFullscreenItem.Text = TrayText(WindowState == WindowState.Maximized && !isBorderlessFullscreen ? "Restore Window (with top bar)" : "Maximize (with top bar)");
        if (trayKioskItem is not null)
            trayKioskItem.Text = TrayText(isBorderlessFullscreen ? "Leave Borderless Fullscreen (F11)" : "Fullscreen - NO bars (F11)");
        if (trayMonitorsItem is not null) trayMonitorsItem.Text = TrayText("Fullscreen on monitor...");
        if (trayHistoryItem is not null)
        {
            // Keeps the count already shown: "Notification History (5)" becomes the translated
            // title plus " (5)", and text without a trailing number gets " (0)".
            var count = System.Text.RegularExpressions.Regex.Match(trayHistoryItem.Text ?? string.Empty, @"\((\d+)\)\s*$");
            trayHistoryItem.Text = TrayText("Notification History") + (count.Success ? " (" + count.Groups[1].Value + ")" : " (0)");
        }
        if (trayStyledItem?.OwnerItem is WinForms.ToolStripMenuItem styleMenu) styleMenu.Text = TrayText("Notification Style");
        if (trayStyledItem is not null) trayStyledItem.Text = TrayText("Dashboard Theme (default)");
        if (trayNativeItem is not null) trayNativeItem.Text = TrayText("Windows Native");
        if (trayPointsAnimationTestItem is not null) trayPointsAnimationTestItem.Text = ObdazoRewardMenuText(language);
        if (trayRewardSettingsItem is not null) trayRewardSettingsItem.Text = RewardSettingsDialog.Label(language, "title") + "...";
        // The two plain string items have no field, so the first pass finds them by their English
        // text and tags them GW_TEST or GW_EXIT. Later passes match the tag, because by then the
        // text is translated.
        for (int i = 0; i < trayMenu.Items.Count; i++)
        {
            var item = trayMenu.Items[i];
            if (item.Text == "Test Notification" || item.Tag as string == "GW_TEST") { item.Text = TrayText("Test Notification"); item.Tag = "GW_TEST"; }
            if (item.Text == "Exit Application" || item.Tag as string == "GW_EXIT") { item.Text = TrayText("Exit Application"); item.Tag = "GW_EXIT"; }
        }
    }

    /// <summary>
    /// Rebuilds the submenu from the current screen list, numbering from 1, marking the primary
    /// screen and showing each screen's bounds size.
    /// </summary>
    private void RebuildMonitorMenu()
    {
        if (trayMonitorsItem is null) return;
        trayMonitorsItem.DropDownItems.Clear();
        var screens = WinForms.Screen.AllScreens;
        for (int i = 0; i < screens.Length; i++)
        {
            var screen = screens[i];
            // Copying i into index gives each click handler its own monitor number; capturing the
            // shared loop variable would hand every handler the final value.
            int index = i;
            var suffix = screen.Primary ? $" ({L("Primary monitor")})" : "";
            var item = new WinForms.ToolStripMenuItem(
                $"{F("Monitor {0}", i + 1)}{suffix} — {screen.Bounds.Width}×{screen.Bounds.Height}")
            {
                Checked = isBorderlessFullscreen && index == kioskMonitorIndex
            };
            item.Click += (_, _) => Dispatcher.BeginInvoke(() => EnterBorderlessFullscreen(index));
            trayMonitorsItem.DropDownItems.Add(item);
        }
    }

    private void ToggleBorderlessFullscreen()
    {
        if (isBorderlessFullscreen) LeaveBorderlessFullscreen();
        else
        {
            // Default to the monitor the window currently occupies.
            EnterBorderlessFullscreen(FindCurrentMonitorIndex());
        }
    }

    /// <summary>
    /// Matches the window's screen against AllScreens by DeviceName. Returns 0 when there are no
    /// screens, when no match is found, or when the lookup throws.
    /// </summary>
    private int FindCurrentMonitorIndex()
    {
        var screens = WinForms.Screen.AllScreens;
        if (screens.Length == 0) return 0;
        try
        {
            var current = WinForms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            for (int i = 0; i < screens.Length; i++)
                if (screens[i].DeviceName == current.DeviceName) return i;
        }
        catch (Exception ex)
        {
            App.Log("MONITOR LOOKUP: " + ex.Message);
        }
        return 0;
    }

    private void EnterBorderlessFullscreen(int monitorIndex)
    {
        var screens = WinForms.Screen.AllScreens;
        if (screens.Length == 0) return;
        // Out-of-range requests are clamped: index 5 with two screens uses the second screen, and
        // -1 uses the first.
        monitorIndex = Math.Clamp(monitorIndex, 0, screens.Length - 1);

        // The prior layout is stored only on the first entry, so switching monitors or re-entering
        // from ShowDashboard keeps the layout from before kiosk mode began.
        if (!isBorderlessFullscreen)
        {
            // restoreFullscreen also counts as maximized, which covers a window that was maximized
            // before it was minimized to the tray.
            preKioskWasMaximized = WindowState == WindowState.Maximized || restoreFullscreen;
            preKioskBounds = RestoreBounds;
            // RestoreBounds can be empty; in that case the current position and size are saved
            // instead.
            if (preKioskBounds.Width <= 0 || preKioskBounds.Height <= 0)
                preKioskBounds = new Rect(Left, Top, Width, Height);
        }

        isBorderlessFullscreen = true;
        kioskMonitorIndex = monitorIndex;
        restoreFullscreen = false;
        // Kiosk mode makes the dashboard visible, so queued tray notifications are dropped just as
        // they are on restore.
        OnDashboardVisibleForNotifications();
        // The window is set to Normal, made non-resizable, stripped of its control bar and made
        // topmost before it is positioned, so the native call below sizes a plain window rather
        // than a maximized one.
        WindowState = WindowState.Normal;
        WindowControlBar.Visibility = Visibility.Collapsed;
        UpdateResponsiveHeader();
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = true;
        if (!IsVisible) Show();
        Topmost = true;

        var bounds = screens[monitorIndex].Bounds;
        // SWP_SHOWWINDOW and SWP_FRAMECHANGED are standard SetWindowPos flags: the window is shown
        // and its frame recomputed after the style changes above.
        const uint SWP_SHOWWINDOW = 0x0040;
        const uint SWP_FRAMECHANGED = 0x0020;
        if (!SetWindowPos(
                new WindowInteropHelper(this).Handle, HwndTopmost,
                bounds.X, bounds.Y, bounds.Width, bounds.Height,
                SWP_SHOWWINDOW | SWP_FRAMECHANGED))
        {
            // A failed positioning is only logged; the kiosk flags stay set.
            App.Log("KIOSK WINDOW POSITION failed: " + Marshal.GetLastWin32Error());
        }

        Activate();
        // petTimer is stopped in HideToTray, so starting it here resumes it for a window brought
        // out of the tray.
        petTimer.Start();
        TryStartDashboardReward();
        RefreshWindowControlStates();
        viewportController?.Refresh();
        App.Log($"KIOSK ON screen={monitorIndex + 1} area={bounds}");
    }

    /// <summary>Remove kiosk styling and return to the previous window layout.</summary>
    private void LeaveBorderlessFullscreen()
    {
        // Calling this outside kiosk mode does nothing, so callers can call it unconditionally.
        if (!isBorderlessFullscreen) return;
        isBorderlessFullscreen = false;
        Topmost = false;
        ResizeMode = ResizeMode.CanResize;
        WindowControlBar.Visibility = Visibility.Visible;
        UpdateResponsiveHeader();
        // The state is set to Normal before the saved bounds are applied, so the bounds land on
        // the restored window. Maximize comes last, and only if the window was maximized before
        // kiosk mode.
        WindowState = WindowState.Normal;
        if (preKioskBounds.Width > 0 && preKioskBounds.Height > 0)
        {
            Left = preKioskBounds.Left;
            Top = preKioskBounds.Top;
            Width = preKioskBounds.Width;
            Height = preKioskBounds.Height;
        }
        if (preKioskWasMaximized) WindowState = WindowState.Maximized;
        // restoreFullscreen is synced so that a later ShowDashboard reopens in the same state.
        restoreFullscreen = preKioskWasMaximized;
        RefreshWindowControlStates();
        viewportController?.Refresh();
        App.Log("KIOSK OFF; returned to prior window layout");
    }

    private void DisposeTray()
    {
        // Set first, so that hide, show and state-change handlers triggered during teardown return
        // early.
        trayClosing = true;
        // Each step has its own try, so one failure does not skip the rest; the icon is hidden
        // before it is disposed.
        try { activeNotification?.Close(); } catch { }
        activeNotification = null;
        pendingNotifications.Clear();
        nativeNotificationTimer.Stop();
        groupedTrayTimer.Stop();
        try { historyWindow?.Close(); } catch { }
        try { if (trayIcon is not null) trayIcon.Visible = false; } catch { }
        try { trayIcon?.Dispose(); } catch { }
        trayIcon = null;
        try { trayMenu?.Dispose(); } catch { }
        trayMenu = null;
    }

    private void Window_TrayStateChanged(object? sender, EventArgs e)
    {
        // Ignored during teardown, so the closing window is not sent to the tray.
        if (trayClosing) return;

        if (WindowState == WindowState.Minimized)
        {
            // Minimizing hides the window to the tray when an icon exists; without one, the window
            // simply stays minimized.
            if (trayIcon is not null) HideToTray();
            return;
        }

        // Outside kiosk mode, the maximized flag is remembered for the next restore. In kiosk mode
        // the state is kept at Normal, so it must not overwrite the flag.
        if (!isBorderlessFullscreen) restoreFullscreen = WindowState == WindowState.Maximized;
        RefreshWindowControlStates();
    }

    private void HideToTray()
    {
        if (trayClosing) return;

        if (trayIcon is null)
        {
            // If the shell is unavailable, fall back to a normal minimize.
            isHiddenToTray = false;
            // Setting Minimized re-enters Window_TrayStateChanged, which stops there because
            // trayIcon is null.
            WindowState = WindowState.Minimized;
            ShowInTaskbar = true;
            return;
        }

        App.Log("WINDOW: hidden to system tray (WebView2 monitoring continues)");
        // Reward visuals are dropped and the away counters zeroed, so ShowDashboard's return
        // summary starts from zero for this hide.
        DropDashboardRewardVisualsOnTrayHide();
        hiddenRewardsCount = 0;
        hiddenRewardsPoints = 0;
        petTimer.Stop();
        Hide();
        ShowInTaskbar = false;
        isHiddenToTray = true;
        App.Log($"TRAY STATE: hidden={isHiddenToTray}, visible={IsVisible}, ready={CanShowAutomaticDesktopNotification}, style={state.NotificationStyle}");
    }

    /// <summary>The dashboard is the only foreground notification surface.</summary>
    private void OnDashboardVisibleForNotifications()
    {
        // Clears every notification channel: both timers stop, grouped and queued items are
        // discarded, and the visible notification is closed. A failed close is logged, and the
        // reference is still cleared.
        isHiddenToTray = false;
        nativeNotificationTimer.Stop();
        groupedTrayTimer.Stop();
        groupedTray.Clear();
        if (pendingNotifications.Count > 0)
        {
            App.Log($"NOTIFICATION QUEUE CLEARED ON RESTORE: pending={pendingNotifications.Count}; history remains saved.");
        }
        pendingNotifications.Clear();
        if (activeNotification is not null)
        {
            try { activeNotification.Close(); } catch (Exception ex) { App.Log("NOTIFICATION DISMISS ON RESTORE: " + ex.Message); }
            activeNotification = null;
        }
    }

    private void ShowDashboard()
    {
        if (trayClosing) return;

        // The snapshots are taken before OnDashboardVisibleForNotifications clears isHiddenToTray;
        // read afterwards, the flag would always be false and the summary would never show.
        var wasHidden = isHiddenToTray;
        int hiddenCount = hiddenRewardsCount;
        double hiddenPoints = hiddenRewardsPoints;
        hiddenRewardsCount = 0;
        hiddenRewardsPoints = 0;

        OnDashboardVisibleForNotifications();
        ShowInTaskbar = true;
        // Outside kiosk mode, the window reopens maximized or normal as last remembered. In kiosk
        // mode, EnterBorderlessFullscreen reapplies the stored monitor without overwriting the
        // pre-kiosk layout.
        if (!isBorderlessFullscreen)
            WindowState = restoreFullscreen ? WindowState.Maximized : WindowState.Normal;
        Show();
        if (isBorderlessFullscreen)
            EnterBorderlessFullscreen(kioskMonitorIndex >= 0 ? kioskMonitorIndex : 0);
        Activate();
        petTimer.Start();

        // Rewards counted while hidden become one queued banner; for example, 3 rewards worth 45
        // points give a single entry with 45 and count 3.
        if (wasHidden && rewardPresentation.SummaryOnReturn && hiddenCount > 0)
        {
            QueueDashboardReward(hiddenPoints, $"WHILE YOU WERE AWAY • {hiddenCount} new rewards", false, true, hiddenCount, null);
            App.Log($"REWARD RETURN SUMMARY: {hiddenCount} verified rewards, +{hiddenPoints:0.##}; one UI banner only.");
        }
        TryStartDashboardReward();
        RefreshWindowControlStates();
        App.Log("WINDOW: restored from system tray");
    }

    private void ToggleFullscreen()
    {
        if (isBorderlessFullscreen)
        {
            // Leave kiosk mode first, then toggle the normal maximize state.
            LeaveBorderlessFullscreen();
        }
        // A hidden or minimized window is shown first, and ShowDashboard may itself set Maximized
        // from restoreFullscreen; the next line then flips whatever state results.
        if (WindowState == WindowState.Minimized || !IsVisible) ShowDashboard();
        // Toggles between Maximized and Normal. For example, leaving a kiosk session that began
        // maximized restores Maximized first, so this line then yields Normal.
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        restoreFullscreen = WindowState == WindowState.Maximized;
        RefreshWindowControlStates();
    }

    private void RefreshWindowControlStates()
    {
        bool maximized = WindowState == WindowState.Maximized;
        // The restore symbol shows while maximized, the single square otherwise.
        if (FullscreenGlyph is not null) FullscreenGlyph.Text = maximized ? "❐" : "□";
        // Menu texts and the kiosk check mark are updated after every state change, so the menu is
        // correct even before it is next opened.
        if (trayFullscreenItem is not null)
            trayFullscreenItem.Text = ObdazoLocale.TrayText(language, maximized && !isBorderlessFullscreen ? "Restore Window (with top bar)" : "Maximize (with top bar)");
        if (trayKioskItem is not null)
        {
            trayKioskItem.Text = ObdazoLocale.TrayText(language,
                isBorderlessFullscreen ? "Leave Borderless Fullscreen (F11)" : "Fullscreen - NO bars (F11)");
            trayKioskItem.Checked = isBorderlessFullscreen;
        }
    }

    private void TrayMinimizeButton_Click(object sender, RoutedEventArgs e)
    {
        // Marking the routed event handled keeps it from bubbling to ancestor elements.
        e.Handled = true;
        HideToTray();
    }

    private void FullscreenButton_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        ToggleFullscreen();
    }

    private void ExitApplicationButton_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        Close();
    }

    private void Chrome_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
        // A double click toggles maximize instead of starting a drag.
        if (e.ClickCount == 2) { ToggleFullscreen(); return; }
        // DragMove runs only for a normal window with the button still down; the
        // InvalidOperationException that DragMove throws when the button is not pressed is
        // ignored.
        if (e.LeftButton == MouseButtonState.Pressed && WindowState == WindowState.Normal)
        {
            try { DragMove(); } catch (InvalidOperationException) { }
        }
    }
}
