/*
 * Applies creator profile data from JSON to the window header and tracks the points balance.
 * UpdateCreatorIdentity shows or hides the level badge, then checks and normalizes the avatar URL
 * and loads it with a BitmapImage. The lastAvatarUrl field marks the request currently in flight:
 * each download callback and the timeout task compare against it and drop stale results.
 * TrackBalance records each balance read in the shared state, takes a closing sample during one
 * fixed UTC minute, and saves only when something changed.
 */
using Drawing = System.Drawing;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using MediaColor=System.Windows.Media.Color;
using MediaBrushes=System.Windows.Media.Brushes;
using MediaEventArgs=System.Windows.Media.ExceptionEventArgs;
using MediaFontFamily=System.Windows.Media.FontFamily;
using MediaPath=System.Windows.Shapes.Path;
using MediaRectangle=System.Windows.Shapes.Rectangle;
using WpfMouseEventArgs=System.Windows.Input.MouseEventArgs;
using System.Windows.Input;

namespace MakerWorldMonitor;

public partial class MainWindow : Window
{
    private void UpdateCreatorIdentity(JsonElement profile)
    {
        // The badge is shown only for an integer level from 0 to 999. Any other value, or a
        // missing level, collapses it.
        if (profile.TryGetProperty("creatorLevel", out var level) &&
            level.ValueKind == JsonValueKind.Number &&
            level.TryGetInt32(out var levelValue) &&
            levelValue >= 0 && levelValue <= 999)
        {
            // The Tag keeps the raw integer, while Text holds the culture-formatted label.
            CreatorLevelText.Tag = levelValue;
            CreatorLevelText.Text = $"{L("LEVEL")} {levelValue.ToString("N0", DateCulture())}";
            CreatorLevelBadge.Visibility = Visibility.Visible;
        }
        else
        {
            CreatorLevelBadge.Visibility = Visibility.Collapsed;
        }

        if (!profile.TryGetProperty("creatorAvatarUrl", out var avatar) ||
            avatar.ValueKind != JsonValueKind.String)
        {
            App.Log("PROFILE AVATAR: no image URL in this profile's metadata");
            return;
        }
        var url = avatar.GetString() ?? "";
        if (string.IsNullOrWhiteSpace(url))
        {
            App.Log("PROFILE AVATAR: confirmed profile did not expose an image URL");
            return;
        }
        // A URL equal to the last accepted one returns early, so repeated profile syncs do not
        // start the same download again.
        if (url == lastAvatarUrl) return;

        if (url.StartsWith("//", StringComparison.Ordinal)) url = "https:" + url;
        else if (url.StartsWith("/", StringComparison.Ordinal)) url = "https://makerworld.com" + url;
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
            uri.Scheme != Uri.UriSchemeHttps || !IsTrustedAvatarHost(uri.Host))
        {
            App.Log("PROFILE AVATAR: rejected unsupported image host or URL");
            return;
        }

        if (uri.Query.Contains("x-oss-process=", StringComparison.OrdinalIgnoreCase) &&
            uri.Query.Contains("webp", StringComparison.OrdinalIgnoreCase))
        {
            // Drops every x-oss-process parameter and keeps the rest. For example,
            // "?x-oss-process=image/format,webp&v=1" becomes "v=1".
            var builder = new UriBuilder(uri) { Query = string.Join("&", uri.Query.TrimStart('?').Split('&').Where(q => !q.StartsWith("x-oss-process=", StringComparison.OrdinalIgnoreCase))) };
            uri = builder.Uri;
        }

