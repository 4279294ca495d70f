/*
 * Keeps each account's transaction history as immutable generation folders, each holding a state
 * file and a scan-audit file, and selects one with a manifest pointer plus a ".previous" pointer
 * that File.Replace fills with the displaced manifest. Reads parse both pointers, fail closed when
 * they conflict, and otherwise return the first generation whose SHA256 hashes and content rules
 * all pass. Every write path takes an exclusive lock file in the account folder. It then checks
 * that the current active generation loads and that the new ledger keeps every prior row, writes
 * and flushes the new generation, re-reads it, and swaps the manifest. Ordinary commits then
 * register the generation in a retention index that prunes older unreferenced ones. Verified
 * backups carry a hash receipt and are the only input a consented forced restore accepts.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace MakerWorldMonitor;

// Durable append-only history commit. A verified generation is immutable; the
// manifest only selects complete state+audit pairs. Failed commits can never
// replace the previous active generation and restart recovery verifies SHA256.
internal sealed class VerifiedHistoryStore
{
    /// <summary>
    /// The manifest is replaced on each commit; the pointer it displaces is kept beside it with a
    /// ".previous" suffix.
    /// </summary>
    internal const string ManifestName = "history-manifest-v1.json";
    /// <summary>
    /// Children of this folder are generation folders named by 32-hex-digit ids, each holding
    /// data-v08.json and scan-audit-v1.4.0.json.
    /// </summary>
    internal const string GenerationsName = "HistoryGenerations";
    /// <summary>
    /// Hit calls this static hook with a stage name at fixed points in CommitExclusive, so one
    /// handler serves every instance; an exception thrown from it aborts the commit at that stage.
    /// </summary>
    internal static Action<string>? FaultInjection { get; set; }
    /// <summary>
    /// Receives retention and restore messages; when null they are dropped.
    /// </summary>
    internal Action<string>? MaintenanceLog { get; set; }
    private string ManifestPath => Path.Combine(accountDir, ManifestName);
    /// <summary>
    /// Target of File.Replace's backup argument, so after a normal commit it holds the manifest of
    /// the prior revision.
    /// </summary>
    private string PreviousManifestPath => ManifestPath + ".previous";
    private readonly string accountDir;
    private readonly string accountKey;

    internal VerifiedHistoryStore(string accountFile)
    {
        // accountDir is the folder containing the account file, and accountKey is that folder's
        // own name, written into every manifest and receipt and compared case-insensitively on
        // read. Example: "C:\x\acct1\state.json" gives accountDir "C:\x\acct1" and key "acct1", so
        // a pointer copied in from another account folder fails TryParseManifest.
        accountDir = Path.GetDirectoryName(Path.GetFullPath(accountFile))!;
        accountKey = Path.GetFileName(accountDir);
    }

    /// <summary>
    /// True when any generation-era artifact exists: either pointer, the retention index, or a
    /// generation folder containing either data file; &amp;&amp; binds tighter than ||, so the
    /// folder is enumerated only when it exists. Once true, readers never fall back to root-level
    /// legacy files, so a lone orphan generation folder makes ReadSelected return Blocked rather
    /// than Legacy.
    /// </summary>
    internal bool HasManifest =>
        File.Exists(ManifestPath) || File.Exists(PreviousManifestPath) || File.Exists(ManagedGenerationsPath) ||
        Directory.Exists(Path.Combine(accountDir, GenerationsName)) &&
        Directory.EnumerateDirectories(Path.Combine(accountDir, GenerationsName)).Any(folder =>
            File.Exists(Path.Combine(folder, "data-v08.json")) ||
            File.Exists(Path.Combine(folder, "scan-audit-v1.4.0.json")));

    /// <summary>
    /// Gate applied to every generation or backup read and to every commit: both ledgers non-null
    /// with at most 5,000,000 rows each, no id shared between transactions and expenses, each
    /// ledger valid row by row, and the legacy-accounting block accepted by ValidState.
    /// </summary>
    private static bool ValidRows(MonitorState state) => state.Transactions != null && state.Expenses != null &&
        state.Transactions.Count <= 5_000_000 && state.Expenses.Count <= 5_000_000 &&
        state.Transactions.Keys.Intersect(state.Expenses.Keys, StringComparer.Ordinal).Count() == 0 &&
        ValidLedger(state.Transactions, false) &&
        ValidLedger(state.Expenses, true) &&
        LegacyAccountingCompatibility.ValidState(state);

    /// <summary>
    /// Each key must be non-blank and ordinally equal to its record's Id, Points finite, and
    /// expenses strictly negative. SourcePoints, when present, must print in invariant culture and
    /// parse back to a double equal to Points. Example: SourcePoints 3.10 with Points 3.1 passes,
    /// while Points 3.0 fails.
    /// </summary>
    private static bool ValidLedger(Dictionary<string, TransactionRecord> records, bool isExpense) =>
        records.All(pair => !string.IsNullOrWhiteSpace(pair.Key) && pair.Value != null &&
            string.Equals(pair.Key, pair.Value.Id, StringComparison.Ordinal) &&
            double.IsFinite(pair.Value.Points) &&
            (!pair.Value.SourcePoints.HasValue ||
                double.Parse(pair.Value.SourcePoints.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    System.Globalization.CultureInfo.InvariantCulture) == pair.Value.Points) &&
            (!isExpense || pair.Value.Points < 0) &&
            TransactionTime.ValidEvidence(pair.Value));

    /// <summary>
    /// One-directional check: every prior row must still exist in next with the same content, and
    /// next may add rows. Fields that were empty before (Points 0, no SourcePoints, OccurredAt at
    /// MinValue, empty Name, Kind or Raw) may be filled in later, but once set they must not
    /// change. OccurredAtUtc, TimeBasis, HistoricalTimeProof and SourceProfileTitle must match
    /// exactly even when unset, so an ordinary commit cannot alter time evidence.
    /// </summary>
    private static bool PreservesLedger(Dictionary<string, TransactionRecord> prior,
        Dictionary<string, TransactionRecord> next) =>
        prior.All(pair => next.TryGetValue(pair.Key, out var candidate) &&
            (pair.Value.Points == 0 || pair.Value.Points == candidate.Points) &&
            (!pair.Value.SourcePoints.HasValue || pair.Value.SourcePoints == candidate.SourcePoints) &&
            (pair.Value.OccurredAt == DateTime.MinValue || pair.Value.OriginalTimestamp == candidate.OriginalTimestamp) &&
            pair.Value.OccurredAtUtc == candidate.OccurredAtUtc && pair.Value.TimeBasis == candidate.TimeBasis &&
            pair.Value.HistoricalTimeProof == candidate.HistoricalTimeProof &&
            pair.Value.SourceProfileTitle == candidate.SourceProfileTitle &&
            LegacyAccountingCompatibility.SameAnnotation(pair.Value, candidate) &&
            (string.IsNullOrEmpty(pair.Value.Name) || pair.Value.Name == candidate.Name) &&
            (string.IsNullOrEmpty(pair.Value.Kind) || pair.Value.Kind == candidate.Kind) &&
            (string.IsNullOrEmpty(pair.Value.Raw) || pair.Value.Raw == candidate.Raw));

    /// <summary>
    /// Used for ordinary commits and legacy migration: a new state may add rows or fill empty
    /// fields, but never drop or rewrite a row of either ledger.
    /// </summary>
    private static bool PreservesRows(MonitorState baseline, MonitorState next) =>
        PreservesLedger(baseline.Transactions, next.Transactions) &&
        PreservesLedger(baseline.Expenses, next.Expenses);

    /// <summary>
    /// Counts and key enumeration order must match, and PreservesLedger must hold both ways, which
    /// cancels its fill-in allowance: a Name empty before and set after passes forward but fails
    /// backward. Only used to detect a no-op commit.
    /// </summary>
    private static bool SameLedger(Dictionary<string, TransactionRecord> before,
        Dictionary<string, TransactionRecord> after) =>
        before.Count == after.Count && before.Keys.SequenceEqual(after.Keys, StringComparer.Ordinal) &&
        PreservesLedger(before, after) && PreservesLedger(after, before);

    /// <summary>
    /// Time recovery may only change time fields: both ledgers keep the same keys in the same
    /// order, and every row keeps its content, OriginalTimestamp, RecordedAt and annotation.
    /// </summary>
    private static bool PreservesTimeRecovery(Dictionary<string, TransactionRecord> before,
        Dictionary<string, TransactionRecord> after) =>
        before.Keys.SequenceEqual(after.Keys, StringComparer.Ordinal) &&
        before.All(pair =>
        {
            // after[pair.Key] cannot throw, because && runs All only after SequenceEqual has
            // proved the key sets match.
            var left = pair.Value; var right = after[pair.Key];
            // If OccurredAtUtc, TimeBasis or HistoricalTimeProof differ, the old row must have had
            // no EventInstantUtc and the new row must carry both OccurredAtUtc and a proof; rows
            // whose three fields are unchanged pass.
            return HistoricalTimeRecovery.SameContent(left, right) &&
                left.OriginalTimestamp == right.OriginalTimestamp && left.RecordedAt == right.RecordedAt &&
                LegacyAccountingCompatibility.SameAnnotation(left, right) &&
                (left.OccurredAtUtc != right.OccurredAtUtc || left.TimeBasis != right.TimeBasis ||
                    left.HistoricalTimeProof != right.HistoricalTimeProof
                    ? left.EventInstantUtc is null && right.OccurredAtUtc is not null &&
                        right.HistoricalTimeProof is not null
                    : true);
        });

    /// <summary>
    /// Manifests without LedgerGeneration fall back to the active id. A no-op commit carries the
    /// old ledger generation forward, so a caller holding that value can still pass it as
    /// expectedLedgerGeneration.
    /// </summary>
    private static string LedgerGenerationOf(Manifest manifest) =>
        manifest.LedgerGeneration ?? manifest.Active.Id;

    /// <summary>
    /// Returns the uppercase hex SHA256 of the UTF-8 text. Sorting makes it independent of
    /// dictionary order: rows "b" and "a" hash as "a|…\nb|…" either way, and an empty sequence
    /// hashes the empty string.
    /// </summary>
    internal static string ExpenseHash(IEnumerable<TransactionRecord> rows)
    {
        // One ordinal-sorted row per LF with no final line.
        string id(TransactionRecord t) => t.Id;
        var canonical = string.Join("\n",
            rows.OrderBy(id, StringComparer.Ordinal).Select(t =>
                $"{t.Id}|{t.AuditAmount}|{t.AuditTimestamp}|{t.Kind}|{t.Name}"));
        return Convert.ToHexString(
            System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(canonical)));
    }

    /// <summary>
    /// Counts must match. With zero expenses, either an empty checksum or the hash of the empty set
    /// is accepted, matching the "" that CommitExclusive writes for its default audit; otherwise
    /// the stored checksum must equal ExpenseHash exactly.
    /// </summary>
    private static bool ValidExpenseAudit(MonitorState state, ScanAudit audit) =>
        state.Expenses.Count == audit.ExpenseCount && (state.Expenses.Count == 0
            ? string.IsNullOrEmpty(audit.ExpenseChecksum) ||
              string.Equals(audit.ExpenseChecksum, ExpenseHash(state.Expenses.Values), StringComparison.Ordinal)
            : string.Equals(audit.ExpenseChecksum, ExpenseHash(state.Expenses.Values),
                StringComparison.Ordinal));

    /// <summary>
    /// Produces 64 uppercase hex characters, which is why generation hashes are length-checked
    /// against 64 and all hash comparisons are ordinal.
    /// </summary>
    private static string Sha(byte[] bytes) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes));
    private static void Hit(string stage) => FaultInjection?.Invoke(stage);

    /// <summary>
    /// Exactly 32 hex digits, the shape Guid.ToString("N") produces; Uri.IsHexDigit accepts either
    /// case. This keeps path separators and ".." out of GenerationDir.
    /// </summary>
    private static bool ValidId(string id) => id is { Length: 32 } && id.All(Uri.IsHexDigit);

    private string GenerationDir(string id) => Path.Combine(accountDir, GenerationsName, id);

    /// <summary>
    /// FileMode.CreateNew throws if the path already exists, so generation files, temp files and
    /// backups are never overwritten in place; Flush(true) forces the bytes to disk before a caller
    /// publishes a pointer to them.
    /// </summary>
    private static void WriteFlushed(string path, byte[] data)
    {
        using var handle = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None);
        handle.Write(data);
        handle.Flush(flushToDisk: true);
    }

    /// <summary>
    /// When the target exists, File.Replace swaps the source in and moves the old target to backup
    /// if one is given; otherwise a plain move leaves no backup, which CommitExclusive handles
    /// after the swap.
    /// </summary>
    private static void ReplacePointer(string source, string target, string? backup)
    {
        if (File.Exists(target)) File.Replace(source, target, backup); else File.Move(source, target);
    }

    /// <summary>
    /// Order of checks: manifest metadata, then SHA256 of both files against the recorded hashes,
    /// then parsing, then content rules. Any exception, such as a missing file or bad JSON, gives
    /// false.
    /// </summary>
    private bool TryReadGeneration(Generation? g,
        Func<IEnumerable<TransactionRecord>, string> auditHash, out MonitorState state, out ScanAudit audit)
    {
        state = new MonitorState(); audit = new ScanAudit();
        // g.DataSha256?.Length is null when the hash is null, and null != 64, so a missing hash
        // fails here as well.
        if (g == null || !ValidId(g.Id) || g.Count < 0 || g.Count > 5_000_000 ||
            g.DataSha256?.Length != 64 || g.AuditSha256?.Length != 64) return false;
        try
        {
            var dir = GenerationDir(g.Id);
            var dataBytes = File.ReadAllBytes(Path.Combine(dir, "data-v08.json"));
            var auditBytes = File.ReadAllBytes(Path.Combine(dir, "scan-audit-v1.4.0.json"));
            if (!string.Equals(Sha(dataBytes), g.DataSha256, StringComparison.Ordinal) ||
                !string.Equals(Sha(auditBytes), g.AuditSha256, StringComparison.Ordinal))
                return false;
            // These assignments happen before validation, so on a later false return the out
            // parameters can hold parsed but rejected content.
            state = JsonSerializer.Deserialize<MonitorState>(dataBytes) ?? new();
            audit = JsonSerializer.Deserialize<ScanAudit>(auditBytes) ?? new();
            // The creator name must match the audit account only when the audit is completed; an
            // incomplete audit may name another or empty account.
            if (!ValidRows(state) || state.Transactions.Count != g.Count ||
                (!string.Equals(state.CreatorName, audit.Account, StringComparison.OrdinalIgnoreCase) &&
                 audit.Completed)) return false;
            // A completed audit must agree with the state on completion flag, pages, count,
            // transaction checksum and expense audit. An incomplete audit is rejected only when
            // the state claims ImportComplete with rows; ImportComplete with zero rows passes.
            if (audit.Completed)
            {
                if (!state.ImportComplete || audit.Pages <= 0 || audit.TransactionCount != g.Count ||
                    !string.Equals(audit.Checksum, auditHash(state.Transactions.Values), StringComparison.Ordinal) ||
                    !ValidExpenseAudit(state, audit)) return false;
            }
            else if (state.ImportComplete && g.Count > 0) return false;
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Accepts only this account's key, the expected format string, a non-negative revision and
    /// well-formed ids for Active and any Previous or LedgerGeneration. It does not check that
    /// generation files exist; that is TryReadGeneration's job. On false, the out manifest is a
    /// blank placeholder whose Active is null.
    /// </summary>
    private bool TryParseManifest(string path, out Manifest manifest)
    {
        manifest = new(); try
        {
            if (!File.Exists(path)) return false;
            var parsed = JsonSerializer.Deserialize<Manifest>(File.ReadAllBytes(path));
            if (parsed == null || parsed.Format != "LandeRen-HistoryGenerations-1" ||
                !string.Equals(parsed.AccountKey, accountKey, StringComparison.OrdinalIgnoreCase) ||
                parsed.Revision < 0 || parsed.Active == null || !ValidId(parsed.Active.Id) ||
                (parsed.LedgerGeneration != null && !ValidId(parsed.LedgerGeneration)) ||
                (parsed.Previous != null && !ValidId(parsed.Previous.Id))) return false;
            manifest = parsed; return true;
        }
        catch { return false; }
    }

    internal ReadResult Read(Func<IEnumerable<TransactionRecord>, string> auditHash,
        out MonitorState state, out ScanAudit audit) =>
        ReadSelected(auditHash, out state, out audit, out _);

    /// <summary>
    /// Returns a value only when the primary manifest's active generation was the one loaded; a
    /// recovered, legacy or blocked read gives null, and time recovery and legacy preservation then
    /// stop. Reparsing the manifest and comparing ids ties the returned value to the generation
    /// actually read.
    /// </summary>
    internal string? ReadLedgerGeneration(Func<IEnumerable<TransactionRecord>, string> auditHash,
        out MonitorState state, out ScanAudit audit) =>
        ReadSelected(auditHash, out state, out audit, out var selected) == ReadResult.Loaded &&
            TryParseManifest(ManifestPath, out var manifest) && selected!.Id == manifest.Active.Id
            ? LedgerGenerationOf(manifest)
            : null;

    /// <summary>
    /// Returns Legacy only when no generation artifact exists. Otherwise it first checks for
    /// conflicting pointers, then tries in turn the primary's active (Loaded), the primary's
    /// previous, and the previous pointer's active and previous (all RecoveredPrevious), and
    /// finally Blocked.
    /// </summary>
    private ReadResult ReadSelected(Func<IEnumerable<TransactionRecord>, string> auditHash,
        out MonitorState state, out ScanAudit audit, out Generation? selected)
    {
        selected = null; state = new(); audit = new();
        if (!HasManifest) return ReadResult.Legacy;
        // Conflict test: both pointers parse, the previous one has a positive revision at least as
        // high as the primary, and their active ids differ. After a normal commit the previous
        // revision is lower, so this is skipped. Example: primary rev 4 with active A and previous
        // rev 5 with active B returns B as RecoveredPrevious, or Blocked if B fails.
        if (TryParseManifest(ManifestPath, out var primary) && TryParseManifest(PreviousManifestPath, out var prior) &&
            prior.Revision > 0 && prior.Revision >= primary.Revision && prior.Active?.Id != primary.Active?.Id)
        {
            // Either order of a previous/current pointer pair must fail closed. Choosing
            // the older dataset/audit on a torn or split pointer write can erase work.
            if (prior.Revision == primary.Revision) return ReadResult.Blocked;
            if (TryReadGeneration(prior.Active, auditHash, out state, out audit))
            { selected = prior.Active; return ReadResult.RecoveredPrevious; }
            return ReadResult.Blocked;
        }
        // A primary pointer that fails to parse is skipped, so a torn primary falls through to the
        // previous pointer.
        foreach (var path in new[] { ManifestPath, PreviousManifestPath })
        {
            if (!TryParseManifest(path, out var manifest)) continue;
            if (TryReadGeneration(manifest.Active, auditHash, out state, out audit))
            { selected = manifest.Active; return path == ManifestPath ? ReadResult.Loaded : ReadResult.RecoveredPrevious; }
            if (TryReadGeneration(manifest.Previous, auditHash, out state, out audit))
            { selected = manifest.Previous; return ReadResult.RecoveredPrevious; }
        }
        // Clears any rejected content that failed TryReadGeneration calls left in the out
        // parameters.
        state = new(); audit = new(); return ReadResult.Blocked;
    }

    /// <summary>
    /// Called only by CommitExclusive when neither pointer parses. It copies the root-level legacy
    /// data file into a new verified generation so the first commit can name it as Previous. It
    /// returns null, creating no folder, when there is no legacy file, its JSON is bad,
    /// Transactions is null, or its audit evidence doesn't match; a verification failure after the
    /// folder is created throws instead.
    /// </summary>
    private Generation? StageLegacyPrevious(Func<IEnumerable<TransactionRecord>, string> auditHash)
    {
        var dataPath = Path.Combine(accountDir, "data-v08.json");
        var auditPath = Path.Combine(accountDir, "scan-audit-v1.4.0.json");
        if (!File.Exists(dataPath)) return null;
        var dataBytes = File.ReadAllBytes(dataPath);
        MonitorState? legacy; ScanAudit? legacyAudit;
        try { legacy = JsonSerializer.Deserialize<MonitorState>(dataBytes); }
        catch (JsonException) { return null; }
        if (legacy?.Transactions == null) return null;
        if (File.Exists(auditPath))
        {
            try { legacyAudit = JsonSerializer.Deserialize<ScanAudit>(File.ReadAllBytes(auditPath)) ?? new(); }
            catch (JsonException) { return null; }
        }
        else
        {
            // With no audit file, a state claiming a completed import with rows has no evidence
            // and is not staged; any other state gets a synthesized incomplete audit with its
            // transaction checksum.
            if (legacy.ImportComplete && legacy.Transactions.Count > 0) return null;
            legacyAudit = new() { Account = legacy.CreatorName, Completed = false,
                TransactionCount = legacy.Transactions.Count, Checksum = auditHash(legacy.Transactions.Values) };
        }
        // A completed legacy audit must match pages, count, account and checksum here. Its expense
        // audit is first checked by TryReadGeneration below, so an expense mismatch surfaces as a
        // throw rather than null.
        if (legacyAudit.Completed && (legacyAudit.Pages < 1 || legacyAudit.TransactionCount != legacy.Transactions.Count ||
            !string.Equals(legacyAudit.Account, legacy.CreatorName, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(legacyAudit.Checksum, auditHash(legacy.Transactions.Values), StringComparison.Ordinal)))
            return null;
        if (!legacyAudit.Completed && legacy.ImportComplete && legacy.Transactions.Count > 0)
            return null; // completion marker without complete evidence: no safe generation
        var id = Guid.NewGuid().ToString("N");
        var generation = GenerationDir(id); Directory.CreateDirectory(generation);
        var auditBytes = JsonSerializer.SerializeToUtf8Bytes(legacyAudit, Pretty);
        // The legacy data bytes are copied verbatim, so the recorded hash is of the legacy file
        // itself; the audit is reserialized.
        WriteFlushed(Path.Combine(generation, "data-v08.json"), dataBytes);
        WriteFlushed(Path.Combine(generation, "scan-audit-v1.4.0.json"), auditBytes);
        var previous = new Generation { Id = id, DataSha256 = Sha(dataBytes), AuditSha256 = Sha(auditBytes), Count = legacy.Transactions.Count };
        if (!TryReadGeneration(previous, auditHash, out _, out _))
            throw new InvalidDataException("Legacy preservation verification failed");
        return previous;
    }

    /// <summary>
    /// Entry point for ordinary writes. Opening the lock file with FileShare.None fails with
    /// IOException while another writer holds it, and that error is reported here instead of
    /// waiting; the lock is released when the stream is disposed after CommitExclusive returns. A
    /// non-null expectedLedgerGeneration must equal the current ledger generation.
    /// </summary>
    internal bool Commit(MonitorState state, ScanAudit? requestedAudit,
        Func<IEnumerable<TransactionRecord>, string> auditHash, out string error,
        string? expectedLedgerGeneration = null)
    {
        // Serialize external writers entirely: two independent commits otherwise
        // read the same P and both choose G2.
        error = "";
        try
        {
            // Created first so the lock file can be opened in a fresh account folder.
            Directory.CreateDirectory(accountDir);
            using var writer = new FileStream(Path.Combine(accountDir, "history-commit-v1.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            return CommitExclusive(state, requestedAudit, auditHash, expectedLedgerGeneration, out error);
        }
        catch (Exception ex)
        { error = ex.GetType().Name + ": " + ex.Message; return false; }
    }

    /// <summary>
    /// Runs under the lock and only on a primary-loaded, completed-audit ledger. If any row lacks
    /// EventInstantUtc, it feeds HistoricalTimeRecovery verified older generations, verified
    /// backups and optional online audit rows, then applies and commits with historicalTimeRecovery
    /// set, so only time fields may change. It returns default when preconditions fail, a budget is
    /// exceeded or anything throws.
    /// </summary>
    internal HistoricalTimeResult RecoverHistoricalTime(
        Func<IEnumerable<TransactionRecord>, string> auditHash,
        out MonitorState? migrated, out ScanAudit? migratedAudit, out string? error,
        HistoricalTimeRecovery.AuditRows? online = null)
    {
        migrated = null; migratedAudit = null; error = null;
        try
        {
            // Without a primary pointer ReadLedgerGeneration would return null anyway, so this
            // returns before taking the lock.
            if (!File.Exists(ManifestPath)) return default;
            using var writer = new FileStream(Path.Combine(accountDir, "history-commit-v1.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            var expected = ReadLedgerGeneration(auditHash, out var state, out var audit);
            if (expected == null || !audit.Completed || !TryParseManifest(ManifestPath, out var manifest))
                return default;
            var recovery = new HistoricalTimeRecovery(state);
            if (state.Transactions.Values.Concat(state.Expenses.Values).Any(t => t.EventInstantUtc is null))
            {
                // Seeded with the active id, so the active generation and ids repeated across both
                // pointers are observed at most once; only generations whose own audit is
                // completed count as evidence.
                var visited = new HashSet<string>(StringComparer.Ordinal) { manifest.Active.Id };
                void Verified(Generation? candidate)
                {
                    if (candidate is null || !visited.Add(candidate.Id) ||
                        !TryReadGeneration(candidate, auditHash, out var verifiedState, out var verifiedAudit) ||
                        !verifiedAudit.Completed) return;
                    recovery.ObserveVerified(verifiedState, "verified-generation-sha256:" + candidate.DataSha256);
                }
                Verified(manifest.Previous);
                if (TryParseManifest(PreviousManifestPath, out var prior)) { Verified(prior.Active); Verified(prior.Previous); }
                var backups = Path.Combine(accountDir, "Backups");
                if (Directory.Exists(backups))
                {
                    // Take(129) stops enumeration at one past the limit, so a folder of thousands
                    // of receipts is never fully listed; with 128 or fewer, all are taken and then
                    // sorted ordinally for a stable observation order.
                    string[] receipts = Directory.EnumerateFiles(backups, "data-v08_*.json.receipt.json")
                        .Take(129).OrderBy(path => path, StringComparer.Ordinal).ToArray();
                    // A 128 MiB budget over data plus audit sizes. Files above the per-file limits
                    // (64 MiB data, 1 MiB audit, 16 KiB receipt) are skipped without charge.
                    // Example: three 50 MiB data files exhaust it on the third, and the whole
                    // recovery returns default.
                    long receiptBytesBudget = 128L * 1024 * 1024;
                    if (receipts.Length <= 128)
                    {
                        foreach (var receipt in receipts)
                        {
                            // Strips the receipt suffix to get the data path:
                            // "data-v08_x.json.receipt.json" becomes "data-v08_x.json".
                            var file = receipt[..^".receipt.json".Length];
                            var data = new FileInfo(file); var scan = new FileInfo(file + ".audit.json");
                            if (!data.Exists || !scan.Exists || data.Length > 64L * 1024 * 1024 ||
                                scan.Length > 1024L * 1024 || new FileInfo(receipt).Length > 16L * 1024) continue;
                            receiptBytesBudget -= data.Length + scan.Length;
                            if (receiptBytesBudget < 0)
                            {
                                error = "Historical time evidence exceeds the backup read budget";
                                return default;
                            }
                            // The budget is charged before verification, so backups that then fail
                            // verification still use up budget.
                            if (TryReadVerifiedBackup(file, auditHash, out var verifiedState, out _, out var proof))
                                recovery.ObserveVerified(verifiedState, "verified-backup-sha256:" + proof!.DataSha256);
                        }
                    }
                    else
                    {
                        // Never read an unbounded number of evidence files merely to age a row.
                        error = "Historical time evidence exceeds the backup count budget";
                        return default;
                    }
                }
                // Online audit rows are observed after all local evidence.
                if (online is not null) recovery.ObserveAuthenticatedAudit(online);
            }
            // Apply runs even when no row lacked EventInstantUtc; with nothing applied, nothing is
            // committed.
            var result = recovery.Apply();
            if (result.Applied == 0) return result;
            // CommitExclusive is called directly because this method already holds the lock, and
            // Commit's own FileShare.None open would fail. On failure the returned counts move the
            // applied rows back to NeedsEvidence and migrated stays null.
            if (!CommitExclusive(state, audit, auditHash, expected, out var commitError,
                historicalTimeRecovery: true)) { error = commitError; return result with
                    { Recovered = result.Recovered - result.Applied, NeedsEvidence = result.NeedsEvidence + result.Applied,
                      Applied = 0 }; }
            migrated = state; migratedAudit = audit;
            return result;
        }
        catch (Exception ex) { error = ex.GetType().Name; return default; }
    }

    /// <summary>
    /// Records legacy accounting once per ledger: it runs only while the current state has no
    /// LegacyAccounting. It needs a captured operating context whose two marker backups both
    /// verify, plus the raw JSON of the active generation, and it commits under the lock with
    /// legacyCompatibility set.
    /// </summary>
    internal bool PreserveLegacyAccounting(string originalProfile,
        Func<IEnumerable<TransactionRecord>, string> auditHash, out MonitorState? migrated,
        out ScanAudit? migratedAudit, out string? error)
    {
        migrated = null; migratedAudit = null; error = null;
        try
        {
            var initial = LegacyOperatingContext.TryCapture(originalProfile, accountKey);
            if (initial is null || !File.Exists(ManifestPath)) return false;
            using var writer = new FileStream(Path.Combine(accountDir, "history-commit-v1.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            var expected = ReadLedgerGeneration(auditHash, out var state, out var audit);
            if (expected == null || !audit.Completed || state.LegacyAccounting is not null ||
                !TryParseManifest(ManifestPath, out var manifest)) return false;
            // A marker's backup must exist within the size limits, pass TryReadVerifiedBackup, and
            // have a UTC receipt time within 2 seconds of the marker's time. Its
            // LastBalanceReadUtc may not be later than that receipt. Example: marker at 10:00:00.5
            // and receipt at 10:00:02.4 pass; a receipt at 10:00:02.5 fails.
            bool ReadMarker(LegacyBackupWitness marker, out MonitorState backupState, out ScanAudit scanAudit, out BackupReceipt? proof)
            {
                var file = Path.Combine(accountDir, "Backups", marker.FileName);
                backupState = new(); scanAudit = new(); proof = null;
                var data = new FileInfo(file); var receipt = new FileInfo(file + ".receipt.json"); var scan = new FileInfo(file + ".audit.json");
                if (!data.Exists || data.Length > 64L * 1024 * 1024 || !receipt.Exists || receipt.Length > 16L * 1024 ||
                    !scan.Exists || scan.Length > 1024L * 1024 ||
                    !TryReadVerifiedBackup(file, auditHash, out backupState, out scanAudit, out proof) ||
                    proof!.CreatedUtc.Kind != DateTimeKind.Utc || Math.Abs((proof.CreatedUtc - marker.AtUtc).TotalSeconds) >= 2 ||
                    backupState.LastBalanceReadUtc > proof.CreatedUtc) return false;
                return true;
            }
            // Besides both markers reading, the initial backup's scan checksum must equal the
            // checksum recorded in the marker.
            if (!ReadMarker(initial.Initial, out var initialState, out var initialScan, out _) ||
                !ReadMarker(initial.LastLegacy, out var witness, out var witnessScan, out var proof) ||
                initialScan.Checksum != initial.Initial.ScanChecksum) return false;
            var active = manifest.Active;
            // Rereads and rehashes the active data bytes so Apply receives the exact JSON text the
            // manifest vouches for, not a reserialization of the state.
            var bytes = File.ReadAllBytes(Path.Combine(GenerationDir(active.Id), "data-v08.json"));
            if (Sha(bytes) != active.DataSha256) return false;
            using var doc = JsonDocument.Parse(bytes);
            // Apply returning 0 means nothing to record, so no generation is written.
            if (LegacyAccountingCompatibility.Apply(state, audit, initialState, witness, initial,
                    proof!.DataSha256, doc.RootElement) == 0) return false;
            // CommitExclusive is called directly because the lock is already held.
            if (!CommitExclusive(state, audit, auditHash, expected, out var commitError, legacyCompatibility: true))
            { error = commitError; return false; }
            migrated = state; migratedAudit = audit; return true;
        }
        catch (Exception ex) { error = ex.GetType().Name; return false; }
    }

    // Caller must already hold the account commit lock and know the loaded ledger is authentic.
    private bool CommitExclusive(MonitorState state, ScanAudit? requestedAudit,
            Func<IEnumerable<TransactionRecord>, string> auditHash, string? expectedLedgerGeneration,
            out string error, bool historicalTimeRecovery = false, bool legacyCompatibility = false)
    {
        // Validates the state and any completed audit. With a manifest, it requires a Loaded base,
        // a matching expected ledger generation and a compatible next ledger for the mode. It then
        // writes, flushes and re-verifies a new generation, builds a manifest at revision plus
        // one, swaps pointers and runs retention.
        error = "";
        if (!ValidRows(state)) { error = "Invalid history"; return false; }
        // A completed audit request must match the state on completion, pages, transaction count
        // and checksum, expense audit and account name; an incomplete or null audit skips these
        // checks.
        if (requestedAudit?.Completed == true && (!state.ImportComplete || requestedAudit.Pages < 1 ||
            requestedAudit.TransactionCount != state.Transactions.Count ||
            !string.Equals(requestedAudit.Checksum,
                auditHash(state.Transactions.Values), StringComparison.Ordinal) ||
            !ValidExpenseAudit(state, requestedAudit) ||
            !string.Equals(requestedAudit.Account, state.CreatorName, StringComparison.OrdinalIgnoreCase)))
        { error = "History and completed scan audit do not match"; return false; }
        string? noOpLedger = null;
        if (HasManifest)
        {
            var readResult = Read(auditHash, out var currentState, out var currentAudit);
            // Only a primary-loaded generation can be the base. After RecoveredPrevious the store
            // stays read-only until verified manual recovery, and Blocked refuses outright.
            if (readResult != ReadResult.Loaded) { error = readResult == ReadResult.RecoveredPrevious
                ? "RECOVERY READ ONLY: previous generation selected; preserve AppData and use verified manual recovery"
                : "Existing manifest has no readable committed generation; refusing overwrite"; return false; }
            // Read does not return the manifest, so it is reparsed here to get the current ledger
            // generation.
            if (!TryParseManifest(ManifestPath, out var currentManifest))
            { error = "Verified active pointer disappeared"; return false; }
            var currentLedger = LedgerGenerationOf(currentManifest);
            if (expectedLedgerGeneration != null && expectedLedgerGeneration != currentLedger)
            { error = "Catch-Up ledger generation changed before commit"; return false; }
            // Legacy mode requires LegacyAccounting to go from null to set, with rows kept under
            // that class's rules. Other modes require LegacyAccounting unchanged, with time
            // recovery using PreservesTimeRecovery and ordinary commits PreservesRows.
            bool compatibleNextLedger = legacyCompatibility
                ? currentState.LegacyAccounting == null && state.LegacyAccounting != null &&
                    LegacyAccountingCompatibility.PreservesRows(currentState.Transactions, state.Transactions) &&
                    LegacyAccountingCompatibility.PreservesRows(currentState.Expenses, state.Expenses)
                : currentState.LegacyAccounting == state.LegacyAccounting && (historicalTimeRecovery
                ? PreservesTimeRecovery(currentState.Transactions, state.Transactions) &&
                    PreservesTimeRecovery(currentState.Expenses, state.Expenses)
                : PreservesRows(currentState, state));
            if (!compatibleNextLedger)
            { error = "History regression or conflicting transaction content; refusing overwrite"; return false; }
            // No-op: the requested audit serializes identically and both ledgers are equal, so the
            // new manifest keeps the current ledger generation and a caller holding it stays
            // valid; a new generation is still written unless its bytes match the active one.
            if (requestedAudit != null && JsonSerializer.Serialize(requestedAudit) ==
                JsonSerializer.Serialize(currentAudit) && SameLedger(currentState.Transactions, state.Transactions) &&
                SameLedger(currentState.Expenses, state.Expenses)) noOpLedger = currentLedger;
        }
        else if (expectedLedgerGeneration != null || state.LegacyAccounting is not null)
        { error = "Catch-Up and legacy accounting require a verified active ledger"; return false; }
        // A fresh id per attempt, so WriteFlushed's CreateNew never collides with an earlier
        // generation.
        var id = Guid.NewGuid().ToString("N");
        var dir = GenerationDir(id);
        try
        {
            var dataBytes = JsonSerializer.SerializeToUtf8Bytes(state, Pretty);
            // The default audit is incomplete, with checksums computed from the state; the expense
            // checksum is "" for zero expenses, which ValidExpenseAudit accepts.
            var committedAudit = requestedAudit ?? new ScanAudit
            { Account = state.CreatorName, Completed = false, TransactionCount = state.Transactions.Count,
                Checksum = auditHash(state.Transactions.Values), ExpenseCount = state.Expenses.Count,
                ExpenseChecksum = state.Expenses.Count > 0 ? ExpenseHash(state.Expenses.Values) : "" };
            var auditBytes = JsonSerializer.SerializeToUtf8Bytes(committedAudit, Pretty);
            // The verified active generation is authoritative; a crash after the
            // pointer write may retry and must not append a second identical generation.
            if (TryParseManifest(ManifestPath, out var existingManifest) &&
                existingManifest.Active != null &&
                string.Equals(existingManifest.Active.DataSha256, Sha(dataBytes), StringComparison.Ordinal) &&
                string.Equals(existingManifest.Active.AuditSha256, Sha(auditBytes), StringComparison.Ordinal) &&
                TryReadGeneration(existingManifest.Active, auditHash, out _, out _))
                return true;
            // Each Hit lets a FaultInjection handler throw at that stage; anything thrown before
            // the pointer swap leaves the old manifest in place and this folder unreferenced.
            Directory.CreateDirectory(dir);
            Hit("before-data");
            WriteFlushed(Path.Combine(dir, "data-v08.json"), dataBytes);
            Hit("after-data");
            WriteFlushed(Path.Combine(dir, "scan-audit-v1.4.0.json"), auditBytes);
            Hit("after-audit");
            var generation = new Generation { Id = id, DataSha256 = Sha(dataBytes), AuditSha256 = Sha(auditBytes), Count = state.Transactions.Count };
            // Re-reads from disk through the same checks readers use, so a generation that could
            // not be read later is never published.
            if (!TryReadGeneration(generation, auditHash, out _, out _)) throw new InvalidDataException("Generation verification failed");
            Hit("after-validation");
            // The revision and Previous continue from the primary pointer, or from the previous
            // pointer when the primary doesn't parse.
            Manifest? existing = null;
            if (TryParseManifest(ManifestPath, out var active)) existing = active;
            else if (TryParseManifest(PreviousManifestPath, out var oldPrevious)) existing = oldPrevious;
            // Legacy staging happens only when neither pointer parses.
            var preservedPrevious = existing == null ? StageLegacyPrevious(auditHash) : null;
            // If a root-level legacy file exists, migration requires that it was staged, still
            // verifies, and is preserved row for row by the new state; otherwise this throws and
            // the legacy files stay untouched.
            if (existing == null && File.Exists(Path.Combine(accountDir, "data-v08.json")))
            {
                if (preservedPrevious == null ||
                    !TryReadGeneration(preservedPrevious, auditHash, out var oldState, out _) ||
                    !PreservesRows(oldState, state))
                    throw new InvalidDataException("Legacy history cannot be verified and preserved; refusing migration");
            }
            // Previous is the old active if it still verifies, else the old manifest's previous,
            // else the staged legacy generation; checked() throws on revision overflow. Example:
            // rev 7 with active A becomes rev 8 with active G and previous A.
            var replacement = new Manifest { AccountKey = accountKey, Revision = checked((existing?.Revision ?? 0) + 1), Active = generation,
                LedgerGeneration = noOpLedger ?? id,
                Previous = existing?.Active != null && TryReadGeneration(existing.Active, auditHash, out _, out _) ? existing.Active : existing?.Previous ?? preservedPrevious };
            Directory.CreateDirectory(accountDir);
            // The temp name includes the generation id, so leftover temps from failed attempts
            // never block this write.
            var tmp = ManifestPath + "." + id + ".tmp";
            WriteFlushed(tmp, JsonSerializer.SerializeToUtf8Bytes(replacement, Pretty));
            Hit("before-pointer");
            // Publishes the new pointer; with a prior primary, File.Replace moves it to .previous.
            ReplacePointer(tmp, ManifestPath, PreviousManifestPath);
            Hit("after-pointer");
            if (!File.Exists(PreviousManifestPath))
            {
                // The pointer may have been moved into place with no backup; write the
                // replacement as the previous pointer too.
                var backup = PreviousManifestPath + "." + id + ".tmp";
                // This copy has the same revision and active id as the primary, so ReadSelected's
                // conflict test, which needs differing ids, doesn't fire.
                WriteFlushed(backup, JsonSerializer.SerializeToUtf8Bytes(replacement, Pretty));
                File.Move(backup, PreviousManifestPath);
            }
            try
            {
                // Time-recovery and legacy-compatibility generations are never added to the
                // retention index, and only indexed ids are ever deleted.
                if (!historicalTimeRecovery && !legacyCompatibility) RegisterAndTrimManagedGenerations(id);
            }
            catch (Exception retentionError)
            {
                // Retention errors are logged and never fail a commit that is already published.
                MaintenanceLog?.Invoke("FIX12 RETENTION DEFERRED: " + retentionError.GetType().Name);
            }
            return true;
        }
        catch (Exception ex)
        {
            // If the replace already published this generation, the commit stands.
            if (TryParseManifest(ManifestPath,out var current) && current.Active?.Id == id &&
                TryReadGeneration(current.Active, auditHash, out _, out _)) return true;
            // Reached when the new generation is not the verified active one; its folder stays
            // unreferenced and the old pointers stand.
            error = ex.GetType().Name + ": " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Under the lock, copies the selected generation's raw data and audit bytes to target,
    /// target.audit.json and target.receipt.json. Because of CreateNew, an existing target fails.
    /// The receipt is written last and is required by TryReadVerifiedBackup, so an interrupted
    /// backup is never read as verified.
    /// </summary>
    internal bool CreateVerifiedBackup(string target, Func<IEnumerable<TransactionRecord>, string> auditHash,
        out string error)
    {
        error = "";
        try
        {
            using var writer = new FileStream(Path.Combine(accountDir, "history-commit-v1.lock"),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            var read = ReadSelected(auditHash, out var state, out var audit, out var generation);
            // The pattern is true for Legacy and Blocked; a RecoveredPrevious generation may still
            // be backed up.
            if (read is not ReadResult.Loaded and not ReadResult.RecoveredPrevious || generation == null)
            { error = "No verified source generation"; return false; }
            // && binds tighter than ||, so the last clause rejects a state with no transactions
            // and no expenses.
            if (!audit.Completed || !state.ImportComplete || state.Transactions.Count == 0 && state.Expenses.Count == 0)
            { error = "Backup requires completed nonempty audit"; return false; }
            // Bytes are reread and rehashed so the backup is exactly what the manifest recorded,
            // not a reserialization.
            var dataBytes = File.ReadAllBytes(Path.Combine(GenerationDir(generation.Id), "data-v08.json"));
            var auditBytes = File.ReadAllBytes(Path.Combine(GenerationDir(generation.Id), "scan-audit-v1.4.0.json"));
            if (Sha(dataBytes) != generation.DataSha256 || Sha(auditBytes) != generation.AuditSha256)
            { throw new InvalidDataException("Backup source changed after selection"); }
            // Count is transactions only; CreatedUtc is the time ReadMarker compares with a
            // marker's time.
            var receipt = new BackupReceipt { AccountKey = accountKey, GenerationId = generation.Id,
                DataSha256 = Sha(dataBytes), AuditSha256 = Sha(auditBytes), Count = state.Transactions.Count,
                CreatedUtc = DateTime.UtcNow };
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            WriteFlushed(target, dataBytes);
            WriteFlushed(target + ".audit.json", auditBytes);
            WriteFlushed(target + ".receipt.json", JsonSerializer.SerializeToUtf8Bytes(receipt, Pretty));
            return true;
        }
        catch (Exception ex) { error = ex.GetType().Name + ": " + ex.Message; return false; }
    }

    /// <summary>
    /// Public form that discards the receipt.
    /// </summary>
    internal bool TryReadVerifiedBackup(string file,
        Func<IEnumerable<TransactionRecord>, string> auditHash,
        out MonitorState state, out ScanAudit audit) =>
        TryReadVerifiedBackup(file, auditHash, out state, out audit, out _);

    /// <summary>
    /// Checks the receipt's format, account key, id shape and count, then the SHA256 of both files,
    /// then requires a completed, nonempty, self-consistent state and audit. GenerationId is only
    /// shape-checked and need not exist. Out parameters are assigned only after every check passes.
    /// </summary>
    private bool TryReadVerifiedBackup(string file,
        Func<IEnumerable<TransactionRecord>, string> auditHash,
        out MonitorState state, out ScanAudit audit, out BackupReceipt? proof)
    {
        state = new(); audit = new(); proof = null;
        try
        {
            if (!File.Exists(file + ".audit.json") || !File.Exists(file + ".receipt.json")) return false;
            var receipt = JsonSerializer.Deserialize<BackupReceipt>(File.ReadAllBytes(file + ".receipt.json"));
            if (receipt == null || receipt.Format != "LandeRen-VerifiedBackup-1" ||
                !string.Equals(receipt.AccountKey, accountKey, StringComparison.OrdinalIgnoreCase) ||
                !ValidId(receipt.GenerationId) || receipt.Count is < 0 or > 5_000_000) return false;
            var dataBytes = File.ReadAllBytes(file);
            var auditBytes = File.ReadAllBytes(file + ".audit.json");
            if (!string.Equals(Sha(dataBytes), receipt.DataSha256, StringComparison.Ordinal) ||
                !string.Equals(Sha(auditBytes), receipt.AuditSha256, StringComparison.Ordinal)) return false;
            var parsedState = JsonSerializer.Deserialize<MonitorState>(dataBytes);
            var parsedAudit = JsonSerializer.Deserialize<ScanAudit>(auditBytes);
            if (parsedState == null || !ValidRows(parsedState) || parsedAudit == null ||
                !parsedAudit.Completed || !parsedState.ImportComplete ||
                (parsedState.Transactions.Count == 0 && parsedState.Expenses.Count == 0) ||
                !ValidExpenseAudit(parsedState, parsedAudit) ||
                parsedState.Transactions.Count != receipt.Count ||
                parsedAudit.TransactionCount != receipt.Count || parsedAudit.Pages < 1 ||
                !string.Equals(parsedState.CreatorName, parsedAudit.Account, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(parsedAudit.Checksum, auditHash(parsedState.Transactions.Values),
                    StringComparison.Ordinal)) return false;
            state = parsedState; audit = parsedAudit; proof = receipt; return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Refuses before touching disk unless the user approved, then runs the restore under the lock.
    /// </summary>
    internal bool RestoreVerifiedBackupWithConsent(string backupFile,
        Func<IEnumerable<TransactionRecord>, string> auditHash, bool userApproved, out string error)
    {
        error = "";
        if (!userApproved) { error = "User did not authorize recovery"; return false; }
        try
        {
            Directory.CreateDirectory(accountDir);
            using var writer = new FileStream(Path.Combine(accountDir, "history-commit-v1.lock"),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            return RestoreExclusive(backupFile, auditHash, out error);
        }
        catch (Exception ex) { error = ex.GetType().Name + ": " + ex.Message; return false; }
    }

    /// <summary>
    /// Restores only when no history is readable. It refuses when a generation loads, when a
    /// verified generation sits behind a conflicting pointer, or when root-level legacy data is
    /// readable or absent. It then archives existing pointers and files, writes a new generation
    /// from the re-verified backup, and publishes a manifest with no Previous.
    /// </summary>
    private bool RestoreExclusive(string backupFile,
        Func<IEnumerable<TransactionRecord>, string> auditHash, out string error)
    {
        error = "";
        if (!TryReadVerifiedBackup(backupFile, auditHash, out var state, out var audit))
        { error = "Backup receipt / SHA256 / account / audit invalid"; return false; }
        var currentRead = Read(auditHash, out var ignoredState, out _);
        if (currentRead is ReadResult.Loaded or ReadResult.RecoveredPrevious)
        { error = "A verified history generation is already readable; refusing overwrite"; return false; }
        if (currentRead == ReadResult.Blocked)
        {
            // Never create a new current pointer while any generation is behind
            // a selector; that is the split-brain condition and needs manual recovery.
            foreach (var selector in new[] { ManifestPath, PreviousManifestPath })
            {
                if (!TryParseManifest(selector, out var damaged)) continue;
                foreach (var gen in new[] { damaged.Active, damaged.Previous })
                    if (TryReadGeneration(gen, auditHash, out _, out _))
                    { error = "A verified generation remains behind a conflicting pointer; manual review required"; return false; }
            }
        }
        // Legacy means no generation artifacts exist. A missing legacy file refuses; bad JSON or
        // null Transactions counts as damaged, and other I/O errors propagate to the caller's
        // catch.
        if (currentRead == ReadResult.Legacy)
        {
            // Readable legacy data must not be shadowed by a backup.
            var legacyPath = Path.Combine(accountDir, "data-v08.json");
            if (!File.Exists(legacyPath))
                { error = "No damaged database exists"; return false; }
            try
            {
                var payload = JsonSerializer.Deserialize<MonitorState>(File.ReadAllBytes(legacyPath));
                if (payload?.Transactions != null) { error = "Legacy database is readable; refusing forced recovery"; return false; }
            }
            catch (JsonException) { }
        }
        // The archive folder is a UTC timestamp with milliseconds plus the generation id, so two
        // restores never share a folder.
        var recoveryId = DateTime.UtcNow.ToString("yyyyMMddTHHmmssfff", System.Globalization.CultureInfo.InvariantCulture);
        var generationId = Guid.NewGuid().ToString("N");
        var archive = Path.Combine(accountDir, "RecoveryArchives", recoveryId + "_" + generationId);
        try
        {
            // Archive every preexisting file first: this is an explicit forced restore, and
            // even opaque legacy bytes/damaged pointers are kept verbatim until readback passes.
            Directory.CreateDirectory(archive);
            // Archives both pointers, both root-level legacy files and the retention index; each
            // copy is rehashed and a mismatch aborts before any new pointer is written. Generation
            // folders are left in place, not copied.
            foreach (var original in new[] { ManifestPath, PreviousManifestPath,
                Path.Combine(accountDir, "data-v08.json"), Path.Combine(accountDir, "scan-audit-v1.4.0.json"),
                ManagedGenerationsPath })
            {
                if (!File.Exists(original)) continue;
                var copy = Path.Combine(archive, Path.GetFileName(original));
                var originalBytes = File.ReadAllBytes(original);
                WriteFlushed(copy, originalBytes);
                if (!string.Equals(Sha(originalBytes), Sha(File.ReadAllBytes(copy)), StringComparison.Ordinal))
                    throw new IOException("Recovery archive SHA256 mismatch");
            }
            // Verified again after archiving, and state and audit are refreshed, so the generation
            // holds what verifies now.
            if (!TryReadVerifiedBackup(backupFile, auditHash, out state, out audit))
                throw new InvalidDataException("Backup changed while preparing recovery");
            var dir = GenerationDir(generationId); Directory.CreateDirectory(dir);
            // Reserialized with Pretty, so the generation's bytes may differ from the backup's;
            // the manifest records hashes of these new bytes.
            var dataBytes = JsonSerializer.SerializeToUtf8Bytes(state, Pretty);
            var auditBytes = JsonSerializer.SerializeToUtf8Bytes(audit, Pretty);
            WriteFlushed(Path.Combine(dir, "data-v08.json"), dataBytes);
            WriteFlushed(Path.Combine(dir, "scan-audit-v1.4.0.json"), auditBytes);
            var generation = new Generation { Id = generationId, DataSha256 = Sha(dataBytes), AuditSha256 = Sha(auditBytes), Count = state.Transactions.Count };
            if (!TryReadGeneration(generation, auditHash, out _, out _))
                throw new InvalidDataException("Recovered generation failed validation");
            // The new revision is the highest parseable revision plus one, so the new primary
            // outranks whatever File.Replace leaves in .previous. Example: primary unparseable,
            // previous rev 6 gives rev 7.
            var revision = 0L; foreach (var path in new[] { ManifestPath, PreviousManifestPath })
                if (TryParseManifest(path, out var parsed)) revision = Math.Max(revision, parsed.Revision);
            // Retention stays paused after an explicit recovery until it is reviewed.
            var hold = Path.Combine(accountDir, "history-retention-recovery-hold-v1.flag");
            // While this flag exists, RegisterAndTrimManagedGenerations returns without pruning;
            // nothing in this class deletes it.
            if (!File.Exists(hold)) WriteFlushed(hold, Encoding.UTF8.GetBytes("Explicit recovery: preserve prior generations until reviewed."));
            var manifest = new Manifest { AccountKey = accountKey, Active = generation, Revision = checked(revision + 1), LedgerGeneration = generationId };
            var tmp = ManifestPath + ".recovery-" + generationId + ".tmp";
            WriteFlushed(tmp, JsonSerializer.SerializeToUtf8Bytes(manifest, Pretty));
            ReplacePointer(tmp, ManifestPath, PreviousManifestPath);
            // Readback must load the primary with the same count and checksum; otherwise the error
            // reports the archive path holding the prior pointers.
            if (Read(auditHash, out var verifiedState, out var verifiedAudit) != ReadResult.Loaded ||
                verifiedState.Transactions.Count != state.Transactions.Count ||
                !string.Equals(verifiedAudit.Checksum, audit.Checksum, StringComparison.Ordinal))
                throw new IOException("Post-restore readback failed; archive preserved for manual recovery");
            MaintenanceLog?.Invoke("PRE-STABLE VERIFIED BACKUP RESTORED: explicit consent, archived original pointers, SHA256 rechecked; archive=" + archive);
            return true;
        }
        catch (Exception ex)
        { error = ex.GetType().Name + ": " + ex.Message + "; original files and recovery archive preserved: " + archive; return false; }
    }

    /// <summary>
    /// Sidecar JSON written by CreateVerifiedBackup; its default Format string is the value
    /// TryReadVerifiedBackup requires.
    /// </summary>
    internal sealed class BackupReceipt
    {
        public string Format { get; set; } = "LandeRen-VerifiedBackup-1";
        public string AccountKey { get; set; } = "";
        public string GenerationId { get; set; } = "";
        public string DataSha256 { get; set; } = "";
        public string AuditSha256 { get; set; } = "";
        public int Count { get; set; }
        public DateTime CreatedUtc { get; set; }
    }

    // Retains only generations created after this evidence-safety release. Older
    // directories may belong to users or scripts and are never inventoried/deleted.
    private const string ManagedGenerationsName = "history-fix12-managed-generations-v1.json";
    /// <summary>
    /// The last 8 ids in the index are never deleted, in addition to any generation referenced by
    /// either pointer.
    /// </summary>
    private const int RecentManagedGenerationsToKeep = 8;
    /// <summary>
    /// Ids are kept in registration order, which TakeLast relies on to find the most recent.
    /// </summary>
    private sealed class ManagedGenerationIndex
    {
        public string Format { get; set; } = "LandeRen-FIX12-Managed-1";
        public List<string> Ids { get; set; } = [];
    }

    private string ManagedGenerationsPath => Path.Combine(accountDir, ManagedGenerationsName);

    /// <summary>
    /// Stops when the recovery hold flag exists or the index is malformed (wrong format, over
    /// 100000 ids, a bad id or a duplicate). The new id is saved before pruning, so it is recorded
    /// even if pruning stops. Example: 10 ids with the pointers referencing the last two deletes
    /// the first two.
    /// </summary>
    private void RegisterAndTrimManagedGenerations(string newId)
    {
        if (File.Exists(Path.Combine(accountDir, "history-retention-recovery-hold-v1.flag"))) { MaintenanceLog?.Invoke("RETENTION PAUSED: explicit recovery evidence must be reviewed before cleanup"); return; }
        ManagedGenerationIndex? index;
        if (File.Exists(ManagedGenerationsPath))
        {
            try
            {
                index = JsonSerializer.Deserialize<ManagedGenerationIndex>(File.ReadAllBytes(ManagedGenerationsPath))
                    ?? throw new InvalidDataException("Empty FIX12 generation index");
                if (index.Format != "LandeRen-FIX12-Managed-1" || index.Ids == null || index.Ids.Count > 100000 ||
                    index.Ids.Any(id => !ValidId(id)) || index.Ids.Count != index.Ids.Distinct(StringComparer.Ordinal).Count())
                    throw new InvalidDataException("Invalid FIX12 generation index");
            }
            catch (Exception ex) { MaintenanceLog?.Invoke("FIX12 RETENTION PAUSED: unreadable generation index (" + ex.GetType().Name + ")"); return; }
        }
        else
        {
            // No scan: this conservatively retains every pre-feature generation.
            index = new ManagedGenerationIndex();
            MaintenanceLog?.Invoke("FIX12 RETENTION STARTED: pre-existing generation folders preserved");
        }
        if (!index.Ids.Contains(newId, StringComparer.Ordinal)) index.Ids.Add(newId);
        SaveManagedGenerationIndex(index);
        if (index.Ids.Count <= RecentManagedGenerationsToKeep) return;
        // Pruning needs a readable primary; an existing but unreadable pointer defers it, so
        // referenced ids are never guessed.
        if (!TryParseManifest(ManifestPath, out var manifest) || manifest.Active == null)
        { MaintenanceLog?.Invoke("FIX16 RETENTION BLOCKED: primary manifest unavailable"); return; }
        var referenced = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var path in new[] { ManifestPath, PreviousManifestPath })
        {
            if (!File.Exists(path)) continue;
            if (!TryParseManifest(path, out var parsed)) { MaintenanceLog?.Invoke("FIX12 RETENTION DEFERRED: unreadable manifest"); return; }
            if (parsed.Active != null) referenced.Add(parsed.Active.Id);
            if (parsed.Previous != null) referenced.Add(parsed.Previous.Id);
        }
        var protectedRecent = new HashSet<string>(index.Ids.TakeLast(RecentManagedGenerationsToKeep), StringComparer.OrdinalIgnoreCase);
        int removed = 0;
        // Iterates a snapshot because ids are removed during the loop. A missing folder is just
        // dropped from the index, a reparse-point folder is left alone, and a failed delete keeps
        // the id for a later run.
        foreach (var oldId in index.Ids.ToArray())
        {
            if (referenced.Contains(oldId) || protectedRecent.Contains(oldId)) continue;
            var directory = GenerationDir(oldId);
            try
            {
                if (Directory.Exists(directory))
                {
                    if ((File.GetAttributes(directory) & FileAttributes.ReparsePoint) != 0) { MaintenanceLog?.Invoke("FIX12 RETENTION DEFERRED: reparse point"); continue; }
                    Directory.Delete(directory, true);
                }
                index.Ids.Remove(oldId); removed++;
            }
            catch (Exception ex) { MaintenanceLog?.Invoke("FIX12 RETENTION DEFERRED: could not delete managed generation (" + ex.GetType().Name + ")"); }
        }
        if (removed > 0)
        {
            SaveManagedGenerationIndex(index);
            MaintenanceLog?.Invoke($"FIX12 RETENTION: pruned {removed} post-FIX12 superseded generations; old generations untouched");
        }
    }

    /// <summary>
    /// Temp-then-replace with no backup; finally removes the temp when the replace didn't consume
    /// it.
    /// </summary>
    private void SaveManagedGenerationIndex(ManagedGenerationIndex index)
    {
        var tmp = ManagedGenerationsPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try { WriteFlushed(tmp, JsonSerializer.SerializeToUtf8Bytes(index, Pretty)); ReplacePointer(tmp, ManagedGenerationsPath, null); }
        finally { try { if (File.Exists(tmp)) File.Delete(tmp); } catch { } }
    }

    /// <summary>
    /// Writes root-level copies of the given state and audit; a null audit leaves the existing scan
    /// file as it is. Nothing here checks the inputs against the manifest.
    /// </summary>
    internal void RefreshLegacyMirrors(MonitorState state, ScanAudit? audit, Action<string> log)
    {
        // These mirrors of the committed generation are expendable: a failed refresh
        // is logged and the manifest remains authoritative.
        try
        {
            var data = Path.Combine(accountDir, "data-v08.json");
            var scan = Path.Combine(accountDir, "scan-audit-v1.4.0.json");
            Mirror(data, JsonSerializer.SerializeToUtf8Bytes(state, Pretty));
            if (audit != null) Mirror(scan, JsonSerializer.SerializeToUtf8Bytes(audit, Pretty));
        }
        catch (Exception ex)
        {
            log("LEGACY MIRROR STALE (manifest remains authoritative): " + ex.GetType().Name);
        }
    }

    /// <summary>
    /// Skips the write when the destination already has the same length and hash; read errors fall
    /// through to rewriting via a temp file and replace.
    /// </summary>
    private static void Mirror(string destination, byte[] data)
    {
        if (File.Exists(destination))
        {
            try
            {
                if (new FileInfo(destination).Length == data.Length &&
                    string.Equals(Sha(File.ReadAllBytes(destination)), Sha(data), StringComparison.Ordinal))
                    return;
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
        var tmp = destination + ".mirror-" + Guid.NewGuid().ToString("N") + ".tmp";
        try { WriteFlushed(tmp, data); ReplacePointer(tmp, destination, null); }
        finally { try { if (File.Exists(tmp)) File.Delete(tmp); } catch { } }
    }
    /// <summary>
    /// Every write uses these options, and each generation records hashes of its exact bytes, so
    /// changing them affects only new generations.
    /// </summary>
    private static readonly JsonSerializerOptions Pretty = new() { WriteIndented = true };
    /// <summary>
    /// Legacy means no generation artifacts, Loaded the primary's active, RecoveredPrevious any
    /// other verified generation, and Blocked nothing usable or conflicting pointers.
    /// </summary>
    internal enum ReadResult { Legacy, Loaded, RecoveredPrevious, Blocked }
    /// <summary>
    /// Count holds transactions only, and TryReadGeneration compares it with the state.
    /// </summary>
    internal sealed class Generation { public string Id { get; set; } = ""; public string DataSha256 { get; set; } = ""; public string AuditSha256 { get; set; } = ""; public int Count { get; set; } }
    /// <summary>
    /// Active defaults to null!, so a Manifest is only dependable after TryParseManifest returns
    /// true.
    /// </summary>
    internal sealed class Manifest { public string Format { get; set; } = "LandeRen-HistoryGenerations-1"; public string AccountKey { get; set; } = ""; public long Revision { get; set; } public Generation Active { get; set; } = null!; public Generation? Previous { get; set; } public string? LedgerGeneration { get; set; } }
};
