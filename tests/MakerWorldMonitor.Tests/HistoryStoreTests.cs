/*
 * Commits MonitorState snapshots through VerifiedHistoryStore inside a temporary profile tree and
 * reads them back. The tests check that a tampered generation blocks reads and commits, and that
 * commits which drop, rewrite or retime saved rows are refused. They also check that verified
 * backups restore history and supply historical times, and that legacy context is parsed from the
 * profile's two log files. Row, State and Audit are imported by the offline import and scan audit
 * tests. Hash is passed wherever the store checksums rows.
 */
using System.Text.Json;
using Xunit;
using static MakerWorldMonitor.VerifiedHistoryStore;

namespace MakerWorldMonitor.Tests;

// Drives the store as MainWindow's SaveState, LoadState and backup paths do. The window's AuditHash
// is the same canonical SHA-256 as ExpenseHash.
public sealed class HistoryStoreTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("history-store-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    private static string Hash(IEnumerable<TransactionRecord> rows) => ExpenseHash(rows);

    /// <summary>
    /// The profile parameter lets a second store sit in another profile under the same account key.
    /// </summary>
    private string DataFile(string profile = "profile") =>
        Path.Combine(folder, profile, "Accounts", "0123456789abcdef", "data-v08.json");

    /// <summary>
    /// Kind follows the sign of points, and TimeBasis is set only when a UTC time is given. Raw
    /// carries the id, so no two rows share it.
    /// </summary>
    internal static TransactionRecord Row(string id, double points, DateTime? utc = null) => new()
    {
        Id = id, Points = points, Name = "Model " + id, Kind = points > 0 ? "boost" : "gift-card",
        Raw = "2026-03-01 10:00 " + id, OccurredAt = new DateTime(2026, 3, 1, 10, 0, 0),
        RecordedAt = new DateTime(2026, 3, 1, 10, 5, 0), OccurredAtUtc = utc, TimeBasis = utc is null ? null : "makerworld-offset"
    };

    /// <summary>
    /// Negative points go to Expenses; zero or positive points go to Transactions. Dictionary.Add
    /// throws on a repeated id.
    /// </summary>
    internal static MonitorState State(params TransactionRecord[] rows)
    {
        var state = new MonitorState { CreatorName = "maker", ImportComplete = true, ImportPage = 1, ImportTotalPages = 1 };
        foreach (var row in rows) (row.Points < 0 ? state.Expenses : state.Transactions).Add(row.Id, row);
        return state;
    }

    // As SaveScanAudit after a complete scan.
    internal static ScanAudit Audit(MonitorState state) => new()
    {
        Account = state.CreatorName, Completed = true, Pages = 1, TransactionCount = state.Transactions.Count,
        Checksum = Hash(state.Transactions.Values), ExpenseCount = state.Expenses.Count,
        ExpenseChecksum = state.Expenses.Count > 0 ? Hash(state.Expenses.Values) : ""
    };

    /// <summary>
    /// A JSON round trip gives a deep copy, so editing a copy's row leaves the committed state's
    /// records untouched.
    /// </summary>
    private static MonitorState Copy(MonitorState state) =>
        JsonSerializer.Deserialize<MonitorState>(JsonSerializer.Serialize(state))!;

    private static void Commit(VerifiedHistoryStore store, MonitorState state)
    {
        Assert.True(store.Commit(state, Audit(state), Hash, out var error), error);
    }

    [Fact]
    public void CommittedRewardsAndExpensesReadBackVerified()
    {
        var store = new VerifiedHistoryStore(DataFile());
        var state = State(Row("r1", 120), Row("r2", 7.5), Row("e1", -50));
        state.LastObservedBalance = 1234.5m;
        Commit(store, state);

        // Reading back keeps key order, the expense sign, the derived OriginalTimestamp and the
        // decimal balance.
        Assert.Equal(ReadResult.Loaded, store.Read(Hash, out var loaded, out var audit));
        Assert.Equal(new[] { "r1", "r2" }, loaded.Transactions.Keys);
        Assert.Equal(-50, loaded.Expenses["e1"].Points);
        Assert.Equal(state.Transactions["r2"].OriginalTimestamp, loaded.Transactions["r2"].OriginalTimestamp);
        Assert.Equal(1234.5m, loaded.LastObservedBalance);
        Assert.True(audit.Completed && audit.ExpenseCount == 1);
    }

    [Fact]
    public void ChangedGenerationIsRefusedAndAVerifiedBackupRestoresIt()
    {
        var store = new VerifiedHistoryStore(DataFile());
        var state = State(Row("r1", 120), Row("e1", -50));
        Commit(store, state);
        string backup = Path.Combine(Path.GetDirectoryName(DataFile())!, "Backups", "data-v08_2026-03-01_120000_000.json");
        Assert.True(store.CreateVerifiedBackup(backup, Hash, out var error), error);

        // After one commit there is exactly one generation copy of the data file under the
        // generations folder.
        string generation = Directory.GetFiles(folder, "data-v08.json", SearchOption.AllDirectories)
            .Single(path => path.Contains(GenerationsName));
        // The replace only matches the indented form with a space after the colon; if it missed,
        // the file would be unchanged and the Blocked check would fail.
        File.WriteAllText(generation, File.ReadAllText(generation).Replace("\"Points\": 120", "\"Points\": 121"));
        Assert.Equal(ReadResult.Blocked, store.Read(Hash, out _, out _));
        Assert.False(store.Commit(state, Audit(state), Hash, out _));

        // Restore needs explicit consent. With consent, the backup's 120 points come back.
        Assert.False(store.RestoreVerifiedBackupWithConsent(backup, Hash, false, out _));
        Assert.True(store.RestoreVerifiedBackupWithConsent(backup, Hash, true, out error), error);
        Assert.Equal(ReadResult.Loaded, store.Read(Hash, out var restored, out _));
        Assert.Equal(120, restored.Transactions["r1"].Points);
    }

    [Fact]
    public void LedgerRefusesACommitThatDropsOrRewritesRows()
    {
        var store = new VerifiedHistoryStore(DataFile());
        var state = State(Row("r1", 120), Row("r2", 8), Row("e1", -50));
        Commit(store, state);

        var dropped = Copy(state);
        dropped.Transactions.Remove("r2");
        var rewritten = Copy(state);
        rewritten.Expenses["e1"].Points = -5;
        var retimed = Copy(state);
        // Giving a row a UTC time it did not have is refused just like changing its points or
        // dropping it.
        retimed.Transactions["r1"].OccurredAtUtc = new DateTime(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc);
        retimed.Transactions["r1"].TimeBasis = "makerworld-offset";
        foreach (var refused in new[] { dropped, rewritten, retimed })
        {
            Assert.False(store.Commit(refused, Audit(refused), Hash, out var error));
            Assert.StartsWith("History regression", error);
        }

        // Adding a row on top of the committed ones is accepted, and the earlier rows stay as they
        // were.
        var grown = Copy(state);
        grown.Transactions.Add("r3", Row("r3", 2));
        Commit(store, grown);
        Assert.Equal(ReadResult.Loaded, store.Read(Hash, out var loaded, out _));
        Assert.Equal(3, loaded.Transactions.Count);
        Assert.Equal(-50, loaded.Expenses["e1"].Points);
    }

    [Fact]
    public void TimeRecoveryFillsVerifiedTimesAndLeavesAmbiguousRowsAlone()
    {
        DateTime nine = new(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc), eight = nine.AddHours(-1);
        // A verified backup of the same account, taken where the rows still carried their offsets.
        var witness = new VerifiedHistoryStore(DataFile("witness"));
        // The witness has UTC times for r1 and r2 only. Its backup goes into the main store's
        // Backups folder.
        Commit(witness, State(Row("r1", 120, nine), Row("r2", 8, nine), Row("r3", 3)));
        string backup = Path.Combine(Path.GetDirectoryName(DataFile())!, "Backups", "data-v08_2026-03-01_120000_000.json");
        Assert.True(witness.CreateVerifiedBackup(backup, Hash, out var error), error);

        var store = new VerifiedHistoryStore(DataFile());
        Commit(store, State(Row("r1", 120), Row("r2", 8), Row("r3", 3)));
        // The authenticated rescan disagrees with the backup about r2.
        var online = new HistoricalTimeRecovery.AuditRows([Row("r2", 8, eight)], []);
        var result = store.RecoverHistoricalTime(Hash, out var migrated, out _, out error, online);

        Assert.Null(error);
        // Only r1 gains a time, with a verified-backup proof. r2 stays empty because the two
        // sources disagree, and r3 stays empty because the backup has no time for it.
        Assert.Equal(new HistoricalTimeResult(0, 1, 1, 1, 1), result);
        Assert.Equal(ReadResult.Loaded, store.Read(Hash, out var loaded, out _));
        Assert.Equal(nine, loaded.Transactions["r1"].OccurredAtUtc);
        Assert.StartsWith("verified-backup-sha256:", loaded.Transactions["r1"].HistoricalTimeProof);
        Assert.Null(loaded.Transactions["r2"].EventInstantUtc);
        Assert.Null(loaded.Transactions["r3"].EventInstantUtc);
        Assert.Equal(nine, migrated!.Transactions["r1"].EventInstantUtc);
        // A second run returns the same tuple except the last field, which drops from 1 to 0.
        Assert.Equal(new HistoricalTimeResult(0, 1, 1, 1, 0), store.RecoverHistoricalTime(Hash, out _, out _, out _, online));
    }

    [Fact]
    public void LegacyContextComesFromTheProfileLogAndNeedsEveryWitness()
    {
        string profile = Path.Combine(folder, "profile"), logs = Path.Combine(profile, "Logs");
        Directory.CreateDirectory(logs);
        string Backup(string stamp) => @"ACCOUNT BACKUP OK: C:\Users\a\AppData\Local\MakerWorld Dashboard\Accounts\0123456789ABCDEF\Backups\data-v08_" + stamp + ".json";
        string[] lines =
        [
            "[2026-02-01 08:00:00] FIX61 REWARD CYCLE MIGRATED: daily accounting follows 22:00 UTC",
            "[2026-02-01 09:00:00] SCAN AUDIT: completed=True pages=3, rows=40, SHA256=" + new string('A', 64) + "; verified generation committed.",
            "[2026-02-01 09:00:02] " + Backup("2026-02-01_090001_500"),
            "[2026-02-05 12:00:01] utc=2026-02-05T12:00:00.2500000Z DIAG48 [LIVE-20260205120000000-7] LEDGER.COMMIT_OK | rewardIds=1; expenses=0; totalRows=41; ledgerToday=3; pointSource=90",
            "[2026-02-06 09:00:00] " + Backup("2026-02-06_085959_000").Replace("0123456789ABCDEF", "fedcba9876543210"),
        ];
        // The older log holds the migration note, the scan audit and the first backup. The current
        // log holds the live commit, a backup under another account key and a later backup for
        // this account.
        File.WriteAllLines(Path.Combine(logs, "MakerWorldMonitor.log.previous"), lines[..3]);
        File.WriteAllLines(Path.Combine(logs, "MakerWorldMonitor.log"), [.. lines[3..], "[2026-02-07 10:00:00] " + Backup("2026-02-07_100000_000")]);

        // The log spells the account key in upper case, yet capture with the lower-case key
        // succeeds.
        var context = LegacyOperatingContext.TryCapture(profile, "0123456789abcdef")!;
        var display = ObdazoTimeZones.DisplayZone;
        // Initial pairs the first backup after the scan audit with its file-name time, read in the
        // display zone, and with the audit's SHA-256.
        Assert.Equal(new LegacyBackupWitness("data-v08_2026-02-01_090001_500.json",
            TimeZoneInfo.ConvertTimeToUtc(new DateTime(2026, 2, 1, 9, 0, 1, 500), display), new string('A', 64)), context.Initial);
        // The backup logged under another account key is skipped in favour of the last one for
        // this account.
        Assert.Equal("data-v08_2026-02-07_100000_000.json", context.LastLegacy.FileName);
        Assert.Equal(new LegacyCommitWitness(41, new DateTime(2026, 2, 5, 12, 0, 0, 250, DateTimeKind.Utc)), context.LastCommit);
        // ObservedSinceUtc is the first log line's stamp, taken as local time.
        Assert.Equal(TimeZoneInfo.ConvertTimeToUtc(new DateTime(2026, 2, 1, 8, 0, 0), TimeZoneInfo.Local), context.ObservedSinceUtc);

        // Without the scan that preceded the first backup there is no context.
        File.WriteAllLines(Path.Combine(logs, "MakerWorldMonitor.log.previous"), [lines[0], lines[2]]);
        Assert.Null(LegacyOperatingContext.TryCapture(profile, "0123456789abcdef"));
    }
}
