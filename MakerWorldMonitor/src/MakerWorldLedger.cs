/*
 * Carries two kinds of logic. The first stamps ledger rows with a UTC time or a daylight-saving
 * issue resolved under a frozen time zone, and checks those stamps. The second runs UI background
 * tasks with shared cancellation and failure logging. Apply writes a LegacyAccountingPolicy and
 * per-row annotations only when the state has none yet and the initial snapshot, the archive and
 * the current ledgers nest row for row. ValidState rebuilds the zone from the policy's stored
 * rules and recomputes every annotation. The remaining classes are pure predicates and counters
 * that gate live UI refreshes.
 */
using System.Diagnostics;
using System.Threading;
using System.Text.Json;

namespace MakerWorldMonitor;

/// <summary>
/// Everything here is stateless; the only mutation is Apply writing the policy and row annotations
/// onto the state it is given.
/// </summary>
internal static class LegacyAccountingCompatibility
{
    /// <summary>
    /// Two rows are the same receipt only if HistoricalTimeRecovery.SameContent agrees and the
    /// original timestamp is identical.
    /// </summary>
    static bool SameReceipt(TransactionRecord a, TransactionRecord b) =>
        HistoricalTimeRecovery.SameContent(a, b) && a.OriginalTimestamp == b.OriginalTimestamp;

    /// <summary>
    /// True when every source row exists in target under the same key as the same receipt; target
    /// may hold extra rows, and an empty source always passes.
    /// </summary>
    static bool Contains(Dictionary<string, TransactionRecord> target, Dictionary<string, TransactionRecord> source) =>
        source.All(pair => target.TryGetValue(pair.Key, out TransactionRecord? current) && SameReceipt(current, pair.Value));

    /// <summary>
    /// Keys are compared by enumeration order, not as sets, so reordered dictionaries fail. An
    /// annotation may differ only where the earlier row had none and no EventInstantUtc, which lets
    /// Apply add annotations but not change them.
    /// </summary>
    internal static bool PreservesRows(Dictionary<string, TransactionRecord> before,
        Dictionary<string, TransactionRecord> after) =>
        before.Keys.SequenceEqual(after.Keys, StringComparer.Ordinal) && before.All(pair =>
        {
            TransactionRecord a = pair.Value, b = after[pair.Key];
            return SameReceipt(a, b) && a.RecordedAt == b.RecordedAt && a.OccurredAtUtc == b.OccurredAtUtc &&
                a.TimeBasis == b.TimeBasis && a.HistoricalTimeProof == b.HistoricalTimeProof &&
                (SameAnnotation(a, b) || (a.EventInstantUtc is null && a.LegacyAccountingUtc is null &&
                 a.LegacyTimeIssue is null));
        });

    internal static bool SameAnnotation(TransactionRecord a, TransactionRecord b) =>
        a.LegacyAccountingUtc == b.LegacyAccountingUtc && a.LegacyTimeIssue == b.LegacyTimeIssue;

    internal static bool ValidState(MonitorState state)
    {
        // Both ledgers are checked with one rule set.
        IEnumerable<TransactionRecord> rows = [.. state.Transactions.Values, .. state.Expenses.Values];
        // Without a policy, no row may carry any annotation.
        if (state.LegacyAccounting is null)
            return rows.All(r => r.LegacyAccountingUtc is null && r.LegacyTimeIssue is null);
        LegacyAccountingPolicy p = state.LegacyAccounting;
        // Bounds: zone id of 1–128 characters, rules up to 32 KiB, a 64-character hex SHA-256
        // digest, both instants of UTC kind, and a non-empty window.
        if (p.ZoneId is not { Length: > 0 and <= 128 } ||
            p.FrozenRules is not { Length: > 0 and <= 32 * 1024 } ||
            p.BackupDataSha256 is not { Length: 64 } ||
            !p.BackupDataSha256.All(Uri.IsHexDigit) || p.ObservedSinceUtc.Kind != DateTimeKind.Utc ||
            p.LegacyEndUtc.Kind != DateTimeKind.Utc || p.ObservedSinceUtc >= p.LegacyEndUtc) return false;
        try
        {
            // The zone is rebuilt from the stored rules, so checks use the rules frozen at
            // stamping time rather than the machine's current zone data.
            TimeZoneInfo zone = TimeZoneInfo.FromSerializedString(p.FrozenRules);
            return zone.Id == p.ZoneId && rows.All(row =>
            {
                if (row.LegacyAccountingUtc is null && row.LegacyTimeIssue is null) return true;
                DateTime wall = row.OccurredAt;
                // An annotated row needs a real wall time; MinValue means it has none.
                if (wall == DateTime.MinValue) return false;
                // An issue and a UTC value are mutually exclusive, and the issue must equal the
                // one recomputed from the wall time.
                if (row.LegacyTimeIssue is not null)
                    return row.LegacyAccountingUtc is null && row.LegacyTimeIssue == Issue(wall, zone);
                // A UTC value must be UTC kind and equal the frozen zone's resolution of the wall
                // time.
                return row.LegacyAccountingUtc is DateTime value && value.Kind == DateTimeKind.Utc &&
                    TransactionTime.ResolveWall(wall, zone) is DateTime resolved && resolved == value;
            });
        }
        catch (Exception e) when (e is ArgumentException or System.Runtime.Serialization.SerializationException) { return false; }
    }

