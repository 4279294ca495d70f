/*
 * Writes and reads a JSON backup of one account's transaction and expense rows. Export sorts both
 * lists by ID and stamps a format tag, row counts and a SHA-256 over the account and rows.
 * ReadDocument loads a file into a JsonDocument, and Read validates the whole document and returns
 * detached records without touching state. CountMissing counts how many of those rows a merge
 * would add, and MergeForAccount or MergeInto adds them. An invalid row or a conflict throws
 * before any state changes, so an import is all-or-nothing.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
namespace MakerWorldMonitor;
internal static class OfflineAuditImport
{
    /// <summary>
    /// v3 is the only format Export writes and the only one Read checks against payloadSha256.
    /// </summary>
    internal const string CurrentFormat = "LandeRenTransactionAudit-v3";
    const string ExpenseFormat = "LandeRenTransactionAudit-v2";
    /// Bounded stream parse: one fixed validation allocation plus document size.
    internal const int MaxImportBytes = 64 * 1024 * 1024;
    /// <summary>
    /// Reads the whole file into one buffer capped at MaxImportBytes, and rejects a file that grows
    /// past its measured length during the read.
    /// </summary>
    internal static JsonDocument ReadDocument(string file)
    {
        using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
        if (stream.Length > MaxImportBytes)
            throw new InvalidDataException("Audit import exceeds 64 MiB limit");
        var payload = new byte[checked((int)stream.Length)];
        stream.ReadExactly(payload);
        if (stream.ReadByte() != -1)
            throw new IOException("Audit import changed while reading");
        // The window's export writes a UTF-8 byte-order mark, which the parser does not skip.
        return JsonDocument.Parse(payload.AsMemory(payload.AsSpan().StartsWith("\uFEFF"u8) ? 3 : 0));
    }
    /// <summary>
    /// Hashes the account plus both row arrays, and Read recomputes the hash from the parsed
    /// arrays, so any edited, added or reordered row fails the v3 check.
    /// </summary>
    static string HashPayload(string account, JsonElement records, JsonElement expenseRecords) =>
        Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(new { account, records, expenseRecords })));
    /// No-auth backup of the active account's already-sanitized history. The
    /// envelope deliberately omits signed links/tokens; records carry no profile secrets.
    internal static string Export(string account, TransactionRecord[] records, TransactionRecord[] expenses)
    {
        // Ordinal ID ordering makes the output and its hash deterministic for the same rows.
        static JsonElement Rows(IEnumerable<TransactionRecord> rows) => JsonSerializer.SerializeToElement(rows.OrderBy(t => t.Id, StringComparer.Ordinal).Select(t => new { id = t.Id, name = t.Name, points = t.Points, kind = t.Kind, raw = t.Raw, occurredAt = t.OriginalTimestamp, occurredAtUtc = t.OccurredAtUtc, timeBasis = t.TimeBasis, historicalTimeProof = t.HistoricalTimeProof }));
        var r = Rows(records);
        var e = Rows(expenses);
        return JsonSerializer.Serialize(new
        {
            format = CurrentFormat,
            account,
            exportedAt = DateTime.UtcNow.ToString("O"),
            count = records.Length,
            expenseCount = expenses.Length,
            records = r,
            expenseRecords = e,
            payloadSha256 = HashPayload(account, r, e)
        }, new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// Validates a parsed export against the active account, ignoring case, and returns new
    /// records; baseline rows are only consulted for ID conflicts.
    /// </summary>
    internal static List<TransactionRecord> Read(JsonElement root, string account, IEnumerable<TransactionRecord> baseline)
    {
        // Accepts the v1, v2 and v3 tags; a missing property makes GetProperty throw
        // KeyNotFoundException rather than InvalidDataException.
        if (root.ValueKind != JsonValueKind.Object ||
            root.GetProperty("format").GetString() is not ("LandeRenTransactionAudit-v1" or ExpenseFormat or "LandeRenTransactionAudit-v3") ||
            !string.Equals(root.GetProperty("account").GetString(), account, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Invalid audit format or account");
        string format = root.GetProperty("format").GetString()!; bool currentEvidence = format == CurrentFormat;
        var records = root.GetProperty("records");
        // The declared count must equal the array length and lie in 0..5,000,000.
        if (records.ValueKind != JsonValueKind.Array || !root.GetProperty("count").TryGetInt32(out int expectedRows) || expectedRows != records.GetArrayLength() || expectedRows is < 0 or > 5_000_000)
            throw new InvalidDataException("Audit row count mismatch");
        var containers = new List<(JsonElement Items, bool Expenses)> { (records, false) };
        // v1 carries only records, v2 adds an expense array, and v3 also requires the payload hash
        // and loads time evidence.
        if (format is ExpenseFormat or CurrentFormat)
        {
            var expenses = root.GetProperty("expenseRecords");
            // The 5,000,000 cap is shared between both arrays: with 4,000,000 records, at most
            // 1,000,000 expenses are allowed.
            if (expenses.ValueKind != JsonValueKind.Array || !root.GetProperty("expenseCount").TryGetInt32(out int expenseRows) ||
                expenseRows != expenses.GetArrayLength() || expenseRows < 0 || expenseRows > 5_000_000 - expectedRows)
                throw new InvalidDataException("Audit expense count mismatch");
            if (format == CurrentFormat && (!root.TryGetProperty("payloadSha256", out var expectedHash) || expectedHash.ValueKind != JsonValueKind.String ||
                !string.Equals(expectedHash.GetString(), HashPayload(root.GetProperty("account").GetString()!, records, expenses), StringComparison.Ordinal)))
                throw new InvalidDataException("Audit payload SHA-256 mismatch");
            containers.Add((expenses, true));
        }
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var prior = baseline.ToDictionary(row => row.Id, StringComparer.Ordinal);
        var imported = new List<TransactionRecord>(expectedRows);
        // Records are processed before expenses, and the seen set spans both arrays, so an ID
        // repeated across them is rejected.
        foreach (var (items, expensesOnly) in containers) foreach (var element in items.EnumerateArray())
        {
            var id = element.GetProperty("id").GetString() ?? "";
            var raw = element.GetProperty("raw").GetString() ?? "";
            var occurred = element.GetProperty("occurredAt").GetString() ?? "";
            // Each row needs a non-blank ID and raw text, finite non-zero points, negative points
            // when it is in the expense array, and a stored timestamp that TransactionTime
            // accepts.
            if (string.IsNullOrWhiteSpace(id) || !seen.Add(id) || string.IsNullOrWhiteSpace(raw) ||
                !element.GetProperty("points").TryGetDouble(out var points) || !double.IsFinite(points) || points == 0 ||
                expensesOnly && points >= 0 || !TransactionTime.TryParseStored(occurred, out _, out _, out _))
                throw new InvalidDataException("Malformed or duplicate audit row; entire import rejected");
            // RecordedAt is set to the local import time, not to an exported value.
            var transaction = new TransactionRecord
            {
                Id = id,
                Raw = raw,
                Points = points,
                Name = element.GetProperty("name").GetString() ?? "",
                Kind = element.GetProperty("kind").GetString() ?? "",
                OriginalTimestamp = occurred,
                RecordedAt = DateTime.Now
            };
            if (currentEvidence) TransactionTime.ReadEvidence(element, transaction);
            // A baseline row with the same ID is allowed when it matches, but a different identity
            // key or event instant aborts the whole import.
            if (prior.TryGetValue(id, out var existing) && Conflicts(existing, transaction))
                throw new InvalidDataException("Audit ID conflicts with verified local transaction");
            imported.Add(transaction);
        }
        return imported;
    }

    /// <summary>
    /// Rows clash when their identity keys differ, or when both carry an event instant and the
    /// instants differ; a missing instant on either side is not a clash.
    /// </summary>
    static bool Conflicts(TransactionRecord prior, TransactionRecord next) =>
        TransactionIdentity.Key(prior) != TransactionIdentity.Key(next) ||
        prior.EventInstantUtc is { } a && next.EventInstantUtc is { } b && a != b;

    /// Counts how many copies new import needs after subtracting matching local row copies.
    /// This is the same multiset rule used to accept them, keeping cancel stats exact.
    internal static int CountMissing(MonitorState state, IEnumerable<TransactionRecord> imported)
    {
        var known = TransactionIdentity.Counts(state.Transactions.Values.Concat(state.Expenses.Values));
        // For each identity key, imported copies minus local copies, floored at zero: 3 imported
        // and 1 local adds 2, while 1 imported and 2 local adds 0.
        return imported.GroupBy(TransactionIdentity.Key).Sum(g => Math.Max(0, g.Count() - known.GetValueOrDefault(g.Key)));
    }

    internal static int MergeForAccount(MonitorState state, IEnumerable<TransactionRecord> imported, string expectedAccount, string expectedFile, string activeFile)
    {
        // Throws before merging if the account or the resolved file path changed since the import
        // began; both comparisons ignore case.
        if (string.IsNullOrWhiteSpace(expectedAccount) || string.IsNullOrWhiteSpace(expectedFile) || string.IsNullOrWhiteSpace(activeFile) || !string.Equals(expectedAccount, state.CreatorName, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(Path.GetFullPath(expectedFile), Path.GetFullPath(activeFile), StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Active account changed during import; entire import cancelled");
        return MergeInto(state, imported);
    }

    internal static int MergeInto(MonitorState state, IEnumerable<TransactionRecord> imported)
    {
        // Materialized once so that the conflict pass and the merge pass see the same rows.
        var batch = imported.ToArray();
        var current = state.Transactions.Values.Concat(state.Expenses.Values).ToDictionary(t => t.Id, StringComparer.Ordinal);
        // All conflicts are checked before any insert, so a throw leaves both dictionaries
        // unchanged.
        foreach (var row in batch) if (current.TryGetValue(row.Id, out var prior) && Conflicts(prior, row))
                throw new InvalidDataException("Audit ID conflicts with current verified transaction");
        // Copy-aware merge: repeated local authenticated fires can share an ID.
        // Include as many copies as imported file has beyond current state's matching copies.
        var known = TransactionIdentity.Counts(current.Values);
        var merged = 0;
        // Skips as many copies per key as state already holds, which is the same rule CountMissing
        // uses.
        foreach (var group in batch.GroupBy(TransactionIdentity.Key))
            foreach (var row in group.Skip(known.GetValueOrDefault(group.Key)))
            {
                // A taken ID gets a suffix: ID "a" becomes "a:import:1", then "a:import:2", until
                // it is free in both dictionaries.
                string id = row.Id; for (int copy = 1; state.Transactions.ContainsKey(id) || state.Expenses.ContainsKey(id); copy++) id = $"{row.Id}:import:{copy}";
                // Copies the row under its free ID; negative points go to Expenses and all others
                // to Transactions, whichever array the row came from.
                var next = new TransactionRecord { Id = id, Name = row.Name, Raw = row.Raw, Kind = row.Kind, Points = row.Points, SourcePoints = row.SourcePoints, SourceProfileTitle = row.SourceProfileTitle, OriginalTimestamp = row.OriginalTimestamp, RecordedAt = row.RecordedAt, OccurredAtUtc = row.OccurredAtUtc, TimeBasis = row.TimeBasis, HistoricalTimeProof = row.HistoricalTimeProof };
                (next.Points < 0 ? state.Expenses : state.Transactions).Add(id, next);
                merged++;
            }
        // Returns how many rows were added, which can be fewer than were imported.
        return merged;
    }
}
