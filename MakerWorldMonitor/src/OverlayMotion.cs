/*
 * Shows and hides an overlay with a short fade and a slight scale on a frame element, or jumps
 * straight to the end state when animation is off or not allowed. Each Show, Hide and Settle bumps
 * a generation counter, so a finishing fade only settles the overlay if no newer call came after
 * it started. When the shared motion setting turns off, running animations are settled on the UI
 * thread. Dispose settles, unsubscribes and restores the frame's own transform.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MakerWorldMonitor;

public sealed class OverlayMotion : IDisposable
{
    private readonly FrameworkElement overlay, frame;
    private readonly Transform original;
    private readonly ScaleTransform scale = new(1, 1);
    private long generation;
    private bool open, disposed;
    public OverlayMotion(FrameworkElement overlay, FrameworkElement frame)
    {
        this.overlay = overlay; this.frame = frame;
        original = frame.RenderTransform;
        // The frame's existing transform stays first in the group so the scale adds to it rather
        // than replacing it, and Dispose puts it back.
        var group = new TransformGroup(); group.Children.Add(original); group.Children.Add(scale);
        frame.RenderTransform = group; frame.RenderTransformOrigin = new Point(.5,.5);
        UiMotionRuntime.Changed += Changed;
    }
    public void Show(bool animate)
    {
        if (disposed) return;
        generation++; open = true; overlay.Visibility = Visibility.Visible;
        if (!animate || !UiMotionRuntime.Allowed) { Settle(); return; }
        overlay.Opacity = 0; Run(.97,1,0,1,180);
    }
    public void Hide(bool animate)
    {
        if (disposed) return;
        generation++; open = false;
        if (!animate || !UiMotionRuntime.Allowed) { Settle(); return; }
        // Starts from the current, possibly mid-animation scale and opacity, so hiding during a
        // show reverses smoothly instead of jumping.
        Run(scale.ScaleX,.97,overlay.Opacity,0,120);
    }
    private void Run(double fromScale,double toScale,double fromOpacity,double toOpacity,int ms)
    {
        var ticket = generation;
        var fade = Animation(fromOpacity,toOpacity,ms);
        fade.Completed += (_,_) => { if (!disposed && generation == ticket) Settle(); };
        overlay.BeginAnimation(UIElement.OpacityProperty,fade,HandoffBehavior.SnapshotAndReplace);
        scale.BeginAnimation(ScaleTransform.ScaleXProperty,Animation(fromScale,toScale,ms),HandoffBehavior.SnapshotAndReplace);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty,Animation(fromScale,toScale,ms),HandoffBehavior.SnapshotAndReplace);
    }
    private static DoubleAnimation Animation(double from,double to,int ms)
    {
        var animation = new DoubleAnimation(from,to,TimeSpan.FromMilliseconds(ms)) {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }, FillBehavior = FillBehavior.HoldEnd };
        Timeline.SetDesiredFrameRate(animation,30); return animation;
    }
    private void Settle()
    {
        // Bumping the generation here makes any fade completion still pending stale, so it cannot
        // settle a second time later.
        generation++;
        // The animation must be cleared first, because its held end value would otherwise hide the
        // local value set here.
        overlay.BeginAnimation(UIElement.OpacityProperty,null); overlay.Opacity = 1;
        scale.BeginAnimation(ScaleTransform.ScaleXProperty,null); scale.BeginAnimation(ScaleTransform.ScaleYProperty,null);
        scale.ScaleX = scale.ScaleY = 1;
        overlay.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
    }
    private void Changed(object sender,EventArgs e)
    {
        if (UiMotionRuntime.Allowed || disposed) return;
        if (overlay.Dispatcher.CheckAccess()) Settle();
        else if (!overlay.Dispatcher.HasShutdownStarted) overlay.Dispatcher.BeginInvoke(new Action(() => { if (!disposed) Settle(); }));
    }
    public void Dispose()
    {
        if (disposed) return;
        open = false; Settle(); disposed = true;
        UiMotionRuntime.Changed -= Changed;
        frame.RenderTransform = original;
    }
}
