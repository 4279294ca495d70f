using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MakerWorldMonitor;

/// <summary>Invariant validation of rows received from the embedded page.</summary>
static class TransactionBatchValidator
{
    /// <summary>Validates one committed transaction batch before persistence.</summary>
    /// <param name="rows">JSON array returned by the embedded page.</param>
    /// <exception cref="InvalidDataException">The batch is not an array, contains an incomplete, ambiguous, or duplicate row, or has invalid content.</exception>
    internal static void Validate(JsonElement rows)
    {
        if (rows.ValueKind != JsonValueKind.Array)
            throw new InvalidDataException("Invalid transaction batch");
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var row in rows.EnumerateArray())
        {
            // Any single bad row rejects the whole batch; a repeated ID counts as bad because
            // identities must be unique within one commit.
            if (row.ValueKind != JsonValueKind.Object || !row.TryGetProperty("id", out var id) || id.ValueKind != JsonValueKind.String
                || string.IsNullOrWhiteSpace(id.GetString()) || !seen.Add(id.GetString()!)
                || !row.TryGetProperty("points", out var points) || points.ValueKind != JsonValueKind.Number
                || !points.TryGetDouble(out var amount) || !double.IsFinite(amount) || amount == 0
                || !row.TryGetProperty("occurredAt", out var occurred) || occurred.ValueKind != JsonValueKind.String
                || !DateTime.TryParseExact(occurred.GetString(), "yyyy-MM-dd'T'HH:mm:ss",
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _)
                || !IsString(row, "name") || !IsString(row, "raw") || !IsString(row, "kind"))
            {
                throw new InvalidDataException("Incomplete, ambiguous or duplicate transaction row; batch rejected");
            }
            // The double check above can pass while the exact source amount is still zero, so the
            // decimal amount is checked separately.
            if (PointAmounts.Transaction(row) == 0m)
                throw new InvalidDataException("Zero source point amount.");
        }
    }
    /// <summary>Returns whether a row field exists with a string value.</summary>
    /// <param name="row">Row object in a batch.</param>
    /// <param name="key">Expected JSON property name.</param>
    private static bool IsString(JsonElement row, string key) =>
        row.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.String;

    /// <summary>Checks whether fresh rows match existing stored history for the same normalized identities.</summary>
    /// <param name="rows">Fresh row array.</param>
    /// <param name="baseline">Snapshot of previously accepted rows.</param>
    /// <exception cref="InvalidDataException">A row matches an existing identity but has different amount, date/time, or label.</exception>
    internal static void ValidateExistingContent(JsonElement rows, IEnumerable<TransactionRecord> baseline)
    {
        // ToDictionary throws on duplicate IDs, so the baseline must already hold unique IDs.
        var existing = baseline.ToDictionary(t => t.Id, StringComparer.Ordinal);
        foreach (var row in rows.EnumerateArray())
        {
            // Rows with no saved counterpart are new and have nothing to conflict with.
            if (!existing.TryGetValue(row.GetProperty("id").GetString()!, out var old)) continue;
            // Validate has already proven this parses, so the result flag is not checked here.
            DateTime.TryParseExact(row.GetProperty("occurredAt").GetString(), "yyyy-MM-dd'T'HH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var oldest);
            // Stored fields that are zero, MinValue or empty are treated as unknown and never
            // conflict; label differences are forgiven only when both sides resolve to the same
            // "receipt-v1:" identity, and a UTC instant is compared only when the row carries both
            // the instant and its basis.
            if ((old.Points != 0 && (old.SourcePoints is { } source
                    ? source != PointAmounts.Transaction(row)
                    : old.Points != row.GetProperty("points").GetDouble()))
                || (old.OccurredAt != DateTime.MinValue && old.OccurredAt != oldest)
                || ((!string.IsNullOrEmpty(old.Raw) && old.Raw != row.GetProperty("raw").GetString())
                || (!string.IsNullOrEmpty(old.Name) && old.Name != row.GetProperty("name").GetString())
                || (!string.IsNullOrEmpty(old.Kind) && old.Kind != row.GetProperty("kind").GetString()))
                && !TransactionIdentity.EquivalentReceipt(old, row)
                || row.TryGetProperty("occurredAtUtc", out var incomingInstant)
                && row.TryGetProperty("timeBasis", out var incomingBasis)
                && TransactionTime.ConflictingInstant(old, incomingInstant.GetString(), incomingBasis.GetString()))
            {
                throw new InvalidDataException("Conflicting transaction content; entire batch rejected");
            }
        }
    }
}

