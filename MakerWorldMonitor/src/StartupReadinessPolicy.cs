namespace MakerWorldMonitor;

internal static class StartupReadinessPolicy
{
    internal static bool IsRecentSessionRead(DateTime read, DateTime utcNow)
    {
        if (read == DateTime.MinValue) return false;
        if (utcNow.Kind != DateTimeKind.Utc) throw new ArgumentException("UTC clock required", nameof(utcNow));
        var utc = read.Kind == DateTimeKind.Utc ? read : read.ToUniversalTime();
        var age = utcNow - utc;
        // A read time in the future, or 12 minutes old or older, does not count as recent.
        return age >= TimeSpan.Zero && age < TimeSpan.FromMinutes(12);
    }
    internal static bool CanShowSavedSnapshot(TimeSpan elapsed, bool verifiedSnapshot, bool live)
        => verifiedSnapshot && !live && elapsed >= TimeSpan.FromSeconds(120);
    internal static DateTime LastVerifiedSyncUtc(DateTime currentSessionRead, ScanAudit? audit)
    {
        // The current session's read wins; otherwise the audit's last live update, then its
        // completion time, is used.
        if (currentSessionRead != DateTime.MinValue) return currentSessionRead.ToUniversalTime();
        var utc = audit?.LastLiveUpdateUtc is { } live && live != DateTime.MinValue
            ? live : audit?.CompletedAtUtc ?? DateTime.MinValue;
        // An Unspecified kind is taken as already UTC rather than converted from local time.
        return utc.Kind switch { DateTimeKind.Utc => utc, DateTimeKind.Local => utc.ToUniversalTime(),
            _ => DateTime.SpecifyKind(utc, DateTimeKind.Utc) };
    }
}
