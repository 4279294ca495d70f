namespace MakerWorldMonitor;

/// Decides how to ride out temporary loss of the authenticated source.
public static class OfflineRecoveryPolicy
{
    /// Network failures back off quickly; challenges back off longer. Both stay bounded.
    public static TimeSpan RetryDelay(int failures, bool securityChallenge = false)
    {
        // A challenge always waits 2 minutes, whatever the failure count.
        if (securityChallenge) return TimeSpan.FromMinutes(2);
        var exponent = Math.Clamp(failures, 1, 10);
        // Waits are 15, 30, 60 and 120 s for failures 1 to 4, then stay at 120; zero or negative
        // counts are treated as 1.
        return TimeSpan.FromSeconds(Math.Min(120, 15 * (1 << Math.Min(3, exponent - 1))));
    }

    /// Verified history outranks a startup connectivity failure.
    public static bool ShowVerifiedOfflineSnapshot(bool connectionLost, bool accountHasVerifiedHistory, bool matchingAuditValid, TimeSpan startupElapsed)
        => connectionLost && accountHasVerifiedHistory && matchingAuditValid
        && startupElapsed >= TimeSpan.FromSeconds(30);

    /// One signed-out page can race a legitimate reauthentication. Require two
    /// independently loaded sanitized sign-in pages while the network is reachable
    /// before deleting cookies.
    public static bool SessionExpiryConfirmed(int independentSignInPageReads, bool networkAvailable, bool serverUnavailable)
        => networkAvailable && !serverUnavailable && independentSignInPageReads >= 2;
}
