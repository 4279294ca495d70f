namespace MakerWorldMonitor;

/// <summary>
/// Sizes a new main window for the work area of its monitor.
/// </summary>
internal static class WindowViewportPolicy
{
    /// <summary>
    /// A work area that is not finite or has no size cannot be fitted; the caller then uses a
    /// 1280x720 area.
    /// </summary>
    internal static bool IsUsable(double width, double height)
        => double.IsFinite(width) && double.IsFinite(height) && width >= 1 && height >= 1;

    /// <summary>
    /// The preferred size is capped to 95% x 94% of the work area, the same share a saved layout
    /// may take. The minimum is the 500x400 floor of a saved layout, lowered to the fitted size
    /// on a smaller work area so that it never exceeds it.
    /// </summary>
    internal static (double MinWidth, double MinHeight, double Width, double Height) Fit(
        double preferredWidth, double preferredHeight, double workWidth, double workHeight)
    {
        double width = Math.Min(preferredWidth, workWidth * 0.95);
        double height = Math.Min(preferredHeight, workHeight * 0.94);
        return (Math.Min(500, width), Math.Min(400, height), width, height);
    }
}
