/*
 * Feeds StartupOutcomePolicy.Evaluate snapshots of the window's startup flags plus the elapsed
 * time, then checks CanReveal for the outcome. Window defaults to an authenticated, owner-verified
 * account with verified history and a completed phase. Each test overrides a few flags, using a
 * with copy for AccountVerified, TransactionsReady and VerifiedHistory.
 */
using Xunit;

namespace MakerWorldMonitor.Tests;

// The splash's reveal rules, with the snapshots MainWindow.UpdateSplash builds from its fields.
public sealed class StartupOutcomeTests
{
    private static StartupSnapshot Window(bool authenticated = true, bool verifiedHistory = true, bool connectionLost = false,
        bool writeBlocked = false, string phase = "complete", bool verifyingCheckpoint = false)
        => new(authenticated, AccountVerified: true, verifiedHistory, TransactionsReady: false,
            connectionLost, writeBlocked, phase, verifyingCheckpoint);

    private static StartupOutcome At(StartupSnapshot window, int seconds)
        => StartupOutcomePolicy.Evaluate(window, TimeSpan.FromSeconds(seconds));

    [Fact]
    public void VerifiedHistoryIsShownOfflineOnlyAfterTheRecoveryWait()
    {
        var offline = Window(authenticated: false, connectionLost: true);
        // Offline with verified history, the wait ends at 30 seconds.
        Assert.Equal(StartupOutcome.ConnectivityUnavailable, At(offline, 29));
        Assert.False(StartupOutcomePolicy.CanReveal(At(offline, 29)));
        Assert.Equal(StartupOutcome.OfflineWithVerifiedHistory, At(offline, 30));
        Assert.True(StartupOutcomePolicy.CanReveal(At(offline, 30)));
        // Without verified history it stays unavailable however long it waits.
        Assert.Equal(StartupOutcome.ConnectivityUnavailable, At(offline with { VerifiedHistory = false }, 600));
        // The offline snapshot is also withheld when the matching audit is invalid, even after
        // five minutes.
        Assert.False(OfflineRecoveryPolicy.ShowVerifiedOfflineSnapshot(true, true, matchingAuditValid: false, TimeSpan.FromMinutes(5)));
    }

    [Fact]
    public void AnOwnedScanRevealsTheDashboardSoItsDockShows()
    {
        Assert.Equal(StartupOutcome.InitialScanInProgress, At(Window(verifiedHistory: false, phase: "progress"), 1));
        Assert.Equal(StartupOutcome.RescanInProgress, At(Window(phase: "retry_wait"), 1));
        Assert.Equal(StartupOutcome.ValidatingCheckpoint, At(Window(verifiedHistory: false, phase: "resume", verifyingCheckpoint: true), 1));
        Assert.True(StartupOutcomePolicy.CanReveal(At(Window(verifiedHistory: false, phase: "verify_progress"), 1)));
        // A scan on an account whose owner is not yet verified keeps the splash.
        Assert.Equal(StartupOutcome.VerifyingOwner, At(Window(phase: "progress") with { AccountVerified = false }, 1));
    }

    [Fact]
    public void BlockedStorageOutranksEverythingAndRevealsTheReadOnlyView()
    {
        var blocked = Window(authenticated: false, connectionLost: true, writeBlocked: true, phase: "progress");
        // Blocked writing wins at zero seconds, even while offline and mid-scan.
        Assert.Equal(StartupOutcome.StorageBlocked, At(blocked, 0));
        Assert.True(StartupOutcomePolicy.CanReveal(At(blocked, 0)));
    }

    [Fact]
    public void WithoutFreshDataSavedHistoryWaitsTwoMinutes()
    {
        // Online with verified history but no transactions yet, the wait ends at 120 seconds.
        // Without verified history, waiting continues.
        Assert.Equal(StartupOutcome.WaitingForData, At(Window(), 119));
        Assert.False(StartupOutcomePolicy.CanReveal(At(Window(), 119)));
        Assert.Equal(StartupOutcome.RestoringVerifiedHistory, At(Window(), 120));
        Assert.Equal(StartupOutcome.WaitingForData, At(Window(verifiedHistory: false), 600));
        // Ready transactions settle the outcome at once.
        Assert.Equal(StartupOutcome.TransactionsReady, At(Window() with { TransactionsReady = true }, 1));
    }
}
