using Xunit;
using static MakerWorldMonitor.Tests.HistoryStoreTests;
using static MakerWorldMonitor.VerifiedHistoryStore;

namespace MakerWorldMonitor.Tests;

// The report the Scan Audit overlay shows, read back as ReadScanAudit and the settings' SCAN AUDIT
// reload read it, after live rows were recorded as UpdateAuditAfterLiveRecords keeps the report.
public sealed class ScanAuditReportTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("scan-audit-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void ReportFollowsLiveRowsAndCountsThoseAddedSinceTheFullScan()
    {
        var store = new VerifiedHistoryStore(Path.Combine(folder, "Accounts", "0123456789abcdef", "data-v08.json"));
        var state = State(Row("r1", 120), Row("e1", -50));
        var audit = Audit(state);
        audit.CompletedAtUtc = new DateTime(2026, 3, 1, 11, 0, 0).ToUniversalTime();
        Assert.True(store.Commit(state, audit, ExpenseHash, out var error), error);

        var live = Row("r2", 8);
        live.RecordedAt = new DateTime(2026, 3, 1, 12, 0, 0);
        state.Transactions.Add(live.Id, live);
        // A report that no longer matches the rows is never stored, so the overlay cannot read one.
        Assert.False(store.Commit(state, audit, ExpenseHash, out _));
        audit.TransactionCount = state.Transactions.Count;
        audit.Checksum = ExpenseHash(state.Transactions.Values);
        audit.LastLiveUpdateUtc = DateTime.UtcNow;
        Assert.True(store.Commit(state, audit, ExpenseHash, out error), error);

        Assert.Equal(ReadResult.Loaded, store.Read(ExpenseHash, out var stored, out var report));
        Assert.Equal((2, ExpenseHash(stored.Transactions.Values)), (report.TransactionCount, report.Checksum));
        Assert.Equal(audit.LastLiveUpdateUtc, report.LastLiveUpdateUtc);
        Assert.Equal(1, LiveHistoryStatus.CountRecordedAfterScan(stored.Transactions.Values.Select(t => t.RecordedAt), report.CompletedAtUtc));
    }
}
