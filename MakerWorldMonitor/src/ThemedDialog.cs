/*
 * Builds and shows the app's borderless message dialogs: Ask returns a yes/no choice, while Inform
 * and InformDetailed show a notice with one button. Each public method calls Build, then passes
 * the window to Present. Build picks colours from the owner's resources (or falls back to fixed
 * colours), lays out a scrollable body over a fixed action row, and, when a loaded MainWindow is
 * in the owner chain, calls AttachModalPresentation on it. Present then shows the dialog modally
 * and calls ReleaseModalPresentation on that same dashboard afterwards, so those two calls always
 * come as a pair.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace MakerWorldMonitor;

// Replaces plain WPF MessageBox prompts with a dialog that shares the monitor's
// title text, container, background, border, drop shadow, close control and rounded buttons.
public static class ThemedDialog
{
    // Yes/No question.
    public static bool Ask(Window owner, string title, string question, string detail,
        string confirm, string cancel)
    {
        var window = Build(owner, title, question, detail, confirm, cancel, twoButtons: true);
        // ShowDialog returns a nullable bool, and `is true` turns both false and null into false,
        // so only the confirm button, which sets DialogResult to true, gives a yes.
        return Present(window) is true;
    }

    // Single-button notice, used only if something ever needs to be reported rather than decided.
    public static void Inform(Window owner, string title, string text, string button)
    {
        // An empty cancel label is harmless here because twoButtons is false, so no cancel button
        // is created, and the empty detail makes Build skip the detail panel.
        Present(Build(owner, title, text, "", button, "", twoButtons: false));
    }

    // Like Inform, but the second argument is a longer plain-language explanation
    // shown beneath the single heading line inside the usual bordered panel.
    public static void InformDetailed(Window owner, string title,
        string headline, string detail, string button)
    {
        Present(Build(owner, title, headline, detail, button, "", twoButtons: false));
    }
    private static bool? Present(Window dialog)
    {
        // The dashboard is looked up from dialog.Owner, not the owner argument, because Build sets
        // Owner only for a loaded owner; this finds the same window Build attached to.
        MainWindow? dashboard = Dashboard(dialog.Owner);
        // ModalWindowMotion is created only when no dashboard was found. The `using` disposes it
        // once ShowDialog returns; when a dashboard exists the variable is null, and disposing
        // null is skipped.
        using var blockingModalMotion = dashboard == null
            ? new ModalWindowMotion(dialog, null, null)
            : null;
        try
        {
            return dialog.ShowDialog();
        }
        finally
        {
            // This runs in finally so the dashboard is released even if ShowDialog throws.
            dashboard?.ReleaseModalPresentation(dialog);
        }
    }

    // One construction path for all message forms.
    private static Window Build(Window owner, string title, string question, string detail,
        string confirm, string cancel, bool twoButtons)
    {
        // Both brushes come from the owner's resources when present, otherwise from the fixed
        // colours given here.
        var accent = FindBrush(owner, "AccentBrush", System.Windows.Media.Color.FromRgb(0, 208, 132));
        var accentBorder = FindBrush(owner, "AccentBorderBrush", System.Windows.Media.Color.FromRgb(26, 83, 64));
        // The palette takes the accent's colour only when the accent is a SolidColorBrush; any
        // other brush type, such as a gradient, makes the palette use the separate fixed colour
        // instead.
        ObdazoUiSkin palette = new ObdazoUiSkin(accent is SolidColorBrush solidAccent
            ? solidAccent.Color
            : System.Windows.Media.Color.FromRgb(255, 191, 77));

        // The height follows the content between MinHeight and MaxHeight. For example, a
        // 1040-pixel-high work area gives max(300, 980) = 980, and a very short screen still
        // allows 300. Without an owner the dialog centres on the screen and stays topmost.
        var dialog = new Window
        {
            Title = title,
            Width = 530,
            SizeToContent = SizeToContent.Height,
            MinHeight = 275,
            MaxHeight = Math.Max(300, SystemParameters.WorkArea.Height - 60),
            WindowStyle = WindowStyle.None,
            AllowsTransparency = true,
            Background = System.Windows.Media.Brushes.Transparent,
            ShowInTaskbar = false,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
            Topmost = owner == null
        };

        // An owner that is not loaded yet is not set as Owner, so it takes no part in the
        // dashboard lookup or FindBrush's Owner walk later on.
        if (owner != null && owner.IsLoaded)
            dialog.Owner = owner;

        // Keyed by the ScrollBar type, this style applies implicitly to every scrollbar inside the
        // dialog, including the body scroller's.
        dialog.Resources[typeof(System.Windows.Controls.Primitives.ScrollBar)] =
        MainWindow.CreateSettingsScrollbarStyle(palette.Accent, palette.Border, palette.DarkAccent);

        // Rounded container with the monitor's corner radius, border weight, padding and drop shadow.
        var container = new Border
        {
            Background = palette.FrameBackground,
            BorderBrush = accentBorder,
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(24),
            Padding = new Thickness(30, 25, 30, 24),
            Effect = new DropShadowEffect
            {
                Color = System.Windows.Media.Colors.Black,
                BlurRadius = 30,
                ShadowDepth = 9,
                Opacity = 0.7
            }
        };

        var stack = new StackPanel();
        container.Child = stack;

        // Title row with this app's own close control, keeping its green title and dark
        // rounded button, rather than the OS's grey caption buttons.
        var header = new Grid { Margin = new Thickness(0, 0, 0, 17) };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        header.Children.Add(new TextBlock
        {
            Text = title,
            Foreground = accent,
            FontWeight = FontWeights.Black,
            FontSize = 23,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        });

        var close = palette.Button("×", false, 38, true);
        close.Width = 42;
        Grid.SetColumn(close, 1);
        // The close button gives the same false result as cancel, so closing from the title row
        // counts as a no.
        close.Click += (_, _) => { dialog.DialogResult = false; dialog.Close(); };
        header.Children.Add(close);
        stack.Children.Add(header);

        // The main instruction, deliberately larger than the bordered detail panel below.
        stack.Children.Add(new TextBlock
        {
            Text = question,
            Foreground = System.Windows.Media.Brushes.White,
            FontSize = 18,
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 13)
        });

        // Only rendered when there is actually explanatory text to show.
        if (!string.IsNullOrWhiteSpace(detail))
        {
            var detailPanel = new Border
            {
                Background = palette.SectionBackground,
                BorderBrush = accentBorder,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(13),
                Padding = new Thickness(15, 12, 15, 12),
                Child = new TextBlock
                {
                    Text = detail,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = palette.Muted,
                    FontSize = 14
                }
            };
            stack.Children.Add(detailPanel);
        }

        // Buttons share the action row evenly.
        var actions = new System.Windows.Controls.Primitives.UniformGrid
        {
            Columns = twoButtons ? 2 : 1,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 22, 0, 0)
        };
        // The cancel button is added before confirm, so it fills the left column. Its 12-pixel
        // right margin keeps a gap between the two equal columns. With one button, the single
        // column lets confirm span the whole row.
        if (twoButtons)
        {
            var cancelButton = palette.Button(cancel, false, 42, false);
            cancelButton.Margin = new Thickness(0, 0, 12, 0);
            cancelButton.Click += (_, _) => { dialog.DialogResult = false; dialog.Close(); };
            actions.Children.Add(cancelButton);
        }
        var confirmButton = palette.Button(confirm, true, 42, false);
        confirmButton.Click += (_, _) => { dialog.DialogResult = true; dialog.Close(); };
        actions.Children.Add(confirmButton);

        // Keep the question and detail in one scrollable body while the action row
        // remains its own reserved grid row.
        var bodyScroller = new ScrollViewer
        {
            Name = "ConfirmationBodyScroll",
            Content = stack,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        // The star row takes whatever height is left for the scrollable body, and the Auto row
        // always keeps the buttons visible below it.
        var layout = new Grid();
        layout.RowDefinitions.Add(
            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        actions.Name = "ConfirmationActions";
        layout.Children.Add(bodyScroller);
        Grid.SetRow(actions, 1);
        layout.Children.Add(actions);

        container.Child = layout;

        // The outer margin leaves room for the drop shadow beyond the container.
        dialog.Content = new Grid
        {
            Margin = new Thickness(18),
            Children = { container }
        };

        // The layout cap is computed after DialogViewport.Apply so that it uses whatever MaxHeight
        // that call leaves on the dialog.
        DialogViewport.Apply(dialog, owner);
        // The 36 is the outer grid's 18-pixel margin on both sides. With MaxHeight 980 the cap is
        // 980 − 36 − 25 − 24 − 1.5 − 1.5 = 892. Math.Max keeps the cap at 1 or more even on a tiny
        // MaxHeight.
        layout.MaxHeight = Math.Max(1,
            dialog.MaxHeight - 36 - container.Padding.Top - container.Padding.Bottom
                - container.BorderThickness.Top - container.BorderThickness.Bottom);
        var activeDashboard = Dashboard(dialog.Owner);
        // This attach is paired with the release in Present, which finds the same dashboard from
        // dialog.Owner.
        activeDashboard?.AttachModalPresentation(dialog);
        return dialog;
    }
    /// <summary>
    /// With a null owner the loop is skipped and TryFindResource is not called, so the fixed
    /// fallback colour is used. Any exception during lookup also falls back to it.
    /// </summary>
    private static Brush FindBrush(Window? owner, string name, System.Windows.Media.Color fallback)
    {
        try
        {
            // Walk the Owner chain back to the root, then fall back to the
            // resource dictionary's normal lookup.
            for (var current = owner; current != null; current = current.Owner)
            {
                // The nearest window's own resource dictionary wins over those of windows further
                // up the chain.
                if (current.Resources[name] is Brush local)
                    return local;
            }

            // TryFindResource also searches the owner's element tree and the application's
            // resources, so it can find brushes the direct lookups above missed.
            var fromResources = owner?.TryFindResource(name) as Brush;
            return fromResources ?? new System.Windows.Media.SolidColorBrush(fallback);
        }
        catch
        {
            return new System.Windows.Media.SolidColorBrush(fallback);
        }
    }

    // Finds the loaded dashboard window somewhere in the owner chain, if any.
    private static MainWindow? Dashboard(Window? owner)
    {
        // The walk goes from the nearest window outward, so the first loaded MainWindow found is
        // returned even if another sits further up the chain.
        for (var current = owner; current != null; current = current.Owner)
        {
            if (current is MainWindow dashboard && dashboard.IsLoaded)
                return dashboard;
        }

        return null;
    }


    // Small builder, reuses the same visual vocabulary as the monitor's own dark dialog buttons.
    private static Button MakeButton(string text, Brush foreground, Brush background, Brush border, double width, double height)
    {
        var button = new Button
        {
            MinWidth = width,
            MinHeight = height,
            Padding = new Thickness(0),
            Cursor = System.Windows.Input.Cursors.Hand,
            BorderThickness = new Thickness(0),
            Background = System.Windows.Media.Brushes.Transparent,
            FocusVisualStyle = null
        };

        // The visible look comes from this rounded Border placed as the button's content, not from
        // the button's own background or border, which are cleared above.
        var face = new Border
        {
            CornerRadius = new CornerRadius(12),
            Background = background,
            BorderBrush = border,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(18, 9, 18, 9),
            Child = new TextBlock
            {
                Text = text,
                Foreground = foreground,
                FontWeight = FontWeights.Bold,
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        button.Content = face;

        // The replacement template is just a stretched ContentPresenter, so the default chrome and
        // focus rectangle disappear and only the face Border draws.
        var template = new ControlTemplate(typeof(Button));
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Stretch);
        presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
        presenter.Name = "dialogContent";
        template.VisualTree = presenter;

        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(UIElement.OpacityProperty, 0.88));
        var pressed = new Trigger { Property = Button.IsPressedProperty, Value = true };
        pressed.Setters.Add(new Setter(UIElement.OpacityProperty, 0.72));
        // Pressed is added after hover, so while both apply the 0.72 opacity wins over 0.88.
        template.Triggers.Add(hover);
        template.Triggers.Add(pressed);

        button.Template = template;
        return button;
    }
}