/// <summary>Derives opaque global transaction IDs using persisted family and ordinal-lineage groups.</summary>
static class TransactionIdentity
{
    /// <summary>Returns the stable family key for a stored transaction.</summary>
    internal static string Key(TransactionRecord row) => Compose(row.Raw, row.Name, row.Kind, row.ExactPoints,
        row.OccurredAt, out _, row.SourceProfileTitle);
    /// <summary>Returns the stable family key for a fresh page row.</summary>
    internal static string Key(JsonNode row) => Key(row, out _);
    /// <summary>Returns the stable family key for a fresh page row.</summary>
    private static string Key(JsonNode row, out string? kind)
    {
        // Absent fields become empty strings, so a missing label and an empty label give the same
        // key.
        string Field(string name) => row[name]?.GetValue<string>() ?? "";
        if (row == null) throw new InvalidOperationException("Missing receipt");
        // The exact decimal string is preferred over the JSON number so that keys do not depend on
        // double rounding.
        var raw = row["pointsExact"]?.GetValue<string>() ?? row["points"]?.ToJsonString();
        var exact = decimal.Parse(raw!, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        var wall = DateTime.ParseExact(Field("occurredAt"), "yyyy-MM-dd'T'HH:mm:ss",
            System.Globalization.CultureInfo.InvariantCulture);
        return Compose(Field("raw"), Field("name"), Field("kind"), exact, wall, out kind, (string?)row["sourceProfileTitle"]);
    }
    /// <summary>Composes an identity from canonical, normalized receipt fields.</summary>
    private static string Compose(string raw, string name, string kind, decimal amount, DateTime wall,
        out string? eventKind, string? sourceProfile) =>
        ReceiptIdentity.Read(raw, name, amount, wall, out eventKind, null, sourceProfile)
        ?? "literal:" + JsonSerializer.Serialize<string[]>([raw, name, kind,
            amount.ToString("G29", System.Globalization.CultureInfo.InvariantCulture),
            wall.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)]);
    /// <summary>Accepts differing labels only when both rows resolve to the same typed receipt.</summary>
    internal static bool EquivalentReceipt(TransactionRecord old, JsonElement row) =>
        Key(old) is { } oldKey && oldKey.StartsWith("receipt-v1:", StringComparison.Ordinal)
        && oldKey == Key(JsonNode.Parse(row.GetRawText())!);

