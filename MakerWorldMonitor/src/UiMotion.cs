/*
 * Supports the UI's motion setting. UiMotionRuntime combines the user's switch with the Windows
 * client-area animation setting, the rendering tier, high contrast and application shutdown into
 * Allowed, and raises Changed when any input changes. UiBrushMotion creates solid brushes that
 * ease from the current colour to a target colour. It keeps weak references to brushes still
 * animating so that FinishAll, run when Changed reports motion is no longer allowed, can snap them
 * to their target. UiMotionLocale supplies the setting's title, hint and on/off labels per
 * language code, with English as fallback. UiNavigationCaption splits a combined caption into
 * title and action parts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MakerWorldMonitor;

public static class UiBrushMotion
{
    /// <summary>
    /// Weak references let brushes be collected while still listed; dead entries are pruned on each
    /// new animation.
    /// </summary>
    private static readonly List<WeakReference<SolidColorBrush>> active = [];
    private static readonly object gate = new();

    static UiBrushMotion()
    {
        // Handlers may run on a thread other than a brush's dispatcher, which is why FinishAll
        // marshals per brush.
        UiMotionRuntime.Changed += (_, _) => { if (!UiMotionRuntime.Allowed) FinishAll(); };
    }

    /// <summary>
    /// Reduced motion and global leave complete active transitions coherently.
    /// </summary>
    public static void FinishAll()
    {
        // The list is copied and cleared under the lock, and the animations are stopped outside
        // it. This keeps Completed handlers, which also take the lock, from contending with
        // dispatcher work.
        WeakReference<SolidColorBrush>[] owned;
        lock (gate)
        {
            owned = active.ToArray();
            active.Clear();
        }
        foreach (var weak in owned)
            if (weak.TryGetTarget(out var brush))
            {
                // Clearing the animation reveals the brush's base value, which Towards set to the
                // target colour. A dispatcher that is already shutting down is skipped, because
                // queued work would not run.
                if (brush.Dispatcher.CheckAccess())
                    brush.BeginAnimation(SolidColorBrush.ColorProperty, null);
                else if (!brush.Dispatcher.HasShutdownStarted)
                    brush.Dispatcher.BeginInvoke(
                        () => brush.BeginAnimation(SolidColorBrush.ColorProperty, null));
            }
    }

    public static SolidColorBrush Towards(
        Brush? current, Color target, int milliseconds, bool animate)
    {
        // A non-solid or null current brush has no colour to start from, so from equals target and
        // no animation runs.
        var from = current is SolidColorBrush solid ? solid.Color : target;
        // The base value is the target from the start. Stopping or finishing the animation at any
        // point therefore leaves the final colour.
        var brush = new SolidColorBrush(target);
        if (animate && UiMotionRuntime.Allowed && from != target)
        {
            var transition = new ColorAnimation(from, target,
                TimeSpan.FromMilliseconds(milliseconds))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                FillBehavior = FillBehavior.Stop
            };
            Timeline.SetDesiredFrameRate(transition, 30);
            var weak = new WeakReference<SolidColorBrush>(brush);
            lock (gate)
            {
                active.RemoveAll(item => !item.TryGetTarget(out _));
                active.Add(weak);
            }
            // Removes the entry once the transition ends, so FinishAll only touches unfinished
            // ones.
            transition.Completed += (_, _) =>
            {
                brush.BeginAnimation(SolidColorBrush.ColorProperty, null);
                lock (gate) active.Remove(weak);
            };
            brush.BeginAnimation(SolidColorBrush.ColorProperty, transition,
                HandoffBehavior.SnapshotAndReplace);
        }
        return brush;
    }
}

public static class UiMotionLocale
{
    public readonly record struct Labels(
        string Title, string Hint, string On, string Off);

    private static readonly Dictionary<string, Labels> phrases =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["EN"] = new("Smooth navigation",
                "Short page, tab and dialog transitions. Respects Windows animation preferences; turn off for instant changes.",
                "ON", "OFF"),
            ["PL"] = new("Płynna nawigacja",
                "Krótkie przejścia ekranów, zakładek i okien. Uwzględnia ustawienia animacji Windows; wyłącz, aby zmiany były natychmiastowe.",
                "WŁ.", "WYŁ."),
            ["DE"] = new("Sanfte Übergänge",
                "Kurze Übergänge zwischen Seiten, Registerkarten und Dialogen. Beachtet die Windows-Animationseinstellungen; ausschalten für sofortige Wechsel.",
                "EIN", "AUS"),
            ["FR"] = new("Navigation fluide",
                "Transitions brèves entre pages, onglets et fenêtres. Respecte les animations Windows ; désactivez pour un changement immédiat.",
                "ACTIVÉ", "DÉSACTIVÉ"),
            ["ES"] = new("Navegación fluida",
                "Transiciones breves entre páginas, pestañas y ventanas. Respeta las animaciones de Windows; desactiva para cambios instantáneos.",
                "SÍ", "NO"),
            ["IT"] = new("Navigazione fluida",
                "Brevi transizioni tra pagine, schede e finestre. Rispetta le animazioni di Windows; disattiva per cambi immediati.",
                "SÌ", "NO"),
            ["NL"] = new("Vloeiende navigatie",
                "Korte overgangen tussen pagina's, tabbladen en vensters. Volgt Windows-animatievoorkeuren; schakel uit voor directe wisselingen.",
                "AAN", "UIT"),
            ["SV"] = new("Mjuk navigering",
                "Korta övergångar mellan sidor, flikar och fönster. Följer Windows animationsinställningar; stäng av för omedelbara byten.",
                "PÅ", "AV"),
            ["HU"] = new("Sima navigáció",
                "Rövid átmenetek az oldalak, lapok és ablakok között. Követi a Windows animációs beállításait; kikapcsolva azonnal vált.",
                "BE", "KI"),
            ["PT-BR"] = new("Navegação suave",
                "Transições curtas entre páginas, abas e janelas. Respeita as animações do Windows; desative para mudanças imediatas.",
                "LIGADO", "DESLIGADO"),
            ["RU"] = new("Плавная навигация",
                "Короткие переходы между экранами, вкладками и окнами. Учитывает настройки анимации Windows; отключите для мгновенного переключения.",
                "ВКЛ.", "ВЫКЛ."),
            ["JA"] = new("スムーズな画面切り替え",
                "画面、タブ、ダイアログを短いアニメーションで切り替えます。Windows の設定を尊重します。オフにすると即座に切り替わります。",
                "オン", "オフ"),
            ["KO"] = new("부드러운 화면 전환",
                "화면, 탭, 대화 상자에 짧은 전환 효과를 적용합니다. Windows 애니메이션 설정을 따릅니다. 끄면 즉시 전환됩니다.",
                "켜짐", "꺼짐"),
            ["ZH-CN"] = new("平滑导航",
                "页面、选项卡和对话框采用简短过渡。遵循 Windows 动画设置；关闭后立即切换。",
                "开启", "关闭"),
            ["ZH-TW"] = new("平滑導覽",
                "頁面、分頁和對話方塊採用簡短過渡。遵循 Windows 動畫設定；關閉後立即切換。",
                "開啟", "關閉"),
            ["CS"] = new("Plynulá navigace",
                "Krátké přechody mezi stránkami, kartami a okny. Respektuje nastavení animací Windows; vypněte pro okamžité změny.",
                "ZAP.", "VYP."),
            ["UK"] = new("Плавна навігація",
                "Короткі переходи між екранами, вкладками та вікнами. Враховує параметри анімації Windows; вимкніть для миттєвого перемикання.",
                "УВІМК.", "ВИМК."),
            ["EL"] = new("Ομαλή πλοήγηση",
                "Σύντομες μεταβάσεις σελίδων, καρτελών και παραθύρων. Ακολουθεί τις ρυθμίσεις κίνησης των Windows· απενεργοποιήστε για άμεσες αλλαγές.",
                "ΕΝΕΡΓΟ", "ΑΝΕΝΕΡΓΟ"),
            ["RO"] = new("Navigare fluidă",
                "Tranziții scurte între pagini, file și ferestre. Respectă setările de animație Windows; dezactivați pentru schimbări instantanee.",
                "PORNIT", "OPRIT"),
            ["TH"] = new("การนำทางที่ลื่นไหล",
                "ใช้ภาพเคลื่อนไหวสั้น ๆ ระหว่างหน้า แท็บ และหน้าต่าง ตามการตั้งค่า Windows ปิดเพื่อเปลี่ยนทันที",
                "เปิด", "ปิด"),
            ["TR"] = new("Akıcı gezinme",
                "Sayfalar, sekmeler ve pencereler arasında kısa geçişler. Windows animasyon ayarlarına uyar; anında geçiş için kapatın.",
                "AÇIK", "KAPALI"),
            ["VI"] = new("Điều hướng mượt mà",
                "Hiệu ứng chuyển ngắn giữa trang, thẻ và hộp thoại. Tuân theo cài đặt hoạt ảnh Windows; tắt để chuyển ngay lập tức.",
                "BẬT", "TẮT"),
            ["ID"] = new("Navigasi mulus",
                "Transisi singkat antarhalaman, tab, dan dialog. Mengikuti pengaturan animasi Windows; matikan untuk perpindahan instan.",
                "AKTIF", "NONAKTIF")
        };

    /// <summary>
    /// The lookup ignores case, so "pt-br" finds "PT-BR". Null or unknown codes get the English
    /// labels.
    /// </summary>
    public static Labels For(string? language) =>
        language is not null && phrases.TryGetValue(language, out var labels)
            ? labels : phrases["EN"];

    public static IReadOnlyCollection<string> Languages => phrases.Keys;
}

public static class UiNavigationCaption
{
    public static (string Title, string Action) Split(string caption)
    {
        // The separator is five spaces. A limit of 2 keeps any later run of five spaces inside the
        // action part.
        var parts = caption.Split(
            "     ", 2, StringSplitOptions.TrimEntries);
        // Fails when there is no separator or when either side is blank after trimming. For
        // example, "Home" and "Open" joined by five spaces give ("Home", "Open").
        return parts.Length != 2 || parts.Any(string.IsNullOrWhiteSpace)
            ? throw new ArgumentException(
                "Two navigation captions required", nameof(caption))
            : (parts[0], parts[1]);
    }
}

/// <summary>
/// Fuses the user preference with Windows animation, rendering tier and high-contrast signals.
/// </summary>
public static class UiMotionRuntime
{
    /// <summary>
    /// Starts enabled; only the setter changes it.
    /// </summary>
    private static bool userEnabled = true;

    static UiMotionRuntime()
    {
        // These static handlers let system-level changes reach Changed subscribers such as
        // UiBrushMotion.
        SystemParameters.StaticPropertyChanged += SystemChanged;
        RenderCapability.TierChanged += TierChanged;
    }

    public static event EventHandler? Changed;

    public static bool UserEnabled
    {
        set
        {
            // Changed fires only on an actual change, so assigning the same value twice raises
            // nothing.
            if (userEnabled == value) return;
            userEnabled = value;
            Changed?.Invoke(null, EventArgs.Empty);
        }
        get => userEnabled;
    }

    /// <summary>
    /// This is recomputed on every read from live system values. Shifting the tier right by 16
    /// takes the rendering tier level from the high word of RenderCapability.Tier.
    /// </summary>
    public static bool Allowed => UiMotionPolicy.Allow(userEnabled,
        SystemParameters.ClientAreaAnimation,
        RenderCapability.Tier >> 16,
        SystemParameters.HighContrast,
        Application.Current?.Dispatcher.HasShutdownStarted ?? false);

    private static void SystemChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other system parameter changes are ignored, because only these two feed Allowed.
        if (e.PropertyName is nameof(SystemParameters.ClientAreaAnimation)
            or nameof(SystemParameters.HighContrast))
            Changed?.Invoke(null, EventArgs.Empty);
    }

    private static void TierChanged(object? sender, EventArgs e) =>
        Changed?.Invoke(null, EventArgs.Empty);
}
