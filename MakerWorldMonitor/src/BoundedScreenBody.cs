/*
 * Wires the MinimumHeight attached property into a ScrollViewer. Setting a positive value hooks
 * Loaded, ScrollChanged and PreviewMouseWheel. Update then keeps the content's Height at the value
 * from BoundedViewportPolicy, and Wheel moves the outer viewer when an inner viewer cannot.
 * Setting zero or less removes the hooks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MakerWorldMonitor;

/// <summary>
/// Gives the content of a ScrollViewer a height of at least the given minimum
/// or the viewport height. Mouse wheel input that a nested ScrollViewer can no
/// longer use (or any wheel input with Shift held) scrolls this viewer.
/// </summary>
public static class BoundedScreenBody
{
    public static readonly DependencyProperty MinimumHeightProperty =
        DependencyProperty.RegisterAttached("MinimumHeight", typeof(double),
        typeof(BoundedScreenBody), new PropertyMetadata(0d, Changed));

    public static void SetMinimumHeight(DependencyObject element, double value) =>
        element.SetValue(MinimumHeightProperty, value);
    public static double GetMinimumHeight(DependencyObject element) =>
        (double)element.GetValue(MinimumHeightProperty);

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not ScrollViewer viewer)
            return;
        // Handlers are removed before any are added. Repeated sets therefore never attach
        // duplicates, and a value of zero or less leaves the viewer unhooked.
        viewer.Loaded -= Loaded;
        viewer.ScrollChanged -= Scrolled;
        viewer.PreviewMouseWheel -= Wheel;
        if ((double)e.NewValue > 0)
        {
            viewer.Loaded += Loaded;
            viewer.ScrollChanged += Scrolled;
            viewer.PreviewMouseWheel += Wheel;
            Update(viewer);
        }
    }

    private static void Loaded(object sender, RoutedEventArgs e) => Update((ScrollViewer)sender);
    private static void Scrolled(object sender, ScrollChangedEventArgs e)
    {
        // Only viewport or extent height changes matter; a plain offset change does not resize the
        // content.
        if (e.ViewportHeightChange != 0 || e.ExtentHeightChange != 0)
            Update((ScrollViewer)sender);
    }
    private static void Update(ScrollViewer viewer)
    {
        if (viewer.Content is not FrameworkElement host)
            return;
        double floor = BoundedViewportPolicy.ContentHeight(
            GetMinimumHeight(viewer), viewer.ViewportHeight, host.Margin.Top, host.Margin.Bottom);
        // Infinite values are ignored. The 0.1 tolerance avoids reassigning nearly equal heights,
        // which would trigger another layout pass and another ScrollChanged.
        if (double.IsFinite(floor) && (double.IsNaN(host.Height) || Math.Abs(host.Height - floor) > .1))
            host.Height = floor;
    }
    private static void Wheel(object sender, MouseWheelEventArgs e)
    {
        var parent = (ScrollViewer)sender;
        if (e.Handled || parent.ScrollableHeight <= 0)
            return;
        DependencyObject? current = e.OriginalSource as DependencyObject;
        // Walks up the visual tree, or the logical tree for non-visual sources, to the nearest
        // ScrollViewer at or above the wheel source.
        while (current is not null and not ScrollViewer)
            current = current is System.Windows.Media.Visual
                ? VisualTreeHelper.GetParent(current)
                : System.Windows.LogicalTreeHelper.GetParent(current);
        // This returns when no inner viewer exists, or the nearest one is this viewer. It also
        // returns when the inner viewer can still move in the wheel direction and Shift is not
        // held. Because && binds tighter than ||, Shift only affects that last test.
        if (current is not ScrollViewer child || ReferenceEquals(child, parent)
            || (e.Delta < 0 ? child.VerticalOffset < child.ScrollableHeight - .5 :
                child.VerticalOffset > .5)
            && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            return;
        // A negative WheelScrollLines setting means page scrolling and moves one viewport.
        // Otherwise each line is 16 units, at least one line. With 3 lines and Delta -120 (one
        // notch down), the offset grows by 48, clamped to the scroll range.
        double step = SystemParameters.WheelScrollLines < 0
            ? parent.ViewportHeight : Math.Max(1, SystemParameters.WheelScrollLines) * 16;
        parent.ScrollToVerticalOffset(Math.Clamp(parent.VerticalOffset - e.Delta / 120.0 * step, 0,
            parent.ScrollableHeight));
        e.Handled = true;
    }
}
