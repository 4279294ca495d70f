using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace MakerWorldMonitor;

/// <summary>
/// Today's rewards, newest first, on the borderless card of ThemedNotificationWindow. Every text
/// and row is rebuilt from the entries and the language, so SetEntries and ApplyLanguage keep an
/// open window current.
/// </summary>
internal sealed class NotificationHistoryWindow : Window
{
    private readonly Color accent;
    private readonly TextBlock heading = new() { FontSize = 12, FontWeight = FontWeights.Bold };
    private readonly TextBlock total = new() { FontSize = 25, FontWeight = FontWeights.Bold, Foreground = Brushes.White, Margin = new Thickness(0, 3, 0, 12) };
    private readonly TextBlock boundary = new() { FontSize = 10, Foreground = NotificationPalette.Dim, TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock open = new() { FontSize = 10, FontWeight = FontWeights.SemiBold, Cursor = Cursors.Hand, Margin = new Thickness(12, 0, 0, 0) };
    private readonly StackPanel rows = new();
    private List<NotificationHistoryEntry> entries;
    private string language;

    /// <summary>
    /// The entries list is kept by reference, not copied. Render reads it each time, so SetEntries
    /// must be given the list to show.
    /// </summary>
    public NotificationHistoryWindow(List<NotificationHistoryEntry> entries, string theme, string language, Action openDashboard)
    {
        this.entries = entries;
        this.language = language;
        accent = NotificationPalette.Accent(theme);
        Width = 440;
        // DialogViewport fits the window into the owner's screen; the height follows the list up
        // to this cap and scrolls beyond it.
        MaxHeight = 640;
        SizeToContent = SizeToContent.Height;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        // WPF allows transparency only with WindowStyle.None, which is why the style is set above
        // first.
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        heading.Foreground = open.Foreground = NotificationPalette.Brush(accent);

        var close = new TextBlock { Text = "×", FontSize = 20, FontWeight = FontWeights.SemiBold, Foreground = NotificationPalette.Dim, Cursor = Cursors.Hand };
        // Both links mark the press handled, so it does not start the window drag below.
        close.MouseLeftButtonDown += (_, e) => { e.Handled = true; Close(); };
        // The window closes even if openDashboard throws.
        open.MouseLeftButtonDown += (_, e) => { e.Handled = true; try { openDashboard(); } finally { Close(); } };
        MouseLeftButtonDown += (_, e) => { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); };

        var title = new DockPanel { Margin = new Thickness(0, 0, 0, 11) };
        DockPanel.SetDock(close, Dock.Right);
        title.Children.Add(close);
        title.Children.Add(new TextBlock { Text = "●  LANDEREN", FontSize = 12, FontWeight = FontWeights.Bold, Foreground = NotificationPalette.Text, VerticalAlignment = VerticalAlignment.Center });
        var bottom = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        DockPanel.SetDock(open, Dock.Right);
        bottom.Children.Add(open);
        bottom.Children.Add(boundary);
        var top = new StackPanel();
        top.Children.Add(title);
        top.Children.Add(new Border { Height = 2, Background = NotificationPalette.Brush(accent), CornerRadius = new CornerRadius(1), Margin = new Thickness(0, 0, 0, 13) });
        top.Children.Add(heading);
        top.Children.Add(total);
        var root = new DockPanel();
        DockPanel.SetDock(top, Dock.Top);
        DockPanel.SetDock(bottom, Dock.Bottom);
        root.Children.Add(top);
        root.Children.Add(bottom);
        // Added last, so it fills whatever height the header and footer leave.
        root.Children.Add(new ScrollViewer { Content = rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        Content = new Border
        {
            Background = NotificationPalette.Brush(Color.FromRgb(16, 19, 18)),
            CornerRadius = new CornerRadius(13),
            BorderBrush = NotificationPalette.Brush(accent),
            BorderThickness = new Thickness(1.2),
            Padding = new Thickness(17, 13, 17, 12),
            Margin = new Thickness(8),
            Effect = new DropShadowEffect { Color = accent, BlurRadius = 20, Opacity = 0.23, ShadowDepth = 0 },
            Child = root,
        };
        Render();
    }

    internal void SetEntries(List<NotificationHistoryEntry> next)
    {
        entries = next;
        Render();
    }

    internal void ApplyLanguage(string next)
    {
        language = next;
        Render();
    }

    private void Render()
    {
        var culture = ObdazoLocale.Culture(language);
        Title = "LandeRen · " + ObdazoLocale.TrayText(language, "Notification History");
        heading.Text = ObdazoLocale.Text(language, "TODAY'S REWARDS", "HEUTIGE BELOHNUNGEN", "DZISIEJSZE NAGRODY") + "  •  " + entries.Count.ToString(culture);
        // With no entries the sum is 0, so the total reads +0.
        total.Text = "+" + NotificationPalette.Amount(entries.Sum(e => e.Points), language) + " " + ObdazoLocale.Text(language, "POINTS", "PUNKTE", "PUNKTY");
        // The reward day ends at 22:00 UTC; the marker shows that moment in the display zone.
        boundary.Text = ObdazoLocale.Text(language, "NEXT REWARD DAY", "NÄCHSTER BELOHNUNGSTAG", "NASTĘPNY DZIEŃ NAGRÓD") + "  " + ObdazoTimeZones.RewardBoundaryLabel(DateTime.UtcNow);
        open.Text = ObdazoLocale.Text(language, "OPEN DASHBOARD  ↗", "DASHBOARD ÖFFNEN  ↗", "OTWÓRZ DASHBOARD  ↗");
        // Rows are rebuilt from scratch on every render; nothing is updated in place.
        rows.Children.Clear();
        if (entries.Count == 0)
            rows.Children.Add(new TextBlock { Text = ObdazoLocale.Text(language, "No rewards yet today.", "Heute noch keine Belohnungen.", "Dzisiaj jeszcze brak nagród."), Foreground = NotificationPalette.Dim, FontSize = 13, Margin = new Thickness(0, 4, 0, 4) });
        foreach (var entry in entries)
        {
            // Entries without OccurredAtUtc fall back to LegacyDisplayUtc.
            var time = TransactionTime.Display(entry.OccurredAt, entry.OccurredAtUtc ?? entry.LegacyDisplayUtc, ObdazoTimeZones.DisplayZone);
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Any kind starting with "BOOST", in any case, gets the lightning icon; every other
            // kind gets the star.
            row.Children.Add(new TextBlock { Text = entry.Kind.StartsWith("BOOST", StringComparison.OrdinalIgnoreCase) ? "⚡" : "★", FontSize = 20, Foreground = NotificationPalette.Brush(accent), VerticalAlignment = VerticalAlignment.Center });
            var description = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            description.Children.Add(new TextBlock { Text = ObdazoLocale.RewardKind(language, entry.Kind), Foreground = NotificationPalette.Brush(accent), FontSize = 10, FontWeight = FontWeights.Bold });
            // The name is trimmed to one line, so the tooltip carries the full text.
            description.Children.Add(new TextBlock { Text = entry.Model, ToolTip = entry.Model, Foreground = NotificationPalette.Text, FontSize = 13, TextTrimming = TextTrimming.CharacterEllipsis });
            Grid.SetColumn(description, 1);
            row.Children.Add(description);
            var amount = new StackPanel { Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            amount.Children.Add(new TextBlock { Text = "+" + NotificationPalette.Amount(entry.Points, language), Foreground = Brushes.White, FontSize = 15, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Right });
            amount.Children.Add(new TextBlock { Text = time.ToString("g", culture), Foreground = NotificationPalette.Dim, FontSize = 10, HorizontalAlignment = HorizontalAlignment.Right });
            Grid.SetColumn(amount, 2);
            row.Children.Add(amount);
            rows.Children.Add(new Border { Background = NotificationPalette.Brush(Color.FromRgb(31, 36, 33)), CornerRadius = new CornerRadius(10), Padding = new Thickness(10, 8, 10, 8), Margin = new Thickness(0, 0, 0, 8), Child = row });
        }
    }
}
