/*
 * Runs the catch-up scan against an in-memory source of five pages of scan-script JSON: one page
 * of new rows, then four pages holding the saved rows in order. Every scan runs over the same
 * temporary folder, so a checkpoint staged by one scan is seen by the next. The remaining tests
 * call page parsing, the first-scan checkpoint file and the live batch validator directly.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace MakerWorldMonitor.Tests;

// The smart catch-up scan over pages read as CatchUpPageSource reads them (CatchUpPage.Read of the
// scan script's result), the first-scan checkpoint, and the live batch check.
public sealed class CatchUpScanTests : IDisposable
{
    /// <summary>
    /// Each test gets its own folder. Checkpoint and conflict files land here and are deleted on
    /// Dispose.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("catch-up-scan-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// pointsExact is written with the invariant culture, so the exact text does not depend on the
    /// machine's culture. The hour is padded to two digits.
    /// </summary>
    private static JsonObject Json(string id, int hour, double points = 5) => new()
    {
        ["id"] = id, ["name"] = "Model " + id, ["points"] = points,
        ["pointsExact"] = points.ToString(CultureInfo.InvariantCulture),
        ["occurredAt"] = $"2026-03-01T{hour:00}:00:00", ["kind"] = "boost", ["raw"] = "reward " + id
    };

    /// <summary>
    /// Matches Json field for field, so a page row and its saved row agree unless a test changes
    /// one of them.
    /// </summary>
    private static TransactionRecord Known(string id, int hour) => new()
    {
        Id = id, Name = "Model " + id, Points = 5, Kind = "boost", Raw = "reward " + id,
        OccurredAt = new DateTime(2026, 3, 1, hour, 0, 0)
    };

    // As TransactionScanScript reports a middle page of five.
    private static string PageJson(int number, params JsonObject[] rows) => new JsonObject
    {
        ["pageReady"] = true, ["transactions"] = new JsonArray(rows), ["visibleRows"] = rows.Length,
        ["currentPage"] = number, ["totalPages"] = 5, ["numericPageCount"] = 5, ["nextAvailable"] = true,
        ["numericNextAvailable"] = number < 5, ["forwardEllipsis"] = false,
        ["signature"] = string.Join("|", rows.Select(r => (string)r["id"]!)),
        ["diagnostic"] = new JsonObject { ["unreadable"] = null }
    }.ToJsonString();

    /// <summary>
    /// AdvanceAsync allows another page only while the current number is below the page count.
    /// ReadStableAsync records the highest page asked for and returns null for the page numbered
    /// unavailable. The default 0 matches no page, since pages are numbered from 1.
    /// </summary>
    private sealed class Source(string[] pages, int unavailable = 0) : ICatchUpPageSource
    {
        internal int Furthest;
        public bool IsCurrent => true;
        public Task OpenFirstAsync(CancellationToken token) => Task.CompletedTask;
        public Task<bool> AdvanceAsync(CatchUpPage current, CancellationToken token) => Task.FromResult(current.Number < pages.Length);
        public Task<CatchUpPage> ReadStableAsync(int page, CancellationToken token)
        {
            Furthest = Math.Max(Furthest, page);
            return Task.FromResult(page == unavailable ? null! : CatchUpPage.Read(pages[page - 1], page)!);
        }
        public Task YieldBatchAsync(int pages, CancellationToken token) => Task.CompletedTask;
    }

    private static readonly TransactionRecord[] Saved =
        [Known("k1", 10), Known("k2", 9), Known("k3", 8), Known("k4", 7), Known("k5", 6), Known("k6", 5), Known("k7", 4), Known("k8", 3)];

    /// <summary>
    /// Page 1 holds two rows newer than anything saved, and pages 2 to 5 repeat Saved in order.
    /// changedK1 replaces page 2's first row.
    /// </summary>
    private static string[] Pages(JsonObject? changedK1 = null) =>
    [
        PageJson(1, Json("n1", 12), Json("n2", 11)), PageJson(2, changedK1 ?? Json("k1", 10), Json("k2", 9)),
        PageJson(3, Json("k3", 8), Json("k4", 7)), PageJson(4, Json("k5", 6), Json("k6", 5)), PageJson(5, Json("k7", 4), Json("k8", 3))
    ];

    private CatchUpBaseline Baseline => new(folder, "0123456789abcdef", "0123456789abcdef0123456789abcdef", Saved, false);

    /// <summary>
    /// A fresh ResumableCatchUp is built for each call, but always over the same folder.
    /// </summary>
    private Task<CatchUpResult> Scan(Source source) => new ResumableCatchUp(source, Baseline, TimeZoneInfo.Utc).ScanAsync(CancellationToken.None);

    [Fact]
    public async Task CatchUpStopsAtTheVerifiedOverlapWithTheSavedHistory()
    {
        var source = new Source(Pages());
        CatchUpResult result = await Scan(source);

        Assert.Null(result.Failure);
        // By page 4, the saved rows k1 to k6 have matched in order. The scan stops there, so page
        // 5 is never requested and only n1 and n2 are returned.
        Assert.Equal(4, result.Pages);
        Assert.Equal(4, source.Furthest);
        Assert.Equal(new[] { "n1", "n2" }, result.Rewards.Select(r => (string)r!["id"]!));
        Assert.Empty(result.Expenses);
    }

    [Fact]
    public async Task CatchUpResumesFromItsCheckpointAfterAnInterruption()
    {
        // Page 3 reads as null after pages 1 and 2 were read.
        CatchUpResult interrupted = await Scan(new Source(Pages(), unavailable: 3));
        Assert.Equal("pagination-or-dom-unavailable", interrupted.Failure);
        var anchor = new CatchUpAnchor(Baseline.AccountKey, Baseline.LedgerGeneration, ResumableCatchUp.SourceTimeRules(TimeZoneInfo.Utc));
        var checkpoint = new CatchUpCheckpoint(folder);
        Assert.Equal(new[] { CatchUpPage.Read(Pages()[0], 1), CatchUpPage.Read(Pages()[1], 2) }, checkpoint.Load(anchor));

        // The resumed scan adds exactly the two new rows.
        CatchUpResult resumed = await Scan(new Source(Pages()));
        Assert.Null(resumed.Failure);
        Assert.Equal(2, resumed.AddedIds.Count);

        // A stage made against another ledger generation is dropped.
        Assert.Empty(checkpoint.Load(anchor with { LedgerGeneration = "ffffffffffffffffffffffffffffffff" }));
        Assert.Empty(checkpoint.Load(anchor));
    }

    [Fact]
    public async Task CatchUpRefusesAPageWhoseKnownRowChangedContent()
    {
        // Only k1's points differ (6 instead of 5). The refusal also withholds n1 and n2 and
        // writes a conflict file.
        CatchUpResult result = await Scan(new Source(Pages(changedK1: Json("k1", 10, points: 6))));

        Assert.Equal("known-id-content-conflict", result.Failure);
        Assert.Empty(result.Rewards);
        Assert.True(File.Exists(Path.Combine(folder, "smart-catch-up-v76.conflict.json")));
    }

    [Fact]
    public void CatchUpPageReadRefusesPagesTheScanWouldNotAccept()
    {
        string page = PageJson(2, Json("k1", 10));
        Assert.Equal(CatchUpPage.Read(page, 2), CatchUpPage.Read(page, 2));
        // Read returns null rather than throwing when currentPage differs from the requested page,
        // when pageReady is false, when a row is reported unreadable, or when the JSON is cut off.
        Assert.Null(CatchUpPage.Read(page, 3));
        Assert.Null(CatchUpPage.Read(page.Replace("\"pageReady\":true", "\"pageReady\":false"), 2));
        Assert.Null(CatchUpPage.Read(page.Replace("\"unreadable\":null", "\"unreadable\":{\"row\":1}"), 2));
        Assert.Null(CatchUpPage.Read("{\"pageReady\":", 2));
    }

    [Fact]
    public void FirstScanCheckpointResumesOnlyForItsOwnerAndPages()
    {
        const string owner = "0123456789abcdef";
        string marker = Path.Combine(folder, "history-scan");
        FirstScanCheckpoint Staged() => new()
        {
            AccountKey = owner, StartedUtc = DateTime.UtcNow, BaselineRows = 2, TotalPageHint = 3,
            Pages = { new FirstScanPage { Page = 1, Signature = "n1|n2", TransactionsJson = new JsonArray(Json("n1", 12), Json("n2", 11)).ToJsonString() } }
        };
        Assert.True(Staged().Save(marker));
        Assert.Equal("n1|n2", FirstScanCheckpoint.Load(marker, owner)!.Pages.Single().Signature);
        Assert.Null(FirstScanCheckpoint.Load(marker, "fedcba9876543210"));

        Assert.True(Staged().Save(marker));
        string file = FirstScanCheckpoint.PathFor(marker);
        // Editing the stored signature so that it no longer names the staged rows makes Load
        // refuse the whole checkpoint.
        File.WriteAllText(file, File.ReadAllText(file).Replace("n1|n2", "n1|n3"));
        Assert.Null(FirstScanCheckpoint.Load(marker, owner));
    }

    [Fact]
    public void LiveBatchValidatorAcceptsCompleteRowsAndRejectsTheBatchForOneBadRow()
    {
        static JsonElement Batch(params JsonObject[] rows) => JsonDocument.Parse(new JsonArray(rows).ToJsonString()).RootElement;
        // A negative amount passes. A duplicate id, or an exact points text of 0, rejects the
        // whole batch, even though the other row is valid.
        TransactionBatchValidator.Validate(Batch(Json("n1", 12), Json("n2", 11, points: -3)));

        Assert.Throws<InvalidDataException>(() => TransactionBatchValidator.Validate(Batch(Json("n1", 12), Json("n1", 11))));
        JsonObject zero = Json("n2", 11, points: 0.001);
        zero["pointsExact"] = "0";
        Assert.Throws<InvalidDataException>(() => TransactionBatchValidator.Validate(Batch(Json("n1", 12), zero)));
    }
}
