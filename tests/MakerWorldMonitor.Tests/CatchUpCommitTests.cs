using Xunit;
using static MakerWorldMonitor.Tests.HistoryStoreTests;

namespace MakerWorldMonitor.Tests;

// The smart catch-up's commit as the window makes it: the baseline's generation is read as
// ReadCatchUpBaseline reads it, and SaveState passes it to Commit as expectedLedgerGeneration.
public sealed class CatchUpCommitTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("catch-up-commit-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void CatchUpCommitsOnlyAgainstTheCurrentLedgerGeneration()
    {
        var store = new VerifiedHistoryStore(Path.Combine(folder, "Accounts", "0123456789abcdef", "data-v08.json"));
        var saved = State(Row("r1", 120), Row("e1", -50));
        Assert.True(store.Commit(saved, Audit(saved), VerifiedHistoryStore.ExpenseHash, out var error), error);
        string? generation = store.ReadLedgerGeneration(VerifiedHistoryStore.ExpenseHash, out _, out _);
        Assert.Matches("^[0-9a-fA-F]{32}$", generation);

        var caughtUp = State(Row("r1", 120), Row("e1", -50), Row("r2", 8), Row("e2", -5));
        Assert.True(store.Commit(caughtUp, Audit(caughtUp), VerifiedHistoryStore.ExpenseHash, out error, generation), error);
        Assert.NotEqual(generation, store.ReadLedgerGeneration(VerifiedHistoryStore.ExpenseHash, out _, out _));

        // A second pass that started from the same baseline is refused and changes nothing.
        var stale = State(Row("r1", 120), Row("e1", -50), Row("r2", 8), Row("e2", -5), Row("r3", 3));
        Assert.False(store.Commit(stale, Audit(stale), VerifiedHistoryStore.ExpenseHash, out error, generation));
        Assert.Equal("Catch-Up ledger generation changed before commit", error);
        Assert.Equal(VerifiedHistoryStore.ReadResult.Loaded, store.Read(VerifiedHistoryStore.ExpenseHash, out var loaded, out _));
        Assert.Equal(new[] { "r1", "r2" }, loaded.Transactions.Keys);
        Assert.Equal(2, loaded.Expenses.Count);
    }
}
