/*
 * Round-trips an exported audit file into a partial state. Export writes every row of a full
 * state, and Read parses that file against the expected account and the rows already held.
 * CountMissing counts rows absent from the state, and MergeForAccount adds them. A wrong account
 * throws before anything is merged, while "MAKER" is accepted for the creator name "maker".
 */
using Xunit;
using static MakerWorldMonitor.Tests.HistoryStoreTests;

namespace MakerWorldMonitor.Tests;

// As MainWindow's export and import: Export, then ReadDocument, Read, CountMissing and MergeForAccount.
public sealed class OfflineAuditImportTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("audit-import-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void ExportedHistoryMergesOnlyTheMissingRowsIntoTheSameAccount()
    {
        DateTime nine = new(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc);
        var full = State(Row("r1", 120), Row("r2", 8, nine), Row("r3", 3), Row("e1", -50));
        string file = Path.Combine(folder, "audit.json"), dataFile = Path.Combine(folder, "data-v08.json");
        File.WriteAllText(file, OfflineAuditImport.Export(full.CreatorName, [.. full.Transactions.Values], [.. full.Expenses.Values]), System.Text.Encoding.UTF8);
        var state = State(Row("r1", 120), Row("r3", 3));
        using var document = OfflineAuditImport.ReadDocument(file);

        Assert.Throws<InvalidDataException>(() => OfflineAuditImport.Read(document.RootElement, "other", []));
        var imported = OfflineAuditImport.Read(document.RootElement, state.CreatorName,
            state.Transactions.Values.Concat(state.Expenses.Values));
        Assert.Equal(2, OfflineAuditImport.CountMissing(state, imported));
        Assert.Throws<InvalidDataException>(() => OfflineAuditImport.MergeForAccount(state, imported, "other", dataFile, dataFile));
        // The refused merge leaves the state's two rows as they were.
        Assert.Equal(2, state.Transactions.Count + state.Expenses.Count);

        Assert.Equal(2, OfflineAuditImport.MergeForAccount(state, imported, "MAKER", dataFile, dataFile));
        // Merged rows follow the existing keys, and r2 keeps its UTC time.
        Assert.Equal(new[] { "r1", "r3", "r2" }, state.Transactions.Keys);
        Assert.Equal(nine, state.Transactions["r2"].OccurredAtUtc);
        Assert.Equal(-50, state.Expenses["e1"].Points);
        // Once merged, nothing counts as missing.
        Assert.Equal(0, OfflineAuditImport.CountMissing(state, imported));
    }
}
