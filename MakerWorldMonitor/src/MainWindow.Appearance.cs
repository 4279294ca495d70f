using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MakerWorldMonitor;

/// <summary>
/// The colour theme, the night mode and the window's native placement call.
/// </summary>
public partial class MainWindow
{
    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    private static SolidColorBrush ToBrush(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Re-points the accent resources of this window, which its views, the scan dock and the
    /// themed dialogs read, to the theme's palette, then repaints what took a copy of the old
    /// brushes. The caller stores the theme.
    /// </summary>
    private void ApplyTheme(string themeName, bool animate)
    {
        var skin = new ObdazoUiSkin(themeName);
        bool motion = animate && UiAnimationsAllowed;
        SetThemeBrush("AccentBrush", skin.AccentColor, motion);
        SetThemeBrush("AccentBrightBrush", ObdazoUiSkin.Mix(skin.AccentColor, Colors.White, 0.3), motion);
        SetThemeBrush("AccentDarkBrush", ((SolidColorBrush)skin.DarkAccent).Color, motion);
        SetThemeBrush("AccentBorderBrush", ((SolidColorBrush)skin.Border).Color, motion);
        ThemeLabel.Text = L(themeName, "", "");
        if (activePetTheme != themeName) LoadPetFrames(themeName);
        RefreshTabPaint(animate);
        RefreshSevenDayAnalytics();
    }

    private void SetThemeBrush(string key, Color color, bool animate)
        => Resources[key] = UiBrushMotion.Towards(Resources[key] as Brush, color, UiMotionPolicy.ThemeMilliseconds, animate);

    /// <summary>
    /// On by hand, off by hand, or with no manual choice from 22:00 to 07:00 display time; a
    /// preview started from the toggle's right click also counts.
    /// </summary>
    private bool IsNightModeActive()
    {
        if (DateTime.UtcNow < nightTestUntil) return true;
        int hour = UserNow().Hour;
        return state.NightMode ?? (hour >= 22 || hour < 7);
    }

    /// <summary>
    /// Runs every second; it dims the dashboard and sets the toggle. The knob is dimmed while the
    /// schedule decides. The overlay's opacity is left to the first-scan panel.
    /// </summary>
    private void UpdateNightMode()
    {
        bool active = IsNightModeActive();
        NightDimOverlay.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
        NightModeToggle.IsChecked = active;
        NightModeKnob.HorizontalAlignment = active ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        NightModeKnob.Opacity = state.NightMode == null ? 0.6 : 1;
    }

    /// <summary>
    /// Turns the shown state around and keeps it as a manual choice, which the schedule no longer
    /// changes.
    /// </summary>
    private void NightModeToggle_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        state.NightMode = !IsNightModeActive();
        nightTestUntil = DateTime.MinValue;
        UpdateNightMode();
        SaveState();
    }

    /// <summary>
    /// A right click hands a manual choice back to the schedule; under the schedule it previews
    /// the night mode for ten seconds.
    /// </summary>
    private void NightModeAuto_Click(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
        if (state.NightMode == null) nightTestUntil = DateTime.UtcNow.AddSeconds(10);
        else
        {
            state.NightMode = null;
            SaveState();
        }
        UpdateNightMode();
    }
}
