/*
 * Names startup stages and end states: session and owner checks, scans, checkpoint validation,
 * history restore, and offline or blocked results.
 */
namespace MakerWorldMonitor;

internal enum StartupOutcome
{
    Initializing,
    VerifyingSession,
    VerifyingOwner,
    WaitingForData,
    InitialScanInProgress,
    RescanInProgress,
    ValidatingCheckpoint,
    RestoringVerifiedHistory,
    TransactionsReady,
    OfflineWithVerifiedHistory,
    ConnectivityUnavailable,
    StorageBlocked
}
