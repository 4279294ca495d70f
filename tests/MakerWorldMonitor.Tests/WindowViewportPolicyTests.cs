using Xunit;

namespace MakerWorldMonitor.Tests;

// The first window size, as MainWindow.ConfigureWindowPlacement fits its 1600x940 preference.
public sealed class WindowViewportPolicyTests
{
    [Fact]
    public void TheWindowFitsLargeAndSmallWorkAreas()
    {
        Assert.Equal((500.0, 400.0, 1600.0, 940.0), WindowViewportPolicy.Fit(1600, 940, 3840, 2120));
        Assert.Equal((500.0, 400.0, 1280 * 0.95, 720 * 0.94), WindowViewportPolicy.Fit(1600, 940, 1280, 720));
        // On a work area below the saved-layout floor, the minimum never exceeds the window.
        Assert.Equal((380.0, 282.0, 380.0, 282.0), WindowViewportPolicy.Fit(1600, 940, 400, 300));
        Assert.False(WindowViewportPolicy.IsUsable(double.NaN, 720));
        Assert.False(WindowViewportPolicy.IsUsable(1280, 0));
    }
}
