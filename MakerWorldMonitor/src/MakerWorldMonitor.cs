/*
 * Small WPF helpers. The largest is an attached property that clips a Border's child to the
 * rounded area inside the border: it rebuilds the clip whenever layout changes and puts back the
 * child's earlier clip when the property is turned off, the border unloads or the child is
 * swapped. A diagnostics object writes a scroll viewer's sizes once per idle pass, and only when
 * the text has changed. The rest are pure rules: a left or right direction from a horizontal
 * position, a growing retry delay, and whether to keep a saved snapshot at startup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace MakerWorldMonitor;

public static class RoundedCardClip
{
    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(RoundedCardClip), new PropertyMetadata(false, Changed));
    private static readonly DependencyProperty StateProperty =
        DependencyProperty.RegisterAttached("State", typeof(State), typeof(RoundedCardClip));

    public static void SetEnabled(DependencyObject element, bool value) => element.SetValue(EnabledProperty, value);
    public static bool GetEnabled(DependencyObject element) => (bool)element.GetValue(EnabledProperty);
    /// <summary>
    /// Any earlier State is disposed before a new one is made, so switching the property on twice
    /// never leaves two sets of handlers. Elements that are not a Border are ignored.
    /// </summary>
    private static void Changed(DependencyObject element, DependencyPropertyChangedEventArgs args)
    {
        if (element is not Border border) return;
        if (border.GetValue(StateProperty) is State previous) previous.Dispose();
        border.ClearValue(StateProperty);
        if ((bool)args.NewValue) border.SetValue(StateProperty, new State(border));
    }
    /// <summary>
    /// Each inner corner radius is the outer radius minus the adjacent border thickness, with a
    /// floor of 0. All corners are then scaled by one shared factor so that neighbouring radii fit
    /// their side. For example, a width of 100 with top radii 80 and 40 sums to 120, so every
    /// radius is scaled by 100/120, about 0.83.
    /// </summary>
    internal static Geometry InnerGeometry(Rect r, CornerRadius c, Thickness t)
    {
        // A side whose radii sum to 0 or less returns 1, which avoids dividing by zero and leaves
        // the scale unchanged.
        double Fit(double available, double sum) => sum <= 0 ? 1 : Math.Min(1, available / sum);
        var tl = new Size(Math.Max(0, c.TopLeft - t.Left), Math.Max(0, c.TopLeft - t.Top));
        var tr = new Size(Math.Max(0, c.TopRight - t.Right), Math.Max(0, c.TopRight - t.Top));
        var br = new Size(Math.Max(0, c.BottomRight - t.Right), Math.Max(0, c.BottomRight - t.Bottom));
        var bl = new Size(Math.Max(0, c.BottomLeft - t.Left), Math.Max(0, c.BottomLeft - t.Bottom));
        double scale = new[] { Fit(r.Width, tl.Width + tr.Width), Fit(r.Width, bl.Width + br.Width),
            Fit(r.Height, tl.Height + bl.Height), Fit(r.Height, tr.Height + br.Height) }.Min();
        Size Scaled(Size size) => new(size.Width * scale, size.Height * scale);
        tl = Scaled(tl); tr = Scaled(tr); br = Scaled(br); bl = Scaled(bl);
        var geometry = new StreamGeometry();
        using (var g = geometry.Open())
        {
            // The filled, closed figure starts just after the top-left arc and runs clockwise,
            // finishing with the top-left arc back at this point.
            g.BeginFigure(new Point(r.Left + tl.Width, r.Top), true, true);
            g.LineTo(new Point(r.Right - tr.Width, r.Top), true, false);
            Arc(g, new Point(r.Right, r.Top + tr.Height), tr);
            g.LineTo(new Point(r.Right, r.Bottom - br.Height), true, false);
            Arc(g, new Point(r.Right - br.Width, r.Bottom), br);
            g.LineTo(new Point(r.Left + bl.Width, r.Bottom), true, false);
            Arc(g, new Point(r.Left, r.Bottom - bl.Height), bl);
            g.LineTo(new Point(r.Left, r.Top + tl.Height), true, false);
            Arc(g, new Point(r.Left + tl.Width, r.Top), tl);
        }
        geometry.Freeze();
        return geometry;
    }
    private static void Arc(StreamGeometryContext g, Point end, Size radius)
    {
        // A zero radius on either axis gives a square corner, drawn as a straight line.
        if (radius.Width <= 0 || radius.Height <= 0) { g.LineTo(end, true, false); return; }
        g.ArcTo(end, radius, 0, false, SweepDirection.Clockwise, true, false);
    }
    private sealed class State
    {
        /// <summary>
        /// child is the element being clipped, original is the clip it had before, installed is the
        /// geometry set here, and last is the input used for that geometry.
        /// </summary>
        private readonly Border border; private UIElement? child; private Geometry? original; private Geometry? installed;
        private (Size, Point, Thickness, CornerRadius)? last; private bool listening;
        public State(Border border) { this.border = border; border.Loaded += Loaded; border.Unloaded += Unloaded; if (border.IsLoaded) Attach(); }
        private void Loaded(object sender, RoutedEventArgs args) => Attach();
        private void Unloaded(object sender, RoutedEventArgs args) => Detach();
        private void Attach()
        {
            if (listening) return;
            listening = true;
            border.LayoutUpdated += Layout;
            Update();
        }
        private void Layout(object? sender, EventArgs args) => Update();
        private void Restore()
        {
            // The old clip is put back only if the child still holds the one installed here. A
            // clip that other code set afterwards is left alone.
            if (child is not null && ReferenceEquals(child.Clip, installed)) child.Clip = original;
            child = null; original = installed = null; last = null;
        }
        private void Detach()
        {
            if (listening) border.LayoutUpdated -= Layout;
            listening = false;
            Restore();
        }
        private void Update()
        {
            // When the border gets a new child, the old child gets its clip back first, and the
            // new child's current clip is recorded as its original.
            if (!ReferenceEquals(border.Child, child)) { Restore(); child = border.Child; original = child?.Clip; }
            if (child is null || border.ActualWidth <= 0 || border.ActualHeight <= 0) return;
            // If other code has replaced the installed clip, that clip becomes the new original,
            // and clearing last forces the geometry to be rebuilt on top of it.
            if (installed is not null && !ReferenceEquals(child.Clip, installed)) { original = child.Clip; last = null; }
            // The child can sit inside the border's padding, so the rectangle is moved into the
            // child's own coordinates.
            var offset = child.TranslatePoint(new Point(0, 0), border);
            var input = (new Size(border.ActualWidth, border.ActualHeight), offset, border.BorderThickness, border.CornerRadius);
            // LayoutUpdated fires often. Nothing is rebuilt unless the size, offset, thickness or
            // corner radius has changed.
            if (last == input) return;
            last = input;
            var thickness = border.BorderThickness;
            var geometry = InnerGeometry(new Rect(thickness.Left - offset.X, thickness.Top - offset.Y,
                Math.Max(0, border.ActualWidth - thickness.Left - thickness.Right),
                Math.Max(0, border.ActualHeight - thickness.Top - thickness.Bottom)), border.CornerRadius, thickness);
            installed = original is null ? geometry : new CombinedGeometry(GeometryCombineMode.Intersect, original, geometry);
            // Freezing also freezes the parts of a geometry. The clip is frozen only when the
            // original is missing or already frozen, so an original that can still change is not
            // frozen with it.
            if ((original is null || original.IsFrozen) && installed.CanFreeze) installed.Freeze();
            child.Clip = installed;
        }
        public void Dispose()
        {
            Detach(); border.Loaded -= Loaded; border.Unloaded -= Unloaded;
        }
    }
}
internal static class ScreenNavigation
{
    /// <summary>
    /// Returns 0 when the width is not finite or not positive, or when x is not finite. Otherwise
    /// it returns -1 for the left half and 1 for the right. With a width of 200, x = 99 gives -1
    /// and x = 100, the midpoint, gives 1.
    /// </summary>
    internal static int DirectionForX(double x, double width)
        => !double.IsFinite(width) || width <= 0 || !double.IsFinite(x) ? 0
            : x < width / 2 ? -1 : 1;
}
public sealed class ScrollViewportDiagnostics : IDisposable
{
    private readonly ScrollViewer viewer; private readonly Action<string> write;
    private DispatcherOperation? pending; private bool disposed; private string last = "";
    public ScrollViewportDiagnostics(ScrollViewer viewer, Action<string> write)
    {
        this.viewer = viewer; this.write = write;
        // The constructor subscribes to the viewer's events, and Dispose unsubscribes from them. A
        // first report is queued straight away.
        viewer.Loaded += Loaded; viewer.Unloaded += Unloaded; viewer.ScrollChanged += Scrolled;
        viewer.IsVisibleChanged += VisibilityChanged; Queue();
    }
    private void Loaded(object sender, RoutedEventArgs args) => Queue();
    private void Unloaded(object sender, RoutedEventArgs args) { pending?.Abort(); pending = null; }
    private void Scrolled(object sender, ScrollChangedEventArgs args) => Queue();
    private void VisibilityChanged(object? sender, DependencyPropertyChangedEventArgs args) => Queue();
    private void Queue()
    {
        // Only one report can be pending at a time. ContextIdle priority lets it run after layout
        // has settled, so many scroll events in a row produce one report.
        if (disposed || !viewer.IsLoaded || !viewer.IsVisible || viewer.Dispatcher.HasShutdownStarted ||
            pending is { Status: DispatcherOperationStatus.Pending }) return;
        pending = viewer.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(Report));
    }
    private void Report()
    {
        pending = null;
        if (disposed || !viewer.IsVisible) return;
        var body = viewer.Content as FrameworkElement;
        var value = FormattableString.Invariant($"SCROLL FIX56: name={viewer.Name}; ViewportHeight={viewer.ViewportHeight:F2}; ExtentHeight={viewer.ExtentHeight:F2}; ScrollableHeight={viewer.ScrollableHeight:F2}; bodyHeight={body?.ActualHeight:F2}; marginTop={body?.Margin.Top:F2}; marginBottom={body?.Margin.Bottom:F2}");
        // Text that matches the last written report is skipped.
        if (value == last) return;
        last = value; write(value);
    }
    public void Dispose()
    {
        // A second call to Dispose does nothing.
        if (disposed) return; disposed = true; pending?.Abort(); pending = null;
        viewer.Loaded -= Loaded; viewer.Unloaded -= Unloaded; viewer.ScrollChanged -= Scrolled; viewer.IsVisibleChanged -= VisibilityChanged;
    }
}
internal static class StaleDomRecoveryPolicy
{
    internal const int MaxRechecks = 6;
    /// <summary>
    /// Retries 1 to 6 wait 1600 + 550 × retry ms. That gives 2150 ms for the first retry and 4900
    /// ms for the sixth. Any other value throws.
    /// </summary>
    internal static int DelayMilliseconds(int retry)
    {
        if (retry is < 1 or > MaxRechecks) throw new ArgumentOutOfRangeException(nameof(retry));
        return 1600 + retry * 550;
    }
}
public static class StartupPresentationPolicy
{
    /// <summary>
    /// The saved snapshot stays on screen only if startup used it and the actual state is not Live.
    /// </summary>
    public static bool RetainSavedSnapshot(bool usingSavedSnapshot, OperationalState actualState)
        => usingSavedSnapshot && actualState is not OperationalState.Live;
}