    /// <summary>
    /// Returns null for an ordinary wall time, otherwise names the DST problem.
    /// </summary>
    static string? Issue(DateTime wall, TimeZoneInfo zone)
    {
        // Unspecified kind makes the zone treat the value as its own local wall time.
        wall = DateTime.SpecifyKind(wall, DateTimeKind.Unspecified);
        // Invalid (a skipped spring-forward time) is tested before ambiguous (a repeated fall-back
        // time).
        return !zone.IsInvalidTime(wall) ? zone.IsAmbiguousTime(wall) ? "ambiguous-dst-wall" : null : "invalid-dst-wall";
    }

    /// <summary>
    /// Rebuilds the archive's daily totals and samples from its rows and requires an exact match.
    /// </summary>
    static bool MatchesArchive(MonitorState archive, TimeZoneInfo zone, DateTime captureUtc)
    {
        DateTime day = MakerWorldRewardDay.FromUtc(captureUtc);
        if (archive.AccountingDayRuleVersion != MakerWorldRewardDay.RuleVersion ||
            archive.DayKey != day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)) return false;
        DateTime LocalDay(TransactionRecord row) => MakerWorldRewardDay.FromSiteWall(row.OccurredAt, zone);
        // Only positive, dated rows whose site day is the capture day count, sorted by wall time
        // to rebuild cumulative samples.
        TransactionRecord[] current = archive.Transactions.Values.Where(r => r.Points > 0 && r.OccurredAt != DateTime.MinValue && LocalDay(r) == day)
            .OrderBy(r => r.OccurredAt).ToArray();
        // A tolerance of 0.005 absorbs floating-point error in the summed points.
        bool SamePoints(double x, double y) => Math.Abs(x - y) < 0.005;
        if (!SamePoints(current.Sum(r => r.Points), archive.TodayEarned)) return false;
        TransactionRecord[] previous = archive.Transactions.Values.Where(r => r.Points > 0 && r.OccurredAt != DateTime.MinValue && LocalDay(r) == day.AddDays(-1)).ToArray();
        if (!SamePoints(previous.Sum(r => r.Points), archive.LastDayEarned)) return false;
        // Samples are a zero baseline at day start plus one per row. For example, rows of 1.5 and
        // 2 points require samples 0, 1.5 and 3.5.
        if (archive.DailySamples.Count != current.Length + 1 ||
            archive.DailySamples[0].Time != MakerWorldRewardDay.StartInZone(day, zone) ||
            archive.DailySamples[0].Earned != 0) return false;
        double sum = 0;
        for (int index = 0; index < current.Length; index++)
        {
            sum += current[index].Points;
            DailySample sample = archive.DailySamples[index + 1];
            // Each sample time must be the row's site wall time converted to UTC and back into the
            // zone.
            if (!SamePoints(sample.Earned, sum) || sample.Time != TimeZoneInfo.ConvertTimeFromUtc(
                MakerWorldRewardDay.SiteWallToUtc(current[index].OccurredAt, zone), zone)) return false;
        }
        return true;
    }

    /// <summary>
    /// Matches a leading year of 20xx, month, day, hour and minute, with slash or dash separators,
    /// followed by whitespace or the end of text.
    /// </summary>
    static readonly System.Text.RegularExpressions.Regex LeadingWall =
        new(@"\A(20\d{2})[/-](\d{2})[/-](\d{2}) (\d{2}):(\d{2})(?:\s|\z)",
            System.Text.RegularExpressions.RegexOptions.NonBacktracking |
            System.Text.RegularExpressions.RegexOptions.CultureInvariant);

    /// <summary>
    /// Returns how many rows were annotated; 0 means the state was left untouched.
    /// </summary>
    internal static int Apply(MonitorState state, ScanAudit activeAudit, MonitorState initial, MonitorState archive,
        LegacyOperatingContext context, string backupDigest, JsonElement signedState)
    {
        // Preconditions: no existing policy, initial scan before the last legacy capture, initial
        // ⊆ archive ⊆ state for both ledgers, and the archive's daily figures match.
        if (state.LegacyAccounting is not null || context.Initial.AtUtc >= context.LastLegacy.AtUtc ||
            !Contains(archive.Transactions, initial.Transactions) ||
            !Contains(archive.Expenses, initial.Expenses) || !Contains(state.Transactions, archive.Transactions) ||
            !Contains(state.Expenses, archive.Expenses) ||
            !MatchesArchive(archive, context.Zone, context.LastLegacy.AtUtc)) return 0;
        LegacyCommitWitness? commit = context.LastCommit;
        // Reward rows added after the archive are trusted only if the commit's count matches,
        // expenses are unchanged, the commit lies inside the legacy window, and it is within 2
        // seconds of the audit's last live update.
        bool trustCommit = commit is not null && commit.Rewards == state.Transactions.Count &&
            state.Expenses.Count == archive.Expenses.Count && commit.AtUtc >= context.LastLegacy.AtUtc &&
            commit.AtUtc < context.LegacyEndUtc &&
            Math.Abs((commit.AtUtc - activeAudit.LastLiveUpdateUtc).TotalSeconds) < 2;
        var candidates = new List<(TransactionRecord Row, DateTime? Utc, string? Issue)>();
        void Collect(Dictionary<string, TransactionRecord> ledger, Dictionary<string, TransactionRecord> archived,
            Dictionary<string, TransactionRecord> firstScan, string name, bool includeLater)
        {
            // RecordedAt is read as raw JSON text so its written UTC offset can be checked;
            // GetProperty throws if the table or row is missing.
            JsonElement table = signedState.GetProperty(name);
            foreach (TransactionRecord row in ledger.Values)
            {
                if (row.EventInstantUtc is not null || (!includeLater && !archived.ContainsKey(row.Id))) continue;
                JsonElement raw = table.GetProperty(row.Id).GetProperty("RecordedAt");
                string? text = raw.GetString();
                // A row is skipped unless RecordedAt carries an explicit numeric offset, lies in
                // the observed window, and has an offset equal to the zone's at that instant. Rows
                // recorded before the initial scan must also appear in it, Raw must exist, and
                // OccurredAt must fall on a whole minute.
                if (text is not { Length: >= 25 and <= 33 } || text[^6] is not ('+' or '-') ||
                    !DateTimeOffset.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out DateTimeOffset recorded) ||
                    recorded.UtcDateTime < context.ObservedSinceUtc || recorded.UtcDateTime >= context.LegacyEndUtc ||
                    context.Zone.GetUtcOffset(recorded) != recorded.Offset ||
                    (recorded.UtcDateTime < context.Initial.AtUtc && !firstScan.ContainsKey(row.Id)) ||
                    row.Raw is null || row.OccurredAt.Ticks % TimeSpan.TicksPerMinute != 0) continue;
                // The wall time at the start of Raw must equal OccurredAt to the minute, proving
                // OccurredAt came from the site text.
                System.Text.RegularExpressions.Match wall = LeadingWall.Match(row.Raw);
                if (!wall.Success ||
                    $"{wall.Groups[1]}-{wall.Groups[2]}-{wall.Groups[3]}T{wall.Groups[4]}:{wall.Groups[5]}:00" !=
                        row.OccurredAt.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture))
                    continue;
                DateTime? utc = TransactionTime.ResolveWall(row.OccurredAt, context.Zone);
                string? issue = Issue(row.OccurredAt, context.Zone);
                // Rows that neither resolve nor carry an issue are left unannotated.
                if (utc is not null || issue is not null) candidates.Add((row, utc, issue));
            }
        }
        // Expenses never include rows added after the archive.
        Collect(state.Transactions, archive.Transactions, initial.Transactions, nameof(MonitorState.Transactions), trustCommit);
        Collect(state.Expenses, archive.Expenses, initial.Expenses, nameof(MonitorState.Expenses), false);
        if (candidates.Count == 0) return 0;
        // Storing the serialized rules is what lets ValidState later recheck with the same rules.
        state.LegacyAccounting = new(context.Zone.Id, context.Zone.ToSerializedString(), context.ObservedSinceUtc,
            context.LegacyEndUtc, backupDigest);
        foreach (var candidate in candidates)
        {
            candidate.Row.LegacyAccountingUtc = candidate.Utc;
            candidate.Row.LegacyTimeIssue = candidate.Issue;
        }
        return candidates.Count;
    }
}

