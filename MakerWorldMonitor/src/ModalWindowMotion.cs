/*
 * Animates a WPF window's content and a separate shade element in on load and out on close,
 * scaling between 0.97 and 1 while fading opacity. A close request is first cancelled so the
 * fade-out can run, then QueueClose calls Close again with the saved DialogResult while allowClose
 * lets it through. A generation counter is bumped by each new animation, by FinishOpen and by
 * Dispose, which turns stale Completed callbacks and queued closes into no-ops. When motion is
 * switched off mid-dialog, the content snaps to rest or a pending close runs at once.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;

namespace MakerWorldMonitor;

public sealed class ModalWindowMotion : IDisposable
{
    private readonly Window window;
    private readonly FrameworkElement shade;
    /// <summary>
    /// Per-window gate; CanAnimate also requires the global UiMotionRuntime.Allowed, so both must
    /// be true.
    /// </summary>
    private readonly Func<bool> allowed;
    private FrameworkElement? surface;
    /// <summary>
    /// These original values are captured on Loaded so FinishOpen and Dispose can restore the
    /// content exactly.
    /// </summary>
    private System.Windows.Media.Transform? originalTransform;
    private Point originalOrigin;
    private double originalOpacity;
    private bool originalHitTest;
    /// <summary>
    /// This scale is appended after the content's own transform in a TransformGroup, so animating
    /// it never replaces an existing RenderTransform.
    /// </summary>
    private readonly System.Windows.Media.ScaleTransform scale = new(1, 1);
    private bool disposed;
    /// <summary>
    /// Set only just before the deferred Close, so Closing lets that call through instead of
    /// cancelling it again.
    /// </summary>
    private bool allowClose;
    private bool closing;
    private bool closed;
    private bool? requestedResult;
    /// <summary>
    /// Each animation captures the current value as its ticket, and any later increment invalidates
    /// it.
    /// </summary>
    private long generation;
    private System.Windows.Threading.DispatcherOperation? pendingClose;

    public ModalWindowMotion(Window window, FrameworkElement shade, Func<bool>? allowed = null)
    {
        this.window = window;
        this.shade = shade;
        this.allowed = allowed ?? (() => UiMotionRuntime.Allowed);
        window.Loaded += Loaded;
        window.Closing += Closing;
        window.Closed += Closed;
        window.PreviewKeyDown += KeyWhileClosing;
        UiMotionRuntime.Changed += MotionChanged;
    }

    private bool CanAnimate =>
        allowed() && UiMotionRuntime.Allowed &&
        !window.Dispatcher.HasShutdownStarted;

    /// <summary>
    /// Marks keys handled during the fade-out so keyboard input cannot reach the dialog's controls
    /// while it is leaving.
    /// </summary>
    private void KeyWhileClosing(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (closing && !allowClose) e.Handled = true;
    }

    private void Loaded(object sender, RoutedEventArgs e)
    {
        if (disposed || window.Content is not FrameworkElement element) return;
        surface = element;
        originalTransform = element.RenderTransform;
        originalOrigin = element.RenderTransformOrigin;
        originalOpacity = element.Opacity;
        originalHitTest = element.IsHitTestVisible;
        var group = new System.Windows.Media.TransformGroup();
        group.Children.Add(originalTransform);
        group.Children.Add(scale);
        element.RenderTransform = group;
        // A centered origin makes the 0.97 scale shrink toward the middle rather than the top-left
        // corner.
        element.RenderTransformOrigin = new Point(0.5, 0.5);
        if (!CanAnimate) { FinishOpen(); return; }

        element.Opacity = 0;
        scale.ScaleX = scale.ScaleY = 0.97;
        var ticket = ++generation;
        // Passing null as the completion makes AnimateTo end with FinishOpen, which clears the
        // held animations and sets the exact resting values.
        AnimateTo(0.97, 1, 0, originalOpacity, UiMotionPolicy.ModalMilliseconds, ticket, null);
        shade?.BeginAnimation(UIElement.OpacityProperty, Animation(0, 1,
            UiMotionPolicy.ModalMilliseconds), HandoffBehavior.SnapshotAndReplace);
    }

    private void Closing(object? sender, CancelEventArgs e)
    {
        // The close goes straight through when the helper is disposed, when the deferred close is
        // running, when motion is off, when nothing was loaded, or when another handler already
        // cancelled it.
        if (disposed || allowClose || closed || !CanAnimate || surface is null || e.Cancel) return;
        e.Cancel = true;
        // A repeated close during the fade-out stays cancelled but does not restart the animation.
        if (closing) return;
        closing = true;
        // The result is saved because this close is cancelled, and QueueClose reapplies it under
        // allowClose.
        requestedResult = window.DialogResult;
        surface.IsHitTestVisible = false;
        var ticket = ++generation;
        // Starting from the current scale and opacity lets a close during the open animation
        // reverse smoothly. The exit lasts 180 - 60 = 120 ms.
        AnimateTo(scale.ScaleX, .97, surface.Opacity, 0,
                  UiMotionPolicy.ModalMilliseconds - 60, ticket, () => QueueClose(ticket));
        shade?.BeginAnimation(UIElement.OpacityProperty, Animation(shade.Opacity, 0,
            UiMotionPolicy.ModalMilliseconds - 60), HandoffBehavior.SnapshotAndReplace);
    }

    private void AnimateTo(double fromScale, double toScale, double fromOpacity, double toOpacity,
                           int milliseconds, long ticket, Action? completed)
    {
        if (surface is null) return;
        var opacity = Animation(fromOpacity, toOpacity, milliseconds);
        // Only the opacity animation reports completion; the scale animations have the same
        // duration and finish together with it.
        opacity.Completed += (_, _) =>
        {
            // A ticket that differs from generation means a newer animation, FinishOpen or Dispose
            // has replaced this one.
            if (disposed || ticket != generation) return;
            if (completed is null) FinishOpen();
            else completed();
        };
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty,
                             Animation(fromScale, toScale, milliseconds), HandoffBehavior.SnapshotAndReplace);
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty,
                             Animation(fromScale, toScale, milliseconds), HandoffBehavior.SnapshotAndReplace);
        surface.BeginAnimation(UIElement.OpacityProperty, opacity, HandoffBehavior.SnapshotAndReplace);
    }

    private static DoubleAnimation Animation(double from, double to, int milliseconds)
    {
        var animation = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(milliseconds))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            FillBehavior = FillBehavior.HoldEnd
        };
        Timeline.SetDesiredFrameRate(animation, UiMotionPolicy.FramesPerSecond);
        return animation;
    }

    private void QueueClose(long ticket)
    {
        if (disposed || closed || ticket != generation ||
            window.Dispatcher.HasShutdownStarted) return;
        // The close is deferred to the dispatcher rather than run inside the Completed callback.
        // The operation is kept so MotionChanged and Dispose can abort it.
        pendingClose = window.Dispatcher.BeginInvoke(() =>
        {
            pendingClose = null;
            if (disposed || closed || ticket != generation) return;
            allowClose = true;
            if (requestedResult.HasValue) window.DialogResult = requestedResult;
            window.Close();
            // If another Closing handler vetoed the close and the window is still shown, the
            // closing state is reset and the content restored so the dialog stays usable.
            if (!closed && window.IsVisible)
            {
                allowClose = false;
                closing = false;
                requestedResult = null;
                FinishOpen();
            }
        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    private void FinishOpen()
    {
        generation++;
        // Null removes the held animation; with FillBehavior.HoldEnd the animated value would
        // otherwise mask the assignment below.
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, null);
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, null);
        scale.ScaleX = scale.ScaleY = 1;
        if (surface is not null)
        {
            surface.BeginAnimation(UIElement.OpacityProperty, null);
            surface.Opacity = originalOpacity;
            surface.IsHitTestVisible = originalHitTest;
        }
        if (shade is not null) { shade.BeginAnimation(UIElement.OpacityProperty, null); shade.Opacity = 1; }
    }

    private void MotionChanged(object? sender, EventArgs e)
    {
        // Only a switch to disallowed motion acts here; turning motion back on affects just later
        // opens and closes.
        if (disposed || UiMotionRuntime.Allowed) return;
        // Changed may be raised off the UI thread, so the handler reruns itself on the window's
        // dispatcher.
        if (!window.Dispatcher.CheckAccess())
        {
            if (!window.Dispatcher.HasShutdownStarted)
                window.Dispatcher.BeginInvoke(() => MotionChanged(sender, e));
            return;
        }
        if (closing)
        {
            // Any queued close is replaced by one for the current ticket, so the window closes
            // without waiting for the fade to finish.
            pendingClose?.Abort();
            QueueClose(generation);
        }
        else FinishOpen();
    }

    private void Closed(object? sender, EventArgs e)
    {
        // closed is set before Dispose so a queued close that still runs sees that the window is
        // gone.
        closed = true;
        Dispose();
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        generation++;
        pendingClose?.Abort();
        pendingClose = null;
        window.Loaded -= Loaded;
        window.Closing -= Closing;
        window.Closed -= Closed;
        window.PreviewKeyDown -= KeyWhileClosing;
        UiMotionRuntime.Changed -= MotionChanged;
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, null);
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, null);
        if (surface is not null)
        {
            surface.BeginAnimation(UIElement.OpacityProperty, null);
            surface.Opacity = originalOpacity;
            surface.IsHitTestVisible = originalHitTest;
            // Puts back the original transform, which drops the TransformGroup built in Loaded.
            surface.RenderTransform = originalTransform;
            surface.RenderTransformOrigin = originalOrigin;
        }
        shade?.BeginAnimation(UIElement.OpacityProperty, null);
    }
}
