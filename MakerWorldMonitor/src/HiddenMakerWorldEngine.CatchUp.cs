using System.IO;
using System.Text.Json.Nodes;

namespace MakerWorldMonitor;

public sealed partial class HiddenMakerWorldEngine : IDisposable
{
    /// <summary>
    /// One smart catch-up pass: newer pages are read until they overlap the verified history, then
    /// handed to the host in one commit against the ledger generation the pass started from. A
    /// known row with changed content holds the catch-up for review; any other failure retries
    /// later with verified history unchanged.
    /// </summary>
    private async Task RunResumableCatchUpAsync(Func<bool> sameScanOwner, TimeZoneInfo scannedZone, CancellationToken token)
    {
        CatchUpBaseline? baseline = getCatchUpBaseline();
        if (baseline == null)
        {
            ScheduleCatchUpRetry("baseline-unavailable");
            return;
        }
        var catchUp = new ResumableCatchUp(new CatchUpPageSource(this, sameScanOwner, scannedZone), baseline, scannedZone);
        CatchUpResult result = await catchUp.ScanAsync(token);
        if (result.Failure is { } failure)
        {
            if (failure.StartsWith("known-id-content-conflict", StringComparison.Ordinal))
            {
                // The pause is kept in memory and in the review file that CatchUpReviewPending
                // reads; the next full-scan commit removes both. A write failure still leaves
                // this session paused.
                heldCatchUpAccount = baseline.AccountKey;
                heldCatchUpGeneration = baseline.LedgerGeneration;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(historyScanMarker)!);
                    File.WriteAllText(historyScanMarker + ".catchup-review", baseline.LedgerGeneration);
                }
                catch (Exception ex) { App.Log($"SMART CATCH-UP REVIEW WRITE ERROR: {ex.Message}"); }
                transactionHealth.RequireVerification();
                status("HIDDEN ENGINE  •  CATCH-UP PAUSED — LAST VERIFIED HISTORY");
                App.Log($"SMART CATCH-UP HELD FOR REVIEW: reason={failure}; verified history unchanged; NO FULL RESCAN.");
            }
            // A page or size budget that ran out waits the longest step.
            else ScheduleCatchUpRetry(failure, failure.EndsWith("-budget", StringComparison.Ordinal));
        }
        else if (sameScanOwner())
        {
            // The window refuses the batch when its ledger is no longer the generation the pass
            // compared against.
            var batch = new JsonObject
            {
                ["transactions"] = result.Rewards,
                ["expenses"] = result.Expenses,
                ["historyCatchUp"] = "complete",
                ["catchUpGeneration"] = baseline.LedgerGeneration,
                ["hiddenEngine"] = true,
                ["dataReady"] = true
            };
            if (applyTransactions(batch.ToJsonString()))
            {
                MarkCatchUpComplete();
                catchUp.DiscardCheckpoint();
                status("HIDDEN ENGINE  •  CATCH-UP COMPLETE");
                App.Log($"SMART CATCH-UP COMPLETE: pages={result.Pages}, knownOverlap={result.KnownOverlap}, "
                    + $"new={result.AddedIds.Count}; durable acknowledgement received.");
            }
            else ScheduleCatchUpRetry("catch-up-commit-rejected");
        }
        // Leave the browser on the canonical first page, as the full scan does.
        await NavigateAsync(TransactionsUrl, token, true);
    }
}