/// <summary>Owns fire-and-forget work spawned by UI code and observes its failure.</summary>
internal sealed class LifetimeTasks
{
    /// <summary>
    /// Guards pending, sequence and stopping.
    /// </summary>
    readonly object gate = new();
    readonly Dictionary<long, Task> pending = [];
    readonly CancellationTokenSource cancellation = new();
    readonly Action<string> log;
    long sequence;
    bool stopping;

    internal LifetimeTasks(Action<string> log) => this.log = log;
    internal CancellationToken Token => cancellation.Token;
    internal int PendingCount { get { lock (gate) return pending.Count; } }

    /// <summary>
    /// Once stopping is set, further calls are ignored silently.
    /// </summary>
    internal void Run(string name, Func<CancellationToken, Task> action)
    {
        lock (gate)
        {
            if (stopping) return;
            long id = ++sequence;
            // Observe can finish synchronously, and its finally then removes the id before it is
            // added; Monitor is reentrant, so that inner lock succeeds. The IsCompleted check
            // stops a finished task being left in pending.
            Task task = Observe(id, name, action);
            if (!task.IsCompleted) pending.Add(id, task);
        }
    }

    async Task Observe(long id, string name, Func<CancellationToken, Task> action)
    {
        // Cancellation exceptions are swallowed only after Cancel; any other exception, including
        // an unrequested cancellation, is reported.
        try { await action(Token).ConfigureAwait(false); }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
        catch (Exception x)
        {
            // Report only the exception type. A message or stack trace belongs in a
            // separate, reviewed diagnostic surface rather than every shared log.
            Report("BACKGROUND TASK FAILED: " + name + "; " + x.GetType().Name);
        }
        finally { lock (gate) pending.Remove(id); }
    }

