using System.Text.Json;
using System.Text.Json.Nodes;

namespace MakerWorldMonitor;

public sealed partial class HiddenMakerWorldEngine : IDisposable
{
    /// <summary>
    /// Re-reads the saved pages 1..N of a first-scan checkpoint, starting on page one, before the
    /// scan resumes. Every page must pass the main loop's acceptance rules and show the saved
    /// signature and rows. Only then is staging restarted and every page staged again as the main
    /// loop stages it; the browser is left on page N, from which the caller advances.
    /// </summary>
    private async Task<CheckpointReplayOutcome> ReplayFirstScanCheckpointAsync(
        FirstScanCheckpoint checkpoint,
        HashSet<string> freshScanPositive,
        HashSet<string> freshScanExpenses,
        HashSet<string> seenBatchSignatures,
        Dictionary<string, int> freshDisplayedContentGroups,
        Dictionary<string, List<string>> knownContentGroups,
        HashSet<string> freshContentOpaqueOccurrences,
        TimeZoneInfo scannedZone,
        Func<bool> sameScanOwner,
        CancellationToken token)
    {
        // Every page's staging batch is built while it is verified, and staging restarts only once
        // all pages have passed, so a page that fails verification never follows a new "start".
        var staged = new List<string>();
        for (var page = 1; page <= checkpoint.Pages.Count; page++)
        {
            var saved = checkpoint.Pages[page - 1];
            if (page > 1)
            {
                if (!await AdvanceTransactionPageAsync(page - 1, checkpoint.Pages[page - 2].Signature, token, 3))
                {
                    App.Log($"FIRST SCAN CHECKPOINT REPLAY: page {page} did not load after {page - 1}; checkpoint kept.");
                    return CheckpointReplayOutcome.Unavailable;
                }
                await Task.Delay(850, token);
            }
            var (rows, signature) = await ReadReplayPageAsync(page, seenBatchSignatures, token);
            // A page read after a sign-in or zone change belongs to no saved scan.
            if (rows == null || !sameScanOwner() || !SameTimeRules(scannedZone, ObdazoTimeZones.TransactionZone))
                return CheckpointReplayOutcome.Unavailable;
            // The saved rows were normalized with the same maps in the same page order, so an
            // unchanged page gives the same ids again.
            try
            {
                TransactionIdentity.NormalizePage(rows, freshDisplayedContentGroups, knownContentGroups, freshContentOpaqueOccurrences);
                TransactionTime.Capture(rows, scannedZone);
            }
            catch (InvalidOperationException ex)
            {
                App.Log($"TRANSACTION IDENTITY AMBIGUOUS: {ex.Message}; checkpoint replay withheld at page {page}");
                return CheckpointReplayOutcome.Unavailable;
            }
            var transactionsJson = rows.ToJsonString();
            if (signature != saved.Signature ||
                transactionsJson != saved.TransactionsJson && !TransactionIdentity.SamePageRepresentation(saved.TransactionsJson, transactionsJson))
            {
                App.Log($"FIRST SCAN CHECKPOINT REPLAY MISMATCH: page {page} of {checkpoint.Pages.Count} differs from the saved page.");
                return page == 1 ? CheckpointReplayOutcome.Shifted : CheckpointReplayOutcome.Stale;
            }
            JsonArray earnedOnly, spendings;
            try { earnedOnly = EarnedOnly(rows); spendings = SpendingOnly(rows); }
            catch (InvalidOperationException ex)
            {
                App.Log($"FIX38 CHECKPOINT EVIDENCE INVALID: {ex.Message}");
                return CheckpointReplayOutcome.Unavailable;
            }
            foreach (var item in rows)
            {
                var id = item?["id"]?.GetValue<string>() ?? "";
                var negative = item is not null && item["points"] is { } points && points.GetValue<double>() < 0;
                if (!(negative ? freshScanExpenses : freshScanPositive).Add(id))
                {
                    App.Log("FRESH SCAN ID COLLISION: refusing saved checkpoint");
                    return CheckpointReplayOutcome.Stale;
                }
            }
            seenBatchSignatures.Add(signature);
            staged.Add($"{{\"transactions\":{earnedOnly.ToJsonString()},\"expenses\":{spendings.ToJsonString()},\"historyScan\":\"progress\",\"importPage\":{page},\"importTotalPages\":{checkpoint.TotalPageHint},\"historyUnique\":{freshScanPositive.Count},\"importComplete\":false,\"dataReady\":true}}");
            applyTransactions($"{{\"transactions\":[],\"historyScan\":\"verify_progress\",\"checkpointVerifiedPages\":{page},\"importComplete\":false}}");
        }

        applyTransactions("{\"transactions\":[],\"historyScan\":\"start\",\"importPage\":0,\"importTotalPages\":0,\"importComplete\":false}");
        foreach (var batch in staged)
        {
            if (!applyTransactions(batch))
            {
                App.Log("FIRST SCAN STAGING REJECTED during checkpoint replay; no verified-history commit.");
                return CheckpointReplayOutcome.Unavailable;
            }
        }
        App.Log($"FIRST SCAN CHECKPOINT REPLAY VALID: {staged.Count} saved pages re-verified and staged, {freshScanPositive.Count} rows; resuming after page {staged.Count}.");
        return CheckpointReplayOutcome.Valid;
    }

