/*
 * Geometry helpers for placing the main window on a monitor: they intersect areas, find the
 * padding between a client area and the usable desktop, give the maximized bounds relative to a
 * monitor, and pick content margins by width and fullscreen.
 */
namespace MakerWorldMonitor;

public readonly record struct DesktopArea(double Left, double Top, double Width, double Height)
{
    public double Right => Left + Width;
    public double Bottom => Top + Height;
}

public readonly record struct ViewportPadding(double Left, double Top, double Right, double Bottom);

public static class DesktopViewportPolicy
{
    public static DesktopArea Intersect(DesktopArea first, DesktopArea second)
    {
        var left = Math.Max(first.Left, second.Left);
        var top = Math.Max(first.Top, second.Top);
        // Areas that do not overlap give a zero width or height; (0,0,100,100) with
        // (50,50,100,100) gives (50,50,50,50).
        return new(left, top, Math.Max(0, Math.Min(first.Right, second.Right) - left), Math.Max(0, Math.Min(first.Bottom, second.Bottom) - top));
    }

    public static ViewportPadding Insets(DesktopArea client, DesktopArea monitor, DesktopArea work, bool fullscreen, double scaleX, double scaleY)
    {
        if (scaleX <= 0 || scaleY <= 0 || !double.IsFinite(scaleX) || !double.IsFinite(scaleY)) throw new ArgumentOutOfRangeException(nameof(scaleX));
        var usable = fullscreen ? monitor : work;
        // Each inset is how far the client extends past the usable area, clamped so opposite
        // insets never exceed the client size, then divided by the scale. A client 1080 high over
        // a work area 1040 high gives a bottom inset of 40, or 32 at a scale of 1.25.
        var left = Math.Clamp(usable.Left - client.Left, 0, client.Width);
        var top = Math.Clamp(usable.Top - client.Top, 0, client.Height);
        var right = Math.Clamp(client.Right - usable.Right, 0, Math.Max(0, client.Width - left));
        var bottom = Math.Clamp(client.Bottom - usable.Bottom, 0, Math.Max(0, client.Height - top));
        return new(left / scaleX, top / scaleY, right / scaleX, bottom / scaleY);
    }

    public static (int Left, int Top, int Width, int Height) Maximized(DesktopArea monitor, DesktopArea work)
    {
        // The position is the work area's offset from the monitor's corner, truncated to whole
        // numbers.
        return ((int)(work.Left - monitor.Left), (int)(work.Top - monitor.Top), (int)work.Width, (int)work.Height);
    }

    public static (double Left, double Top, double Right) ContentMargin(double width, bool fullscreen)
    {
        if (fullscreen) return (34, 12, 12);
        return ((width < 1450 ? 28 : 58), 34, 24);
    }
}
