namespace MakerWorldMonitor;

public static class OperationalStatusPolicy
{
    /// A local verification older than this is not authority and must be
    /// reverified before live inventory actions are trusted again.
    public static readonly TimeSpan SourceTtl = TimeSpan.FromMinutes(12);

    public static OperationalState Source(
        SourceReadSnapshot read,
        DateTime utcNow,
        bool sessionUnavailable,
        bool ownerVerified,
        bool blocked = false,
        bool synchronizing = false,
        bool showRefreshing = false)
    {
        // Offline takes precedence over all syncing causes.
        if (sessionUnavailable || read.Unavailable) return OperationalState.Offline;
        if (!ownerVerified || blocked || synchronizing || read.NeedsVerification ||
            showRefreshing && read.Refreshing ||
            read.VerifiedUtc == DateTime.MinValue || read.VerifiedUtc > utcNow ||
            utcNow - read.VerifiedUtc >= SourceTtl) return OperationalState.Syncing;
        return OperationalState.Live;
    }

    /// A loaded empty history can be live; no loaded history, outage, or stale cached authority cannot.
    public static OperationalState Global(bool sourceUnavailable, bool ready, OperationalState cash, OperationalState transactions)
    {
        // The cash state plays no part in the result.
        if (sourceUnavailable || transactions == OperationalState.Offline) return OperationalState.Offline;
        return ready && transactions == OperationalState.Live ? OperationalState.Live : OperationalState.Syncing;
    }
}
