/*
 * Builds and runs a borderless, always-on-top reward popup entirely in code. The constructor
 * derives its display text from the detail string, assembles the card visuals, wires the mouse and
 * timer handlers, and places the window at the bottom-right of the work area once it has loaded. A
 * five-second timer, paused while the pointer is over the popup, and the click handlers all lead
 * into Dismiss, which fades the window out and then closes it. ApplyLanguage rewrites every
 * localized text in place through a delegate the constructor captures, so it depends on the child
 * order built there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace MakerWorldMonitor
{
    internal sealed class ThemedNotificationWindow : Window
    {
        /// <summary>
        /// Auto-dismiss countdown. It starts only in Loaded, stops while the pointer is over the
        /// popup, and starts a fresh five-second interval when the pointer leaves.
        /// </summary>
        private readonly DispatcherTimer timeout = new()
        { Interval = TimeSpan.FromSeconds(5) };
        /// <summary>
        /// Set once by Dismiss, so further clicks or ticks during the fade-out neither restart the
        /// animation nor open the dashboard.
        /// </summary>
        private bool dismissing;
        /// <summary>
        /// Assigned at the end of the constructor. It closes over the built text blocks and the
        /// parsed values (gain, isTest, isBoost, segments), so a refresh reproduces the same
        /// content in another language.
        /// </summary>
        private Action<string> refreshLanguage;
        internal void ApplyLanguage(string nextLanguage)
        {
            // Only texts change here; the accent colour, glyph and layout chosen at construction
            // stay as they were.
            refreshLanguage?.Invoke(nextLanguage);
        }

        public ThemedNotificationWindow(
            double gain,
            string detail,
            bool isTest,
            string theme,
            string language,
            Action openDashboard)
        {
            Width = 416;
            SizeToContent = SizeToContent.Height;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            // The popup appears without taking keyboard focus from the active window.
            ShowActivated = false;
            Topmost = true;
            // Starts invisible; the Loaded handler fades it in after positioning, so it never
            // shows in the wrong place.
            Opacity = 0;
            Cursor = Cursors.Hand;
            var accentColor = NotificationPalette.Accent(theme);
            // The fallback literal is matched again in RewardSource, which swaps it for a
            // localized label.
            var cleanDetail = string.IsNullOrWhiteSpace(detail)
                ? "MakerWorld reward" : detail.Trim();
            if (cleanDetail.Length > 120)
            {
                // A 130-character detail keeps its first 120 characters plus the ellipsis, 121 in
                // all. Truncation runs before the BOOST check and the split, so a bullet past
                // character 120 is not seen.
                cleanDetail = cleanDetail[..120] + "…";
            }

            // The comparison ignores case, so "boost • x" also gets the lightning glyph and the
            // boost headline.
            var isBoost = cleanDetail.StartsWith("BOOST", StringComparison.OrdinalIgnoreCase);
            // A count of 2 splits only at the first bullet: "REWARD SUMMARY • A • B" gives "REWARD
            // SUMMARY " and " A • B", so source is "A • B". Without a bullet the whole detail
            // becomes the source.
            var segments = cleanDetail.Split('•', 2);
            var source = segments.Length == 2
                ? segments[1].Trim() : cleanDetail;

            var card = new Border
            {
                Background = NotificationPalette.Brush(Color.FromRgb(16, 19, 18)),
                CornerRadius = new CornerRadius(13),
                BorderBrush = NotificationPalette.Brush(accentColor),
                BorderThickness = new Thickness(1.2),
                Padding = new Thickness(17, 13, 17, 12),
                Margin = new Thickness(8),
                Effect = new DropShadowEffect
                {
                    Color = accentColor,
                    BlurRadius = 20,
                    Opacity = 0.23,
                    ShadowDepth = 0,
                },
            };
            var root = new StackPanel();
            card.Child = root;
            Content = card;

            var title = new DockPanel { LastChildFill = true,
                Margin = new Thickness(0, 0, 0, 11),
            };
            var close = new TextBlock
            {
                Text = "×",
                FontSize = 20,
                FontWeight = FontWeights.SemiBold,
                Foreground = NotificationPalette.Dim,
                Cursor = Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            // The close glyph is added before the label, so the label, as the last child, fills
            // the remaining width.
            DockPanel.SetDock(close, Dock.Right);
            title.Children.Add(close);
            title.Children.Add(new TextBlock
            {
                Text = "●  LANDEREN",
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = NotificationPalette.Text,
                VerticalAlignment = VerticalAlignment.Center,
            });
            root.Children.Add(title);

            // Thin accent-coloured rule between the header and the body.
            root.Children.Add(new Border
            {
                Height = 2,
                Background = NotificationPalette.Brush(accentColor),
                CornerRadius = new CornerRadius(1),
                Margin = new Thickness(0, 0, 0, 13),
            });

            var content = new Grid();
            content.ColumnDefinitions.Add(new ColumnDefinition
            { Width = new GridLength(55) });
            content.ColumnDefinitions.Add(new ColumnDefinition
            { Width = new GridLength(1, GridUnitType.Star) });
            var medal = new Border
            {
                Background = NotificationPalette.Brush(Color.FromRgb(31, 36, 33)),
                CornerRadius = new CornerRadius(10),
                Width = 48,
                Height = 48,
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = isBoost ? "⚡" : "★",
                    FontSize = 26,
                    Foreground = NotificationPalette.Brush(accentColor),
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                },
            };
            Grid.SetColumn(medal, 0);
            content.Children.Add(medal);

            var description = new StackPanel();
            // The headline is description.Children[0], the points line is [1] and the source line
            // is [2]; refreshLanguage reaches them by these positions, so their order must not
            // change.
            description.Children.Add(new TextBlock
            {
                Text = isTest ? ObdazoLocale.Text(language,
                    "TEST NOTIFICATION", "TESTBENACHRICHTIGUNG",
                    "POWIADOMIENIE TESTOWE")
                    : isBoost
                    ? ObdazoLocale.Text(language, "NEW BOOST RECEIVED",
                        "NEUEN BOOST ERHALTEN", "OTRZYMANO NOWY BOOST")
                    : ObdazoLocale.Text(language, "NEW REWARD",
                        "NEUE BELOHNUNG", "NOWA NAGRODA"),
                Foreground = NotificationPalette.Brush(accentColor),
                FontWeight = FontWeights.Bold,
                FontSize = 12,
            });
            description.Children.Add(new TextBlock
            {
                Text = "+" + NotificationPalette.Amount(gain, language) + " "
                    + ObdazoLocale.Text(language, "POINTS",
                        "PUNKTE", "PUNKTY"),
                Foreground = Brushes.White,
                FontSize = 25,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 3, 0, 1),
            });
            // The source line stays on one line and is trimmed at 298 pixels; the tooltip set
            // below keeps the full text reachable.
            description.Children.Add(new TextBlock
            {
                Text = RewardSource(language),
                Foreground = NotificationPalette.Text,
                FontSize = 13,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap,
                MaxWidth = 298,
            });
            Grid.SetColumn(description, 1);
            ((TextBlock)description.Children[0]).TextWrapping = TextWrapping.Wrap;

            ((TextBlock)description.Children[2]).ToolTip =
                ((TextBlock)description.Children[2]).Text;
            content.Children.Add(description);
            root.Children.Add(content);

            var open = new TextBlock
            {
                Text = ObdazoLocale.Text(language,
                    "OPEN DASHBOARD  ↗", "DASHBOARD ÖFFNEN  ↗",
                    "OTWÓRZ DASHBOARD  ↗"),
                Foreground = NotificationPalette.Brush(accentColor),
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            // The link is added first and docked right, so the "just now" label, as the second
            // child, fills the rest and is bottom.Children[1] for refreshLanguage.
            DockPanel.SetDock(open, Dock.Right);
            var bottom = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
            bottom.Children.Add(open);
            bottom.Children.Add(new TextBlock
            {
                Text = ObdazoLocale.Text(language, "JUST NOW", "GERADE EBEN", "PRZED CHWILĄ"),
                Foreground = NotificationPalette.Dim,
                FontSize = 10,
            });
            root.Children.Add(bottom);

            // A local function, so construction and later language refreshes derive the source
            // line from the same captured segments. The "REWARD SUMMARY" match is exact and
            // case-sensitive after trimming.
            string RewardSource(string next)
            {
                if (segments.Length == 2 && segments[0].Trim() == "REWARD SUMMARY")
                {
                    return ObdazoLocale.RewardSummary(next, source);
                }

                // The localized fallback applies only when there is no bullet and the detail was
                // blank or exactly the fallback literal. Any other text is shown as parsed.
                return segments.Length == 1 && cleanDetail == "MakerWorld reward"
                    ? "MakerWorld • " + ObdazoLocale.RewardKind(next, "reward")
                    : source;
            }
            refreshLanguage = next =>
            {
                ((TextBlock)description.Children[0]).Text = ObdazoLocale.Text(next,
                    isTest ? "TEST NOTIFICATION" : isBoost ? "NEW BOOST RECEIVED" : "NEW REWARD",
                    isTest ? "TESTBENACHRICHTIGUNG" : isBoost ? "NEUEN BOOST ERHALTEN" : "NEUE BELOHNUNG",
                    isTest ? "POWIADOMIENIE TESTOWE" : isBoost ? "OTRZYMANO NOWY BOOST" : "NOWA NAGRODA");
                ((TextBlock)description.Children[1]).Text = "+" + NotificationPalette.Amount(gain, next)
                    + " " + ObdazoLocale.Text(next, "POINTS", "PUNKTE", "PUNKTY");
                ((TextBlock)description.Children[2]).Text = RewardSource(next);
                ((TextBlock)description.Children[2]).ToolTip =
                    ((TextBlock)description.Children[2]).Text;
                open.Text = ObdazoLocale.Text(next, "OPEN DASHBOARD  ↗",
                    "DASHBOARD ÖFFNEN  ↗", "OTWÓRZ DASHBOARD  ↗");
                ((TextBlock)bottom.Children[1]).Text = ObdazoLocale.Text(next,
                    "JUST NOW", "GERADE EBEN", "PRZED CHWILĄ");
            };

            close.MouseLeftButtonUp += (_, e) =>
            {
                // Marking the event handled stops it bubbling to the window's handler, so the ×
                // dismisses without opening the dashboard.
                e.Handled = true;
                Dismiss();
            };
            MouseLeftButtonUp += (_, e) =>
            {
                // Ignores clicks that land during the fade-out, so the dashboard opens at most
                // once.
                if (dismissing)
                {
                    return;
                }

                e.Handled = true;
                // A failure in the callback is only logged; the popup is still dismissed.
                try { openDashboard(); }
                catch (Exception exception)
                {
                    App.Log("POPUP OPEN: " + exception);
                }

                Dismiss();
            };
            // A right click dismisses without opening anything.
            MouseRightButtonUp += (_, e) =>
            {
                e.Handled = true;
                Dismiss();
            };
            MouseEnter += (_, _) => timeout.Stop();
            MouseLeave += (_, _) => timeout.Start();
            timeout.Tick += (_, _) => Dismiss();
            Closed += (_, _) => timeout.Stop();
            // Positioning waits for Loaded because ActualWidth and ActualHeight are only measured
            // by then. Example: a work area whose right edge is at 1920 and a 416-wide window give
            // Left = 1920 − 416 − 16 = 1488.
            Loaded += (_, _) =>
            {
                var area = SystemParameters.WorkArea;
                Left = area.Right - ActualWidth - 16;
                Top = area.Bottom - ActualHeight - 16;
                BeginAnimation(OpacityProperty,
                    new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(220)));
                timeout.Start();
            };
        }

        private void Dismiss()
        {
            if (dismissing)
            {
                return;
            }

            dismissing = true;
            timeout.Stop();
            // The fade starts from the current opacity, so dismissing during the fade-in continues
            // smoothly rather than jumping to full opacity.
            var animation = new DoubleAnimation(Opacity, 0,
                TimeSpan.FromMilliseconds(240));
            // The window closes only after the fade ends; the Closed handler then stops the timer
            // again.
            animation.Completed += (_, _) => Close();
            BeginAnimation(OpacityProperty, animation);
        }
    }
}