    /// <summary>Allows only an immutable machine receipt to be corrected by a later discovery.</summary>
    internal static bool SamePageRepresentation(string original, string current)
    {
        try
        {
            var saved = JsonNode.Parse(original)!.AsArray();
            var visible = JsonNode.Parse(current)!.AsArray();
            // An empty or differently sized page never counts as the same representation, so a
            // correction always needs a matching non-empty list.
            if (saved.Count == 0 || saved.Count != visible.Count) return false;
            for (var index = 0; index < saved.Count; index++)
            {
                var key = Key(saved[index]!);
                // Only typed receipts in the same order may be corrected; literal keys embed the
                // labels themselves and cannot change.
                if (!key.StartsWith("receipt-v1:", StringComparison.Ordinal) || key != Key(visible[index]!)) return false;
                foreach (var field in new[] { "sourceDateTime", "occurredAtUtc", "timeBasis" })
                {
                    var before = saved[index]![field]?.GetValue<string>();
                    var after = visible[index]![field]?.GetValue<string>();
                    // Existing stores may not contain UTC fields. A first discovery may add them.
                    if (before != after && (field == "sourceDateTime" || before is not null)) return false;
                }
            }
            return true;
        }
        catch (Exception ex) when (ex is JsonException or FormatException or InvalidOperationException or ArgumentException)
        {
            // Any unparsable or mistyped JSON simply means the representations are not the same.
            return false;
        }
    }
    /// <summary>Extracts a receipt kind encoded in a special point row's stored source summary.</summary>
    internal static bool TrySourceKind(JsonObject row, out string? kind)
    {
        kind = null;
        var type = (string?)row["sourceType"];
        var detail = (string?)row["sourceDetail"];
        var wall = (string?)row["sourceWall"];
        var profile = (string?)row["sourceLabel"];
        if (string.IsNullOrWhiteSpace(type) || string.IsNullOrWhiteSpace(detail)) return false;
        var raw = (string?)row["raw"];
        // The stored summary must rebuild the raw text exactly from its parts, otherwise the kind
        // is not trusted.
        if (raw != string.Join(" ", [wall, type, detail, profile])) return false;
        if (!decimal.TryParse((string?)row["pointsExact"], System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var exact)
            || !DateTime.TryParseExact((string?)row["occurredAt"], "yyyy-MM-dd'T'HH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var wallTime))
            return false;
        return ReceiptIdentity.Read(raw!, (string?)row["name"] ?? "", exact, wallTime, out kind, type, (string?)row["sourceProfileTitle"]) is not null;
    }
    /// <summary>Builds global-ID lineages from all ordinarily displayed saved rows.</summary>
    internal static Dictionary<string, List<string>> KnownGroups(IEnumerable<TransactionRecord> records) =>
        records.GroupBy(Key, StringComparer.Ordinal).ToDictionary(
            g => g.Key,
            g => g.Select(t => t.Id).OrderBy(id => id, StringComparer.Ordinal).ToList(),
            StringComparer.Ordinal);

    /// <summary>Counts occurrences of each transaction family.</summary>
    internal static Dictionary<string, int> Counts(IEnumerable<TransactionRecord> records) =>
        records.GroupBy(Key, StringComparer.Ordinal).ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);

    /// <summary>Assigns preserved global IDs to every receipt occurrence, adding a safe overflow only when needed.</summary>
    internal static void NormalizePage(JsonArray rows,
        Dictionary<string, int> seen, Dictionary<string, List<string>> known, HashSet<string> assigned)
    {
        foreach (var row in rows)
        {
            if (row is not JsonObject obj) throw new InvalidOperationException("Invalid transaction row");
            var key = Key(row, out var semanticKind);
            // The typed receipt kind replaces the page label so stored rows and later keys agree.
            if (semanticKind != null) obj["kind"] = semanticKind;
            var ordinal = seen.GetValueOrDefault(key);
            var freshId = obj["id"]?.GetValue<string>() ?? "";
            if (string.IsNullOrWhiteSpace(freshId)) throw new InvalidOperationException("Missing transaction ID");
            string preserved;
            // An occurrence keeps the saved ID at the same position in its family's sorted
            // lineage; the first occurrence of an unseen family keeps the page ID unless another
            // row already took it; any further occurrence gets a hash of the family key plus its
            // 1-based ordinal, so the third copy of key K becomes "gw3:<SHA-256 of K>:3".
            if (known.TryGetValue(key, out var siblings) && ordinal < siblings.Count) preserved = siblings[ordinal];
            else if (ordinal == 0 && !assigned.Contains(freshId)) preserved = freshId;
            else preserved = "gw3:" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(key))) + ":" + (ordinal + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Two rows resolving to one ID would overwrite each other on save, so the whole page
            // is refused rather than merged.
            if (!assigned.Add(preserved)) throw new InvalidOperationException("Ambiguous transaction identity collision; refusing commit");
            // The ordinal counts occurrences across every page passed with the same dictionary, so
            // the second page continues where the first stopped.
            seen[key] = ordinal + 1;
            obj["id"] = preserved;
        }
    }
    /// <summary>Counts saved occurrence deficits not corroborated by a complete fresh terminal page.</summary>
    internal static int MissingFromFresh(IReadOnlyDictionary<string, int> oldCounts, IReadOnlyDictionary<string, int> freshCounts) =>
        oldCounts.Sum(group => Math.Max(0, group.Value - freshCounts.GetValueOrDefault(group.Key)));

    /// <summary>Limits normalization's several same-size global-ID permutations to actual window overlap.</summary>
    internal static bool RequiresWindowReconciliation(JsonArray rows, IEnumerable<TransactionRecord> saved)
    {
        var records = saved.ToArray();
        // With nothing saved there is no window to overlap.
        if (records.Length == 0) return false;
        var ids = records.Select(row => row.Id).ToHashSet(StringComparer.Ordinal);
        var newest = records.Max(row => row.OccurredAt);
        // Overlap means an unknown ID dated no later than the newest saved row; rows with
        // unparsable dates never trigger it.
        return rows.Any(row => !ids.Contains(row?["id"]?.GetValue<string>() ?? "")
            && DateTime.TryParse(row?["occurredAt"]?.GetValue<string>(), System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var time) && time <= newest);
    }

    /// <summary>Derives catch-up parent scope from the actual stop condition, not from terminal rows alone.</summary>
    internal static int MissingCatchUpOccurrences(IEnumerable<TransactionRecord> saved,
        IReadOnlyDictionary<string, int> savedCounts, IReadOnlyDictionary<string, int> observed, DateTime oldestObserved,
        bool terminalVerified) => terminalVerified
            ? MissingFromFresh(savedCounts, observed)
            : MissingInWindow(saved, observed, oldestObserved);
    /// <summary>Counts observed saved occurrences in the time window that a fresh paged response failed to substantiate.</summary>
    internal static int MissingInWindow(IEnumerable<TransactionRecord> saved,
        IReadOnlyDictionary<string, int> observed, DateTime oldestObserved) =>
        MissingFromFresh(Counts(saved.Where(row => row.OccurredAt >= oldestObserved)), observed);
}
