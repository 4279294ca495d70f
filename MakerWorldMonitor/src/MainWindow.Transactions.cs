/*
 * Takes one JSON message about reward and spending history, checks it, folds it into the shared
 * account state under stateLock, saves it, and then refreshes the window and queues reward alerts
 * on the UI thread. Rows go either straight into state.Transactions and state.Expenses or, while a
 * full history scan is in its "progress" phase, into the pendingFullScan staging maps. Those maps
 * are merged into the ledger only when a scan-complete message matches the staged counts and page
 * totals. Scan phase, page counters, checkpoint fields and pagination hints live in window fields
 * shared with the rest of the class, so later messages rely on what earlier ones set: a "start"
 * phase must create the staging maps before "progress" rows can be staged. The return value is
 * true only when no check refused the message, any needed save succeeded and, for a final scan,
 * the snapshot read back from disk matches the committed audit.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Microsoft.Win32;
using WinForms = System.Windows.Forms;
using Drawing = System.Drawing;

namespace MakerWorldMonitor;

public partial class MainWindow : Window
{
    private bool ApplyTransactions(string body)
    {
        // Both refusals happen before parsing, so nothing is read or changed once shutdown has
        // begun or while an account identity conflict is unresolved; only the identity case writes
        // a log line.
        if (shutdownRequested) return false;
        if (IdentityConflictPending) { App.Log("ACCOUNT IDENTITY: transaction updates blocked pending verified account resolution"); return false; }
        // Marks that in-memory state may have been touched, so the catch block knows whether to
        // roll back; it turns true once the lock is entered and false again after a successful
        // save.
        var changed = false;
        try
        {
            // The JsonDocument is disposed when the try block ends, and every JsonElement taken
            // from root is only valid until then, which is why row data is copied into
            // TransactionRecord objects rather than kept as elements.
            using var doc = JsonDocument.Parse(body);
            var root = doc.RootElement;
            // Structural validation runs before the lock; a throw from here or from the sign
            // checks below lands in the catch while changed is still false, so nothing is rolled
            // back.
            if (root.TryGetProperty("transactions", out var validatingTransactions)) TransactionBatchValidator.Validate(validatingTransactions);
            if (root.TryGetProperty("expenses", out var validatingExpenses))
            {
                TransactionBatchValidator.Validate(validatingExpenses);
                // Ids of the earned rows in the same message are collected so an expense cannot
                // share an id with a reward in one batch; with no transactions array the set is
                // empty, and an element without "id" makes GetProperty throw.
                var positiveIds = root.TryGetProperty("transactions", out var paired) && paired.ValueKind == JsonValueKind.Array
                    ? paired.EnumerateArray().Select(e => e.GetProperty("id").GetString()).ToHashSet(StringComparer.Ordinal)
                    : new HashSet<string?>(StringComparer.Ordinal);
                // Every expense must be strictly negative: an expense with points 0 or 5 refuses
                // the batch, while -5 passes unless its id also appears among the earned rows.
                foreach (var expense in validatingExpenses.EnumerateArray())
                    if (expense.GetProperty("points").GetDouble() >= 0d || positiveIds.Contains(expense.GetProperty("id").GetString()))
                        throw new InvalidDataException("Expense batch contains nonnegative or overlapping transaction");
            }
            // The mirror rule for earned rows: any negative amount refuses the whole message, so
            // the sign alone keeps the two ledgers apart before anything is stored.
            if (root.TryGetProperty("transactions", out var checkedTransactions) && checkedTransactions.ValueKind == JsonValueKind.Array &&
                checkedTransactions.EnumerateArray().Any(e => e.GetProperty("points").GetDouble() < 0d))
                throw new InvalidDataException("Signed spending cannot enter earned-reward batches");
            int expensesAdded = 0;
            int expensesEnriched = 0;
            int added = 0;
            int enriched = 0;
            var liveEvents = new List<TransactionRecord>();
            var recoveredCatchUpRewards = new List<TransactionRecord>();
            // Taken before any change, so later steps know whether the import was already complete
            // when the message arrived; it decides whether new rows raise alerts and is restored
            // when a final scan is rejected.
            var wasComplete = state.ImportComplete;
            // Only a historyCatchUp value that is exactly the string "complete" marks a catch-up
            // batch, whose new rewards are summarised after the commit instead of being announced
            // one by one.
            var catchUpBatch = root.TryGetProperty("historyCatchUp", out var catchUpFlag) &&
                catchUpFlag.ValueKind == JsonValueKind.String && catchUpFlag.GetString() == "complete";
            // The generation is read only for catch-up batches and later handed to SaveState;
            // GetString throws for a non-string value, which ends in the catch.
            var catchUpGeneration = catchUpBatch && root.TryGetProperty("catchUpGeneration", out var generationValue)
                ? generationValue.GetString()
                : null;
            // With hiddenEngine true, a catch-up batch is dropped with false before any state is
            // touched unless its generation is exactly 32 hex digits; a 31-character value or one
            // containing a non-hex letter ends here.
            if (catchUpBatch && root.TryGetProperty("hiddenEngine", out var hiddenValue) && hiddenValue.ValueKind == JsonValueKind.True &&
                (catchUpGeneration is not { Length: 32 } || !catchUpGeneration.All(Uri.IsHexDigit))) return false;
            // Set under the lock for the in-progress phases; while true, the daily cache is not
            // rebuilt, live rows are not saved and the data screens are not refreshed.
            var scanProgress = false;
            // Becomes true only when a staged full scan is merged into the ledger; it forces the
            // save below and switches the final return to the on-disk comparison.
            bool snapshotCommitted = false;
            HistoricalTimeRecovery.AuditRows? authenticatedTimeAudit = null;
            // Only a message whose historyScan is "complete" takes the merge path for the staging
            // maps.
            var finalHistoryScan = root.TryGetProperty("historyScan", out var finalPhase) && finalPhase.ValueKind == JsonValueKind.String &&
                finalPhase.GetString() == "complete";
            lock (stateLock)
            {
                // Existing rows of both ledgers are passed so incoming content can be compared
                // with what is stored; doing this inside the lock keeps the stored rows from
                // changing between this check and the merge.
                var expectedByCanonical = state.Transactions.Values.Concat(state.Expenses.Values).ToArray();
                if (root.TryGetProperty("transactions", out var txCandidates)) TransactionBatchValidator.ValidateExistingContent(txCandidates, expectedByCanonical);
                if (root.TryGetProperty("expenses", out var expenseCandidates)) TransactionBatchValidator.ValidateExistingContent(expenseCandidates, expectedByCanonical);
                // Set before the first change under the lock; from here on an exception makes the
                // catch call RollBackFailedSave.
                changed = true;
                if (root.TryGetProperty("historyScan", out var phase) && phase.ValueKind == JsonValueKind.String)
                {
                    // The phase persists in historyAuditPhase across messages; a message without
                    // historyScan keeps the previous phase, and fields such as importPage are read
                    // against it.
                    historyAuditPhase = phase.GetString() ?? "waiting";
                    // A manual pause discards both staging maps and the checkpoint progress, so
                    // scanning must begin again with "start"; the committed ledger is untouched.
                    if (historyAuditPhase == "manual_paused")
                    {
                        pendingFullScan = null;
                        pendingFullScanExpenses = null;
                        this.scanVerifyingCheckpoint = false;
                        this.scanCheckpointVerifiedPages = this.scanCheckpointVerifyTarget = 0;
                        this.manualAuditPauseReason = root.TryGetProperty("scanPauseReason", out var reason) && reason.ValueKind == JsonValueKind.String
                            ? reason.GetString() ?? "" : "";
                        scanDockCompletionUntilUtc = DateTime.MinValue;
                        App.Log("RESCAN UI: interrupted/manual-only; verified snapshot and checksum still displayed.");
                    }
                    else if (historyAuditPhase == "start") manualAuditPauseReason = "";
                    // These six phases count as a scan still running; "complete", "manual_paused",
                    // "reconcile_diff" and "waiting" do not.
                    scanProgress = historyAuditPhase is "start" or "progress" or "incomplete" or "resume" or "verify_progress" or "retry_wait";
                    // Only the staged-row count and retry time change here; negative counts clamp
                    // to 0 and an unparseable retryAfterUtc keeps the previous scanRetryAfterUtc.
                    if (historyAuditPhase == "retry_wait")
                    {
                        if (root.TryGetProperty("checkpointTransactions", out var checkpointCount) && checkpointCount.TryGetInt32(out var checkpointRows))
                            scanCheckpointStagedTransactions = Math.Max(0, checkpointRows);
                        if (root.TryGetProperty("retryAfterUtc", out var retryAfter) && retryAfter.ValueKind == JsonValueKind.String &&
                            DateTime.TryParse(retryAfter.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var retryUtc))
                            scanRetryAfterUtc = retryUtc.ToUniversalTime();
                    }
                    else if (historyAuditPhase == "resume")
                    {
                        // Resuming starts checkpoint verification from zero verified pages; the
                        // target comes from checkpointPages, with a missing or negative value
                        // giving 0.
                        this.scanVerifyingCheckpoint = true;
                        this.scanCheckpointVerifiedPages = 0;
                        this.scanCheckpointVerifyTarget = root.TryGetProperty("checkpointPages", out var pages) && pages.TryGetInt32(out var checkpointPages) ? Math.Max(0, checkpointPages) : 0;
                        this.scanCheckpointStagedTransactions = root.TryGetProperty("checkpointTransactions", out var txCount) && txCount.TryGetInt32(out var checkpointTxCount) ? Math.Max(0, checkpointTxCount) : 0;
                    }
                    else if (historyAuditPhase == "verify_progress" && this.scanVerifyingCheckpoint)
                    {
                        // Progress is clamped to the target, so a reported 15 with target 12 shows
                        // 12 and -3 shows 0; it is ignored unless a resume has set
                        // scanVerifyingCheckpoint.
                        if (root.TryGetProperty("checkpointVerifiedPages", out var verified) && verified.TryGetInt32(out var verifiedPages))
                            this.scanCheckpointVerifiedPages = Math.Clamp(verifiedPages, 0, this.scanCheckpointVerifyTarget);
                    }
                    else if (historyAuditPhase == "start" && this.scanVerifyingCheckpoint)
                    {
                        // A fresh start abandons any checkpoint verification still in flight.
                        this.scanVerifyingCheckpoint = false;
                        this.scanCheckpointVerifiedPages = 0;
                    }
                    else if (historyAuditPhase == "complete")
                    {
                        this.scanVerifyingCheckpoint = false;
                        this.scanCheckpointStagedTransactions = this.scanCheckpointVerifiedPages = this.scanCheckpointVerifyTarget = 0;
                    }
                    if (historyAuditPhase == "start")
                    {
                        // Start resets the counters the final commit compares against and creates
                        // empty staging maps; without a start, pendingFullScan stays null and
                        // "progress" rows go straight into the live ledger.
                        historyAuditPage = 0;
                        historyAuditUnique = 0;
                        pendingFullScan = new(StringComparer.Ordinal);
                        pendingFullScanExpenses = new(StringComparer.Ordinal);
                        historyAuditExpenseUnique = 0;
                        // Stored import progress is reset only while the first import has never
                        // finished, so a completed import keeps its page figures on screen during
                        // a rescan.
                        if (!state.ImportComplete)
                        {
                            state.ImportPage = 0;
                            state.ImportTotalPages = 0;
                        }
                        historyAuditTotalPages = 0;
                    }
                }

                // Only an integer from 1 to 999,999 is taken; zero, negatives, huge values or a
                // non-integer leave the hint unchanged.
                if (root.TryGetProperty("livePaginationHint", out var hint) &&
                    hint.TryGetInt32(out var onlinePageMax) && onlinePageMax > 0 && onlinePageMax < 1_000_000)
                {
                    // A visible-pagination hint, not an authenticated total and not a
                    // replacement for the verified full-scan page count.
                    livePaginationHint = onlinePageMax;
                    livePaginationObservedUtc = DateTime.UtcNow;
                    // The observed count reaches the auxiliary state only when an account file
                    // exists, the import is complete, a scan audit exists and writes are allowed;
                    // a changed count is logged and saved, an unchanged one only refreshes its
                    // timestamp in memory.
                    if (accountDataFile != null && state.ImportComplete && lastScanAudit != null && !stateWriteBlocked && !IdentityConflictPending)
                    {
                        if (state.LastObservedOnlinePages != onlinePageMax)
                        {
                            App.Log($"PAGINATION FIX41: online pages {state.LastObservedOnlinePages}->{onlinePageMax}; full-scan pages remain {lastScanAudit.Pages}; no automatic RESCAN.");
                            state.LastObservedOnlinePages = onlinePageMax;
                            state.LastObservedOnlinePagesUtc = livePaginationObservedUtc;
                            auxiliaryStateDirty = true;
                            SaveAuxiliaryState();
                        }
                        else state.LastObservedOnlinePagesUtc = livePaginationObservedUtc;
                    }
                    App.Log($"LIVE PAGINATION HINT: {onlinePageMax} visible numeric page maximum (verified full scan remains {lastScanAudit?.Pages.ToString() ?? "—"}).");
                }

                if (root.TryGetProperty("importPage", out var ipage) && ipage.TryGetInt32(out var pageValue))
                {
                    // Do not let live pages displace an earlier verified import's UI floor.
                    if (!state.ImportComplete) state.ImportPage = pageValue;
                    // While the phase is still "waiting", live page numbers do not move the scan
                    // progress counter.
                    if (historyAuditPhase != "waiting")
                        historyAuditPage = pageValue;
                }

                // Unlike the page number, the total always updates historyAuditTotalPages, which
                // the final commit requires to equal historyAuditPage.
                if (root.TryGetProperty("importTotalPages", out var itotal) && itotal.TryGetInt32(out var totalValue))
                {
                    if (!state.ImportComplete) state.ImportTotalPages = totalValue;
                    historyAuditTotalPages = totalValue;
                }

                    // historyUnique and historyExpenseUnique become the exact row counts the
                    // staging maps must hold when the scan completes.
                    if (root.TryGetProperty("historyUnique", out var uniq) && uniq.TryGetInt32(out var uniqValue))
                        historyAuditUnique = uniqValue;
                    if (root.TryGetProperty("historyExpenseUnique", out var expenseUniq) && expenseUniq.TryGetInt32(out var expenseValue))
                        historyAuditExpenseUnique = expenseValue;
                    if (root.TryGetProperty("historyMinimum", out var minimum) && minimum.TryGetInt32(out var minimumValue))
                        historyAuditMinimum = minimumValue;

                // Guard against a late live heartbeat. Once the scan reports completion,
                // WebView may deliver a normal "dataReady" batch for the same full transaction
                // list. That batch must not clear the "complete" phase or relabel transactions as
                // "live"; otherwise the UI can miss the one-time completion state entirely.
                if (root.TryGetProperty("importComplete", out var icomplete) &&
                    icomplete.ValueKind is JsonValueKind.True or JsonValueKind.False &&
                    historyAuditPhase != "progress" && historyAuditPhase != "start" && historyAuditPhase != "complete" && historyAuditPhase != "reconcile_diff")
                    // Transaction arrays may follow an in-loop coverage record; do not let
                    // this older metadata erase its authenticated non-empty completion.
                    state.ImportComplete = icomplete.GetBoolean() || state.ImportComplete;

                // Each earned row with a non-blank id either creates a record in the chosen buffer
                // or fills empty fields of the record already there; rows with a blank or missing
                // id are skipped without a log.
                if (root.TryGetProperty("transactions", out var txs) && txs.ValueKind == JsonValueKind.Array)
                    foreach (var item in txs.EnumerateArray())
                    {
                        var id = item.TryGetProperty("id", out var idValue) ? idValue.GetString() ?? "" : "";
                        if (string.IsNullOrWhiteSpace(id)) continue;
                        var name = item.TryGetProperty("name", out var nameValue) ? nameValue.GetString() ?? "" : "";
                        // Points keeps the double read from JSON and SourcePoints the exact amount
                        // from PointAmounts.Transaction; a row without "points" makes GetProperty
                        // throw and fails the whole message.
                        var incomingPointsExact = PointAmounts.Transaction(item);
                        var pts = item.GetProperty("points").GetDouble();
                        var raw = item.TryGetProperty("raw", out var rawValue) ? rawValue.GetString() ?? "" : "";
                        var kind = item.TryGetProperty("kind", out var kindValue) ? kindValue.GetString() ?? "" : "";
                        DateTime incomingTime = DateTime.MinValue;
                        // A missing or unparseable occurredAt leaves DateTime.MinValue, which the
                        // enrichment branch treats as unknown and may fill from a later row.
                        if (item.TryGetProperty("occurredAt", out var timeValue))
                            DateTime.TryParse(timeValue.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out incomingTime);

                        // A scan never mutates the active ledger. Rows first populate a
                        // candidate map; if the complete pass does not commit, no partial
                        // backfill alters statistics or the daily cache.
                        var buffer = (pendingFullScan != null && historyAuditPhase == "progress") ? pendingFullScan : state.Transactions;
                        // Rows go to the staging map only in the "progress" phase; in every other
                        // phase they enter the live ledger even while staging maps exist. A
                        // repeated id, also within one message, takes the else branch instead of
                        // being added twice.
                        if (!buffer.TryGetValue(id, out var existingTx))
                        {
                            var tx = new TransactionRecord
                            {
                                Id = id,
                                Name = name,
                                Points = pts,
                                SourcePoints = incomingPointsExact,
                                Raw = raw,
                                Kind = kind,
                                OccurredAt = incomingTime,
                                RecordedAt = DateTime.Now
                            };
                            TransactionTime.ReadEvidence(item, tx);
                            buffer[id] = tx;
                            // Counts rows new to the chosen buffer, staged ones included; it later
                            // decides whether a save, a diagnostic and a UI refresh happen.
                            added++;
                            // Neither alert list is filled during the first import or while rows
                            // are staged, so a bulk import or rescan announces no single row.
                            if (pendingFullScan == null && wasComplete && catchUpBatch && pts > 0)
                                // Announced only after the durable commit, never per page.
                                recoveredCatchUpRewards.Add(tx);
                            else if (pendingFullScan == null && wasComplete && !catchUpBatch &&
                                tx.EventInstantUtc is { } incomingUtc &&
                                RewardNotificationPolicy.ShouldQueueNewEvent(incomingUtc, DateTime.UtcNow, catchUpBatch, CanShowAutomaticDesktopNotification))
                                // Only a new live reward whose event time the notification policy
                                // accepts queues a post-commit alert. Without a timestamp the record
                                // still commits but queues nothing.
                                liveEvents.Add(tx);
                        }
                        else
                        {
                            // Enrichment only fills blanks: an empty name, kind or raw text, zero
                            // points or a MinValue time; a stored non-empty value is never
                            // replaced, so a later row with other points for the same id leaves
                            // the first amount.
                            var recordChanged = false;
                            if (string.IsNullOrWhiteSpace(existingTx.Name) && !string.IsNullOrWhiteSpace(name)) { existingTx.Name = name; recordChanged = true; }
                            // Points and SourcePoints are replaced together so both amounts come
                            // from the same row.
                            if (existingTx.Points == 0 && pts != 0) { existingTx.Points = pts; existingTx.SourcePoints = incomingPointsExact; recordChanged = true; }
                            if (existingTx.OccurredAt == DateTime.MinValue && incomingTime != DateTime.MinValue) { existingTx.OccurredAt = incomingTime; recordChanged = true; }
                            if (string.IsNullOrWhiteSpace(existingTx.Kind) && !string.IsNullOrWhiteSpace(kind)) { existingTx.Kind = kind; recordChanged = true; }
                            if (string.IsNullOrWhiteSpace(existingTx.Raw) && !string.IsNullOrWhiteSpace(raw)) { existingTx.Raw = raw; recordChanged = true; }
                            if (recordChanged) enriched++;
                        }
                    }

                if (root.TryGetProperty("expenses", out var outgoing) && outgoing.ValueKind == JsonValueKind.Array)
                {
                    // Same buffer rule as for earned rows: staging only while the phase is
                    // "progress" and the expense staging map exists.
                    var expenseBuffer = pendingFullScanExpenses != null && historyAuditPhase == "progress"
                        ? pendingFullScanExpenses : state.Expenses;
                    foreach (var item in outgoing.EnumerateArray())
                    {
                        var id = item.GetProperty("id").GetString()!;
                        var exactPointsInteger = PointAmounts.Transaction(item);
                        // Whatever sign arrives, the stored amount is negative: both 12 and -12
                        // are stored as -12, while SourcePoints keeps the exact amount from
                        // PointAmounts.Transaction.
                        var storedSigned = -Math.Abs(item.GetProperty("points").GetDouble());
                        // A signed legacy spending row already stored with the rewards is kept as it is.
                        if (pendingFullScanExpenses == null &&
                            state.Transactions.TryGetValue(id, out var legacyExpense) && legacyExpense.Points < 0)
                            continue;
                        // A repeated id is skipped only if the exact amount matches and either the
                        // raw text is identical or TransactionIdentity.EquivalentReceipt accepts
                        // it; any other repeat throws, which fails the whole message and rolls it
                        // back in the catch.
                        if (expenseBuffer.TryGetValue(id, out var existingExpense2))
                        {
                            // A canonical ID may recur more than once on one provider page;
                            // an identical repeat is skipped.
                            if (existingExpense2.ExactPoints == exactPointsInteger &&
                                (existingExpense2.Raw == item.GetProperty("raw").GetString() ||
                                 TransactionIdentity.EquivalentReceipt(existingExpense2, item)))
                                continue;
                            throw new InvalidDataException("Conflicting spending ID; refusing transaction batch");
                        }
                        var occurredText = item.GetProperty("occurredAt").GetString();
                        // The time must match this exact pattern with no fraction or zone; other
                        // text, such as a value ending in Z, leaves MinValue. Unlike earned rows,
                        // expenses need name, raw, kind and occurredAt, and a missing one throws.
                        DateTime.TryParseExact(occurredText, "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expenseTime);
                        var expense = new TransactionRecord
                        {
                            Id = id,
                            Points = storedSigned,
                            SourcePoints = exactPointsInteger,
                            Name = item.GetProperty("name").GetString() ?? "",
                            Raw = item.GetProperty("raw").GetString() ?? "",
                            Kind = item.GetProperty("kind").GetString() ?? "",
                            OccurredAt = expenseTime,
                            RecordedAt = DateTime.Now
                        };
                        TransactionTime.ReadEvidence(item, expense);
                        // Add is used rather than the indexer because the repeat check above has
                        // already dealt with every known id in this buffer.
                        expenseBuffer.Add(id, expense);
                        expensesAdded++;
                    }
                }

                // The staged maps become the ledger only if the scan reached its last page (page
                // above 0 and equal to the total), the staged reward and expense counts equal
                // historyUnique and historyExpenseUnique exactly, and the snapshot is non-empty or
                // emptyCommit holds; page 40 of 40 with 812 staged rows against a reported 812
                // commits, while 39 of 40 or 811 rows is rejected.
                if (finalHistoryScan && pendingFullScan != null)
                {
                    // A payload without a boolean keeps the old client's fail-closed behavior.
                    var emptyProofClaim = root.TryGetProperty("emptyHistoryVerified", out var emptyProof) &&
                        emptyProof.ValueKind == JsonValueKind.True;
                    // An empty scan can commit only when both staging maps exist and
                    // EmptyHistoryPolicy.CanCommitEmpty accepts the claim together with the staged
                    // and stored counts and the page position.
                    bool emptyCommit = pendingFullScanExpenses != null && EmptyHistoryPolicy.CanCommitEmpty(
                        emptyProofClaim, pendingFullScan.Count, pendingFullScanExpenses.Count,
                        state.Transactions.Count, state.Expenses.Count, historyAuditPage, historyAuditTotalPages);
                    // A positive authenticated balance must not be contradicted by a
                    // momentarily empty staging map. Empty commits only after the separate dynamic guard.
                    if (historyAuditPage > 0 && historyAuditPage == historyAuditTotalPages &&
                        pendingFullScanExpenses != null &&
                        ((pendingFullScan.Count + pendingFullScanExpenses.Count) > 0 || emptyCommit) &&
                        pendingFullScan.Count == historyAuditUnique && pendingFullScanExpenses.Count == historyAuditExpenseUnique)
                    {
                        // Time recovery input is gathered only on a rescan of an already complete
                        // import that the message flags as authenticated; it holds the staged
                        // records from before the merge and is applied only after the save
                        // succeeds.
                        if (wasComplete && root.TryGetProperty("authenticatedTimeAudit", out var timeAuditFlag) &&
                            timeAuditFlag.ValueKind == JsonValueKind.True)
                            authenticatedTimeAudit = new HistoricalTimeRecovery.AuditRows(
                                pendingFullScan.Values.ToArray(), pendingFullScanExpenses.Values.ToArray());
                        // Reconciliation, not destructive replacement: preserve rows absent from
                        // an otherwise consistent/verified account API snapshot.
                        var merged = new Dictionary<string, TransactionRecord>(state.Transactions, StringComparer.Ordinal);
                        var retained = 0;
                        // Existing rows are counted per TransactionIdentity.Key, and for each key
                        // only the staged rows beyond that count are added; if the ledger holds
                        // two rows with a key and the scan stages three, the first two staged rows
                        // are skipped and the third is added.
                        var knownCounts = merged.Values.GroupBy(TransactionIdentity.Key).ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);
                        var recovered = 0;
                        foreach (var incomingGroup in pendingFullScan.Values.GroupBy(TransactionIdentity.Key))
                        {
                            var alreadyKnown = knownCounts.GetValueOrDefault(incomingGroup.Key);
                            foreach (var incoming in incomingGroup.Skip(alreadyKnown))
                            {
                                var canonicalId = incoming.Id;
                                // A staged row whose id is already taken gets a numbered suffix,
                                // :reconcile:1, then :reconcile:2 and so on until free, so no
                                // stored record is overwritten; the staged record's own Id is
                                // changed.
                                int salt = 1; while (merged.ContainsKey(incoming.Id)) incoming.Id = canonicalId + ":reconcile:" + salt++;
                                merged.Add(incoming.Id, incoming);
                                recovered++;
                            }
                        }
                        // Worked example: 500 stored rows and 480 staged with 5 recovered give 505
                        // - 480 = 25 retained.
                        retained = merged.Count - pendingFullScan.Count;
                        // The ledger dictionary is replaced as a whole; existing records keep
                        // their stored values and none is removed.
                        state.Transactions = merged;
                        var mergedExpenses = new Dictionary<string, TransactionRecord>(state.Expenses, StringComparer.Ordinal);
                        var knownExpenseCounts = mergedExpenses.Values.GroupBy(TransactionIdentity.Key).ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);
                        var recoveredExpenses = 0;
                        foreach (var incomingGroup in pendingFullScanExpenses.Values.GroupBy(TransactionIdentity.Key))
                        {
                            var alreadyKnown = knownExpenseCounts.GetValueOrDefault(incomingGroup.Key);
                            foreach (var incoming in incomingGroup.Skip(alreadyKnown))
                            {
                                // An expense whose id sits in the reward ledger as a negative row
                                // is skipped, so the same spending is not stored in both ledgers.
                                if (state.Transactions.TryGetValue(incoming.Id, out var reward) && reward.Points < 0) continue;
                                // Different amounts under one recycled ID are distinct receipts
                                // and are retained with a deterministic suffix.
                                var canonicalId = incoming.Id;
                                // The suffix must avoid reward ids as well, so an expense X whose
                                // id is already taken becomes X:expense:1 and expense and reward
                                // keys never collide.
                                int salt = 1; while (mergedExpenses.ContainsKey(incoming.Id) || state.Transactions.ContainsKey(incoming.Id)) incoming.Id = canonicalId + ":expense:" + salt++;
                                mergedExpenses.Add(incoming.Id, incoming);
                                recoveredExpenses++;
                            }
                        }
                        state.Expenses = mergedExpenses; // preserve first committed signed entries; no deletes
                        App.Log($"FIX38 EXPENSE RECONCILIATION: staged={pendingFullScanExpenses.Count}, new={recoveredExpenses}, total={state.Expenses.Count}; preserved signed legacy records.");
                        // The rescan reached the provider's terminal page, so its page counts
                        // are recorded as verified progress together with the snapshot and audit.
                        state.ImportPage = Math.Max(0, historyAuditPage);
                        state.ImportTotalPages = Math.Max(0, historyAuditTotalPages);
                        state.ImportComplete = true;
                        // SaveScanAudit gets the committed page counts and whether this was an
                        // empty commit, before SaveState runs after the lock is released.
                        snapshotCommitted = true;
                        SaveScanAudit(state.ImportPage, state.ImportTotalPages, emptyCommit);
                        App.Log($"HISTORY RECONCILIATION VERIFIED: scanned={pendingFullScan.Count}, retained={retained}, recovered={recovered}, total={merged.Count}; no deletions, no toast notifications.");
                    }
                    else
                    {
                        // A rejected final scan goes back to "incomplete" and restores
                        // ImportComplete to its value on arrival.
                        historyAuditPhase = "incomplete";
                        state.ImportComplete = wasComplete;
                        App.Log($"HISTORY SNAPSHOT REJECTED: {pendingFullScan.Count} rows vs {historyAuditUnique}, pages={state.ImportPage}/{state.ImportTotalPages}");
                    }
                    // Both branches end by discarding the staging maps, so the next scan needs a
                    // new "start".
                    pendingFullScan = null;
                    pendingFullScanExpenses = null;
                }
                else if (finalHistoryScan)
                {
                    // A scan-complete message with no staging map, for example one with no "start"
                    // before it, is refused the same way.
                    historyAuditPhase = "incomplete";
                    state.ImportComplete = wasComplete;
                    App.Log("HISTORY COMMIT REJECTED: no verified pending full-scan buffer exists.");
                }
                else if (root.TryGetProperty("historyScan", out var finalPhase2) && finalPhase2.ValueKind == JsonValueKind.String &&
                    finalPhase2.GetString() is "incomplete" or "reconcile_diff" or "manual_paused")
                {
                    // For a failed, differing or paused scan the staged rows are dropped and the
                    // committed ledger is left as it was.
                    pendingFullScan = null;
                    pendingFullScanExpenses = null;
                    App.Log("HISTORY SNAPSHOT REJECTED: incomplete scan; previous statistics preserved.");
                }
            }

            // Outside scan progress the daily cache is rebuilt from the ledger after every
            // message, so it reflects rows added or enriched above.
            if (!scanProgress) RebuildDailyFromTransactions();
            var dataReady = root.TryGetProperty("dataReady", out var ready) && ready.ValueKind == JsonValueKind.True;
            // A diagnostic id is opened only for new rows that the sync policy says will refresh
            // the UI, tagged by whether this is a catch-up batch.
            var liveDiagnosticId = added > 0 && LiveUiSyncPolicy.ShouldRefreshAfterCommit(true, scanProgress, snapshotCommitted, added, enriched)
                ? ActionDiagnostics.NewId(catchUpBatch ? "CATCHUP" : "LIVE")
                : null;
            if (liveDiagnosticId is not null) ActionDiagnostics.Event(liveDiagnosticId, "DETECTED", $"candidateRewardIds={added}; awaiting durable acknowledgement");
            var committed = true;
            // A save happens when a snapshot was committed, or outside scan progress when any row
            // was added or enriched; otherwise nothing is written.
            if (snapshotCommitted || (!scanProgress && (added > 0 || enriched > 0 || expensesAdded > 0 || expensesEnriched > 0)))
            {
                // Live additions update the audit before saving so the stored audit matches the
                // ledger; a committed snapshot has already written its audit through
                // SaveScanAudit.
                if (!snapshotCommitted && (added > 0 || enriched > 0 || expensesAdded > 0 || expensesEnriched > 0)) UpdateAuditAfterLiveRecords();
                // SaveState gets the catch-up generation, null for other batches; on failure the
                // queued live alerts are cleared and false is returned, so nothing is announced
                // for rows that were not saved.
                committed = SaveState(catchUpGeneration);
                if (!committed)
                {
                    if (liveDiagnosticId is not null) ActionDiagnostics.Event(liveDiagnosticId, "LEDGER.COMMIT_REJECTED", "no eligible presentation");
                    liveEvents.Clear();
                    App.Log("TRANSACTIONS NOT ACKNOWLEDGED: write failed; rolled back in-memory changes.");
                }
            }
            if (!committed) return false;
            // Cleared after a successful save so that a later exception in the UI or disk checks
            // does not roll back state that is already on disk.
            changed = false;
            // Authenticated time evidence from a full scan is applied only after the
            // snapshot has been committed.
            if (authenticatedTimeAudit is not null && lastScanAudit is { } completedAudit && accountDataFile != null &&
                !stateWriteBlocked && !IdentityConflictPending &&
                RecoverVerifiedHistoryTime(new VerifiedHistoryStore(DataFile), ref state, ref completedAudit, authenticatedTimeAudit))
            {
                // When recovery succeeds, the updated audit replaces lastScanAudit and the daily
                // cache is rebuilt again from the adjusted times.
                lastScanAudit = completedAudit;
                RememberDurableSnapshot();
                RebuildDailyFromTransactions();
            }
            // The short saved-rows status appears only for live rows added to an already complete
            // import, never during or at the end of a scan.
            var showRecentLiveSave = !scanProgress && !finalHistoryScan && wasComplete && added > 0;
            var committedPresentationChange = LiveUiSyncPolicy.ShouldRefreshAfterCommit(committed, scanProgress, snapshotCommitted, added, enriched);
            // The first catch-up batch seen by this window only sets a baseline: its recovered
            // rewards are logged but not shown, and later catch-ups may notify.
            var isFirstCatchUpCompletion = catchUpBatch && !catchUpPresentationBaselineEstablished;
            if (catchUpBatch) catchUpPresentationBaselineEstablished = true;
            if (snapshotCommitted && lastScanAudit is not null)
                App.Log($"SCAN AUDIT: completed={lastScanAudit.Completed} pages={lastScanAudit.Pages}, rows={lastScanAudit.TransactionCount}, SHA256={lastScanAudit.Checksum}; verified generation committed.");
            if (dataReady)
            {
                lastTransactionSync = DateTime.Now;
                splashGotTransactions = true;
            }

            // Only a committed change with new rows keeps the diagnostic id; it is handed to the
            // dashboard queue so the projection check registered below refers to what reaches the
            // screen.
            var committedRewardDiagnosticId = committedPresentationChange && added > 0 ? liveDiagnosticId : null;
            if (committedRewardDiagnosticId is not null)
            {
                ActionDiagnostics.Event(committedRewardDiagnosticId, "LEDGER.COMMIT_OK", $"rewardIds={added}; expenses={expensesAdded}; totalRows={state.Transactions.Count}; ledgerToday={state.TodayEarnedExact}; pointSource={this.points}");
                ActionDiagnostics.Expect(committedRewardDiagnosticId, "today-projection", TimeSpan.FromSeconds(12), "UI text projections must match committed ledger; independent of point balance feed");
            }
            // Dispatcher.Invoke runs the UI work synchronously on the UI thread outside stateLock,
            // so this method returns only after the screens and alerts have been updated.
            Dispatcher.Invoke(() =>
            {
                if (committedRewardDiagnosticId is not null)
                {
                    pendingRewardUiId = committedRewardDiagnosticId;
                    pendingRewardToday = state.TodayEarned;
                }
                if (showRecentLiveSave)
                {
                    recentlySavedLive.Acknowledge(added, DateTime.UtcNow);
                    App.Log($"LIVE HISTORY UI: +{added} newly committed IDs; short status only (12s); total={state.Transactions.Count}");
                }
                if (!scanProgress)
                {
                    // Refreshes follow currentScreen, except that the daily screen is also
                    // refreshed on any committed change whichever screen is showing.
                    if (currentScreen == 2) { RefreshTopModels(); RefreshExpenseHistory(); }
                    if (committedPresentationChange || currentScreen == 1) RefreshDailyScreen();
                    if (currentScreen == 4) RefreshAnalytics();
                    if (committedPresentationChange || expensesAdded > 0)
                    {
                        RefreshTrayHistoryState();
                        historyWindow?.SetEntries(GetTodayRewardHistory());
                        App.Log($"FIX15 LIVE UI SYNC: +{added} records, enriched={enriched}, fullCommit={snapshotCommitted}; TODAY={state.TodayEarnedExact}; no presentation write");
                    }
                }
                UpdateHistoryAuditStatus();
                UpdateFirstScanUi();
                UpdateConnectionStatus();
                // Catch-up rewards produce at most one presentation: nothing for the first batch,
                // one tray popup when desktop notifications are allowed and the total is positive,
                // otherwise at most one dashboard banner, else only a log line.
                if (catchUpBatch && recoveredCatchUpRewards.Count > 0)
                {
                    // Negative amounts count as zero in the total; rewards of 3 and 2.5 give 5.5.
                    var recoveredTotal = recoveredCatchUpRewards.Sum(r => Math.Max(0d, r.Points));
                    if (isFirstCatchUpCompletion)
                        App.Log($"FIX15 CATCH-UP PRESENTATION BASELINE: {recoveredCatchUpRewards.Count} persisted rewards retained; startup animations suppressed.");
                    else if (CanShowAutomaticDesktopNotification && recoveredTotal > 0d)
                    {
                        ShowTrayRewardNotification(recoveredTotal, $"CATCH-UP • {recoveredCatchUpRewards.Count} saved rewards (connection restored)", false, recoveredCatchUpRewards.Count);
                        App.Log($"TRAY CATCH-UP SUMMARY: {recoveredCatchUpRewards.Count} verified reward records, +{recoveredTotal:0.##} points, one popup after durable commit.");
                    }
                    else if (LiveUiSyncPolicy.ShouldShowDashboardCatchUpSummary(committedPresentationChange, !isFirstCatchUpCompletion, splashFinished,
                        CanDisplayDashboardReward(), rewardPresentation.DashboardAnimations, rewardPresentation.GroupDashboardRewards,
                        recoveredCatchUpRewards.Count, recoveredTotal))
                    {
                        QueueDashboardReward(recoveredTotal, $"REWARD SUMMARY • {recoveredCatchUpRewards.Count} new rewards", false, true,
                            recoveredCatchUpRewards.Count, committedRewardDiagnosticId);
                        App.Log($"FIX15 DASHBOARD CATCH-UP SUMMARY: {recoveredCatchUpRewards.Count} verified rewards, +{recoveredTotal:0.##}; one banner; no history writes.");
                    }
                    else App.Log($"FIX15 CATCH-UP PRESENTATION SUPPRESSED: recovered={recoveredCatchUpRewards.Count}, hidden={isHiddenToTray}, initial={isFirstCatchUpCompletion}; ledger preserved.");
                }
                if (liveEvents.Count > 0)
                {
                    // Live alerts keep positive rows only, one per id, in time order with the id
                    // as tie-break; two rows with the same time and ids B and A show A first.
                    var ordered = liveEvents
                        .Where(t => t.Points > 0)
                        .GroupBy(t => t.Id, StringComparer.Ordinal)
                        .Select(g => g.First())
                        .OrderBy(t => t.OccurredAt).ThenBy(t => t.Id, StringComparer.Ordinal)
                        .ToList();
                    RecordLiveNotifications(ordered);
                    if (ordered.Count > 0)
                    {
                        // Above one event the dashboard shows a single aggregate banner;
                        // a lone event keeps its per-event banner.
                        if (rewardPresentation.GroupDashboardRewards && ordered.Count > 1 && CanDisplayDashboardReward())
                        {
                            QueueDashboardReward(ordered.Sum(r => r.Points), $"REWARD SUMMARY • {ordered.Count} new rewards", false,
                                false, ordered.Count, committedRewardDiagnosticId);
                        }
                        else
                        {
                            foreach (var ev in ordered)
                                QueueDashboardReward(ev.Points, BuildEventDetail(ev), false, false, 1, committedRewardDiagnosticId);
                        }
                        // Tray notifications are sent per event even when the dashboard shows one
                        // grouped banner.
                        foreach (var ev in ordered)
                            ShowTrayRewardNotification(ev.Points, BuildEventDetail(ev), false, 1);
                        App.Log($"LIVE REWARDS: {ordered.Count} distinct verified IDs; presentation policy applied");
                    }
                }
            });

            // For a final scan, success also needs the store read back from disk: a loaded,
            // complete snapshot with the same reward row count and an audit whose checksum,
            // expense count, expense checksum and empty-history flag match lastScanAudit.
            if (finalHistoryScan)
            {
                var persisted = snapshotCommitted && !stateWriteBlocked && lastScanAudit != null && ValidateAudit(lastScanAudit) &&
                    accountDataFile != null && new VerifiedHistoryStore(DataFile).Read(AuditHash, out var diskState, out var diskAudit) ==
                        VerifiedHistoryStore.ReadResult.Loaded && diskState.ImportComplete && diskState.Transactions.Count == state.Transactions.Count &&
                    diskAudit.Completed && string.Equals(diskAudit.Checksum, lastScanAudit.Checksum, StringComparison.Ordinal) &&
                    diskAudit.ExpenseCount == lastScanAudit.ExpenseCount && string.Equals(diskAudit.ExpenseChecksum, lastScanAudit.ExpenseChecksum, StringComparison.Ordinal) &&
                    diskAudit.EmptyHistoryVerified == lastScanAudit.EmptyHistoryVerified;
                // A mismatch, blocked writes, a failed audit check or a missing account file
                // returns false, so the scanner does not mark the import as successful.
                if (!persisted)
                {
                    App.Log("HISTORY COMMIT NOT ACKNOWLEDGED: disk snapshot/audit mismatch or save blocked; scanner must not mark import successful.");
                    return false;
                }
                App.Log("HISTORY COMMIT ACKNOWLEDGED: verified snapshot and matching audit persisted on disk.");
                return true;
            }

            // Other messages report success once parsing, merging and any needed save have gone
            // through.
            return true;
        }
        catch (Exception e)
        {
            // State is rolled back only when the lock section was reached and no save had
            // finished; the reward staging map is dropped along with it.
            if (changed)
            {
                lock (stateLock)
                {
                    pendingFullScan = null;
                    RollBackFailedSave();
                }
            }
            // Every exception, including the InvalidDataException refusals above, is logged with
            // its details and reported as false.
            App.Log("TRANSACTIONS ERROR: " + e);
            return false;
        }
    }
}
