/*
 * Builds a borderless WPF window in code that edits five reward-display switches and returns the
 * result through Choice. The constructor lays out three parts: a title bar, a scrolling body of
 * cards and a footer. AddGroup and AddToggleRow create one ToggleButton per setting key and
 * register it in the toggles dictionary, and AddPreview creates the sample message. Once every
 * control exists, the constructor wires each main switch to enable or disable its dependent group
 * switch and refreshes the preview. Translated text is looked up by key in three static tables
 * whose arrays run parallel to Languages. Save rebuilds Choice from the switch states and closes
 * with a true DialogResult, while Cancel and the close glyph return false and leave Choice as it
 * was created.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MakerWorldMonitor;

/// <summary>
/// Lets users choose how reward alerts are shown.
/// Preferences never pause monitoring or alter reward history.
/// </summary>
sealed class RewardSettingsDialog : Window
{
    /// <summary>
    /// Theme object built from the theme name; the cached brushes below and most surface colours
    /// come from it, so every control in the dialog shares one palette.
    /// </summary>
    readonly ObdazoUiSkin skin;
    /// <summary>
    /// Accent, muted and text brushes read once from the skin in the constructor and reused for
    /// headings, secondary text and the three switch states.
    /// </summary>
    readonly Brush accent;
    readonly Brush dim;
    readonly Brush foreground;
    /// <summary>
    /// Language code used by E, PreviewText and Label; it is matched case-insensitively against
    /// Languages, and a code not found there falls back to the English column at index 0.
    /// </summary>
    readonly string language;

    /// <summary>
    /// Column order for every translation array: entry i of each array belongs to the code at index
    /// i here, so EN at 0 is the fallback. Adding a language means appending a code here and one
    /// string to every array in all three tables, in the same position. An array shorter than this
    /// list would throw IndexOutOfRangeException for the new code.
    /// </summary>
    static readonly string[] Languages = { "EN","PL","DE","FR","ES","IT","NL","SV","HU","PT-BR","RU","JA","KO","ZH-CN","ZH-TW","CS","UK","EL","RO","TH","TR","VI","ID" };
    /// <summary>
    /// Labels shared with other code through the static Label method; the setting keys tray,
    /// traygroup, animation, animategroup and summary double as keys into toggles and, with a _help
    /// suffix, into Explanations.
    /// </summary>
    static readonly Dictionary<string, string[]> Phrases = new() {
        ["title"] = new[]{"Notifications & Rewards","Powiadomienia i nagrody","Benachrichtigungen & Belohnungen","Notifications et récompenses","Notificaciones y recompensas","Notifiche e premi","Meldingen en beloningen","Aviseringar och belöningar","Értesítések és jutalmak","Notificações e recompensas","Уведомления и награды","通知と報酬","알림 및 보상","通知与奖励","通知與獎勵","Oznámení a odměny","Сповіщення та нагороди","Ειδοποιήσεις και ανταμοιβές","Notificări și recompense","การแจ้งเตือนและรางวัล","Bildirimler ve ödüller","Thông báo và phần thưởng","Notifikasi & hadiah"},
        ["tray"] = new[]{"Desktop notifications","Powiadomienia na pulpicie","Desktop-Benachrichtigungen","Notifications du bureau","Notificaciones de escritorio","Notifiche desktop","Bureaubladmeldingen","Skrivbordsaviseringar","Asztali értesítések","Notificações na área de trabalho","Уведомления на рабочем столе","デスクトップ通知","데스크톱 알림","桌面通知","桌面通知","Oznámení na ploše","Сповіщення на робочому столі","Ειδοποιήσεις επιφάνειας εργασίας","Notificări pe desktop","การแจ้งเตือนบนเดสก์ท็อป","Masaüstü bildirimleri","Thông báo trên màn hình","Notifikasi desktop"},
        ["traygroup"] = new[]{"Group reward notifications","Grupuj powiadomienia o nagrodach","Belohnungen gruppieren","Regrouper les récompenses","Agrupar recompensas","Raggruppa premi","Beloningen groeperen","Gruppera belöningar","Jutalmak csoportosítása","Agrupar recompensas","Группировать награды","報酬通知をまとめる","보상 알림 그룹화","合并奖励通知","合併獎勵通知","Seskupit odměny","Групувати нагороди","Ομαδοποίηση ανταμοιβών","Grupează recompense","รวมการแจ้งเตือนรางวัล","Ödülleri grupla","Gộp thông báo phần thưởng","Kelompokkan hadiah"},
        ["animation"] = new[]{"Dashboard reward animations","Animacje nagród w panelu","Belohnungsanimationen im Dashboard","Animations des récompenses","Animaciones de recompensas","Animazioni dei premi","Beloningsanimaties","Belöningsanimationer","Jutalom animációk","Animações de recompensas","Анимации наград","報酬アニメーション","보상 애니메이션","奖励动画","獎勵動畫","Animace odměn","Анімації нагород","Κινούμενα σχέδια ανταμοιβών","Animații pentru recompense","แอนิเมชันรางวัล","Ödül animasyonları","Hoạt ảnh phần thưởng","Animasi hadiah"},
        ["animategroup"] = new[]{"Group rapid rewards","Grupuj szybkie serie nagród","Schnelle Belohnungen gruppieren","Regrouper les gains rapides","Agrupar recompensas rápidas","Raggruppa premi rapidi","Snelle beloningen groeperen","Gruppera snabba belöningar","Gyors jutalmak csoportosítása","Agrupar recompensas rápidas","Группировать быстрые награды","連続報酬をまとめる","연속 보상 그룹화","合并连续奖励","合併連續獎勵","Seskupit rychlé odměny","Групувати швидкі нагороди","Ομαδοποίηση γρήγορων ανταμοιβών","Grupează recompense rapide","รวมรางวัลที่เข้ามาติดกัน","Hızlı ödülleri grupla","Gộp phần thưởng liên tiếp","Kelompokkan hadiah cepat"},
        ["summary"] = new[]{"Summary after returning from tray","Podsumowanie po powrocie z zasobnika","Zusammenfassung nach Rückkehr","Résumé au retour","Resumen al regresar","Riepilogo al ritorno","Samenvatting bij terugkeer","Sammanfattning vid återkomst","Összegzés visszatéréskor","Resumo ao voltar","Сводка при возвращении","復帰時にまとめを表示","복귀 시 요약","返回时显示摘要","返回時顯示摘要","Souhrn po návratu","Підсумок після повернення","Σύνοψη κατά την επιστροφή","Rezumat la revenire","สรุปเมื่อกลับมา","Dönüşte özet","Tóm tắt khi quay lại","Ringkasan saat kembali"},
        ["save"] = new[]{"SAVE","ZAPISZ","SPEICHERN","ENREGISTRER","GUARDAR","SALVA","OPSLAAN","SPARA","MENTÉS","SALVAR","СОХРАНИТЬ","保存","저장","保存","儲存","ULOŽIT","ЗБЕРЕГТИ","ΑΠΟΘΗΚΕΥΣΗ","SALVEAZĂ","บันทึก","KAYDET","LƯU","SIMPAN"},
        ["cancel"] = new[]{"CANCEL","ANULUJ","ABBRECHEN","ANNULER","CANCELAR","ANNULLA","ANNULEREN","AVBRYT","MÉGSE","CANCELAR","ОТМЕНА","キャンセル","취소","取消","取消","ZRUŠIT","СКАСУВАТИ","ΑΚΥΡΩΣΗ","ANULEAZĂ","ยกเลิก","İPTAL","HỦY","BATAL"},
        ["safe"] = new[]{"Preferences only • Your transaction history is never modified","Tylko ustawienia • Historia transakcji pozostaje bez zmian","Nur Einstellungen • Transaktionsverlauf bleibt unverändert","Préférences uniquement • Historique inchangé","Solo preferencias • Historial intacto","Solo preferenze • Cronologia invariata","Alleen instellingen • Geschiedenis ongewijzigd","Bara inställningar • Historiken ändras inte","Csak beállítások • Előzmények változatlanok","Apenas preferências • Histórico preservado","Только настройки • История не изменяется","設定のみ • 取引履歴は変更されません","설정만 변경 • 기록은 그대로","仅更改设置 • 历史不变","僅更改設定 • 歷史不變","Pouze nastavení • Historie beze změn","Лише налаштування • Історія незмінна","Μόνο ρυθμίσεις • Το ιστορικό παραμένει","Doar setări • Istoricul rămâne intact","เฉพาะการตั้งค่า • ประวัติไม่เปลี่ยน","Yalnızca ayarlar • Geçmiş değişmez","Chỉ cài đặt • Lịch sử không đổi","Hanya pengaturan • Riwayat tetap"}
    };

    /// <summary>
    /// Starts from current.Copy() and is replaced only by the Save handler; cancelling or closing
    /// leaves that starting value in place, so its contents alone do not show whether the user
    /// saved, while DialogResult does.
    /// </summary>
    internal RewardPresentationSettings Choice { get; private set; }
    /// <summary>
    /// One ToggleButton per setting key, filled by AddToggleRow. The constructor, SetChildEnabled,
    /// UpdatePreview and the save handler all look switches up here, and the indexer lookups in the
    /// constructor and save handler throw KeyNotFoundException for a key that was never added.
    /// </summary>
    readonly Dictionary<string, ToggleButton> toggles = new();
    /// <summary>
    /// Theme name kept so the test popup can be created with the same theme as this dialog.
    /// </summary>
    readonly string currentTheme;
    /// <summary>
    /// Message text inside the preview box; it stays null until AddPreview runs, which is why
    /// UpdatePreview checks it first.
    /// </summary>
    TextBlock? sampleMessage;
    /// <summary>
    /// The test popup currently on screen, or null; the test button uses it to ignore clicks while
    /// one is still visible.
    /// </summary>
    ThemedNotificationWindow? testPopup;

    /// <summary>
    /// Creates a new solid brush from a colour string on every call; a string ColorConverter cannot
    /// parse throws rather than returning a default colour.
    /// </summary>
    static Brush Paint(string s) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(s));

    /// <summary>
    /// Static so other code can translate a label without creating a dialog. It finds the language
    /// column by case-insensitive match, so "pt-br" resolves to index 9 (PT-BR), and a code not in
    /// Languages gives -1, which falls back to column 0. An unknown key is returned unchanged
    /// instead of throwing, so a missing entry shows up in the UI as its raw key.
    /// </summary>
    internal static string Label(string language, string key)
    {
        int i = Array.FindIndex(Languages, l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
        return Phrases.TryGetValue(key, out var v) ? v[i < 0 ? 0 : i] : key;
    }
    /// <summary>
    /// Same lookup as Label, but over Explanations and the dialog's own language field; for
    /// example, E("on") with language "de" finds index 2 and returns "AN".
    /// </summary>
    string E(string key)
    {
        int i = Array.FindIndex(Languages, l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
        return Explanations.TryGetValue(key, out var v) ? v[i < 0 ? 0 : i] : key;
    }
    /// <summary>
    /// Same lookup again over PreviewStrings; with an unrecognised language and key "preview_one"
    /// it falls back to column 0 and returns "1 new reward · +12 points".
    /// </summary>
    string PreviewText(string key)
    {
        int i = Array.FindIndex(Languages, l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
        return PreviewStrings.TryGetValue(key, out var v) ? v[i < 0 ? 0 : i] : key;
    }

    /// <summary>
    /// Order matters in this constructor. The skin and brushes must exist before any helper builds
    /// controls. AddGroup must create every toggle before the handlers below reach them through the
    /// indexer. AddPreview must run before the final UpdatePreview so the sample text gets filled
    /// in.
    /// </summary>
    internal RewardSettingsDialog(string lang, string theme, RewardPresentationSettings current)
    {
        language = lang;
        currentTheme = theme;
        // The switches take their starting states from this value, and it stays unchanged until
        // Save assigns a new object.
        Choice = current.Copy();
        skin = new ObdazoUiSkin(theme);
        accent = skin.Accent;
        dim = skin.Muted;
        foreground = skin.Text;
        Title = "LandeRen • " + Label(language, "title");
        // WindowStyle None removes the system caption and border, which is why the custom title
        // panel handles both dragging and closing.
        Width = 720; Height = 720; MinWidth = 580; MinHeight = 420; WindowStyle = WindowStyle.None; ResizeMode = ResizeMode.NoResize;
        // WPF accepts AllowsTransparency only together with WindowStyle None, and the transparent
        // window background lets the desktop show around the frame's rounded corners.
        AllowsTransparency = true; ShowInTaskbar = false; WindowStartupLocation = WindowStartupLocation.CenterOwner; Background = Brushes.Transparent; Foreground = foreground;
        // Keyed by the ScrollBar type, this becomes the implicit style for every scrollbar inside
        // the window, including the body ScrollViewer's.
        Resources[typeof(ScrollBar)] = MainWindow.CreateSettingsScrollbarStyle(accent, skin.Border, skin.DarkAccent);

        // Three rows: a 52-pixel title bar, the scrolling body taking all remaining height, and a
        // footer sized to its buttons, so Save and Cancel stay visible however long the body is.
        var root = new Grid(); root.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(52)}); root.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)}); root.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto});
        var frame=new Border{Background=skin.FrameBackground,BorderBrush=skin.Border,BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(23),Margin=new Thickness(2)}; ObdazoUiSkin.RoundClip(root,21); frame.Child=root; Content=frame;
        // Pressing the left button on the title panel starts DragMove; with no system caption,
        // this is how the window is moved.
        var title = new DockPanel{Background=skin.ChromeBackground,LastChildFill=true}; title.MouseLeftButtonDown += (_,e)=>{ if(e.ChangedButton==MouseButton.Left) DragMove(); };
        // The close glyph is docked right and added before the title text, so LastChildFill gives
        // the text the rest of the width and trims it with an ellipsis when a translation is long.
        // Closing here reports false, the same as Cancel.
        var titleClose=skin.Button("×",false,38,true); titleClose.Width=42; titleClose.Margin=new Thickness(0,7,14,7); titleClose.Click += (_,_)=>{DialogResult=false; Close();}; DockPanel.SetDock(titleClose,Dock.Right); title.Children.Add(titleClose); title.Children.Add(new TextBlock{Text="●  LANDEREN  /  " + Label(language, "title").ToUpperInvariant(),Foreground=accent,FontSize=12,FontWeight=FontWeights.Bold,TextTrimming=TextTrimming.CharacterEllipsis,VerticalAlignment=VerticalAlignment.Center,Margin=new Thickness(24,0,12,0)}); Grid.SetRow(title,0); root.Children.Add(title);
        // Horizontal scrolling is disabled so the body is measured at the viewer's width and
        // wrapping text actually wraps; CanContentScroll false makes the viewer scroll by pixels
        // rather than by whole child elements, so tall cards do not jump.
        var scroll=new ScrollViewer{Margin=new Thickness(24,18,16,12),VerticalScrollBarVisibility=ScrollBarVisibility.Auto,HorizontalScrollBarVisibility=ScrollBarVisibility.Disabled,PanningMode=PanningMode.VerticalOnly,CanContentScroll=false}; Grid.SetRow(scroll,1); root.Children.Add(scroll);
        var content=new StackPanel{Margin=new Thickness(0,0,10,0)}; scroll.Content=content;
        content.Children.Add(new TextBlock{Text=Label(language,"title"),Foreground=foreground,FontWeight=FontWeights.Bold,FontSize=27,Margin=new Thickness(4,0,4,7),TextWrapping=TextWrapping.Wrap});
        content.Children.Add(new TextBlock{Text=E("subtitle"),Foreground=dim,FontSize=13,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(4,0,8,19)});
        // The tray and dashboard cards each pair a main switch with its dependent group switch,
        // and the return card has only the summary switch; every starting state comes from Choice.
        AddGroup(content,E("section_tray"),"tray",Choice.TrayNotifications,"traygroup",Choice.GroupTrayRewards);
        AddGroup(content,E("section_dashboard"),"animation",Choice.DashboardAnimations,"animategroup",Choice.GroupDashboardRewards);
        AddGroup(content,E("section_return"),"summary",Choice.SummaryOnReturn);
        // The preview card is added after the switch cards, so it appears below them and above the
        // tip banner.
        AddPreview(content);
        content.Children.Add(new Border{Background=skin.DarkAccent,BorderBrush=skin.Border,BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(9),Padding=new Thickness(13,12,13,12),Margin=new Thickness(0,4,0,8),Child=new TextBlock{Text="✓  "+E("tip"),Foreground=foreground,FontSize=12.5,TextWrapping=TextWrapping.Wrap}});

        var actions = new Border{Name="RewardActionsFooter",Background=skin.ChromeBackground,BorderBrush=skin.Border,BorderThickness=new Thickness(0,1,0,0),Padding=new Thickness(20,14,23,14)};
        // A WrapPanel lets the two buttons move onto separate lines when long translated labels do
        // not fit side by side.
        var buttons = new WrapPanel{HorizontalAlignment=HorizontalAlignment.Right,VerticalAlignment=VerticalAlignment.Center,Orientation=Orientation.Horizontal};
        var cancel=Button(Label(language,"cancel"),false); cancel.Name="RewardCancelButton"; cancel.Click += (_,_)=>{DialogResult=false; Close();}; buttons.Children.Add(cancel);
        // Save builds a new settings object from the five switches and treats a null IsChecked as
        // false. Only these five properties are set, so any other property of
        // RewardPresentationSettings takes the type's own default rather than the incoming value.
        // A disabled group switch still contributes its checked state. Setting DialogResult needs
        // the window to have been opened with ShowDialog, otherwise WPF throws
        // InvalidOperationException.
        var save=Button(Label(language,"save"),true); save.Name="RewardSaveButton"; save.Margin=new Thickness(12,0,0,0); save.Click += (_,_)=>{ Choice=new RewardPresentationSettings{TrayNotifications=toggles["tray"].IsChecked==true,GroupTrayRewards=toggles["traygroup"].IsChecked==true,DashboardAnimations=toggles["animation"].IsChecked==true,GroupDashboardRewards=toggles["animategroup"].IsChecked==true,SummaryOnReturn=toggles["summary"].IsChecked==true}; DialogResult=true; Close(); }; buttons.Children.Add(save);
        actions.Child=buttons; Grid.SetRow(actions,2); root.Children.Add(actions);

        // Turning a main switch on or off enables or disables its group switch. Unchecking does
        // not clear the group switch, so its earlier value returns when the main switch is turned
        // back on.
        toggles["tray"].Checked += (_,_)=>SetChildEnabled("traygroup",true); toggles["tray"].Unchecked += (_,_)=>SetChildEnabled("traygroup",false);
        toggles["animation"].Checked += (_,_)=>SetChildEnabled("animategroup",true); toggles["animation"].Unchecked += (_,_)=>SetChildEnabled("animategroup",false);
        // The handlers above only react to later changes, because IsChecked was set before they
        // were attached. These calls apply the starting dependency; for example, when
        // TrayNotifications starts false, traygroup is disabled and shows the depends text.
        SetChildEnabled("traygroup",Choice.TrayNotifications); SetChildEnabled("animategroup",Choice.DashboardAnimations);
        // No Checked event has fired during construction, so the preview message has to be set
        // explicitly once here.
        UpdatePreview();
    }

    /// <summary>
    /// Help TextBlock shown under each switch, keyed like toggles, so SetChildEnabled can swap its
    /// text. Instance field initializers run before the constructor body, so this dictionary
    /// already exists when AddToggleRow fills it.
    /// </summary>
    readonly Dictionary<string, TextBlock> descriptions = new();
    /// <summary>
    /// Returns silently for a key without a switch. A disabled row shows the shared depends
    /// message, and an enabled row goes back to its own key_help text. UpdateToggle is called
    /// directly because IsEnabledChanged does not fire when the value is unchanged, as with the
    /// initial calls from the constructor.
    /// </summary>
    void SetChildEnabled(string key, bool enabled)
    {
        if (!toggles.TryGetValue(key, out var toggle)) return;
        toggle.IsEnabled = enabled;
        if (descriptions.TryGetValue(key, out var d)) d.Text = enabled ? E(key + "_help") : E("depends");
        UpdateToggle(toggle);
    }

    /// <summary>
    /// Wraps one or two switch rows in a rounded card under a section heading. The divider and
    /// second row are added only when second is given, so secondValue is ignored when second is
    /// null.
    /// </summary>
    void AddGroup(StackPanel content, string heading, string first, bool firstValue, string? second = null, bool secondValue = false)
    {
        var card = new Border { Background=skin.SectionBackground, BorderBrush=skin.Border, BorderThickness=new Thickness(1), CornerRadius=new CornerRadius(16), Padding=new Thickness(18,14,18,10), Margin=new Thickness(0,0,0,14) };
        var stack = new StackPanel(); card.Child=stack;
        stack.Children.Add(new TextBlock{Text=heading,FontSize=11,Foreground=accent,FontWeight=FontWeights.Bold,Margin=new Thickness(3,0,3,9),TextWrapping=TextWrapping.Wrap});
        AddToggleRow(stack, first, firstValue);
        if (second!=null) { stack.Children.Add(new Border{Height=1,Background=skin.Border,Margin=new Thickness(0,5,0,3)}); AddToggleRow(stack, second, secondValue); }
        content.Children.Add(card);
    }

    /// <summary>
    /// Builds one row with the title and help text in a star-sized column and the switch in a fixed
    /// 98-pixel column, so long translations wrap instead of pushing the switch off the card.
    /// Registers both the help text and the switch under key.
    /// </summary>
    void AddToggleRow(StackPanel stack, string key, bool chosen)
    {
        var content = new Grid { Margin = new Thickness(2, 7, 2, 9) };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(98) });

        var text = new StackPanel { Margin = new Thickness(0, 0, 12, 0) };
        var title = new TextBlock { Text = Label(language, key), Foreground = foreground, FontSize = 14.5, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        text.Children.Add(title);
        var subtitle = new TextBlock { Text = E(key + "_help"), Foreground = dim, FontSize = 12.5, LineHeight = 18.5, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 5, 0, 0) };
        // Stored so SetChildEnabled can later replace this text with the depends message and
        // restore it.
        descriptions[key] = subtitle;
        text.Children.Add(subtitle);
        Grid.SetColumn(text, 0);
        content.Children.Add(text);

        // IsChecked is set in the initializer before any handler is attached, so creating the
        // switch raises no Checked event.
        var toggle = new ToggleButton
        {
            Width = 83,
            Height = 36,
            IsChecked = chosen,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = Cursors.Hand,
            FontSize = 12,
            FontWeight = FontWeights.Bold,
            Focusable = true
        };
        // Each switch gets its own template built in code: a rounded Border named ToggleSurface
        // around a centred ContentPresenter that shows the ON/OFF text.
        var switchTemplate = new ControlTemplate(typeof(ToggleButton));
        var switchBorder = new FrameworkElementFactory(typeof(Border));
        switchBorder.Name = "ToggleSurface";
        switchBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(18));
        switchBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        // Binding the surface's Background and BorderBrush to the templated parent lets
        // UpdateToggle restyle the switch just by setting the ToggleButton's own brushes.
        switchBorder.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        switchBorder.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding("BorderBrush") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        presenter.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
        switchBorder.AppendChild(presenter);
        switchTemplate.VisualTree = switchBorder;

        // A keyboard-focused switch gets a 2-pixel border, reached through the ToggleSurface
        // template name, so the focused switch stands out during Tab navigation.
        var keyboardFocus = new Trigger { Property = UIElement.IsKeyboardFocusedProperty, Value = true };
        keyboardFocus.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(2), "ToggleSurface"));
        switchTemplate.Triggers.Add(keyboardFocus);
        toggle.Template = switchTemplate;
        // The colours and ON/OFF label follow every change to the checked or enabled state,
        // including enable changes made by SetChildEnabled.
        toggle.Checked += (_, _) => UpdateToggle(toggle); toggle.Unchecked += (_, _) => UpdateToggle(toggle); toggle.IsEnabledChanged += (_, _) => UpdateToggle(toggle);
        toggles[key] = toggle;
        // Keep the preview synchronized with the currently selected switches.
        toggle.Checked += (_, _) => UpdatePreview(); toggle.Unchecked += (_, _) => UpdatePreview();
        // Applies the starting look once, since no Checked or Unchecked event fired for the
        // initial value.
        UpdateToggle(toggle);
        Grid.SetColumn(toggle, 1);
        content.Children.Add(toggle);
        stack.Children.Add(content);
        // Clicking the label text also flips the switch, but only while it is enabled; a null
        // IsChecked counts as off and becomes true.
        text.MouseLeftButtonUp += (_, _) => { if (toggle.IsEnabled) toggle.IsChecked = toggle.IsChecked != true; };
        text.Cursor = Cursors.Hand;
        // The tooltip keeps the help text from build time and does not change to the depends
        // message when the row is disabled.
        ToolTipService.SetToolTip(toggle, E(key + "_help"));
    }

    /// <summary>
    /// Builds the preview card and stores its message TextBlock in sampleMessage for UpdatePreview
    /// to fill.
    /// </summary>
    void AddPreview(StackPanel content)
    {
        var card = new Border { Background=skin.SectionBackground, BorderBrush=skin.Border, BorderThickness=new Thickness(1), CornerRadius=new CornerRadius(12), Padding=new Thickness(18,15,18,16), Margin=new Thickness(0,1,0,14) };
        var stack = new StackPanel(); card.Child=stack;
        stack.Children.Add(new TextBlock{Text=PreviewText("preview_heading"),Foreground=accent,FontSize=11.5,FontWeight=FontWeights.Bold,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,0,0,7)});
        stack.Children.Add(new TextBlock{Text=PreviewText("preview_demo"),Foreground=dim,FontSize=10.5,Margin=new Thickness(0,0,0,10),TextWrapping=TextWrapping.Wrap});
        var box = new Border{Background=skin.SubtleBackground,BorderBrush=skin.Border,BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(8),Padding=new Thickness(14,13,14,13)};
        sampleMessage=new TextBlock{Foreground=foreground,FontSize=16,FontWeight=FontWeights.SemiBold,TextWrapping=TextWrapping.Wrap}; box.Child=sampleMessage; stack.Children.Add(box);
        // The button is created with its label and then given a wrapping TextBlock as content, so
        // long translations wrap within the fixed 49-pixel height and 230-pixel minimum width.
        // Docked to the top, it leaves the hint text to fill the space below it.
        var row=new DockPanel{Margin=new Thickness(0,13,0,0),LastChildFill=true}; var testButton=Button(PreviewText("preview_test"),false); testButton.Content=new TextBlock{Text=PreviewText("preview_test"),TextWrapping=TextWrapping.Wrap,TextAlignment=TextAlignment.Center,VerticalAlignment=VerticalAlignment.Center}; testButton.Height=49; testButton.MinWidth=230; testButton.Padding=new Thickness(14,0,14,0); testButton.HorizontalAlignment=HorizontalAlignment.Left; testButton.Click += (_,_)=>{
            // This is a UI test only: no reward data, history, points or monitor state are changed.
            // Repeated clicks are ignored while the sample is still visible, avoiding a stack of test popups.
            if (testPopup?.IsVisible == true) return;
            // The popup receives this dialog's theme and language; its callback tries to bring the
            // dialog back to the front and swallows any exception Activate throws.
            var popup = new ThemedNotificationWindow(12, "TEST • LandeRen", true, currentTheme, language, () =>
            {
                try { Activate(); } catch { }
            });
            // Tracks the new popup so the visibility check above blocks further clicks until it
            // goes away.
            testPopup = popup;
            // Clears the field only if it still refers to this popup, so a late Closed event from
            // an older popup cannot drop the reference to a newer one.
            popup.Closed += (_, _) => { if (ReferenceEquals(testPopup, popup)) testPopup = null; };
            popup.Show();
        }; DockPanel.SetDock(testButton,Dock.Top); row.Children.Add(testButton);
        row.Children.Add(new TextBlock{Text=PreviewText("preview_hint"),Foreground=dim,FontSize=11.5,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,8,0,0)});
        stack.Children.Add(row); content.Children.Add(card);
    }

    /// <summary>
    /// Mirrors only the tray switches. With tray off, it shows the disabled text in the muted
    /// brush. With tray on and grouping on, it shows the grouped sample, and with tray on alone,
    /// the single-reward sample. A switch missing from toggles counts as off, and the dashboard and
    /// summary switches never affect the preview.
    /// </summary>
    void UpdatePreview()
    {
        if (sampleMessage==null) return;
        bool tray = toggles.TryGetValue("tray", out var t) && t.IsChecked==true;
        bool group = toggles.TryGetValue("traygroup", out var g) && g.IsChecked==true;
        sampleMessage.Text = !tray ? PreviewText("preview_disabled") : group ? PreviewText("preview_grouped") : PreviewText("preview_one");
        sampleMessage.Foreground = tray ? foreground : dim;
    }

    /// <summary>
    /// Disabled wins over checked: a disabled switch uses the subtle background, plain border,
    /// muted text and arrow cursor whatever its value. An enabled switch that is on uses the accent
    /// fill and border with OnAccent text, and one that is off uses DarkAccent with the normal text
    /// colour.
    /// </summary>
    void UpdateToggle(ToggleButton toggle) { bool on=toggle.IsChecked==true; bool enabled=toggle.IsEnabled; toggle.Content=on?E("on"):E("off"); toggle.Background=(!enabled)?skin.SubtleBackground:on?accent:skin.DarkAccent; toggle.BorderBrush=(!enabled)?skin.Border:on?accent:skin.Border; toggle.Foreground=(!enabled)?dim:on?skin.OnAccent:foreground; toggle.Cursor=enabled?Cursors.Hand:Cursors.Arrow; }
    /// <summary>
    /// Wraps skin.Button with fixed arguments and a 136-pixel minimum width, so footer and preview
    /// buttons start from the same size.
    /// </summary>
    Button Button(string label, bool main) { var b=skin.Button(label,main,43,false); b.MinWidth=136; return b; }

    /// <summary>
    /// Section headings, help texts, switch states and the subtitle and tip, read through E. Keys
    /// ending in _help are formed from a setting key at run time, so a new switch needs a matching
    /// entry here or its raw key appears. Every array follows the Languages order.
    /// </summary>
    static readonly Dictionary<string,string[]> Explanations = new() {
        ["subtitle"]=new[]{"Choose which reward alerts appear. Monitoring never stops.","Wybierz, gdzie wyświetlać nagrody. Monitoring działa zawsze.","Wähle, wo Belohnungen erscheinen. Die Überwachung läuft weiter.","Choisissez où afficher les récompenses. Le suivi continue.","Elige dónde mostrar las recompensas. El seguimiento continúa.","Scegli dove mostrare i premi. Il monitoraggio continua.","Kies waar beloningen verschijnen. De monitoring blijft actief.","Välj var belöningar visas. Övervakningen fortsätter.","Válaszd ki a jutalmak megjelenítését. A figyelés folytatódik.","Escolha onde exibir recompensas. O monitoramento continua.","Выберите, где показывать награды. Мониторинг продолжается.","報酬の表示場所を選択。監視は継続します。","보상 알림 표시 위치를 선택하세요. 모니터링은 계속됩니다.","选择奖励提示的显示位置。监控持续运行。","選擇獎勵提示的顯示位置。監控持續運作。","Zvolte, kde zobrazovat odměny. Sledování pokračuje.","Виберіть, де показувати нагороди. Моніторинг триває.","Επιλέξτε πού εμφανίζονται οι ανταμοιβές. Η παρακολούθηση συνεχίζεται.","Alegeți unde apar recompensele. Monitorizarea continuă.","เลือกตำแหน่งแจ้งเตือนรางวัล ระบบยังติดตามต่อเนื่อง","Ödüllerin nerede görüneceğini seçin. İzleme devam eder.","Chọn nơi hiển thị phần thưởng. Giám sát vẫn tiếp tục.","Pilih lokasi notifikasi hadiah. Pemantauan tetap berjalan."},
        ["section_tray"]=new[]{"WHILE HIDDEN IN TRAY","GDY PROGRAM JEST UKRYTY","WENN DAS FENSTER AUSGEBLENDET IST","FENÊTRE MASQUÉE","CUANDO ESTÁ OCULTO","QUANDO È NASCOSTO","WANNEER VERBORGEN","NÄR APPEN ÄR DOLD","HA A PROGRAM REJTETT","QUANDO OCULTO","КОГДА ОКНО СКРЫТО","最小化している間","트레이에 숨긴 동안","隐藏到托盘时","隱藏至系統匣時","PŘI SKRYTÍ DO LIŠTY","КОЛИ ВІКНО ПРИХОВАНЕ","ΟΤΑΝ ΕΙΝΑΙ ΚΡΥΦΟ","CÂND ESTE ASCUNS","เมื่อซ่อนไว้ในถาดระบบ","SİSTEM TEPSİSİNDE GİZLİYKEN","KHI THU NHỎ VÀO KHAY","SAAT TERSEMBUNYI DI TRAY"},
        ["section_dashboard"]=new[]{"WHILE DASHBOARD IS OPEN","GDY DASHBOARD JEST OTWARTY","WENN DAS DASHBOARD GEÖFFNET IST","TABLEAU DE BORD OUVERT","CON EL PANEL ABIERTO","CON DASHBOARD APERTA","ALS DASHBOARD OPEN IS","NÄR DASHBOARDEN ÄR ÖPPEN","HA A KEZDŐLAP NYITVA VAN","COM PAINEL ABERTO","КОГДА ПАНЕЛЬ ОТКРЫТА","ダッシュボード表示中","대시보드가 열려 있을 때","仪表盘打开时","儀表板開啟時","PŘI OTEVŘENÉM PANELU","КОЛИ ПАНЕЛЬ ВІДКРИТА","ΟΤΑΝ Ο ΠΙΝΑΚΑΣ ΕΙΝΑΙ ΑΝΟΙΧΤΟΣ","CÂND PANOU ESTE DESCHIS","เมื่อเปิดแดชบอร์ด","PANO AÇIKKEN","KHI DASHBOARD ĐANG MỞ","SAAT DASBOR TERBUKA"},
        ["section_return"]=new[]{"WHEN YOU OPEN IT AGAIN","PO POWROCIE DO PROGRAMU","BEIM ERNEUTEN ÖFFNEN","AU RETOUR DANS L’APPLICATION","AL VOLVER A ABRIR","QUANDO RIAPRI L’APP","BIJ TERUGKEER","NÄR DU ÖPPNAR IGEN","VISSZATÉRÉSKOR","AO ABRIR NOVAMENTE","ПРИ ВОЗВРАЩЕНИИ","ウィンドウに戻ったとき","창으로 돌아올 때","重新打开窗口时","重新開啟視窗時","PŘI NÁVRATU DO OKNA","ПІСЛЯ ПОВЕРНЕННЯ","ΟΤΑΝ ΕΠΙΣΤΡΕΦΕΤΕ","CÂND REVENIȚI","เมื่อกลับมาเปิดหน้าต่าง","PENCEREYE GERİ DÖNÜNCE","KHI MỞ LẠI CỬA SỔ","SAAT MEMBUKA KEMBALI"},
        ["tray_help"]=new[]{"Show a desktop popup for each new reward while the app is hidden.","Pokazuj powiadomienia na pulpicie, gdy program jest schowany w trayu.","Desktop-Popups bei neuen Belohnungen anzeigen, wenn die App verborgen ist.","Afficher une notification lorsque l’application est masquée.","Mostrar avisos en el escritorio cuando la aplicación está oculta.","Mostra notifiche sul desktop quando l’app è nascosta.","Toon bureaubladmeldingen wanneer de app verborgen is.","Visa skrivbordsaviseringar när appen är dold.","Mutasson értesítést, ha a program rejtve van.","Mostrar notificações na área de trabalho com o app oculto.","Показывать уведомления на рабочем столе, когда окно скрыто.","アプリを隠している間、新しい報酬をデスクトップに通知します。","앱을 숨겼을 때 새 보상을 바탕화면 알림으로 표시합니다.","应用隐藏时，在桌面显示新奖励通知。","程式隱藏時，在桌面顯示新獎勵通知。","Zobrazovat oznámení na ploše, když je aplikace skrytá.","Показувати сповіщення, коли програму приховано.","Εμφάνιση ειδοποιήσεων όσο η εφαρμογή είναι κρυφή.","Afișați notificări când aplicația este ascunsă.","แสดงแจ้งเตือนบนเดสก์ท็อปเมื่อซ่อนแอป","Uygulama gizliyken masaüstü bildirimi göster.","Hiện thông báo trên màn hình khi ứng dụng bị ẩn.","Tampilkan notifikasi saat aplikasi tersembunyi."},
        ["traygroup_help"]=new[]{"Several rewards within 30 seconds become one popup, not a flood.","Nagrody otrzymane w ciągu 30 sekund wyświetlą się w jednym powiadomieniu.","Mehrere Belohnungen in 30 Sekunden erscheinen in einem Popup.","Les récompenses sur 30 secondes sont regroupées en une notification.","Varias recompensas en 30 segundos se muestran en un solo aviso.","Più premi in 30 secondi diventano un’unica notifica.","Meerdere beloningen binnen 30 seconden worden één melding.","Flera belöningar under 30 sekunder blir en avisering.","A 30 másodpercen belüli jutalmak egy értesítésben jelennek meg.","Várias recompensas em 30 segundos viram uma notificação.","Несколько наград за 30 секунд объединяются в одно уведомление.","30秒以内の複数報酬を1件の通知にまとめます。","30초 이내의 여러 보상을 하나의 알림으로 묶습니다.","30 秒内的多项奖励合并成一条通知。","30 秒內的多項獎勵合併成一則通知。","Více odměn během 30 sekund se spojí do jednoho oznámení.","Кілька нагород за 30 секунд об’єднуються в одне сповіщення.","Πολλές ανταμοιβές σε 30 δευτ. γίνονται μία ειδοποίηση.","Mai multe recompense în 30 secunde devin o notificare.","รวมหลายรางวัลภายใน 30 วินาทีเป็นแจ้งเตือนเดียว","30 saniyedeki ödülleri tek bir bildirimde birleştir.","Gộp phần thưởng trong 30 giây thành một thông báo.","Gabungkan hadiah dalam 30 detik menjadi satu notifikasi."},
        ["animation_help"]=new[]{"Play reward animations only when the main window is visible.","Pokazuj animacje zdobytych punktów, gdy okno programu jest otwarte.","Belohnungsanimationen nur bei sichtbarem Hauptfenster anzeigen.","Afficher les animations lorsque la fenêtre principale est visible.","Mostrar animaciones cuando la ventana principal esté abierta.","Mostra animazioni solo con la finestra principale visibile.","Toon animaties als het hoofdvenster zichtbaar is.","Visa belöningsanimationer när huvudfönstret är öppet.","Jutalomanimációk megjelenítése nyitott főablaknál.","Mostrar animações apenas com a janela principal aberta.","Показывать анимации, когда главное окно открыто.","メイン画面が表示されている間だけ報酬アニメーションを再生します。","메인 창이 열려 있을 때만 보상 애니메이션을 재생합니다.","仅在主窗口打开时播放奖励动画。","只在主視窗開啟時播放獎勵動畫。","Přehrávat animace odměn, když je hlavní okno otevřené.","Показувати анімації, коли головне вікно відкрите.","Εμφάνιση εφέ μόνο όταν το κύριο παράθυρο είναι ορατό.","Afișați animații când fereastra principală este deschisă.","แสดงแอนิเมชันรางวัลเมื่อหน้าต่างหลักเปิดอยู่","Ana pencere açıkken ödül animasyonlarını göster.","Phát hoạt ảnh thưởng khi cửa sổ chính đang mở.","Putar animasi hadiah saat jendela utama terbuka."},
        ["animategroup_help"]=new[]{"Show one combined animation for a rapid series of rewards.","Seria nagród wyświetli się jako jedna animacja zbiorcza.","Schnelle Belohnungen als eine gemeinsame Animation anzeigen.","Afficher une seule animation pour plusieurs récompenses rapides.","Mostrar una animación para varias recompensas seguidas.","Mostra un’animazione unica per più premi ravvicinati.","Toon één animatie voor meerdere snelle beloningen.","Visa en gemensam animation för flera snabba belöningar.","Gyors jutalomsorozatnál egy közös animáció jelenik meg.","Mostrar uma animação para várias recompensas seguidas.","Показывать одну анимацию для серии быстрых наград.","連続して入った報酬を1つのアニメーションにまとめます。","연속으로 받은 보상을 하나의 애니메이션으로 표시합니다.","连续获得奖励时只显示一次汇总动画。","連續獲得獎勵時只顯示一次彙總動畫。","Zobrazit jednu společnou animaci pro rychlé odměny.","Показувати одну анімацію для серії нагород.","Μία κινούμενη ειδοποίηση για πολλές γρήγορες ανταμοιβές.","O animație pentru mai multe recompense primite rapid.","แสดงแอนิเมชันเดียวเมื่อได้รับรางวัลต่อเนื่อง","Peş peşe ödülleri tek animasyonda göster.","Gộp chuỗi phần thưởng nhanh thành một hoạt ảnh.","Gabungkan hadiah beruntun menjadi satu animasi."},
        ["summary_help"]=new[]{"After returning from tray, show one recap. Never replay old animations.","Po powrocie pokaż jedno podsumowanie. Bez odtwarzania starych animacji.","Bei Rückkehr eine Übersicht anzeigen. Alte Animationen nicht wiederholen.","Au retour, afficher un résumé sans rejouer les anciennes animations.","Al volver, mostrar un resumen sin repetir animaciones antiguas.","Al ritorno mostra un riepilogo, senza ripetere vecchie animazioni.","Toon bij terugkeer een samenvatting, zonder oude animaties.","Visa en sammanfattning vid återkomst, inte gamla animationer.","Visszatéréskor egy összegzés jelenjen meg, ne régi animációk.","Ao voltar, mostrar resumo sem repetir animações antigas.","При возвращении показать сводку, не повторяя старые анимации.","復帰時に一度だけ概要を表示。古いアニメーションは再生しません。","돌아오면 요약만 표시하고 이전 애니메이션은 재생하지 않습니다.","返回时只显示一次汇总，不重播旧动画。","返回時只顯示一次彙總，不重播舊動畫。","Po návratu zobrazit jeden souhrn, bez přehrání starých animací.","Після повернення — один підсумок без старих анімацій.","Στην επιστροφή, μία σύνοψη χωρίς επανάληψη παλιών εφέ.","La revenire, un rezumat fără reluarea animațiilor vechi.","เมื่อกลับมา แสดงสรุปครั้งเดียว ไม่เล่นแอนิเมชันเก่า","Geri dönünce eski animasyonlar yerine tek özet göster.","Khi quay lại, chỉ hiện tóm tắt, không phát lại hoạt ảnh cũ.","Saat kembali, tampilkan ringkasan tanpa animasi lama."},
        ["on"]=new[]{"ON","WŁ.","AN","OUI","SÍ","ON","AAN","PÅ","BE","LIG.","ВКЛ","オン","켬","开启","開啟","ZAP","УВІМК","ΝΑΙ","PORNIT","เปิด","AÇIK","BẬT","AKTIF"},
        ["off"]=new[]{"OFF","WYŁ.","AUS","NON","NO","OFF","UIT","AV","KI","DESL.","ВЫКЛ","オフ","끔","关闭","關閉","VYP","ВИМК","ΟΧΙ","OPRIT","ปิด","KAPALI","TẮT","MATI"},
        ["tip"]=new[]{"These switches only control what you see; rewards are still recorded.","Wyłączenie powiadomień nie zatrzymuje monitorowania ani zapisu punktów.","Diese Schalter beeinflussen nur die Anzeige; Belohnungen werden gespeichert.","Ces options changent l’affichage, pas l’enregistrement des récompenses.","Estas opciones cambian los avisos, no el registro de recompensas.","Le opzioni cambiano gli avvisi, non la registrazione dei premi.","Deze opties wijzigen meldingen, niet het opslaan van beloningen.","Inställningarna ändrar bara aviseringar, inte lagrade belöningar.","Ezek csak a megjelenítést érintik; a jutalmakat továbbra is mentjük.","Essas opções afetam alertas, não o registro de recompensas.","Настройки влияют только на уведомления; награды сохраняются.","設定をオフにしても、報酬の記録は続きます。","알림을 꺼도 보상 기록은 계속 저장됩니다.","关闭通知不会影响奖励记录。","關閉通知不會影響獎勵記錄。","Přepínače mění jen zobrazení, odměny se dále ukládají.","Ці перемикачі змінюють лише сповіщення, нагороди зберігаються.","Οι επιλογές αλλάζουν μόνο τις ειδοποιήσεις, όχι την καταγραφή.","Setările schimbă doar notificările; recompensele se salvează.","การปิดแจ้งเตือนไม่กระทบการบันทึกรางวัล","Bildirimleri kapatmak ödül kaydını etkilemez.","Tắt thông báo không ảnh hưởng việc lưu phần thưởng.","Menonaktifkan notifikasi tidak menghentikan pencatatan hadiah."},
        ["depends"]=new[]{"Enable the main switch above to use this option.","Aby użyć tej opcji, włącz najpierw przełącznik powyżej.","Aktiviere zuerst die Einstellung darüber.","Activez d’abord l’option ci-dessus.","Activa primero la opción superior.","Attiva prima l’opzione sopra.","Schakel eerst de optie hierboven in.","Aktivera alternativet ovan först.","Először kapcsold be a fenti beállítást.","Ative primeiro a opção acima.","Сначала включите параметр выше.","先に上の設定を有効にしてください。","먼저 위의 옵션을 켜세요.","请先启用上面的选项。","請先啟用上面的選項。","Nejprve zapněte možnost výše.","Спочатку увімкніть опцію вище.","Ενεργοποιήστε πρώτα την παραπάνω επιλογή.","Activați mai întâi opțiunea de mai sus.","เปิดตัวเลือกด้านบนก่อน","Önce yukarıdaki seçeneği açın.","Hãy bật tùy chọn phía trên trước.","Aktifkan opsi di atas terlebih dahulu."}
    };

    /// <summary>
    /// Texts for the preview card, read through PreviewText; the sample lines are fixed strings
    /// chosen by UpdatePreview, not values computed from reward data.
    /// </summary>
    static readonly Dictionary<string,string[]> PreviewStrings = new() {
        ["preview_heading"]=new[]{"HOW IT WILL LOOK","TAK TO BĘDZIE WYGLĄDAĆ","SO SIEHT ES AUS","APERÇU DES NOTIFICATIONS","ASÍ SE VERÁ","ANTEPRIMA NOTIFICHE","ZO ZIET HET ERUIT","SÅ KOMMER DET SE UT","ÍGY FOG KINÉZNI","PRÉVIA DA NOTIFICAÇÃO","ПРИМЕР УВЕДОМЛЕНИЯ","通知のプレビュー","알림 미리보기","通知预览","通知預覽","NÁHLED OZNÁMENÍ","ПОПЕРЕДНІЙ ПЕРЕГЛЯД","ΠΡΟΕΠΙΣΚΟΠΗΣΗ","PREVIZUALIZARE","ตัวอย่างแจ้งเตือน","BİLDİRİM ÖNİZLEMESİ","XEM TRƯỚC THÔNG BÁO","PRATINJAU NOTIFIKASI"},
        ["preview_demo"]=new[]{"EXAMPLE ONLY — NO REAL POINTS","TYLKO PRZYKŁAD — BEZ PRAWDZIWYCH PUNKTÓW","NUR BEISPIEL — KEINE ECHTEN PUNKTE","EXEMPLE — AUCUN POINT RÉEL","SOLO EJEMPLO — SIN PUNTOS REALES","SOLO ESEMPIO — NESSUN PUNTO REALE","ALLEEN VOORBEELD — GEEN ECHTE PUNTEN","ENDAST EXEMPEL — INGA RIKTIGA POÄNG","CSAK PÉLDA — NINCS VALÓDI PONT","APENAS EXEMPLO — SEM PONTOS REAIS","ТОЛЬКО ПРИМЕР — БЕЗ НАСТОЯЩИХ БАЛЛОВ","サンプルです・実際のポイントではありません","예시 전용 · 실제 포인트 아님","仅示例 · 不含真实积分","僅示例 · 不含真實積分","POUZE UKÁZKA — ŽÁDNÉ SKUTEČNÉ BODY","ЛИШЕ ПРИКЛАД — БЕЗ СПРАВЖНІХ БАЛІВ","ΜΟΝΟ ΠΑΡΑΔΕΙΓΜΑ — ΧΩΡΙΣ ΠΟΝΤΟΥΣ","DOAR EXEMPLU — FĂRĂ PUNCTE REALE","ตัวอย่างเท่านั้น ไม่ใช่คะแนนจริง","SADECE ÖRNEK — GERÇEK PUAN YOK","CHỈ LÀ VÍ DỤ — KHÔNG CÓ ĐIỂM THẬT","HANYA CONTOH — BUKAN POIN ASLI"},
        ["preview_grouped"]=new[]{"5 new rewards · +82.50 points","5 nowych nagród · +82,50 pkt","5 neue Belohnungen · +82,50 Punkte","5 nouvelles récompenses · +82,50 points","5 recompensas nuevas · +82,50 puntos","5 nuovi premi · +82,50 punti","5 nieuwe beloningen · +82,50 punten","5 nya belöningar · +82,50 poäng","5 új jutalom · +82,50 pont","5 novas recompensas · +82,50 pontos","5 новых наград · +82,50 баллов","5件の新しい報酬 · +82.50ポイント","새 보상 5개 · +82.50 포인트","5 项新奖励 · +82.50 积分","5 項新獎勵 · +82.50 積分","5 nových odměn · +82,50 bodů","5 нових нагород · +82,50 балів","5 νέες ανταμοιβές · +82,50 πόντοι","5 recompense noi · +82,50 puncte","5 รางวัลใหม่ · +82.50 คะแนน","5 yeni ödül · +82,50 puan","5 phần thưởng mới · +82,50 điểm","5 hadiah baru · +82,50 poin"},
        ["preview_one"]=new[]{"1 new reward · +12 points","1 nowa nagroda · +12 pkt","1 neue Belohnung · +12 Punkte","1 nouvelle récompense · +12 points","1 nueva recompensa · +12 puntos","1 nuovo premio · +12 punti","1 nieuwe beloning · +12 punten","1 ny belöning · +12 poäng","1 új jutalom · +12 pont","1 nova recompensa · +12 pontos","1 новая награда · +12 баллов","新しい報酬1件 · +12ポイント","새 보상 1개 · +12 포인트","1 项新奖励 · +12 积分","1 項新獎勵 · +12 積分","1 nová odměna · +12 bodů","1 нова нагорода · +12 балів","1 νέα ανταμοιβή · +12 πόντοι","1 recompensă nouă · +12 puncte","1 รางวัลใหม่ · +12 คะแนน","1 yeni ödül · +12 puan","1 phần thưởng mới · +12 điểm","1 hadiah baru · +12 poin"},
        ["preview_disabled"]=new[]{"Desktop popups disabled","Powiadomienia na pulpicie wyłączone","Desktop-Meldungen ausgeschaltet","Notifications du bureau désactivées","Avisos de escritorio desactivados","Notifiche desktop disattivate","Bureaubladmeldingen uit","Skrivbordsaviseringar av","Asztali értesítések kikapcsolva","Notificações desativadas","Уведомления на рабочем столе отключены","デスクトップ通知はオフです","데스크톱 알림이 꺼져 있습니다","桌面通知已关闭","桌面通知已關閉","Oznámení na ploše vypnuta","Сповіщення на робочому столі вимкнено","Οι ειδοποιήσεις επιφάνειας εργασίας είναι κλειστές","Notificări desktop dezactivate","ปิดการแจ้งเตือนเดสก์ท็อป","Masaüstü bildirimleri kapalı","Đã tắt thông báo màn hình","Notifikasi desktop dinonaktifkan"},
        ["preview_test"]=new[]{"SHOW TEST POPUP","POKAŻ TESTOWE POWIADOMIENIE","TESTBENACHRICHTIGUNG ANZEIGEN","TESTER LA NOTIFICATION","MOSTRAR NOTIFICACIÓN DE PRUEBA","MOSTRA NOTIFICA DI TEST","TESTMELDING TONEN","VISA TESTAVISERING","TESZTÉRTESÍTÉS","TESTAR NOTIFICAÇÃO","ПОКАЗАТЬ ТЕСТОВОЕ УВЕДОМЛЕНИЕ","テスト通知を表示","테스트 알림 표시","显示测试通知","顯示測試通知","ZOBRAZIT TEST OZNÁMENÍ","ПОКАЗАТИ ТЕСТОВЕ СПОВІЩЕННЯ","ΔΟΚΙΜΑΣΤΙΚΗ ΕΙΔΟΠΟΙΗΣΗ","ARATĂ NOTIFICAREA DE TEST","แสดงแจ้งเตือนทดสอบ","TEST BİLDİRİMİ GÖSTER","HIỆN THÔNG BÁO THỬ","TAMPILKAN NOTIFIKASI UJI"},
        ["preview_hint"]=new[]{"Visual test only. It does not add points or change history.","Wyłącznie test wyglądu. Nie dodaje punktów ani nie zmienia historii.","Nur ein visueller Test. Keine Punkte oder Änderungen am Verlauf.","Test visuel uniquement. Aucun point ou changement d’historique.","Solo prueba visual. No agrega puntos ni cambia el historial.","Solo test visivo. Non aggiunge punti né modifica la cronologia.","Alleen visuele test. Geen punten of wijzigingen in geschiedenis.","Endast visuellt test. Inga poäng eller ändringar i historiken.","Csak megjelenítési teszt. Nem ad pontokat és nem változtatja az előzményeket.","Somente teste visual. Não adiciona pontos nem altera o histórico.","Только визуальный тест. Баллы и история не меняются.","表示テストのみ。ポイントや履歴は変更されません。","표시 테스트 전용. 포인트나 기록을 변경하지 않습니다.","仅测试外观，不增加积分或修改历史。","僅測試外觀，不增加積分或修改歷史。","Pouze vizuální test. Nepřidává body ani nemění historii.","Лише візуальний тест. Бали та історія не змінюються.","Μόνο οπτική δοκιμή. Δεν αλλάζει πόντους ή ιστορικό.","Doar test vizual. Nu adaugă puncte și nu schimbă istoricul.","ทดสอบหน้าตาเท่านั้น ไม่เพิ่มคะแนนหรือเปลี่ยนประวัติ","Yalnızca görsel test. Puan ve geçmiş değişmez.","Chỉ kiểm tra hiển thị. Không thêm điểm hoặc sửa lịch sử.","Hanya tes tampilan. Tidak mengubah poin atau riwayat."}
    };
}
