/*
 * Next wraps a screen index around the screen count in either direction. NavigationTransitionState
 * gives each Begin a token, and only the newest token completes. After Cancel a pending transition
 * cannot complete, and after Stop no new one begins.
 */
using Xunit;

namespace MakerWorldMonitor.Tests;

public sealed class NavigationMotionTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("navigation-motion-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void ScreensWrapAndOnlyTheLatestTransitionCompletes()
    {
        Assert.Equal(4, NavigationTransitionState.Next(0, -1, 5));
        Assert.Equal(0, NavigationTransitionState.Next(4, 1, 5));
        var state = new NavigationTransitionState(5);
        Assert.True(state.Begin(1, 1, out var first));
        Assert.True(state.Begin(2, 1, out var second));
        Assert.Equal(2, state.Current);
        Assert.False(state.Complete(first));
        Assert.True(state.Complete(second));
        Assert.False(state.Running);
        // A move to the screen that is already current is refused.
        Assert.False(state.Begin(2, 1, out _));
        Assert.True(state.Begin(3, 1, out var cancelled));
        state.Cancel();
        Assert.False(state.Complete(cancelled));
        Assert.Equal(3, state.Current);
        state.Stop();
        Assert.False(state.Begin(0, -1, out _));
    }

    [Fact]
    public void MotionPreferenceRoundTripsAndDefaultsToOn()
    {
        string file = Path.Combine(folder, "data", "ui-motion-v1.json");
        Assert.True(UiMotionPreferenceStore.Load(file));
        UiMotionPreferenceStore.Save(file, false);
        Assert.False(UiMotionPreferenceStore.Load(file));
        // A truncated file falls back to the default of on.
        File.WriteAllText(file, "{\"Enabled\":");
        Assert.True(UiMotionPreferenceStore.Load(file));
    }
}
