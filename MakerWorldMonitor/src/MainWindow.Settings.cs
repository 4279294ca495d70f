using System.Windows;

namespace MakerWorldMonitor;

/// <summary>
/// The general settings dialog's close and its SCAN AUDIT button.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Removes the dim of every dialog that is no longer shown. The dialog that is closing is
    /// released here or by its own Closed handler, whichever runs first; dialogs still open keep
    /// theirs.
    /// </summary>
    private void HideDashboardWindowDim()
    {
        foreach (Window dialog in modalPresentations.Keys.Where(d => !d.IsVisible).ToArray())
            ReleaseModalPresentation(dialog);
    }

    /// <summary>
    /// SCAN AUDIT: runs once the settings dialog has closed. The account's verified history is read
    /// again for display only; nothing is committed. The rows and the report of the current
    /// verified generation replace those in memory, a write-blocked or unreadable store keeps what
    /// is shown, and the projections and the audit overlay are refreshed from the result.
    /// </summary>
    private async Task ReloadHistoryFromVisibleObdazoAsync()
    {
        await System.Windows.Threading.Dispatcher.Yield();
        if (shutdownRequested) return;
        lock (stateLock)
        {
            if (accountDataFile != null && !stateWriteBlocked &&
                new VerifiedHistoryStore(DataFile).Read(AuditHash, out MonitorState stored, out ScanAudit audit) == VerifiedHistoryStore.ReadResult.Loaded)
            {
                state.Transactions = stored.Transactions;
                state.Expenses = stored.Expenses;
                lastScanAudit = audit;
            }
        }
        App.Log($"SCAN AUDIT RELOAD: display only; rows={state.Transactions.Count}, expenses={state.Expenses.Count}");
        RebuildDailyFromTransactions();
        RefreshTopModels();
        RefreshDailyScreen();
        RefreshAnalytics();
        UpdateHistoryAuditStatus();
        RefreshAuditPresentation();
    }
}
