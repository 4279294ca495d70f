/*
 * Tallies selected HTTP failures by status and category in five-minute windows. When a window has
 * elapsed, the next failure returns a summary of the previous window's counts. Calls are
 * serialized by a lock.
 */
namespace MakerWorldMonitor;

internal sealed class HttpFailureTelemetry
{
    internal static readonly TimeSpan Window = TimeSpan.FromMinutes(5);
    private DateTime startUtc = DateTime.MinValue;
    private readonly Dictionary<string, int> counts = new(StringComparer.Ordinal);
    private readonly object gate = new();

    internal string? Observe(int status, string category, DateTime nowUtc)
    {
        if (nowUtc.Kind != DateTimeKind.Utc) throw new ArgumentException("UTC expected", nameof(nowUtc));
        // Only 401, 403, 429 and 5xx statuses are counted. Any other status returns null and
        // leaves the window unchanged.
        if (status is not 429 and not 401 and not 403 and not (>= 500 and <= 599)) return null;
        if (category is not ("points/transactions" or "other-api" or "nextjs-asset" or "other")) category = "other";
        lock (gate)
        {
            string? summary = null;
            // The first counted failure opens the window. A window closes only when a later
            // failure arrives, and that failure is counted in the new window.
            if (startUtc == DateTime.MinValue) startUtc = nowUtc;
            else if (nowUtc - startUtc >= Window)
            {
                summary = "MAKERWORLD HTTP HEALTH SUMMARY (previous 5-minute window; observed failures only): " +
                    string.Join(", ", counts.OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value));
                counts.Clear();
                startUtc = nowUtc;
            }
            string key = status + "/" + category;
            counts[key] = counts.TryGetValue(key, out int n) ? n + 1 : 1;
            return summary;
        }
    }
}
