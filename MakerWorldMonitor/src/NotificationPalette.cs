/*
 * Holds shared animation timings and the rule for when motion is allowed, along with notification
 * colors and point formatting. Motion is allowed only when every input favors it, including a
 * render tier above zero.
 */
using System.Windows.Media;

namespace MakerWorldMonitor;

public static class UiMotionPolicy
{
    public const int PageMilliseconds = 240;
    public const int TabMilliseconds = 160;
    public const int ModalMilliseconds = 180;
    public const int ThemeMilliseconds = 200;
    public const int FramesPerSecond = 30;

    public static bool Allow(bool userEnabled, bool systemAnimations, int renderTier,
                             bool highContrast, bool shuttingDown) =>
        userEnabled && systemAnimations && renderTier > 0 && !highContrast && !shuttingDown;
}

internal static class NotificationPalette
{
    /// <summary>
    /// Matching ignores case through ToUpperInvariant. A null theme becomes AMBER, which reaches
    /// the default amber arm like any unknown name.
    /// </summary>
    public static Color Accent(string theme) => (theme ?? "AMBER").ToUpperInvariant() switch
    {
        "BAMBU GREEN" => Color.FromRgb(0, 208, 132),
        "ICE BLUE" => Color.FromRgb(61, 187, 255),
        "VIOLET" => Color.FromRgb(165, 108, 255),
        "CRIMSON" => Color.FromRgb(255, 77, 98),
        "CYBER CYAN" => Color.FromRgb(0, 229, 255),
        "TOXIC LIME" => Color.FromRgb(182, 255, 0),
        "HOT PINK" => Color.FromRgb(255, 79, 163),
        "ELECTRIC INDIGO" => Color.FromRgb(99, 102, 241),
        "SUNSET ORANGE" => Color.FromRgb(255, 107, 53),
        "ROYAL GOLD" => Color.FromRgb(255, 209, 102),
        "ARCTIC TEAL" => Color.FromRgb(45, 212, 191),
        "SILVER FROST" => Color.FromRgb(203, 213, 225),
        _ => Color.FromRgb(255, 191, 77)
    };
    public static SolidColorBrush Brush(Color c) => new(c);
    /// <summary>
    /// Each access builds a new brush instead of sharing one instance.
    /// </summary>
    public static SolidColorBrush Text => Brush(Color.FromRgb(245, 244, 241));
    public static SolidColorBrush Dim => Brush(Color.FromRgb(160, 164, 163));
    /// <summary>
    /// Groups thousands and keeps up to two decimals in the language's culture, so 1234.5 gives
    /// 1,234.5 under a culture with comma grouping and a dot decimal.
    /// </summary>
    public static string Amount(double points, string language) =>
        points.ToString("#,0.##", ObdazoLocale.Culture(language));
}
