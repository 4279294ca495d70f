/*
 * Builds a borderless, skinned modal dialog where the user picks two time zones: one for on-screen
 * display and one for MakerWorld transaction times. Each can be an automatic entry (empty id) or
 * any Windows system time zone. The constructor loads the zone list and starts both choices from
 * ObdazoTimeZones' current values, falling back to automatic. It then builds the title bar, two
 * selector panels, a note and the footer. MakeSelector reads and writes each choice through
 * delegates on the displayId and sourceId fields, so both selectors share one options list.
 * Nothing is stored until Save passes both ids to ObdazoTimeZones.SetPreferences; Cancel and the
 * close button end with DialogResult false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Orientation = System.Windows.Controls.Orientation;
using Setter = System.Windows.Setter;
using Style = System.Windows.Style;
using Binding = System.Windows.Data.Binding;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using ListBox = System.Windows.Controls.ListBox;
using TextBox = System.Windows.Controls.TextBox;
using ScrollBar = System.Windows.Controls.Primitives.ScrollBar;

namespace MakerWorldMonitor;

internal sealed class TimeZoneSettingsDialog : Window
{
    /// <summary>
    /// Passed to ObdazoLocale.Text by T for every visible string, so the whole dialog follows one
    /// language chosen at construction.
    /// </summary>
    private readonly string lang;
    /// <summary>
    /// Index 0 is always the automatic entry with an empty Id; selector labels fall back to
    /// options[0] when a stored id matches nothing.
    /// </summary>
    private readonly List<ZoneOption> options;
    /// <summary>
    /// An empty string means automatic. The selector changes this field, but it is only stored when
    /// SaveChoice succeeds.
    /// </summary>
    private string displayId = "";
    /// <summary>
    /// Same rules as displayId, but for the MakerWorld transaction source zone; written by the
    /// second selector.
    /// </summary>
    private string sourceId = "";
    private readonly Brush accent;
    private readonly Brush accentMuted;
    private readonly Brush edge;
    /// <summary>
    /// These hex defaults apply only until the constructor replaces them with the skin's brushes.
    /// </summary>
    private readonly Brush text = Brush("#F7F3ED");
    private readonly Brush subdued = Brush("#ADA89F");
    private readonly Brush panel = Brush("#121716");
    private readonly Brush input = Brush("#0B1110");
    private readonly ObdazoUiSkin skin;
    /// <summary>
    /// Chooses among the English, German and Polish wording according to lang.
    /// </summary>
    private string T(string en, string de, string pl) => ObdazoLocale.Text(lang, en, de, pl);

    /// <summary>
    /// Parses a "#RRGGBB" string with ColorConverter into a new solid brush; a string it cannot
    /// parse makes the conversion throw.
    /// </summary>
    private static Brush Brush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// ToString returns Name, so the ListBox shows the readable label without any data template.
    /// </summary>
    private sealed class ZoneOption
    {
        public string Id { get; init; } = "";
        public string Name { get; init; } = "";
        public override string ToString() => Name;
    }

    private static string ThemeAccent(string theme) => theme.ToUpperInvariant() switch
    {
        "BAMBU GREEN" => "#00D084",
        "ICE BLUE" => "#3DBBFF",
        "VIOLET" => "#A56CFF",
        "CRIMSON" => "#FF4D62",
        "CYBER CYAN" => "#00E5FF",
        "TOXIC LIME" => "#B6FF00",
        "HOT PINK" => "#FF4FA3",
        "ELECTRIC INDIGO" => "#6366F1",
        "SUNSET ORANGE" => "#FF6B35",
        "ROYAL GOLD" => "#FFD166",
        "ARCTIC TEAL" => "#2DD4BF",
        "SILVER FROST" => "#CBD5E1",
        _ => "#FFBF4D"
    };
    public TimeZoneSettingsDialog(string language, string? colorTheme = null)
    {
        lang = language;
        // Every colour below comes from this skin, so the colorTheme argument alone decides the
        // dialog's look.
        skin = new ObdazoUiSkin(colorTheme);
        accent = skin.Accent; accentMuted = skin.DarkAccent; edge = skin.Border;
        panel = skin.SectionBackground; input = skin.SubtleBackground; text = skin.Text; subdued = skin.Muted;
        Title = "LandeRen • " + T("Global time zones", "Globale Zeitzonen", "Globalne strefy czasowe");
        Width = 720; Height = 640; MinWidth = 580; MinHeight = 420;
        WindowStyle = WindowStyle.None; ResizeMode = ResizeMode.CanResize; WindowStartupLocation = WindowStartupLocation.CenterOwner;
        AllowsTransparency = true; Background = Brushes.Transparent; Foreground = text;
        // CaptionHeight 0 removes the system drag area, so moving is done by the title bar's
        // DragMove handler. ResizeBorderThickness 7 keeps resizable edges even though WindowStyle
        // is None.
        System.Windows.Shell.WindowChrome.SetWindowChrome(this, new System.Windows.Shell.WindowChrome { CaptionHeight = 0, ResizeBorderThickness = new(7), GlassFrameThickness = new(0), CornerRadius = new(0), UseAeroCaptionButtons = false });
        // The automatic entry shows the current Windows zone id in its label, but its own Id stays
        // empty.
        options = new List<ZoneOption> { new() { Id = "", Name = T("AUTOMATIC • Windows time zone: ", "AUTOMATISCH • Windows-Zeitzone: ", "AUTOMATYCZNIE • strefa Windows: ") + TimeZoneInfo.Local.Id } };
        // Zones are ordered by Id with a case-insensitive ordinal comparison. Each label joins Id
        // and DisplayName, and the search box filters on that label.
        foreach (var z in TimeZoneInfo.GetSystemTimeZones().OrderBy(z => z.Id, StringComparer.OrdinalIgnoreCase))
            options.Add(new ZoneOption { Id = z.Id, Name = $"{z.Id}  •  {z.DisplayName}" });
        // A stored choice is kept only if it matches an option Id exactly. For example, an id that
        // is not among the installed zones becomes "" (automatic).
        displayId = options.Any(o => o.Id == ObdazoTimeZones.DisplayChoice) ? ObdazoTimeZones.DisplayChoice : "";
        sourceId = options.Any(o => o.Id == ObdazoTimeZones.TransactionChoice) ? ObdazoTimeZones.TransactionChoice : "";

        var root = new Grid();
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(52) });
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // The root is clipped to radius 21, two less than the outer border's 23 corner radius,
        // inside its 2-unit margin.
        ObdazoUiSkin.RoundClip(root, 21);
        Content = new Border { Background = skin.FrameBackground, BorderBrush = skin.Border, BorderThickness = new(1), CornerRadius = new(23), Margin = new(2), Child = root };
        // A type-keyed style, so scroll bars that resolve resources through this window get the
        // accent, edge and input colours without setting a style themselves.
        Resources[typeof(ScrollBar)] = MainWindow.CreateSettingsScrollbarStyle(accent, edge, input);
        var titlebar = new Grid { Background = skin.ChromeBackground };
        titlebar.ColumnDefinitions.Add(new ColumnDefinition());
        titlebar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // DragMove needs the left button to be down when it is called, so it is only called for a
        // left-button press.
        titlebar.MouseLeftButtonDown += (_, e) => { if (e.ChangedButton == MouseButton.Left) DragMove(); };
        titlebar.Children.Add(new TextBlock
        {
            Text = $"●  LANDEREN  /  {T("TIME ZONES", "ZEITZONEN", "STREFY CZASOWE")}",
            Foreground = accent, FontSize = 12, FontWeight = FontWeights.Bold,
            TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center, Margin = new(24, 0, 12, 0)
        });
        var closeButton = skin.Button("×", false, 38, true);
        closeButton.Width = 42;
        closeButton.Margin = new(0, 7, 14, 7);
        // Setting DialogResult to false makes ShowDialog return false to the caller before the
        // window closes.
        closeButton.Click += (_, _) => { DialogResult = false; Close(); };
        Grid.SetColumn(closeButton, 1);
        titlebar.Children.Add(closeButton);
        Grid.SetRow(titlebar, 0);
        root.Children.Add(titlebar);

        var contentGrid = new Grid { Margin = new(24, 18, 24, 12) };
        // Rows 0 to 3 hold the intro, the two selector panels and the note; the star row takes any
        // extra height.
        foreach (var height in new[] { GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto })
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = height });
        // Horizontal scrolling is off so the wrapped text reflows to the width, and vertical
        // scrolling appears once the window is shorter than the content, down to MinHeight 420.
        var contentScrollViewer = new ScrollViewer
        {
            Content = contentGrid,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            PanningMode = PanningMode.VerticalOnly
        };
        Grid.SetRow(contentScrollViewer, 1);
        root.Children.Add(contentScrollViewer);

        var intro = new StackPanel { Margin = new(0, 0, 0, 18) };
        intro.Children.Add(new TextBlock { Text = T("GLOBAL TIME ZONES", "GLOBALE ZEITZONEN", "GLOBALNE STREFY CZASOWE"), Foreground = text, FontSize = 27, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
        intro.Children.Add(new TextBlock { Text = T("Your location • Your time. LandeRen uses the Windows time zone by default.", "Dein Standort • Deine Uhrzeit. Standardmäßig gilt die Windows-Zeitzone.", "Twoja lokalizacja • Twój czas. Domyślnie używamy strefy Windows."), Foreground = subdued, FontSize = 12, Margin = new(0, 5, 0, 0), TextWrapping = TextWrapping.Wrap });
        Grid.SetRow(intro, 0);
        contentGrid.Children.Add(intro);

        var displayPanel = MakePanel();
        displayPanel.Margin = new(0, 0, 0, 12);
        // The cast holds because MakePanel always creates a StackPanel as the child.
        var displayStack = (StackPanel)displayPanel.Child;
        displayStack.Children.Add(MakeLabel(T("DISPLAY TIME ZONE", "ANZEIGE-ZEITZONE", "STREFA WYŚWIETLANIA")));
        // The read and write lambdas capture this dialog's field, so the selector never keeps its
        // own copy of the choice.
        displayStack.Children.Add(MakeSelector(() => displayId, id => displayId = id));
        displayStack.Children.Add(MakeHint(T("Controls local dates and clock labels on screen.", "Steuert lokale Datums- und Uhrzeitanzeigen.", "Zmienia daty i godziny wyświetlane w programie.")));
        Grid.SetRow(displayPanel, 1);
        contentGrid.Children.Add(displayPanel);

        var sourcePanel = MakePanel();
        sourcePanel.Margin = new(0, 0, 0, 12);
        var sourceStack = (StackPanel)sourcePanel.Child;
        sourceStack.Children.Add(MakeLabel(T("MAKERWORLD TRANSACTION TIME ZONE", "MAKERWORLD-TRANSAKTIONSZEITZONE", "STREFA CZASU TRANSAKCJI MAKERWORLD")));
        sourceStack.Children.Add(MakeSelector(() => sourceId, id => sourceId = id));
        sourceStack.Children.Add(MakeHint(T("Use automatic unless MakerWorld explicitly shows another source time zone.", "Automatisch verwenden, außer MakerWorld zeigt ausdrücklich eine andere Zeitzone.", "Zostaw automatyczną, chyba że MakerWorld wyświetla czas z innej strefy.")));
        Grid.SetRow(sourcePanel, 2);
        contentGrid.Children.Add(sourcePanel);

        var noteBorder = new Border { Background = skin.DarkAccent, BorderBrush = edge, BorderThickness=new(1), CornerRadius=new(10), Padding=new(14,12,14,12), Margin=new(0,0,0,10) };
        noteBorder.Child = new TextBlock { Text=T("REWARD DAY • 22:00 UTC cutover worldwide. Changing time zones does not rewrite historical transactions. DST overlap can remain ambiguous in old MakerWorld rows.","BELOHNUNGSTAG • Weltweiter Tageswechsel um 22:00 UTC. Zeitumstellung ändert keine gespeicherten Transaktionen. Ältere Einträge können bei Zeitumstellung mehrdeutig sein.","DZIEŃ NAGRÓD • Granica 22:00 UTC na całym świecie. Zmiana strefy nie nadpisuje historii. Starsze transakcje z przejścia na czas zimowy mogą być niejednoznaczne."), Foreground=skin.Muted, FontSize=12, TextWrapping=TextWrapping.Wrap };
        Grid.SetRow(noteBorder, 3);
        contentGrid.Children.Add(noteBorder);

        var footer = new Grid { Margin = new(0, 12, 0, 0) };
        footer.ColumnDefinitions.Add(new ColumnDefinition());
        footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        footer.Children.Add(new TextBlock { Text = T("Preferences only • No history changes", "Nur Einstellungen • Kein Verlauf geändert", "Tylko ustawienia • Bez zmian historii"), Foreground = subdued, FontSize = 11, VerticalAlignment = VerticalAlignment.Center });
        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        var cancel = MakeButton(T("CANCEL", "ABBRECHEN", "ANULUJ"), false); cancel.Click += (_, _) => { DialogResult = false; Close(); };
        // Save closes only if SaveChoice succeeds; Cancel always closes with false.
        var save = MakeButton(T("SAVE", "SPEICHERN", "ZAPISZ"), true); save.Margin = new(10,0,0,0); save.Click += (_, _) => SaveChoice();
        buttons.Children.Add(cancel); buttons.Children.Add(save); Grid.SetColumn(buttons, 1); footer.Children.Add(buttons);
        // The footer's margin is set again here, and it sits in root row 2 outside the scroll
        // viewer, so the buttons stay visible however far the content is scrolled.
        footer.Margin=new(24,12,24,16); Grid.SetRow(footer,2); root.Children.Add(footer);
    }

    /// <summary>
    /// Each call returns a new Border with an empty StackPanel child, which callers cast and fill.
    /// </summary>
    private Border MakePanel()
        => new() { Background = panel, BorderBrush=edge, BorderThickness=new(1), CornerRadius=new(13), Padding=new(17,13,17,14), Child=new StackPanel() };
    private TextBlock MakeLabel(string s) => new() { Text=s, Foreground=text, FontWeight=FontWeights.Bold, FontSize=12, Margin=new(0,0,0,8) };
    private TextBlock MakeHint(string s) => new() { Text=s, Foreground=subdued, FontSize=11, TextWrapping=TextWrapping.Wrap, Margin=new(0,8,0,0) };
    private static void ApplyFlatStyle(Button button)
    {
        var t=new ControlTemplate(typeof(Button));
        var b=new FrameworkElementFactory(typeof(Border));
        b.SetBinding(Border.BackgroundProperty,new Binding("Background"){RelativeSource=new RelativeSource(RelativeSourceMode.TemplatedParent)});
        b.SetBinding(Border.BorderBrushProperty,new Binding("BorderBrush"){RelativeSource=new RelativeSource(RelativeSourceMode.TemplatedParent)});
        b.SetBinding(Border.BorderThicknessProperty,new Binding("BorderThickness"){RelativeSource=new RelativeSource(RelativeSourceMode.TemplatedParent)});
        b.SetValue(Border.CornerRadiusProperty,new CornerRadius(8));
        var c=new FrameworkElementFactory(typeof(ContentPresenter));
        c.SetValue(FrameworkElement.HorizontalAlignmentProperty,System.Windows.HorizontalAlignment.Center);
        c.SetValue(FrameworkElement.VerticalAlignmentProperty,System.Windows.VerticalAlignment.Center);
        b.AppendChild(c);t.VisualTree=b;button.Template=t;
    }
    private Button MakeButton(string label,bool primary)
        => skin.Button(label, primary, 42, false);

    /// <summary>
    /// Builds a dropdown-like control: a flat button shows the current choice, and clicking it
    /// opens a popup with a search box above a filtered list. The choice lives only in the caller's
    /// field, reached through the read and write delegates.
    /// </summary>
    private UIElement MakeSelector(Func<string> read, Action<string> write)
    {
        var chosenLabel = new TextBlock { Foreground=text, FontSize=13, TextTrimming=TextTrimming.CharacterEllipsis, VerticalAlignment=VerticalAlignment.Center };
        // Looks up the label for read()'s Id; if nothing matches, the automatic entry's label is
        // shown.
        void RefreshLabel() => chosenLabel.Text = options.FirstOrDefault(o=>o.Id==read())?.Name ?? options[0].Name;
        RefreshLabel();
        var chosen = new Grid{Margin=new(13,0,12,0)};
        chosen.ColumnDefinitions.Add(new ColumnDefinition());chosen.ColumnDefinitions.Add(new ColumnDefinition{Width=GridLength.Auto});
        Grid.SetColumn(chosenLabel,0);chosen.Children.Add(chosenLabel);
        var chevron=new TextBlock{Text="⌄",Foreground=accent,FontSize=19,Margin=new(15,0,0,0),VerticalAlignment=VerticalAlignment.Center};
        Grid.SetColumn(chevron,1);chosen.Children.Add(chevron);
        // HorizontalContentAlignment Stretch, together with the stretched presenter below, lets
        // the label take the free width while the chevron stays in the right column.
        var button=new Button { Content=chosen, Background=input, Foreground=text, BorderBrush=edge, BorderThickness=new(1), Height=43, HorizontalContentAlignment=System.Windows.HorizontalAlignment.Stretch, Cursor=System.Windows.Input.Cursors.Hand };
        // Replacing the template removes the default button chrome, so only the bound background,
        // border and an 8-unit corner radius are drawn.
        var flatTemplate=new ControlTemplate(typeof(Button));
        var border=new FrameworkElementFactory(typeof(Border));
        border.SetBinding(Border.BackgroundProperty,new Binding(nameof(Background)){RelativeSource=new(RelativeSourceMode.TemplatedParent)});
        border.SetBinding(Border.BorderBrushProperty,new Binding(nameof(BorderBrush)){RelativeSource=new(RelativeSourceMode.TemplatedParent)});
        border.SetBinding(Border.BorderThicknessProperty,new Binding(nameof(BorderThickness)){RelativeSource=new(RelativeSourceMode.TemplatedParent)});
        border.SetValue(Border.CornerRadiusProperty,new CornerRadius(8));
        var presenter=new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty,System.Windows.HorizontalAlignment.Stretch);
        presenter.SetValue(FrameworkElement.VerticalAlignmentProperty,System.Windows.VerticalAlignment.Center);
        border.AppendChild(presenter);flatTemplate.VisualTree=border;button.Template=flatTemplate;
        // Each selector gets its own view over the shared options, so filtering one selector's
        // list never hides items in the other.
        var view = new ListCollectionView(options);
        var list = new ListBox { ItemsSource=view, Background=input, Foreground=text, BorderThickness=new(0), FontSize=12, MaxHeight=245 };
        // The item template draws just a rounded Border bound to the item's Background, so the
        // IsSelected trigger below alone decides the highlight colours.
        var itemStyle = new Style(typeof(ListBoxItem));
        var itemTemplate = new ControlTemplate(typeof(ListBoxItem));
        var itemBorder = new FrameworkElementFactory(typeof(Border));
        itemBorder.SetBinding(Border.BackgroundProperty, new Binding("Background"){ RelativeSource=new RelativeSource(RelativeSourceMode.TemplatedParent) });
        itemBorder.SetValue(Border.CornerRadiusProperty,new CornerRadius(5));
        var itemPresenter=new FrameworkElementFactory(typeof(ContentPresenter));
        itemPresenter.SetValue(FrameworkElement.MarginProperty,new Thickness(8,4,8,4));
        itemBorder.AppendChild(itemPresenter);itemTemplate.VisualTree=itemBorder;
        itemStyle.Setters.Add(new Setter(ListBoxItem.TemplateProperty,itemTemplate));
        itemStyle.Setters.Add(new Setter(BackgroundProperty,input));
        itemStyle.Setters.Add(new Setter(ForegroundProperty,text));
        itemStyle.Setters.Add(new Setter(PaddingProperty,new Thickness(12,8,12,8)));
        var itemTrigger=new Trigger { Property=ListBoxItem.IsSelectedProperty, Value=true };
        itemTrigger.Setters.Add(new Setter(BackgroundProperty,accentMuted));
        itemTrigger.Setters.Add(new Setter(ForegroundProperty,accent));
        itemStyle.Triggers.Add(itemTrigger);
        list.ItemContainerStyle=itemStyle;
        var search = new TextBox { Background=skin.SubtleBackground, Foreground=text, BorderBrush=edge, BorderThickness=new(1), Padding=new(10,7,10,7), FontSize=13, Margin=new(10,10,10,8), Height=37 };
        // Each keystroke replaces the filter with a trimmed, case-insensitive substring test on
        // Name. For example, typing "pacific" keeps every option whose id or display name contains
        // Pacific in any case; whitespace alone shows everything.
        search.TextChanged += (_,_) =>
        {
            var term=search.Text.Trim();
            view.Filter = obj => obj is ZoneOption z && (term.Length==0 || z.Name.Contains(term, StringComparison.OrdinalIgnoreCase));
        };
        var stack = new StackPanel();
        stack.Children.Add(new TextBlock{Text=T("SEARCH TIME ZONE","ZEITZONE SUCHEN","SZUKAJ STREFY"),Foreground=subdued,FontSize=10,FontWeight=FontWeights.Bold,Margin=new(12,10,0,0)});
        stack.Children.Add(search); stack.Children.Add(new ScrollViewer{VerticalScrollBarVisibility=ScrollBarVisibility.Auto, MaxHeight=245, Content=list});
        var popup=new Popup{ PlacementTarget=button, Placement=PlacementMode.Bottom, StaysOpen=false, AllowsTransparency=true, HorizontalOffset=0 };
        var popupFrame=new Border{ Background=input, BorderBrush=accent, BorderThickness=new(1), CornerRadius=new(12), Padding=new(3), Child=stack };
        ObdazoUiSkin.RoundClip(popupFrame,11);
        popup.Child=popupFrame;
        // Sizes the popup from the window's current width minus 56, clamped to 180..660. For
        // example, 720 wide gives 664, clamped to 660; at MinWidth 580 it gives 524.
        popup.Opened += (_,_) => popupFrame.Width = Math.Max(180, Math.Min(660, ActualWidth - 56));
        // Clearing the search resets the filter, and the current option is preselected before the
        // popup opens. Because IsOpen is still false at that point, the resulting SelectionChanged
        // writes nothing.
        button.Click += (_,_) => { search.Text=""; list.SelectedItem = options.FirstOrDefault(o=>o.Id==read()); popup.IsOpen=true; search.Focus(); };
        // Only a selection made while the popup is open counts as the user's choice; it stores the
        // Id, updates the button label and closes the popup.
        list.SelectionChanged += (_,_) => { if (popup.IsOpen && list.SelectedItem is ZoneOption z) { write(z.Id); RefreshLabel(); popup.IsOpen=false; } };
        // The popup is placed in the grid next to its button; it takes no layout space itself and
        // appears below the button through PlacementTarget.
        var wrapper=new Grid(); wrapper.Children.Add(button); wrapper.Children.Add(popup);
        return wrapper;
    }

    /// <summary>
    /// Stores both ids in one call. On success the dialog closes with true; if SetPreferences
    /// throws, the message is shown and the dialog stays open with the choices unchanged, so the
    /// user can retry or cancel.
    /// </summary>
    private void SaveChoice()
    {
        try
        {
            ObdazoTimeZones.SetPreferences(displayId,sourceId);
            DialogResult=true;
            Close();
        }
        catch(Exception ex)
        {
            System.Windows.MessageBox.Show(this,ex.Message,T("Time-zone preferences could not be saved","Zeitzoneneinstellungen konnten nicht gespeichert werden","Nie udało się zapisać ustawień stref"),MessageBoxButton.OK,MessageBoxImage.Warning);
        }
    }
}
