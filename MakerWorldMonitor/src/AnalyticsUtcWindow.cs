/*
 * Computes the seven-day UTC date range, end date inclusive, used in the analytics overview URL.
 */
using System.Globalization;

namespace MakerWorldMonitor;

internal static class AnalyticsUtcWindow
{
    public static DateTime EndDate(DateTime utcNow)
    {
        DateTime now = utcNow.Kind == DateTimeKind.Utc ? utcNow : utcNow.ToUniversalTime();
        DateTime date = now.Date;
        // Before 00:05 UTC the end is two days back, otherwise yesterday; StartDate is six days
        // earlier.
        int days = now.TimeOfDay >= TimeSpan.FromMinutes(5) ? -1 : -2;
        return date.AddDays(days);
    }

    public static DateTime StartDate(DateTime utcNow) => EndDate(utcNow).AddDays(-6);

    public static string Url(DateTime utcNow) =>
        "https://makerworld.com/en/my/data-overview/model?startDate=" +
        StartDate(utcNow).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) +
        "&endDate=" + EndDate(utcNow).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