    void Report(string message)
    {
        // Background observers must never become the new fire-and-forget path.
        try { log(message); }
        catch (Exception x) { Trace.TraceError(message + "; logger=" + x.GetType().Name); }
    }

    /// <summary>
    /// Idempotent. The token is cancelled outside the lock, so registered callbacks never run under
    /// gate.
    /// </summary>
    internal void Cancel()
    {
        lock (gate) { if (stopping) return; stopping = true; }
        // CancellationTokenSource.Cancel gathers callback exceptions into an AggregateException.
        try { cancellation.Cancel(); } catch (AggregateException x) { Report("BACKGROUND CANCELLATION FAILED: " + x.GetType().Name); }
    }

    internal async Task StopAsync(TimeSpan timeout)
    {
        Cancel();
        Task[] snapshot;
        // Because stopping was set first, Run adds no tasks after this snapshot.
        lock (gate) snapshot = [.. pending.Values];
        try { await Task.WhenAll(snapshot).WaitAsync(timeout); }
        // Cancellation has already been requested. Do not silently let a
        // cooperative-token omission become an infinite wait or lost shutdown.
        catch (TimeoutException) { Report("BACKGROUND SHUTDOWN: bounded wait elapsed; cancellation remains active"); }
    }
}

/// <summary>
/// Presentation policy for activity that became durable while a scan was running.
/// A completed frontier must still drain to zero: promoting a late durable write into an
/// unrelated active-scan frontier would deadlock both that scan and the visible local backlog.
/// </summary>
internal static class LiveHistoryStatus
{
    /// <summary>
    /// Counts timestamps strictly later than the completion instant. A default completion yields 0,
    /// default entries are skipped, and non-UTC values go through ToUniversalTime, so Unspecified
    /// ones are treated as local.
    /// </summary>
    internal static int CountRecordedAfterScan(IEnumerable<DateTime> recordedAt, DateTime completedAtUtc)
    {
        if (completedAtUtc == default) return 0;
        DateTime completed = completedAtUtc.Kind == DateTimeKind.Utc ? completedAtUtc : completedAtUtc.ToUniversalTime();
        int count = 0;
        foreach (DateTime value in recordedAt)
            if (value != default && value.ToUniversalTime() > completed) count++;
        return count;
    }
}

/// <summary>
/// Pure boolean gates. The refresh fires only for a saved commit outside scan progress that changed
/// something: a full snapshot, or rows added or enriched.
/// </summary>
internal static class LiveUiSyncPolicy
{
    internal static bool ShouldRefreshAfterCommit(bool saved, bool scanProgress,
        bool fullSnapshotCommitted, int added, int enriched) =>
        saved && !scanProgress && (fullSnapshotCommitted || added > 0 || enriched > 0);

    // The manual refresh is intentionally display-only. It must still play its composed replay;
    // only automatic scans may skip an unchanged projection after the startup baseline.
    internal static bool ShouldShowDashboardCatchUpSummary(bool durableChange, bool notStartupBaseline,
        bool splashFinished, bool dashboardVisible, bool animationsEnabled, bool groupingEnabled,
        int rewardCount, double rewardPoints) =>
        durableChange && notStartupBaseline && splashFinished && dashboardVisible && animationsEnabled &&
        groupingEnabled && rewardCount > 0 && double.IsFinite(rewardPoints) && rewardPoints > 0;
}
