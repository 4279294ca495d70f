using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Drawing = System.Drawing;
using WinForms = System.Windows.Forms;

namespace MakerWorldMonitor;

/// <summary>
/// Keeps the borderless main window's content on its monitor. A maximized window gets the work
/// area of its monitor (WM_GETMINMAXINFO), so the taskbar stays visible. While the window is
/// maximized or in borderless fullscreen, any part of its client area that still lies outside the
/// work area (in fullscreen, the monitor) is taken off the root element as a margin, and the
/// layout callback runs after the margin changes.
/// </summary>
internal sealed class WindowViewportController : IDisposable
{
    private const int WmGetMinMaxInfo = 0x0024;
    private readonly Window window;
    private readonly FrameworkElement root;
    private readonly Func<bool> isBorderlessFullscreen;
    private readonly Action layoutChanged;
    private readonly Action<string> log;
    private HwndSource? source;
    private bool disposed;

    [StructLayout(LayoutKind.Sequential)]
    private struct NativePoint { public int X, Y; }

    [StructLayout(LayoutKind.Sequential)]
    private struct MinMaxInfo { public NativePoint Reserved, MaxSize, MaxPosition, MinTrackSize, MaxTrackSize; }

    [StructLayout(LayoutKind.Sequential)]
    private struct NativeRect { public int Left, Top, Right, Bottom; }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetClientRect(IntPtr hWnd, out NativeRect rect);

    internal WindowViewportController(Window window, FrameworkElement root, Func<bool> isBorderlessFullscreen, Action layoutChanged, Action<string> log)
    {
        this.window = window;
        this.root = root;
        this.isBorderlessFullscreen = isBorderlessFullscreen;
        this.layoutChanged = layoutChanged;
        this.log = log;
        // The window handle usually does not exist yet; the hook is attached once it does.
        window.SourceInitialized += Attach;
        window.SizeChanged += Changed;
        window.LocationChanged += Changed;
        window.StateChanged += Changed;
        window.DpiChanged += Changed;
        Attach(null, EventArgs.Empty);
    }

    private void Attach(object? sender, EventArgs e)
    {
        IntPtr handle = new WindowInteropHelper(window).Handle;
        if (disposed || source != null || handle == IntPtr.Zero) return;
        source = HwndSource.FromHwnd(handle);
        source?.AddHook(Hook);
    }

    private void Changed(object? sender, EventArgs e) => Refresh();

    internal void Refresh()
    {
        if (disposed || source?.CompositionTarget == null) return;
        bool fullscreen = isBorderlessFullscreen();
        var padding = new ViewportPadding(0, 0, 0, 0);
        // A normal window keeps its whole client area, even where it is dragged off the screen.
        if ((fullscreen || window.WindowState == WindowState.Maximized) && GetClientRect(source.Handle, out NativeRect client))
        {
            WinForms.Screen screen = WinForms.Screen.FromHandle(source.Handle);
            Point origin = window.PointToScreen(new Point(0, 0));
            var toDevice = source.CompositionTarget.TransformToDevice;
            padding = DesktopViewportPolicy.Insets(new DesktopArea(origin.X, origin.Y, client.Right, client.Bottom),
                Area(screen.Bounds), Area(screen.WorkingArea), fullscreen, toDevice.M11, toDevice.M22);
        }
        var margin = new Thickness(padding.Left, padding.Top, padding.Right, padding.Bottom);
        if (root.Margin == margin) return;
        root.Margin = margin;
        log($"VIEWPORT: state={window.WindowState}; fullscreen={fullscreen}; padding={margin}");
        layoutChanged();
    }

    private IntPtr Hook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // Borderless fullscreen places the window over the whole monitor itself.
        if (msg != WmGetMinMaxInfo || isBorderlessFullscreen()) return IntPtr.Zero;
        WinForms.Screen screen = WinForms.Screen.FromHandle(hwnd);
        var (left, top, width, height) = DesktopViewportPolicy.Maximized(Area(screen.Bounds), Area(screen.WorkingArea));
        var info = Marshal.PtrToStructure<MinMaxInfo>(lParam);
        info.MaxPosition = new NativePoint { X = left, Y = top };
        info.MaxSize = new NativePoint { X = width, Y = height };
        // WPF still applies the window's minimum and maximum track sizes to the same structure.
        Marshal.StructureToPtr(info, lParam, false);
        return IntPtr.Zero;
    }

    private static DesktopArea Area(Drawing.Rectangle area) => new(area.Left, area.Top, area.Width, area.Height);

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        window.SourceInitialized -= Attach;
        window.SizeChanged -= Changed;
        window.LocationChanged -= Changed;
        window.StateChanged -= Changed;
        window.DpiChanged -= Changed;
        if (source is { IsDisposed: false }) source.RemoveHook(Hook);
        source = null;
    }
}
