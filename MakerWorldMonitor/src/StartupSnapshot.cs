namespace MakerWorldMonitor;

/// <summary>
/// Evaluate matches ScanPhase against exact lowercase strings.
/// </summary>
internal readonly record struct StartupSnapshot(
    bool Authenticated, bool AccountVerified, bool VerifiedHistory, bool TransactionsReady,
    bool ConnectivityUnavailable, bool StorageBlocked, string ScanPhase, bool VerifyingCheckpoint);
