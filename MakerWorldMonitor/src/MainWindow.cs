/*
 * Builds the account-history notices, the currency conversion shown for cash, the general settings
 * dialog and its themed controls, and loads the daily analytics cache for the main window. The
 * notice logic turns authentication, identity-conflict, availability and scan-audit state into one
 * message and adds an overlay label to each empty history list. Currency code loads its settings
 * once, then refreshes the rate in the background at most hourly, and repaints the cash texts on
 * the UI thread. The settings dialog keeps a pending currency choice that takes effect only
 * through its apply button, which fetches the rate first.
 */
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using Shell = System.Windows.Shell;
using WinPoint = System.Windows.Point;

namespace MakerWorldMonitor;

public partial class MainWindow
{
    /// <summary>
    /// True only when an account file is set, the import has finished, the last scan audit
    /// completed with an empty history verified, its transaction and expense counts equal the
    /// counts now in state, and its account equals the creator name ignoring case.
    /// </summary>
    bool HasVerifiedNewCreatorHistory() => accountDataFile is { } &&
        state.ImportComplete &&
        lastScanAudit is { Completed: true, EmptyHistoryVerified: true } &&
        lastScanAudit.TransactionCount == state.Transactions.Count &&
        lastScanAudit.ExpenseCount == state.Expenses.Count &&
        string.Equals(lastScanAudit.Account, creatorName, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Stricter than the check above: both state lists and both audit counts must be zero, and
    /// ValidateAudit must also accept the audit.
    /// </summary>
    bool HasVerifiedEmptyHistory() =>
        accountDataFile is { } &&
        state.ImportComplete &&
        state.Transactions.Count == 0 &&
        state.Expenses.Count == 0 &&
        lastScanAudit is { Completed: true, EmptyHistoryVerified: true, TransactionCount: 0, ExpenseCount: 0 } &&
        ValidateAudit(lastScanAudit);

    /// <summary>
    /// Picks one notice in priority order: verification required (not authenticated or identity
    /// conflict), then unavailable, then empty account, else none. For example, with authentication
    /// done but the transactions source offline, the result is the unavailable text even when an
    /// empty history was verified.
    /// </summary>
    void UpdateAccountDataNotice()
    {
        bool verified = state.ImportComplete && lastScanAudit is not null && !IdentityConflictPending;
        bool unavailable = SessionSourceUnavailable || engineConnectionLost ||
            TransactionsOperationalState() == OperationalState.Offline;
        string? notice = !engineAuthenticated || IdentityConflictPending
            ? AccountStateLocale.Text(language, AccountDataMessage.VerificationRequired)
            : unavailable ? AccountStateLocale.Text(language, AccountDataMessage.Unavailable)
            : HasVerifiedEmptyHistory() ? AccountStateLocale.Text(language, AccountDataMessage.EmptyAccount) : null;
        // When a history commit failed, state writes are blocked or the source is unavailable, the
        // label is left unchanged by this method.
        if (OfflineLastSyncLabel != null && !historyCommitFailed && !stateWriteBlocked && !unavailable)
        {
            OfflineLastSyncLabel.Visibility = notice == null ? Visibility.Collapsed : Visibility.Visible;
            OfflineLastSyncLabel.Text = notice ?? "";
            OfflineLastSyncLabel.ToolTip = notice;
        }
        // Null lists and lists not hosted directly in a Grid are skipped, because the overlay
        // label must share the list's grid row.
        ListBox[] histories = [TopModelsList, TodayBoostsList, TodayRewardsTabList, ExpensesList];
        foreach (var list in histories)
        {
            if (list?.Parent is not Grid grid) continue;
            // Each list gets at most one overlay label, created the first time and cached in
            // emptyHistoryLabels so later calls only retext and show or hide it.
            if (!emptyHistoryLabels.TryGetValue(list, out var label))
            {
                label = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Margin = new Thickness(24), MaxWidth = 650, FontSize = 15,
                    Foreground = list.Foreground, Opacity = 0.7, IsHitTestVisible = false
                };
                Grid.SetRow(label, Grid.GetRow(list));
                grid.Children.Add(label);
                emptyHistoryLabels.Add(list, label);
            }
            // The per-list text uses the same priority as the notice, but any unverified import
            // also counts as unavailable here.
            label.Text = AccountStateLocale.Text(language,
                !engineAuthenticated || IdentityConflictPending ? AccountDataMessage.VerificationRequired :
                !verified || unavailable ? AccountDataMessage.Unavailable : AccountDataMessage.EmptyAccount);
            // For the boosts and rewards lists, once everything is verified and reachable, a
            // string tooltip on the list replaces the empty-account text.
            if (verified && engineAuthenticated && !unavailable && (list == TodayBoostsList || list == TodayRewardsTabList) &&
                list.ToolTip is string authenticatedEmpty)
                label.Text = authenticatedEmpty;
            // The overlay appears only when the list has no items.
            label.Visibility = list.Items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Compares both hero texts with the expected formatted reward; on a match it records the
    /// diagnostic once and clears the pending id, otherwise it logs a pending event and leaves the
    /// id for a later call.
    /// </summary>
    void ConfirmPendingRewardUi()
    {
        if (pendingRewardUiId is null) return;
        string expected = FormatCycleReward((decimal)pendingRewardToday, todayContainsUnresolved);
        if (HeroGainText.Text == expected && HeroTodayText.Text == expected)
        {
            ActionDiagnostics.Done(pendingRewardUiId, "today-projection",
                $"expected={pendingRewardToday.ToString("0.##", CultureInfo.InvariantCulture)}; " +
                $"hero={HeroGainText.Text}; daily={HeroTodayText.Text}; " +
                $"points={PointsText.Text}; dashboardVisible={MainScreen.IsVisible}; screen={currentScreen}");
            pendingRewardUiId = null;
        }
        else ActionDiagnostics.Event(pendingRewardUiId, "TODAY.PROJECTION_PENDING",
            $"expected={expected}; hero={HeroGainText.Text}; daily={HeroTodayText.Text}");
    }

    /// <summary>
    /// Falls back to the first language column when the current language is not listed, e.g. an
    /// unknown language gives index -1 and so column 0.
    /// </summary>
    string CurrencyLabel(string key)
    {
        int index = Array.FindIndex(CurrencyLanguages, x =>
            string.Equals(x, language, StringComparison.OrdinalIgnoreCase));
        return CurrencyLabels[key][index < 0 ? 0 : index];
    }

    void EnsureCurrencyInitialized()
    {
        // The flag is set before Load runs, so loading is attempted at most once per window.
        if (currencyInitialized) return;
        currencyInitialized = true;
        CurrencyDisplay.Load();
    }
    void UpdateCurrencyRateInBackground()
    {
        EnsureCurrencyInitialized();
        // No rate is fetched while one is already being fetched or when USD is selected.
        if (currencyUpdating || CurrencyDisplay.Selected == "USD") return;
        currencyUpdating = true;
        windowTasks.Run("currency-rate", async token =>
        {
            try { await CurrencyDisplay.RefreshAsync(token); }
            finally { currencyUpdating = false; if (!token.IsCancellationRequested && !shutdownRequested && !Dispatcher.HasShutdownStarted) RefreshConvertedCashDisplay(); }
        });
    }

    void RefreshConvertedCashDisplay()
    {
        // Background tasks call this method, so it re-enters itself on the UI thread before
        // touching controls.
        if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(RefreshConvertedCashDisplay); return; }
        EnsureCurrencyInitialized();
        // Shows a dash until the cash source is verified; a trailing asterisk marks stale cash.
        ExclusiveCashText.Text = state.CashSourceVerified
            ? CurrencyDisplay.Format(language, (double)state.CashUsd, 2) + (cashStale ? " *" : "")
            : "—";
        // The per-point rate is a fixed USD amount run through the selected currency with three
        // decimals.
        CashRateLabel.Text = CurrencyDisplay.Format(language, 0.066, 3) + " / " +
            L("POINT", "PUNKT", "PUNKT");
        // Without a loaded rate the tooltips describe plain USD even if another currency is
        // selected.
        string selected = CurrencyDisplay.HasRate ? CurrencyDisplay.Selected : "USD";
        ExclusiveCashText.ToolTip = "USD " + state.CashUsd.ToString("F2", CultureInfo.InvariantCulture) +
            "  •  " + (selected == "USD" ? "USD" : "1 USD = " +
            CurrencyDisplay.Rate.ToString("G8", CultureInfo.InvariantCulture) + " " +
            selected + "  •  " + CurrencyDisplay.RateDate);
        CashValueLabel.ToolTip = selected == "USD" ? "USD" :
            "USD → " + selected + " (" + CurrencyDisplay.RateDate + ")";
        // Throttles rate checks to one per hour: a last check 90 minutes ago gives 1.5 hours and
        // triggers a refresh. The timestamp is stamped before starting, so repaints in between do
        // not start more fetches.
        if (CurrencyDisplay.Selected != "USD" && !currencyUpdating &&
            (DateTime.UtcNow - currencyLastCheckUtc).TotalHours >= 1)
        {
            currencyLastCheckUtc = DateTime.UtcNow;
            UpdateCurrencyRateInBackground();
        }
    }

    void OpenGeneralSettings()
    {
        // Nothing opens while the tray is closing; a hidden dashboard is shown first so the dialog
        // has a visible owner.
        if (trayClosing) return;
        if (!IsVisible) ShowDashboard(); EnsureCurrencyInitialized();
        var skin = new ObdazoUiSkin(state.Theme);
        Brush accent = skin.Accent;
        Brush accentBorder = skin.Border;
        Brush dark = skin.DarkAccent;
        Brush secondary = skin.Muted;
        Brush foreground = skin.Text;
        Brush surface = skin.SectionBackground;
        Brush framework = skin.FrameBackground;
        var dialog = new Window { Title = "LandeRen · " + CurrencyLabel("settings"), Width = 720, Height = 660, MinWidth = 580,
            MinHeight = 420, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this, WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize, AllowsTransparency = true, ShowInTaskbar = false, Background = Brushes.Transparent, Foreground = foreground };
        // Keyed by type, so every ScrollBar inside the dialog picks up the themed style without
        // naming it.
        dialog.Resources[typeof(ScrollBar)] = CreateSettingsScrollbarStyle(accent, accentBorder, dark);
        var window = new Border { Background = framework, BorderBrush = accentBorder,
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(23), Margin = new Thickness(2), Padding = new Thickness(0) };
        dialog.Content = window;
        var grid = new Grid(); ObdazoUiSkin.RoundClip(grid, 21); grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(52) }); grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); window.Child = grid;
        var header = new Grid { Background = skin.ChromeBackground };
        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // With WindowStyle None there is no title bar, so the header drags the window.
        header.MouseLeftButtonDown += (_, __) => dialog.DragMove();
        header.Children.Add(new TextBlock { Text = "●  LANDEREN  /  " + CurrencyLabel("settings").ToUpperInvariant(),
            Foreground = accent, FontSize = 12, FontWeight = FontWeights.Bold, TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(24, 0, 0, 0) });
        var close = skin.Button("×", false, 38, true);
        close.Width = 42; close.FontSize = 24; close.FontWeight = FontWeights.Normal;
        close.Margin = new Thickness(0, 7, 14, 7); close.Click += (_, __) => dialog.Close();
        Grid.SetColumn(close, 1); header.Children.Add(close); grid.Children.Add(header);
        var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Padding = new Thickness(24, 22, 16, 20),
            PanningMode = PanningMode.VerticalOnly };
        Grid.SetRow(scroll, 1); grid.Children.Add(scroll);
        var root = new StackPanel { Margin = new Thickness(0, 7, 9, 0) };
        scroll.Content = root;
        root.Children.Add(new TextBlock { Text = CurrencyLabel("settings"), FontSize = 27, FontWeight = FontWeights.Bold,
            Foreground = foreground, Margin = new Thickness(3, 0, 0, 15) });
        var pickerButton = ThemedSettingsButton(CurrencyDisplay.Selected + "  ▾", accentBorder, dark, foreground, 43, skin.HoverBackground, skin.HoverBorder);
        pickerButton.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
        pickerButton.Padding = new Thickness(20, 0, 14, 0);
        pickerButton.Margin = new Thickness(0, 1, 0, 10);
        // Holds the pending choice; CurrencyDisplay is changed only when apply succeeds.
        string currencyChoice = CurrencyDisplay.Selected;
        // Each time the popup opens its width is set to the picker's rendered width, once that
        // width is known.
        var popup = new Popup { PlacementTarget = pickerButton, Placement = PlacementMode.Bottom, StaysOpen = false,
            AllowsTransparency = true, VerticalOffset = 5,
            PopupAnimation = PopupAnimation.Fade }; popup.Opened += (_, __) => { if (pickerButton.ActualWidth > 0) popup.Width = pickerButton.ActualWidth; };
        var popupBorder = new Border { Background = skin.SubtleBackground, BorderBrush = accentBorder,
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(13), Padding = new Thickness(5),
            MinWidth = 180 };
        ObdazoUiSkin.RoundClip(popupBorder, 12);
        var popupScroll = new ScrollViewer { MaxHeight = 292, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, PanningMode = PanningMode.VerticalOnly };
        var popupList = new StackPanel();
        // Assigned after the loop; the button handlers capture the variable and read it only when
        // clicked.
        TextBlock status = null!;
        foreach (string currency in CurrencyDisplay.Codes)
        {
            string code = currency;
            var button = ThemedSettingsButton(code == CurrencyDisplay.Selected ? "●  " + code : "    " + code,
                Brushes.Transparent, Brushes.Transparent, code == CurrencyDisplay.Selected ? accent : foreground,
                32, skin.HoverBackground, skin.HoverBorder);
            button.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left; button.Padding = new Thickness(12, 0, 0, 0);
            button.Margin = new Thickness(0, 1, 0, 1);
            button.Click += (_, __) => { currencyChoice = code; pickerButton.Content = code + "  ▾";
                status.Text = code; popup.IsOpen = false; foreach (Border item in popupList.Children.OfType<Border>()) item.Background = Brushes.Transparent; button.Background = accent; };
            popupList.Children.Add(button);
        }
        popupScroll.Content = popupList; popupBorder.Child = popupScroll; popup.Child = popupBorder; pickerButton.Click += (_, __) => popup.IsOpen = !popup.IsOpen;
        status = new TextBlock { Text = CurrencyDisplay.Selected,
            Foreground = accent, FontSize = 12, Margin = new Thickness(0, 4, 0, 10) };
        var apply = ThemedSettingsButton(CurrencyLabel("apply"), accentBorder, dark, accent, 39, skin.HoverBackground, skin.HoverBorder);
        apply.FontWeight = FontWeights.Bold; apply.Margin = new Thickness(0, 0, 0, 1);
        // Unchanged choice just closes. A non-USD choice first needs a rate: a null result shows a
        // dash and keeps the dialog open. Otherwise the choice is selected, the hourly timer
        // restarts and the cash display and notice are refreshed before closing.
        apply.Click += async (_, __) => {
            try
            {
                if (CurrencyDisplay.Selected == currencyChoice)
                { status.Text = CurrencyDisplay.Selected; dialog.Close(); return; }
                status.Text = "…";
                if (currencyChoice != "USD" &&
                    await CurrencyDisplay.RefreshAsync(currencyChoice, CancellationToken.None) is null)
                { status.Text = "—"; return; }
                CurrencyDisplay.Select(currencyChoice);
                currencyLastCheckUtc = DateTime.UtcNow;
                RefreshConvertedCashDisplay(); UpdateCashSourceNotice(); dialog.Close();
            }
            catch (OperationCanceledException) { dialog.Close(); }
        };
        var source = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run("ExchangeRate-API"))
        { NavigateUri = new Uri("https://www.exchangerate-api.com") }; source.Foreground = skin.Accent;
        // Opens the link through the shell's default handler; a failure is logged by exception
        // type only, and marking it handled stops any further navigation.
        source.RequestNavigate += (_, args) =>
        {
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(args.Uri.AbsoluteUri)
                { UseShellExecute = true }); } catch (Exception ex) { App.Log("CURRENCY SOURCE LINK: " + ex.GetType().Name); }
            args.Handled = true;
        };
        var sourceBlock = new TextBlock { Foreground = secondary, FontSize = 11, Margin = new Thickness(0, 0, 0, 8) };
        sourceBlock.Inlines.Add(new System.Windows.Documents.Run("Frankfurter · ")); sourceBlock.Inlines.Add(source);
        root.Children.Add(Section(CurrencyLabel("general"), new UIElement[]
        {
            new TextBlock { Text = CurrencyLabel("currency"), Foreground = foreground, FontSize = 14,
                FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 5) },
            Wrapped(CurrencyLabel("currency_help"), new Thickness(0, 0, 0, 12)),
            pickerButton,
            Wrapped(CurrencyLabel("note"), new Thickness(0, 0, 0, 8)), sourceBlock, status, apply
        }));
        AddMotionPreference(root, skin);
        var audit = ThemedSettingsButton(CurrencyLabel("audit"), accentBorder, dark, foreground, 40, skin.HoverBackground, skin.HoverBorder);
        audit.Margin = new Thickness(0, 0, 0, 10);
        // The dialog closes before the history reload starts.
        audit.Click += async (_, __) => { dialog.Close(); await ReloadHistoryFromVisibleObdazoAsync(); };
        var notifications = ThemedSettingsButton(CurrencyLabel("notifications"), accentBorder, dark, foreground, 40, skin.HoverBackground, skin.HoverBorder);
        // The notifications settings receive this dialog before it closes.
        notifications.Click += (_, __) => { OpenNotificationsSettings(dialog); dialog.Close(); };
        root.Children.Add(Section(CurrencyLabel("advanced"), new UIElement[]
        { Wrapped(CurrencyLabel("audit_help"), new Thickness(0, 0, 0, 12)), audit, notifications }));
        // Removes the dashboard dim however the dialog closes.
        dialog.Closed += (_, __) => HideDashboardWindowDim();
        ShowWithDashboardDim(dialog);

        // A card in the style of the reward settings' groups: an accent heading over its rows.
        Border Section(string title, UIElement[] children)
        {
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock { Text = title, FontSize = 11, Foreground = accent, FontWeight = FontWeights.Bold,
                Margin = new Thickness(3, 0, 3, 9), TextWrapping = TextWrapping.Wrap });
            foreach (UIElement child in children) stack.Children.Add(child);
            return new Border { Background = surface, BorderBrush = accentBorder, BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(16), Padding = new Thickness(18, 14, 18, 14), Margin = new Thickness(0, 0, 0, 14), Child = stack };
        }
        // Secondary-coloured wrapped help text with the given spacing.
        TextBlock Wrapped(string text, Thickness margin) =>
            new() { Text = text, Foreground = secondary, FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = margin };
    }

    /// <summary>
    /// Replaces the button template with a rounded border whose background, border brush and
    /// thickness are bound to the button's own values, so later per-instance changes still show.
    /// When no hover brushes are passed, hover and focus use the stroke brush; Padding becomes the
    /// content's margin.
    /// </summary>
    private static Button ThemedSettingsButton(string text, Brush stroke, Brush fill, Brush foreground,
        double height, Brush? hoverFill = null, Brush? hoverStroke = null)
    {
        var button = new Button { Content = text, Height = height, Background = fill,
            BorderBrush = stroke, BorderThickness = new Thickness(1), Foreground = foreground,
            FontSize = 13, FontWeight = FontWeights.SemiBold, Cursor = Cursors.Hand,
            FocusVisualStyle = null, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
        var template = new ControlTemplate(typeof(Button));
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(10));
        border.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding(nameof(Background))
        { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        border.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding(nameof(BorderBrush))
        { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        border.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding(nameof(BorderThickness))
        { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        // Trigger setters locate the border by this name, so it must match their target names.
        border.Name = "buttonBorder";
        var hover = new Trigger { Property = IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Border.BackgroundProperty, hoverFill ?? stroke, "buttonBorder"));
        hover.Setters.Add(new Setter(Border.BorderBrushProperty, hoverStroke ?? stroke, "buttonBorder"));
        template.Triggers.Add(hover);
        // Keyboard focus thickens the border to 2 because the default focus visual is turned off.
        var keyboardFocus = new Trigger { Property = IsKeyboardFocusedProperty, Value = true };
        keyboardFocus.Setters.Add(new Setter(Border.BorderBrushProperty, hoverStroke ?? stroke, "buttonBorder"));
        keyboardFocus.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(2), "buttonBorder"));
        template.Triggers.Add(keyboardFocus);
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetBinding(FrameworkElement.HorizontalAlignmentProperty,
            new System.Windows.Data.Binding(nameof(HorizontalContentAlignment))
            { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        content.SetBinding(FrameworkElement.VerticalAlignmentProperty,
            new System.Windows.Data.Binding(nameof(VerticalContentAlignment))
            { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        content.SetBinding(FrameworkElement.MarginProperty,
            new System.Windows.Data.Binding(nameof(Padding))
            { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        // Lets underscore access keys in the button text work.
        content.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
        border.AppendChild(content);
        template.VisualTree = border;
        button.Template = template;
        return button;
    }

    /// <summary>
    /// Builds the style from XAML text at runtime, putting the brushes' colours in as strings; any
    /// brush that is not a solid colour uses a fixed fallback colour. Doubled braces in the
    /// interpolated string produce the literal markup-extension braces.
    /// </summary>
    internal static Style CreateSettingsScrollbarStyle(Brush accent, Brush border, Brush dark)
    {
        string thumb = accent is SolidColorBrush thumbBrush ? thumbBrush.Color.ToString() : "#FFFFBF4D";
        string line = border is SolidColorBrush lineBrush ? lineBrush.Color.ToString() : "#FF4B3820";
        string track = dark is SolidColorBrush trackBrush ? trackBrush.Color.ToString() : "#FF20170A";
        // The reversed track puts the minimum at the top, and the invisible repeat buttons keep
        // page up and down clicks working on the track.
        return (Style)System.Windows.Markup.XamlReader.Parse(
$@"<Style xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
       xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
       TargetType=""{{x:Type ScrollBar}}"">
  <Setter Property=""Width"" Value=""12""/>
  <Setter Property=""Margin"" Value=""9,2,0,2""/>
  <Setter Property=""Template"">
    <Setter.Value>
      <ControlTemplate TargetType=""{{x:Type ScrollBar}}"">
        <Border Background=""{track}"" BorderBrush=""{line}"" BorderThickness=""1"" CornerRadius=""6"">
          <Track x:Name=""PART_Track"" IsDirectionReversed=""True"" Margin=""2"">
            <Track.DecreaseRepeatButton><RepeatButton Command=""{{x:Static ScrollBar.PageUpCommand}}"" Opacity=""0"" Focusable=""False""/></Track.DecreaseRepeatButton>
            <Track.Thumb><Thumb MinHeight=""44""><Thumb.Template><ControlTemplate TargetType=""{{x:Type Thumb}}""><Border Background=""{thumb}"" CornerRadius=""4"" Margin=""1""/></ControlTemplate></Thumb.Template></Thumb></Track.Thumb>
            <Track.IncreaseRepeatButton><RepeatButton Command=""{{x:Static ScrollBar.PageDownCommand}}"" Opacity=""0"" Focusable=""False""/></Track.IncreaseRepeatButton>
          </Track>
        </Border>
      </ControlTemplate>
    </Setter.Value>
  </Setter>
</Style>")!;
    }

    /// <summary>
    /// The cache file sits in the same folder as DataFile.
    /// </summary>
    string AnalyticsCacheFile => Path.Combine(Path.GetDirectoryName(DataFile)!, "daily-analytics-gmt-v1.json");
    /// <summary>
    /// The day map is cleared first, so a failed read leaves no cached days; entries are keyed by
    /// date, so a repeated date keeps the last one read. Nothing is read without an account file,
    /// and the seven-day view is refreshed only if loading did not throw.
    /// </summary>
    void LoadDailyAnalyticsCache()
    {
        try
        {
            analyticsDays.Clear();
            if (accountDataFile is not null && File.Exists(AnalyticsCacheFile))
                foreach (var day in JsonSerializer.Deserialize<List<DailyEntry>>(File.ReadAllText(AnalyticsCacheFile)) ?? [])
                    analyticsDays[day.Date.Date] = day;
            RefreshSevenDayAnalytics();
        }
        catch (Exception ex) { App.Log("ANALYTICS cache: " + ex.Message); }
    }
}
