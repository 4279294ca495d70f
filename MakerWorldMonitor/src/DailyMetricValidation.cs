/*
 * Checks that a daily stats JSON row has finite numbers for prints, downloads, followers and
 * views, each under a singular or plural key.
 */
using System.Text.Json;

namespace MakerWorldMonitor;

internal static class DailyMetricValidation
{
    internal static bool IsComplete(JsonElement row) => HasNumber(row, "print", "prints") && HasNumber(row, "download", "downloads") && HasNumber(row, "follower", "followers") && HasNumber(row, "view", "views");

    private static bool HasNumber(JsonElement row, string primary, string alternate)
    {
        // When the singular key is present it is used even if it holds no number; the plural key
        // is read only when the singular is absent.
        if (row.ValueKind == JsonValueKind.Object &&
            (row.TryGetProperty(primary, out var value) || row.TryGetProperty(alternate, out value)) &&
            value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out var number))
        {
            return double.IsFinite(number);
        }
        return false;
    }
}
