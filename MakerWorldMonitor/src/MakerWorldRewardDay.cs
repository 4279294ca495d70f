/// <summary>
/// Maps timestamps to reward accounting dates that roll over at 22:00 UTC. FromUtc adds two hours
/// and takes the date, so 22:30 UTC already counts toward the next calendar day. The closing-minute
/// and fast-poll checks are true from 21:59 and 21:57 UTC respectively, up to 22:00, and these UTC
/// methods throw ArgumentException for any non-UTC Kind. SiteWallToUtc passes DateTime.MinValue
/// through unchanged. Otherwise it moves a wall time that falls in a zone's skipped interval
/// forward minute by minute to the first valid time, then converts it. StartInZone shows 22:00 UTC
/// of the preceding day in the given zone, and the Berlin-named methods forward unchanged.
/// </summary>
internal static class MakerWorldRewardDay
{
    internal const int RuleVersion = 3;
    internal static readonly TimeSpan CutoverUtc = TimeSpan.FromHours(22);

    internal static bool IsClosingMinuteUtc(DateTime utcNow)
    {
        if (utcNow.Kind != DateTimeKind.Utc) throw new ArgumentException("UTC timestamp required", nameof(utcNow));
        return utcNow.TimeOfDay >= CutoverUtc - TimeSpan.FromMinutes(1) && utcNow.TimeOfDay < CutoverUtc;
    }

    internal static bool ShouldFastPollUtc(DateTime utcNow)
    {
        if (utcNow.Kind != DateTimeKind.Utc) throw new ArgumentException("UTC timestamp required", nameof(utcNow));
        return utcNow.TimeOfDay >= CutoverUtc - TimeSpan.FromMinutes(3) && utcNow.TimeOfDay < CutoverUtc;
    }

    internal static DateTime FromUtc(DateTime utc)
    {
        if (utc.Kind != DateTimeKind.Utc) throw new ArgumentException("UTC timestamp required", nameof(utc));
        return utc.AddHours(2).Date;
    }

    internal static DateTime SiteWallToUtc(DateTime siteWallTime, TimeZoneInfo sourceZone)
    {
        if (siteWallTime == DateTime.MinValue) return siteWallTime;
        var wall = DateTime.SpecifyKind(siteWallTime, DateTimeKind.Unspecified);
        if (sourceZone.IsInvalidTime(wall))
        {
            do wall = wall.AddMinutes(1);
            while (sourceZone.IsInvalidTime(wall));
        }
        return TimeZoneInfo.ConvertTimeToUtc(wall, sourceZone);
    }

    internal static DateTime FromSiteWall(DateTime siteWallTime, TimeZoneInfo sourceZone) => FromUtc(SiteWallToUtc(siteWallTime, sourceZone));

    internal static DateTime StartInZone(DateTime accountingDate, TimeZoneInfo displayZone)
    {
        var reset = accountingDate.Date.AddDays(-1);
        return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(reset.Add(CutoverUtc), DateTimeKind.Utc), displayZone);
    }

    internal static DateTime FromBerlinLocal(DateTime time, TimeZoneInfo zone) => FromSiteWall(time, zone);
    internal static DateTime StartInBerlin(DateTime date, TimeZoneInfo zone) => StartInZone(date, zone);
}
