/*
 * Re-renders the main window's text, tooltips and numbers in the current language and date
 * culture. It also persists window placement, rearranges the header on resize, dims the dashboard
 * behind modal dialogs, paints status badges, logs calendar boundaries and manages reward timers.
 * RefreshPresentationLanguage sets the WPF Language, walks the logical tree through
 * ApplyTaggedLanguage, rewrites named controls and then calls the other refresh routines.
 * ConfigureWindowPlacement reads the JSON layout that SaveWindowPlacement writes through a
 * temporary file. AttachModalPresentation and ReleaseModalPresentation share modalPresentations,
 * so each dialog holds at most one overlay, which is removed on close or shutdown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using Forms = System.Windows.Forms;
using DrawingIcon = System.Drawing.Icon;
using SystemIcons = System.Drawing.SystemIcons;

namespace MakerWorldMonitor;

#pragma warning disable CS0105

public partial class MainWindow : Window
{
    /// <summary>
    /// Language is set first so culture-aware bindings pick up DateCulture's tag. The tag walk runs
    /// before the explicit assignments below, so a named control that also carries a tag ends with
    /// the explicit text.
    /// </summary>
    private void RefreshPresentationLanguage()
    {
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(DateCulture().IetfLanguageTag);
        ApplyTaggedLanguage(this);
        // The theme popup's content is walked separately. A popup without a child is skipped.
        if (ThemePopup.Child != null) ApplyTaggedLanguage(ThemePopup.Child);
        RewardNotificationSettingsButton.ToolTip = CurrencyLabel("settings");
        TimeZoneSettingsButton.ToolTip = L("Global time zones", "Globale Zeitzonen", "Strefy czasowe");
        ReconnectButton.ToolTip = L("SIGN IN", "ANMELDEN", "ZALOGUJ SIĘ");
        GoalEditToggleButton.ToolTip = L("Edit or reset goal", "Ziel bearbeiten oder zurücksetzen", "Edytuj lub usuń cel");
        GoalClearButton.ToolTip = GoalLocale.Text(language, 0);
        GoalTargetEditor.ToolTip = GiftCardWalletLocale.Text(language, 15);
        GoalInlineSaveButton.ToolTip = L("SAVE", "SPEICHERN", "ZAPISZ");
        AuditCloseButton.ToolTip = L("CLOSE", "SCHLIESSEN", "ZAMKNIJ");
        ClockText.Text = UserNow().ToString("G", DateCulture());
        // The tag holds the raw level as an int, so it can be reformatted without reparsing text.
        // For example, level 1200 becomes "LEVEL 1,200" under an English culture.
        if (CreatorLevelText.Tag is int level) CreatorLevelText.Text = L("LEVEL", "ST", "PTM") + " " + level.ToString("N0", DateCulture());
        if (scanDockWindow != null) scanDockWindow.Title = "LandeRen — " + ScanUi("HISTORY SYNC...");
        // The completion banner is rewritten only while its display window has not expired and the
        // audit phase is "complete". Otherwise the scan panel keeps whatever text the scan logic
        // set.
        if (scanDockCompletionUntilUtc > DateTime.UtcNow && historyAuditPhase == "complete")
        {
            InitialScanHeading.Text = L("HISTORY VERIFIED", "VERLAUF BESTÄTIGT", "HISTORIA POTWIERDZONA");
            InitialScanDetail.Text = F("{0} pages • {1} transactions", state.ImportTotalPages, state.Transactions.Count);
            InitialScanPercent.Text = 1.0.ToString("P0", DateCulture());
        }
        PointsText.Text = BalanceText;
        // Counters are reformatted only once profile metrics are complete, so placeholder text is
        // not replaced by zeros. A follower count of zero shows an em dash.
        if (profileMetricsComplete)
        {
            DownloadsText.Text = downloads.ToString("N0", DateCulture());
            PrintsText.Text = prints.ToString("N0", DateCulture());
            BoostsText.Text = boosts.ToString("N0", DateCulture());
            LikesText.Text = likes.ToString("N0", DateCulture());
            FollowersText.Text = followers > 0 ? followers.ToString("N0", DateCulture()) : "—";
        }
        RefreshCashPanel();
        RefreshConvertedCashDisplay();
        UpdateHistoryAuditStatus();
        RefreshTrayLanguage();
        RefreshWindowControlStates();
        RebuildMonitorMenu();
        hiddenEngine?.ApplyLanguage();
        activeNotification?.ApplyLanguage(language);
        RefreshDashboardRewardLanguage();
        if (AuditOverlay.Visibility == Visibility.Visible) RefreshAuditPresentation();
        // The stored status key is passed back through L, so the splash text follows the language
        // switch.
        if (!splashFinished) SplashStatusText.Text = L(lastSplashStatusKey, "", "");
        if (lastEngineStatus.Length > 0) StatusText.Text = "● " + EngineStatusText(lastEngineStatus);
        if (MilestoneOverlay.Visibility == Visibility.Visible) MilestoneLabelText.Text = L(lastMilestoneKey, "", "") + " • " + L("MILESTONE UNLOCKED", "MEILENSTEIN [06", "MILIARD [06");
        ThemeLabel.Text = L(state.Theme, "", "");
        // Only an error that is currently shown is replaced by localized goal text 3. An empty
        // error stays empty.
        if (GoalEditorError.Text.Length > 0) GoalEditorError.Text = GoalLocale.Text(language, 3);
    }
    private void ApplyTaggedLanguage(DependencyObject root)
    {
        // "GW_I18N:" is 8 characters, so "GW_I18N:SAVE" yields the key "SAVE". "GW_NUMBER:" is 10
        // characters, and NumberStyles.None accepts digits only. "GW_NUMBER:1500" becomes "1,500"
        // in en-US, while a sign or separator fails the parse and leaves the text unchanged.
        if (root is TextBlock text && text.Tag is string tag)
        {
            // The translated text is copied into the tooltip and wrapping is enabled, so long
            // translations stay readable.
            if (tag.StartsWith("GW_I18N:", StringComparison.Ordinal)) { text.Text = L(tag.Substring(8), "", ""); text.ToolTip = text.Text; text.TextWrapping = TextWrapping.Wrap; }
            else if (tag.StartsWith("GW_NUMBER:", StringComparison.Ordinal) && int.TryParse(tag.Substring(10), NumberStyles.None, CultureInfo.InvariantCulture, out int number)) text.Text = number.ToString("N0", DateCulture());
        }
        // Recursion covers every logical descendant. Children that are not DependencyObjects, such
        // as plain strings, are skipped.
        foreach (object child in LogicalTreeHelper.GetChildren(root))
            if (child is DependencyObject dependency) ApplyTaggedLanguage(dependency);
    }
    private void RefreshDashboardRewardLanguage()
    {
        // Does nothing when no reward toast is active.
        DashboardReward current = activeDashboardReward; if (current == null) return;
        PointToastKindText.Text = ObdazoLocale.RewardDetail(language, current.Kind);
        // Summary and away kinds have their model text localized as a summary. Other kinds show
        // the model text unchanged.
        PointToastDetailText.Text = current.Kind.Contains("SUMMARY", StringComparison.Ordinal) || current.Kind.Contains("WHILE YOU WERE AWAY", StringComparison.Ordinal) ? ObdazoLocale.RewardSummary(language, current.Model) : current.Model;
        // "#,0.##" keeps up to two decimals, so 1234.5 points shows as "+1,234.5" in en-US.
        PointToastText.Text = "+" + current.Points.ToString("#,0.##", DateCulture()) + " " + L("POINTS", "PUNKTE", "PUNKTY");
        PointToastKindText.ToolTip = PointToastKindText.Text; PointToastDetailText.ToolTip = PointToastDetailText.Text;
    }
    /// <summary>
    /// Checks run in order and the first match wins. Errors are tested before progress markers, and
    /// the broad "PROFILE"/"CREATOR" match comes last so the more specific states take priority.
    /// Anything unmatched shows as syncing.
    /// </summary>
    private string EngineStatusText(string raw)
    {
        if (raw.Contains("ERROR", StringComparison.Ordinal) || raw.Contains("HIDDEN ENGINE RETRY", StringComparison.Ordinal))
            return L("MakerWorld connection error. Retrying…", "MakerWorld-Verbindungsfehler. Wiederholung läuft…", "");
        if (raw.Contains("CATCH-UP PAGE", StringComparison.Ordinal))
            return "Smart Catch-Up • " + raw[(raw.IndexOf("CATCH-UP PAGE", StringComparison.Ordinal) + 13)..].Trim();
        if (raw.Contains("CATCH-UP COMPLETE", StringComparison.Ordinal)) return L("HISTORY VERIFIED", "VERLAUF BESTÄTIGT", "HISTORIA POTWIERDZONA");
        if (raw.Contains("CATCH-UP PAUSED", StringComparison.Ordinal)) return L("Smart Catch-Up paused. Showing the last verified history. Open Scan Audit.", "Smart Catch-Up pausiert. Der zuletzt bestätigte Verlauf wird angezeigt. Scan-Prüfung öffnen.", "Smart Catch-Up wstrzymany. Wyświetlana jest ostatnia zatwierdzona historia. Otwórz raport skanu.");
        if (raw.Contains("CATCH-UP WILL RETRY", StringComparison.Ordinal)) return L("Smart Catch-Up will retry.", "", "");
        if (raw.Contains("CATCHING UP", StringComparison.Ordinal) || raw.Contains("RECONCILING", StringComparison.Ordinal)) return "Smart Catch-Up";
        if (raw.Contains("CONNECTION LOST", StringComparison.Ordinal) || raw.Contains("UNAVAILABLE", StringComparison.Ordinal)) return L("DISCONNECTED", "GETRENNT", "ROZŁĄCZONO");
        if (raw.Contains("AUTHENTICATED", StringComparison.Ordinal) || raw.Contains("CONNECTION RESTORED", StringComparison.Ordinal)) return L("CONNECTED", "VERBUNDEN", "POŁĄCZONO");
        if (raw.Contains("SESSION EXPIRED", StringComparison.Ordinal) || raw.Contains("LOGIN REQUIRED", StringComparison.Ordinal)) return L("SIGN IN", "ANMELDEN", "ZALOGUJ SIĘ");
        if (raw.Contains("SIGNING OUT", StringComparison.Ordinal)) return L("Signing out…", "", "");
        if (raw.Contains("SAVED SESSION", StringComparison.Ordinal)) return L("Checking saved session…", "Gespeicherte Sitzung wird geprüft…", "Sprawdzanie zapisanej sesji…");
        if (raw.Contains("VERIFYING SIGN-IN", StringComparison.Ordinal)) return L("Checking sign-in…", "Anmeldung wird geprüft…", "Sprawdzanie logowania…");
        if (raw.Contains("LOGIN NOT VERIFIED", StringComparison.Ordinal)) return L("Waiting for MakerWorld sign-in…", "Warte auf MakerWorld-Anmeldung…", "Oczekiwanie na logowanie MakerWorld…");
        if (raw.Contains("PROFILE", StringComparison.Ordinal) || raw.Contains("CREATOR", StringComparison.Ordinal)) return L("Waiting for YOUR creator profile statistics…", "Warte auf deine Profilstatistik…", "Oczekiwanie na statystyki Twojego profilu…");
        return L("SYNCING", "SYNCHRONISIERUNG", "SYNCHRONIZACJA");
    }
    private string WindowLayoutPath => System.IO.Path.Combine(AppPaths.DataDirectory, "window-layout-v1.5.4.json");
    private void ConfigureWindowPlacement()
    {
        // An unusable work area is replaced by a 1280x720 rectangle before fitting, so the size
        // and the centering math always have valid bounds.
        Rect work = SystemParameters.WorkArea; if (!WindowViewportPolicy.IsUsable(work.Width, work.Height)) work = new Rect(0, 0, 1280, 720);
        (double minWidth, double minHeight, double width, double height) = WindowViewportPolicy.Fit(PreferredWindowWidth, PreferredWindowHeight, work.Width, work.Height);
        // The default is the fitted size, centered in the work area and not maximized. A saved
        // layout below may override it.
        MinWidth = minWidth; MinHeight = minHeight; double left = work.Left + (work.Width - width) / 2.0, top = work.Top + (work.Height - height) / 2.0; bool maximized = false;
        // A saved layout is accepted only if all values are finite, the width is 500 to under
        // 10000, the height is 400 to under 10000, and at least 160x100 of it lies on the virtual
        // screen. The same-monitor test uses a point 60 units inside the top-left corner. On the
        // same monitor, the size is capped at 95%/94% of the work area and the position is clamped
        // to fit; a stored width of 2000 on a 1920-wide work area becomes 1824. Otherwise the
        // stored position is kept. Read or parse errors are logged and the defaults stay.
        try { if (File.Exists(WindowLayoutPath)) { var stored = JsonSerializer.Deserialize<StoredWindowLayout>(File.ReadAllText(WindowLayoutPath)); if (stored != null && double.IsFinite(stored.Width) && double.IsFinite(stored.Height) && double.IsFinite(stored.Left) && double.IsFinite(stored.Top) && stored.Width >= 500 && stored.Height >= 400 && stored.Width < 10000 && stored.Height < 10000) { Rect virtualScreen = new(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight); Rect candidate = new(stored.Left, stored.Top, stored.Width, stored.Height); Rect visible = Rect.Intersect(virtualScreen, candidate); if (!visible.IsEmpty && visible.Width >= 160 && visible.Height >= 100) { bool sameMonitor = work.Contains(new Point(stored.Left + 60, stored.Top + 60)); double maxW = sameMonitor ? work.Width * 0.95 : virtualScreen.Width; double maxH = sameMonitor ? work.Height * 0.94 : virtualScreen.Height; width = Math.Max(MinWidth, Math.Min(stored.Width, maxW)); height = Math.Max(MinHeight, Math.Min(stored.Height, maxH)); left = sameMonitor ? Math.Clamp(stored.Left, work.Left, work.Right - width) : stored.Left; top = sameMonitor ? Math.Clamp(stored.Top, work.Top, work.Bottom - height) : stored.Top; maximized = stored.Maximized; } else App.Log("WINDOW LAYOUT: saved monitor disconnected, using visible centered window"); } } } catch (Exception ex) { App.Log("WINDOW LAYOUT LOAD: " + ex.Message); }
        // Manual startup location makes WPF honor Left and Top. A saved maximized state also sets
        // restoreFullscreen.
        WindowStartupLocation = WindowStartupLocation.Manual; Width = width; Height = height; Left = left; Top = top; if (maximized) { WindowState = WindowState.Maximized; restoreFullscreen = true; }
        App.Log($"WINDOW LAYOUT: {width:0}x{height:0}, position={left:0},{top:0}, maximized={maximized}");
    }
    private void SaveWindowPlacement()
    {
        try
        {
            // Borderless fullscreen saves the bounds from before that mode. A normal window saves
            // its live bounds. Otherwise RestoreBounds is used, which gives the normal-state
            // rectangle of a maximized window.
            Rect bounds = isBorderlessFullscreen ? preKioskBounds : WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            // The same minimums as on load apply, so a layout the loader would reject is never
            // written.
            if (bounds.Width < 500 || bounds.Height < 400 || !double.IsFinite(bounds.Left) || !double.IsFinite(bounds.Top) || !double.IsFinite(bounds.Width) || !double.IsFinite(bounds.Height)) return;
            Directory.CreateDirectory(AppPaths.DataDirectory);
            var stored = new StoredWindowLayout { Left = bounds.Left, Top = bounds.Top, Width = bounds.Width, Height = bounds.Height, Maximized = isBorderlessFullscreen ? preKioskWasMaximized : WindowState == WindowState.Maximized };
            // The JSON is written to a .tmp file and then moved over the real file. An interrupted
            // write therefore leaves the previous layout intact.
            string temporary = WindowLayoutPath + ".tmp"; File.WriteAllText(temporary, JsonSerializer.Serialize(stored)); File.Move(temporary, WindowLayoutPath, true);
        }
        catch (Exception ex) { App.Log("WINDOW LAYOUT SAVE: " + ex.Message); }
    }
    private void UpdateResponsiveHeader()
    {
        // Returns while the named header controls are still null.
        if (HeaderGrid == null || HeaderOptionsPanel == null || ClockText == null) return;
        // Width falls back from the root grid to the window's actual width, then to its requested
        // width.
        double width = RootGrid.ActualWidth > 0 ? RootGrid.ActualWidth : (ActualWidth > 0 ? ActualWidth : Width);
        (double horizontal, double top, double bottom) = DesktopViewportPolicy.ContentMargin(width, isBorderlessFullscreen);
        DashboardBody.Margin = new Thickness(horizontal, top, horizontal, bottom);
        UpdateNavigationWidths(Math.Max(1, width - horizontal * 2));
        // The audit dialog is at most 720x660. It shrinks to leave 48 units of width and 82 of
        // height, but never drops below 1.
        if (AuditDialogFrame != null) { AuditDialogFrame.Width = Math.Min(720, Math.Max(1, width - 48)); AuditDialogFrame.Height = Math.Min(660, Math.Max(1, (ActualHeight > 0 ? ActualHeight : Height) - 82)); }
        if (ModelsHeadingTabs != null)
        {
            // The model tabs move under the title when the content width is below 1120. For
            // example, a width of 1200 with 48 margins leaves 1104, which stacks them.
            bool stacked = width - horizontal * 2 < 1120;
            Grid.SetRow(ModelsHeadingTabs, stacked ? 1 : 0); Grid.SetColumn(ModelsHeadingTabs, stacked ? 0 : 1); Grid.SetColumnSpan(ModelsHeadingTabs, stacked ? 2 : 1);
            ModelsHeadingTabs.HorizontalAlignment = stacked ? System.Windows.HorizontalAlignment.Left : System.Windows.HorizontalAlignment.Right;
            ModelsHeadingTabs.Margin = stacked ? new Thickness(0, 8, 0, 10) : new Thickness(12, 0, 0, 0);
            ModelsHeadingTitle.Margin = stacked ? new Thickness(0) : new Thickness(0, 0, 16, 0);
        }
        bool wrapped = width < HeaderWrapBreakpoint;
        // The header is rearranged only when the wrapped state flips. Ordinary resizes skip the
        // row and column writes and the log line.
        if (headerIsWrapped == wrapped) return;
        headerIsWrapped = wrapped;
        if (wrapped)
        {
            // Compact mode uses a 114-unit header with a 44-unit second row for the options panel.
            // Wide mode collapses that row to 0 in a 70-unit header.
            MainScreen.RowDefinitions[0].Height = new GridLength(114);
            HeaderGrid.RowDefinitions[1].Height = new GridLength(44);
            Grid.SetRow(HeaderOptionsPanel, 1); Grid.SetColumn(HeaderOptionsPanel, 0); Grid.SetColumnSpan(HeaderOptionsPanel, 3);
            Grid.SetColumn(ClockText, 2); ClockText.Margin = new Thickness(12, 0, 0, 0);
        }
        else
        {
            MainScreen.RowDefinitions[0].Height = new GridLength(70);
            HeaderGrid.RowDefinitions[1].Height = new GridLength(0);
            Grid.SetRow(HeaderOptionsPanel, 0); Grid.SetColumn(HeaderOptionsPanel, 2); Grid.SetColumnSpan(HeaderOptionsPanel, 1);
            Grid.SetColumn(ClockText, 1); ClockText.Margin = new Thickness(12, 0, 16, 0);
        }
        App.Log("HEADER LAYOUT: " + (wrapped ? "compact / two rows" : "wide / one row"));
    }
    /// <summary>
    /// The overlay is attached before ShowDialog blocks. The finally block removes it even if
    /// ShowDialog throws.
    /// </summary>
    private bool? ShowWithDashboardDim(Window dialog)
    {
        DialogViewport.Apply(dialog, this);
        AttachModalPresentation(dialog);
        try { return dialog.ShowDialog(); } finally { ReleaseModalPresentation(dialog); }
    }

    internal void AttachModalPresentation(Window dialog)
    {
        // A second attach for the same dialog is ignored.
        if (modalPresentations.ContainsKey(dialog)) return;
        // The overlay is a dark fill at alpha 220 of 255. It starts at opacity 0 when animations
        // are allowed and 1 otherwise, and it catches hits so the dashboard beneath cannot be
        // clicked.
        Border overlay = new()
        {
            Background = new SolidColorBrush(Color.FromArgb(220, 0x04, 0x08, 0x07)),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
            IsHitTestVisible = true,
            Opacity = UiAnimationsAllowed ? 0 : 1
        };
        // Z-index 200 places the overlay above the other root grid children.
        Panel.SetZIndex(overlay, 200);
        RootGrid.Children.Add(overlay);
        // The lambda lets the motion read the animation setting each time it is asked, not just
        // once at creation.
        ModalWindowMotion presentation = new(dialog, overlay, () => UiAnimationsAllowed);
        modalPresentations.Add(dialog, (overlay, presentation));
        // The Closed hook also cleans up dialogs that were not opened through
        // ShowWithDashboardDim.
        dialog.Closed += ModalClosed;
    }
    private void ModalClosed(object? sender, EventArgs e)
    {
        if (sender is Window dialog) ReleaseModalPresentation(dialog);
    }
    internal void ReleaseModalPresentation(Window dialog)
    {
        // Remove fails when the dialog was already released. This lets both the finally block and
        // the Closed handler call this method without disposing twice.
        if (!modalPresentations.Remove(dialog, out (Border Overlay, ModalWindowMotion Motion) presentation)) return;
        dialog.Closed -= ModalClosed;
        presentation.Motion.Dispose();
        RootGrid.Children.Remove(presentation.Overlay);
    }
    private void ShowAuditWithMotion()
    {
        // Created on first show and reused afterwards.
        auditPresentation ??= new OverlayMotion(AuditOverlay, AuditDialogFrame);
        auditPresentation.Show(UiAnimationsAllowed);
    }
    private void CloseAuditWithMotion()
    {
        // If the audit was never shown with motion, the overlay is simply collapsed.
        if (auditPresentation == null) { AuditOverlay.Visibility = Visibility.Collapsed; return; }
        auditPresentation.Hide(UiAnimationsAllowed);
    }
    /// <summary>
    /// The handler removes itself on the first close. next is queued with BeginInvoke rather than
    /// run inside the close, and it is skipped if shutdown was requested either at close time or
    /// when the queued call runs.
    /// </summary>
    private void AfterModalClosed(Window dialog, Action next)
    {
        EventHandler? callback = null;
        callback = (_, _) =>
        {
            dialog.Closed -= callback;
            if (!shutdownRequested && !Dispatcher.HasShutdownStarted)
                Dispatcher.BeginInvoke(new Action(() => { if (!shutdownRequested) next(); }));
        };
        dialog.Closed += callback;
    }
    private void StopAuditPresentation()
    {
        auditPresentation?.Dispose();
        // Iterates over a snapshot because ReleaseModalPresentation removes entries. Closing a
        // dialog may throw InvalidOperationException, which is ignored.
        foreach (Window dialog in modalPresentations.Keys.ToArray())
        {
            ReleaseModalPresentation(dialog);
            try { dialog.Close(); } catch (InvalidOperationException) { }
        }
    }
    private bool SessionSourceUnavailable => engineSessionUnavailable || interactiveSignInNeeded || (hiddenEngine?.IsTransportUnavailable ?? false);
    /// <summary>
    /// True while the import is incomplete, or while catch-up is pending without fresh monitoring,
    /// or while the audit phase is one of the listed in-progress or paused states.
    /// </summary>
    private bool HistoryIsSynchronizing => !state.ImportComplete || ((hiddenEngine?.IsCatchUpPending ?? false) && !HasFreshTransactionMonitoring()) || historyAuditPhase is "start" or "resume" or "verify_progress" or "progress" or "retry_wait" or "incomplete" or "manual_paused";
    private OperationalState CashOperationalState()
    {
        // Without an engine, a default snapshot stamped DateTime.MinValue is evaluated instead.
        SourceReadSnapshot cash = hiddenEngine?.CashHealth ?? new SourceReadSnapshot(DateTime.MinValue, false, false, true);
        return OperationalStatusPolicy.Source(cash, DateTime.UtcNow, SessionSourceUnavailable, engineAuthenticated && accountDataFile != null && !IdentityConflictPending);
    }
    private OperationalState TransactionsOperationalState()
    {
        SourceReadSnapshot transactions = hiddenEngine?.TransactionHealth ?? new SourceReadSnapshot(DateTime.MinValue, false, false, true);
        return OperationalStatusPolicy.Source(transactions, DateTime.UtcNow, SessionSourceUnavailable, engineAuthenticated && accountDataFile != null && !IdentityConflictPending, historyCommitFailed || stateWriteBlocked, HistoryIsSynchronizing);
    }
    private OperationalState GlobalOperationalState() => OperationalStatusPolicy.Global(engineConnectionLost || SessionSourceUnavailable, HasFreshTransactionMonitoring(), CashOperationalState(), TransactionsOperationalState());
    /// <summary>
    /// Every condition must hold: authenticated, an account file present, no identity conflict, no
    /// commit or write block, import complete, splash transactions received, and a recent session
    /// read.
    /// </summary>
    private bool HasFreshTransactionMonitoring() => engineAuthenticated && accountDataFile != null && !IdentityConflictPending && !historyCommitFailed && !stateWriteBlocked && state.ImportComplete && splashGotTransactions && StartupReadinessPolicy.IsRecentSessionRead(lastTransactionSync, DateTime.UtcNow);
    /// <summary>
    /// Any state other than Offline or Live is labeled as syncing.
    /// </summary>
    private string OperationalLabel(OperationalState state, bool system = false) => state switch
    {
        OperationalState.Offline => L("OFFLINE", "OFFLINE", "OFFLINE"),
        OperationalState.Live => system ? L("SYSTEM LIVE", "SYSTEM AKTIV", "SYSTEM AKTYWNY") : HistoryFooterLocale.For(language).Live,
        _ => L("SYNCING", "SYNCHRONISIERT", "SYNCHRONIZACJA")
    };
    private void PaintOperationalBadge(Border badge, TextBlock label, Ellipse dot, OperationalState state, bool system = false)
    {
        label.Text = OperationalLabel(state, system);
        // The label is always rewritten because the language may have changed. Brushes and the
        // glow are rebuilt only when the state differs from the last one painted on this badge.
        if (paintedStatusBadges.TryGetValue(badge, out OperationalState painted) && painted == state) return;
        var paint = statusPaint[state];
        label.Foreground = paint.Label; badge.Background = paint.Fill; badge.BorderBrush = paint.Border; dot.Fill = paint.Dot;
        // The glow effect is frozen after it is built.
        DropShadowEffect glow = new() { Color = paint.Shadow, BlurRadius = 12, ShadowDepth = 0 }; glow.Freeze(); dot.Effect = glow;
        paintedStatusBadges[badge] = state;
    }
    private void UpdateSourceStatusBadges()
    {
        if (CashStatusBadge != null) PaintOperationalBadge(CashStatusBadge, CashLiveLabel, CashStatusDot, CashOperationalState());
        if (TransactionsStatusBadge != null) PaintOperationalBadge(TransactionsStatusBadge, TransactionsLiveLabel, TransactionsStatusDot, TransactionsOperationalState());
    }
    private void PickerFrame_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is not Border border) return;
        double radius = border.CornerRadius.TopLeft;
        // The clip uses the top-left radius for all four corners. Math.Max keeps the clip size
        // non-negative during layout.
        border.Clip = new RectangleGeometry(new Rect(0, 0, Math.Max(0, border.ActualWidth), Math.Max(0, border.ActualHeight)), radius, radius);
    }
    private void ObserveCalendarBoundaries()
    {
        DateTime displayNow = UserNow();
        DateTime localDay = displayNow.Date;
        // The first observation only records a baseline. Only later changes of the displayed local
        // date are logged.
        if (lastObservedDisplayDate != localDay)
        {
            DateTime previous = lastObservedDisplayDate;
            lastObservedDisplayDate = localDay;
            if (previous != DateTime.MinValue)
                App.Log($"FIX59 LOCAL_DAY_ROLLOVER: from={previous:yyyy-MM-dd}; to={localDay:yyyy-MM-dd}; display={displayNow:O}; utc={DateTime.UtcNow:O}; presentation-only; ledger untouched");
        }

        DateTime utcNow = DateTime.UtcNow;
        // A UTC time before CutoverUtc belongs to the previous day's cycle. If the cutover were
        // 22:00, then 21:30 UTC on the 5th counts as the 4th, and 22:00 onward counts as the 5th.
        DateTime makerWorldCycleDateUtc = utcNow.TimeOfDay >= MakerWorldRewardDay.CutoverUtc
            ? utcNow.Date
            : utcNow.Date.AddDays(-1);
        // As with the local day, the first cycle date only sets the baseline, and later changes
        // are logged.
        if (lastObservedMakerWorldCycleDateUtc != makerWorldCycleDateUtc)
        {
            DateTime previous = lastObservedMakerWorldCycleDateUtc;
            lastObservedMakerWorldCycleDateUtc = makerWorldCycleDateUtc;
            if (previous != DateTime.MinValue)
                App.Log($"FIX59 MAKERWORLD_22UTC_BOUNDARY: cycleDateUtc={makerWorldCycleDateUtc:yyyy-MM-dd}; display={displayNow:O}; utc={utcNow:O}; schedule marker only, not proof of rewards or points");
        }
    }
    private void RewardTrace(DashboardReward reward, string name, string details = "") => ActionDiagnostics.Event(reward.CorrelationId, name, details);
    private string RewardVisibilityState() => $"windowVisible={IsVisible}; active={IsActive}; inTray={isHiddenToTray}; screen={currentScreen}; " +
        $"toastVisible={PointToast?.IsVisible}; toastWidth={PointToast?.ActualWidth:0}; toastHeight={PointToast?.ActualHeight:0}; " +
        $"opacity={PointToast?.Opacity:0.00}; pet={petMode}; splash={StartupSplash?.Visibility}; " +
        $"auth={AuthBrowserSurface?.Visibility}";
    /// <summary>
    /// A reward owns the toast only while it is the same active instance and its lifetime is still
    /// active.
    /// </summary>
    private bool OwnsRewardVisual(DashboardReward reward) => ReferenceEquals(activeDashboardReward, reward) && reward.Lifetime.IsActive;
    /// <summary>
    /// Each tick runs the action only while the reward owns the visual. Otherwise the timer
    /// releases itself. The timer and its callback are recorded together so the exact delegate can
    /// be unsubscribed later.
    /// </summary>
    private DispatcherTimer RewardTimer(DashboardReward reward, TimeSpan interval, Action<DispatcherTimer> tick)
    {
        DispatcherTimer timer = new(DispatcherPriority.Background, Dispatcher) { Interval = interval };
        EventHandler callback = (_, _) => { if (OwnsRewardVisual(reward)) tick(timer); else ReleaseRewardTimer(reward, timer); };
        timer.Tick += callback; reward.Timers.Add((timer, callback)); StartTransientTimer(timer); return timer;
    }
    private void ReleaseRewardTimer(DashboardReward reward, DispatcherTimer timer)
    {
        // The timer is stopped first, even when it is not found in the reward's list.
        StopTransientTimer(timer);
        int index = reward.Timers.FindIndex(entry => ReferenceEquals(entry.Timer, timer));
        if (index < 0) return;
        timer.Tick -= reward.Timers[index].Callback;
        reward.Timers.RemoveAt(index);
    }
}
