using Microsoft.Web.WebView2.Core;

namespace MakerWorldMonitor;

/// <summary>
/// The installed WebView2 runtime: the --check-webview2 probe, and the one environment that the
/// hidden engine's two browsers share for their profile folder.
/// </summary>
internal static class WebViewRuntime
{
    /// <summary>How long one browser may take to start before startup counts as failed.</summary>
    internal static readonly TimeSpan StartupLimit = TimeSpan.FromSeconds(45);

    /// <summary>True when a runtime is installed and reports its version.</summary>
    internal static bool Discover()
    {
        try { return !string.IsNullOrWhiteSpace(CoreWebView2Environment.GetAvailableBrowserVersionString()); }
        catch (WebView2RuntimeNotFoundException) { return false; }
    }

    internal static Task<CoreWebView2Environment> OpenAsync(string userDataFolder, CancellationToken token) =>
        CoreWebView2Environment.CreateAsync(null, userDataFolder).WaitAsync(StartupLimit, token);

    /// <summary>
    /// A missing or broken runtime: not found, or a file, path or module that could not be
    /// loaded (0x80070002, 0x80070003, 0x8007007E), here or in any inner exception.
    /// </summary>
    internal static bool DiscoveryFailure(Exception ex) =>
        ex is WebView2RuntimeNotFoundException || (uint)ex.HResult is 0x80070002 or 0x80070003 or 0x8007007E
        || ex.InnerException is { } inner && DiscoveryFailure(inner);
}
