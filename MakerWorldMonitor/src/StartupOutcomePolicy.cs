namespace MakerWorldMonitor;

/// <summary>
/// Evaluate checks the snapshot in a fixed priority order and returns the first match, so moving a
/// check changes which outcome wins when several flags are set together.
/// </summary>
internal static class StartupOutcomePolicy
{
    internal static StartupOutcome Evaluate(StartupSnapshot state, TimeSpan elapsed)
    {
        // Blocked storage outranks every other state, and connectivity loss outranks session and
        // account checks.
        if (state.StorageBlocked) return StartupOutcome.StorageBlocked;
        // Offline with verified history is reported as such only after 30 seconds. Before that, or
        // with no verified history, it stays plain connectivity loss.
        if (state.ConnectivityUnavailable)
            return state.VerifiedHistory && elapsed >= TimeSpan.FromSeconds(30)
                ? StartupOutcome.OfflineWithVerifiedHistory : StartupOutcome.ConnectivityUnavailable;
        if (!state.Authenticated) return StartupOutcome.VerifyingSession;
        if (!state.AccountVerified) return StartupOutcome.VerifyingOwner;
        // Any of these phases means a scan is running. A checkpoint under verification, whether
        // flagged or in the verify_progress phase, outranks the choice between rescan and initial
        // scan.
        if (state.ScanPhase is "start" or "progress" or "incomplete" or "resume" or "verify_progress" or "retry_wait")
            return state.VerifyingCheckpoint || state.ScanPhase == "verify_progress"
                ? StartupOutcome.ValidatingCheckpoint
                : state.VerifiedHistory ? StartupOutcome.RescanInProgress : StartupOutcome.InitialScanInProgress;
        if (state.TransactionsReady) return StartupOutcome.TransactionsReady;
        // With no live data, saved verified history is shown only after 120 seconds; until then
        // the app keeps waiting.
        return StartupReadinessPolicy.CanShowSavedSnapshot(elapsed, state.VerifiedHistory, live: false)
            ? StartupOutcome.RestoringVerifiedHistory : StartupOutcome.WaitingForData;
    }
    internal static bool IsScan(StartupOutcome outcome) => outcome is
        StartupOutcome.ValidatingCheckpoint or StartupOutcome.RescanInProgress or StartupOutcome.InitialScanInProgress;
    /// <summary>
    /// Of the outcomes Evaluate returns, only ConnectivityUnavailable, VerifyingSession,
    /// VerifyingOwner and WaitingForData are not revealed.
    /// </summary>
    internal static bool CanReveal(StartupOutcome outcome) => IsScan(outcome) || outcome is
        StartupOutcome.RestoringVerifiedHistory or StartupOutcome.TransactionsReady or StartupOutcome.OfflineWithVerifiedHistory or StartupOutcome.StorageBlocked;
}