        try
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = uri;
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.DownloadCompleted += (_, _) =>
            {
                // A callback for a URL that is no longer current, or one arriving during shutdown,
                // is ignored, so an older download cannot overwrite a newer avatar.
                if (shutdownRequested || lastAvatarUrl != url) return;
                CreatorAvatarBrush.ImageSource = bitmap;
                CreatorAvatarFrame.Visibility = Visibility.Visible;
                StoreCreatorAvatarCache(bitmap);
                App.Log($"PROFILE AVATAR: loaded successfully from {uri.Host}");
            };
            bitmap.DownloadFailed += (_, args) =>
            {
                if (shutdownRequested || lastAvatarUrl != url) return;
                // Do not mark failed avatars as seen; retry on next refresh and keep previous image if available.
                lastAvatarUrl = "";
                RestoreCachedCreatorAvatar();
                App.Log($"PROFILE AVATAR: download/decode failed: {args.ErrorException?.GetType().Name} from {uri.Host}");
            };
            bitmap.DecodeFailed += (_, args) =>
            {
                // Handled the same way as a download failure: clearing the URL allows a retry, and
                // the cached image comes back.
                if (shutdownRequested || lastAvatarUrl != url) return;
                lastAvatarUrl = "";
                RestoreCachedCreatorAvatar();
                App.Log($"PROFILE AVATAR: unsupported image format: {args.ErrorException?.GetType().Name}");
            };
            // This is set before EndInit, so events raised during or after EndInit pass the
            // lastAvatarUrl check in the handlers above.
            lastAvatarUrl = url;
            bitmap.EndInit();
            if (bitmap.IsDownloading)
            {
                App.Log($"PROFILE AVATAR: image download started from {uri.Host}");
                // The timeout does not cancel the download. It only clears lastAvatarUrl, so a
                // late completion fails the check in DownloadCompleted and the next sync tries
                // again.
                windowTasks.Run("avatar-timeout", async token =>
                {
                    await Task.Delay(TimeSpan.FromSeconds(20), token);
                    if (token.IsCancellationRequested || shutdownRequested) return;
                    if (lastAvatarUrl == url && bitmap.IsDownloading)
                    {
                        lastAvatarUrl = "";
                        App.Log($"PROFILE AVATAR: download timed out after 20s; retry on next profile sync; host={uri.Host}");
                    }
                });
            }
            // When EndInit finishes without a pending download, no DownloadCompleted handler
            // applies the image, so it is applied here directly.
            if (!bitmap.IsDownloading)
            {
                CreatorAvatarBrush.ImageSource = bitmap;
                CreatorAvatarFrame.Visibility = Visibility.Visible;
                StoreCreatorAvatarCache(bitmap);
                App.Log($"PROFILE AVATAR: loaded synchronously from {uri.Host}");
            }
        }
        catch (Exception ex)
        {
            // Exceptions from building or starting the bitmap land here.
            lastAvatarUrl = ""; // Allow retry; do not block same URL decode/download failures.
            App.Log($"PROFILE AVATAR: image unavailable: {ex.GetType().Name}");
        }
    }

    private static bool IsTrustedAvatarHost(string host)
    {
        // A host matches when it equals a listed domain or ends with "." plus that domain.
        // "cdn.bambulab.com" matches, but "xbambulab.com" does not.
        string[] trusted = ["makerworld.com", "bambulab.com", "bblmw.com"];
        return trusted.Any(trustedHost =>
            host.Equals(trustedHost, StringComparison.OrdinalIgnoreCase) ||
            host.EndsWith("." + trustedHost, StringComparison.OrdinalIgnoreCase));
    }

    private void TrackBalance(decimal before, decimal after)
    {
        // Negative balances are ignored and leave the state unchanged.
        if (after < 0) return;
        // This is captured before BalanceSourceVerified is set, so the first verified read can be
        // detected below.
        var hadVerifiedSource = HasVerifiedBalance;
        if (!hadVerifiedSource)
            state.PointMilestone = after - (after % 1000m);
        state.BalanceSourceVerified = true;
        var previousObservedBalance = state.LastObservedBalance;
        var previousCloseRead = state.Snapshot2359ReadUtc;
        state.LastBalanceReadUtc = DateTime.UtcNow;
        // The day is rolled over before the close check, so DayKey matches the current read.
        EnsureCurrentDay(state.LastBalanceReadUtc);
        var now = state.LastBalanceReadUtc;
        // A close sample is taken only during the 21:59 UTC minute, and only when the reward day
        // of that moment equals the current DayKey.
        if (now.Hour == 21 && now.Minute == 59 && state.LastBalanceReadUtc > state.Snapshot2359ReadUtc)
        {
            if (MakerWorldRewardDay.FromUtc(now).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) == state.DayKey)
            {
                state.CloseSourceVerified = true;
                state.Snapshot2359 = after;
                state.Snapshot2359ReadUtc = now;
                App.Log($"REWARD DAY VERIFIED CLOSE SAMPLE: day={state.DayKey}, balance={after}, readUtc={now:O}");
            }
        }
        if (!state.BalanceInitialized)
        {
            // The first initialized read records its balance and a daily sample, saves, and skips
            // the change test below.
            state.BalanceInitialized = true;
            state.LastObservedBalance = after;
            AddDailySample(true);
            SaveState();
            return;
        }
        state.LastObservedBalance = after;
        // Saves only on the first verified read, a changed balance, or a newly recorded close
        // sample.
        if (!hadVerifiedSource || previousObservedBalance != after || previousCloseRead != state.Snapshot2359ReadUtc)
            SaveState();
    }

    private void Set(JsonElement r, string key, ref int value, TextBlock label)
    { if (r.TryGetProperty(key, out var e) && e.TryGetInt32(out var i)) { value = i; label.Text = i.ToString("N0", DateCulture()); } }
}
