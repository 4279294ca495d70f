/*
 * Sizes and places WPF dialogs so they fit the screen of their owner window. Apply finds the
 * usable area, lets DialogViewportPolicy.Fit shrink the dialog's preferred size by a margin, and
 * caps the size limits. Once the dialog loads, it is centered and clamped inside that area. Apply
 * also makes Enter close the dialog.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;

namespace MakerWorldMonitor;

internal static class DialogViewport
{
    internal static void Apply(Window dialog, Window? owner)
    {
        // The primary work area is the fallback when there is no loaded owner.
        var work = SystemParameters.WorkArea;
        if (owner?.IsLoaded == true)
        {
            // Screen areas are in device pixels; the transform turns them into WPF units so they
            // can be compared with window sizes.
            var screen = Screen.FromHandle(new WindowInteropHelper(owner).Handle);
            var transform = PresentationSource.FromVisual(owner)?.CompositionTarget?.TransformFromDevice;
            if (transform is System.Windows.Media.Matrix m)
            {
                var area = screen.WorkingArea;
                var topLeft = m.Transform(new System.Windows.Point(area.Left, area.Top));
                var bottomRight = m.Transform(new System.Windows.Point(area.Right, area.Bottom));
                work = new Rect(topLeft, bottomRight);
            }
        }
        // The dialog must fit in whichever is smaller, the owner or the work area.
        var parentWidth = Math.Min(work.Width, owner?.ActualWidth > 0 ? owner.ActualWidth : work.Width);
        var parentHeight = Math.Min(work.Height, owner?.ActualHeight > 0 ? owner.ActualHeight : work.Height);
        var preferredHeight = double.IsFinite(dialog.Height) ? dialog.Height : dialog.MaxHeight;
        if (!double.IsFinite(preferredHeight)) preferredHeight = work.Height;
        var (width, height) = DialogViewportPolicy.Fit(dialog.Width, preferredHeight, parentWidth, parentHeight);
        // Minimums are lowered so they never exceed the new maximums.
        dialog.MinWidth = Math.Min(dialog.MinWidth, width);
        dialog.MinHeight = Math.Min(dialog.MinHeight, height);
        dialog.MaxWidth = width;
        dialog.MaxHeight = height;
        dialog.Width = width;
        // A dialog that sizes its height to its content keeps doing so, limited by MaxHeight.
        if (dialog.SizeToContent != SizeToContent.Height) dialog.Height = height;

        dialog.Loaded += (_, _) =>
        {
            var left = owner is null ? work.Left + (work.Width - dialog.ActualWidth) / 2 : owner.Left + (owner.ActualWidth - dialog.ActualWidth) / 2;
            var top = owner is null ? work.Top + (work.Height - dialog.ActualHeight) / 2 : owner.Top + (owner.ActualHeight - dialog.ActualHeight) / 2;
            // Clamping keeps the dialog inside the work area; a dialog larger than the area is
            // pinned to its left or top edge.
            dialog.Left = Math.Clamp(left, work.Left, Math.Max(work.Left, work.Right - dialog.ActualWidth));
            dialog.Top = Math.Clamp(top, work.Top, Math.Max(work.Top, work.Bottom - dialog.ActualHeight));
        };
        dialog.KeyDown += (_, e) =>
        {
            // Enter that is already marked handled is left alone.
            if (e.Key != System.Windows.Input.Key.Enter || e.Handled) return;
            e.Handled = true;
            dialog.Close();
        };
    }
}

internal static class DialogViewportPolicy
{
    internal static (double Width, double Height) Fit(double preferredWidth, double preferredHeight, double availableWidth, double availableHeight)
    {
        if (!double.IsFinite(availableWidth) || !double.IsFinite(availableHeight) || availableWidth <= 0 || availableHeight <= 0) throw new ArgumentOutOfRangeException(nameof(availableWidth));
        const double margin = 32;
        // 32 units stay free on each axis and neither result drops below 1; a 900 by 700 dialog in
        // an 800 by 600 space becomes 768 by 568.
        return (Math.Min(preferredWidth, Math.Max(1, availableWidth - margin)), Math.Min(preferredHeight, Math.Max(1, availableHeight - margin)));
    }
}