    /// <summary>
    /// Reads one saved page under the main loop's acceptance rules: up to 20 reads 850 ms apart,
    /// at most six stale reads of an already staged signature, and, after stale reads or on page
    /// one, a second identical read 650 ms or 1100 ms later. Null rows mean the page never became
    /// ready.
    /// </summary>
    private async Task<(JsonArray? Rows, string Signature)> ReadReplayPageAsync(
        int page, HashSet<string> seenBatchSignatures, CancellationToken token)
    {
        var rejection = "webview-result-absent";
        var staleRechecks = 0;
        for (var attempt = 0; attempt < 20 && !token.IsCancellationRequested; attempt++)
        {
            var read = ObserveReplayPage(await ExecuteJsonAsync(TransactionScanScript), page);
            if (read is { } r)
            {
                rejection = r.Rejection;
                if (r.Ready && r.Rows > 0 && r.Page == page && r.Signature.Length > 0 && seenBatchSignatures.Contains(r.Signature))
                    staleRechecks++;
                var accepted = r.Ready && r.Rows > 0 && r.Rows <= 100 &&
                               (r.Visible == 0 || r.Rows == r.Visible) &&
                               (r.Page == page || r.Page == 0) &&
                               !string.IsNullOrWhiteSpace(r.Signature) &&
                               !seenBatchSignatures.Contains(r.Signature) &&
                               (r.Total == 0 || r.Total >= page);
                if (accepted && (staleRechecks > 0 || page == 1))
                {
                    await Task.Delay(page == 1 ? 1100 : 650, token);
                    accepted = ObserveReplayPage(await ExecuteJsonAsync(TransactionScanScript), page) == r;
                    if (!accepted) rejection = page == 1 ? "first-page-unstable" : "signature-unstable";
                }
                if (accepted) return (JsonNode.Parse(r.RowsJson)!.AsArray(), r.Signature);
            }
            if (staleRechecks >= StaleDomRecoveryPolicy.MaxRechecks) break;
            await Task.Delay(staleRechecks > 0 ? StaleDomRecoveryPolicy.DelayMilliseconds(staleRechecks) : 850, token);
        }
        App.Log($"FIRST SCAN CHECKPOINT REPLAY PAGE NOT READY: page={page}; reason={FailureContext(rejection)}; staleRechecks={staleRechecks}.");
        return (null, "");
    }

    private readonly record struct ReplayPageRead(bool Ready, int Page, int Rows, int Visible, int Total, string Signature, string RowsJson, string Rejection);

    private static ReplayPageRead? ObserveReplayPage(string? json, int page)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            var rows = root.TryGetProperty("transactions", out var rowsNode) && rowsNode.ValueKind == JsonValueKind.Array ? rowsNode : default;
            return new ReplayPageRead(
                root.TryGetProperty("pageReady", out var ready) && ready.ValueKind == JsonValueKind.True,
                root.TryGetProperty("currentPage", out var current) && current.TryGetInt32(out var currentValue) ? currentValue : 0,
                rows.ValueKind == JsonValueKind.Array ? rows.GetArrayLength() : 0,
                root.TryGetProperty("visibleRows", out var visible) && visible.TryGetInt32(out var visibleValue) ? visibleValue : 0,
                root.TryGetProperty("totalPages", out var total) && total.TryGetInt32(out var totalValue) ? totalValue : 0,
                root.TryGetProperty("signature", out var signature) ? signature.GetString() ?? "" : "",
                rows.ValueKind == JsonValueKind.Array ? rows.GetRawText() : "[]",
                PageRejection(root, page));
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            return new ReplayPageRead(false, 0, 0, 0, 0, "", "[]", "invalid-json");
        }
    }
}
