using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MakerWorldMonitor;

/// <summary>
/// Shows exactly one of its views, the first at the start. An animated switch slides the new view
/// in by slideOffset from the side of direction and fades it in; NavigationTransitionState's
/// tickets let only the latest switch finish.
/// </summary>
internal sealed class ViewTransitionController : IDisposable
{
    private readonly IReadOnlyList<FrameworkElement> views;
    private readonly int durationMs;
    private readonly double slideOffset;
    private readonly NavigationTransitionState state;

    public ViewTransitionController(IReadOnlyList<FrameworkElement> views, int durationMs, double slideOffset)
    {
        this.views = views;
        this.durationMs = durationMs;
        this.slideOffset = slideOffset;
        state = new NavigationTransitionState(views.Count);
    }

    public int Current => state.Current;
    public bool IsRunning => state.Running;

    public void Show(int index, int direction, bool animate)
    {
        FinishNow();
        // Begin refuses the current view, an index out of range and any switch after Dispose.
        if (!state.Begin(index, direction, out var ticket)) return;
        var target = views[ticket.To];
        views[ticket.From].Visibility = Visibility.Collapsed;
        target.Visibility = Visibility.Visible;
        if (!animate || !UiMotionRuntime.Allowed)
        {
            state.Complete(ticket);
            return;
        }
        var duration = TimeSpan.FromMilliseconds(durationMs);
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        var slide = new TranslateTransform(ticket.Direction * slideOffset, 0);
        target.RenderTransform = slide;
        // From alone fades up to the view's own opacity, which returns when the animation stops.
        var fade = new DoubleAnimation { From = 0, Duration = duration, EasingFunction = ease, FillBehavior = FillBehavior.Stop };
        Timeline.SetDesiredFrameRate(fade, UiMotionPolicy.FramesPerSecond);
        // A ticket that FinishNow, a later Show or Dispose has replaced completes nothing.
        fade.Completed += (_, _) => { if (state.Complete(ticket)) Settle(target); };
        slide.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(0, duration) { EasingFunction = ease });
        target.BeginAnimation(UIElement.OpacityProperty, fade);
    }

    /// <summary>
    /// Ends a running switch at once: its view stays shown, without offset or fade.
    /// </summary>
    public void FinishNow()
    {
        if (!state.Running) return;
        state.Cancel();
        Settle(views[state.Current]);
    }

    public void Dispose()
    {
        FinishNow();
        state.Stop();
    }

    private static void Settle(FrameworkElement view)
    {
        view.BeginAnimation(UIElement.OpacityProperty, null);
        view.ClearValue(UIElement.RenderTransformProperty);
    }
}
