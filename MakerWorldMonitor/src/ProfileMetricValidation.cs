/*
 * Accepts a profile object only if all five totals are integers from 0 to 99,999,999; it then
 * counts as complete when any total is above zero.
 */
using System.Text.Json;

namespace MakerWorldMonitor;

internal static class ProfileMetricValidation
{
    private static readonly string[] Keys = { "totalDownloads", "totalPrints", "totalBoosts", "totalLikes", "totalFollowers" };
    internal static bool IsComplete(JsonElement profile)
    {
        if (profile.ValueKind != JsonValueKind.Object) return false;
        var hasOffsiteMetric = false;
        foreach (var key in Keys)
        {
            if (!profile.TryGetProperty(key, out var metric) || metric.ValueKind != JsonValueKind.Number ||
                !metric.TryGetInt32(out var value) || value < 0 || value >= 100_000_000) return false;
            hasOffsiteMetric |= value > 0;
        }
        // All-zero totals pass only when profileSource is "next-data" and profileComplete is true;
        // all zeros without both fail.
        return hasOffsiteMetric || (profile.TryGetProperty("profileSource", out var source) && source.ValueKind == JsonValueKind.String && source.GetString() == "next-data"
            && profile.TryGetProperty("profileComplete", out var complete) && complete.ValueKind == JsonValueKind.True);
    }
}
