using System.Text.Json.Serialization;

namespace MakerWorldMonitor;

/// <summary>
/// Points keeps the double that is serialized; SourcePoints, when present, holds the exact decimal
/// and wins in ExactPoints and AuditAmount.
/// </summary>
public class TransactionRecord
{
    private DateTime occurredAt;
    private string? originalTimestamp;
    private string? auditTimestamp;
    private DateTime? recordedInstant;

    /// <summary>
    /// Exact decimal value received from the API. Older local history may not carry it,
    /// hence the fallback to the serialized numeric value.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public decimal? SourcePoints { get; set; }

    /// <summary>
    /// Falls back to the round-trip text of Points so the decimal matches the stored double digit
    /// for digit, e.g. 0.1 gives 0.1m rather than a binary expansion.
    /// </summary>
    [JsonIgnore]
    public decimal ExactPoints =>
        SourcePoints ??
        decimal.Parse(Points.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Audit amount: the round-trip text of Points when it matches SourcePoints (or when
    /// no source value exists); otherwise the exact source decimal.
    /// </summary>
    [JsonIgnore]
    public string AuditAmount
    {
        get
        {
            string serialized = Points.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            // The source decimal is used only when the double's text cannot parse or parses to a
            // different value, e.g. Points 0.30000000000000004 against source 0.3 yields "0.3".
            if (SourcePoints is decimal source &&
                (!decimal.TryParse(serialized, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out decimal parsed) ||
                 parsed != source))
                return source.ToString("0.############################",
                    System.Globalization.CultureInfo.InvariantCulture);
            return serialized;
        }
    }
    public double Points { get; set; }

    /// <summary>
    /// The API's own profileTitle for the row. Serialized only when present.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SourceProfileTitle { get; set; }

    /// <summary>
    /// In-memory local time of the event; it is persisted through OriginalTimestamp.
    /// </summary>
    [JsonIgnore]
    public DateTime OccurredAt
    {
        get => occurredAt;
        // Every assignment rewrites the persisted text in "O" format and re-derives the instant
        // and audit text, so the three fields never disagree with occurredAt.
        set
        {
            occurredAt = value;
            originalTimestamp = value.ToString("O", System.Globalization.CultureInfo.InvariantCulture);
            // The parse result is discarded here; if it fails, recordedInstant and auditTimestamp
            // may be left null, and AuditTimestamp then falls back to OriginalTimestamp.
            _ = TransactionTime.TryParseStored(
                originalTimestamp, out _, out recordedInstant, out auditTimestamp);
        }
    }

    /// <summary>
    /// Serialized under the name "OccurredAt", so stored JSON carries the original text and
    /// OccurredAt itself is rebuilt from it on load.
    /// </summary>
    [JsonPropertyName("OccurredAt")]
    public string OriginalTimestamp
    {
        // An unset record serializes DateTime.MinValue in "O" format instead of null.
        get => originalTimestamp ?? DateTime.MinValue.ToString(
            "O", System.Globalization.CultureInfo.InvariantCulture);
        set
        {
            // Unparseable text aborts deserialization of the whole record, and no field is changed
            // before the check passes.
            if (!TransactionTime.TryParseStored(
                value,
                out DateTime local,
                out DateTime? instant,
                out string? audit))
                throw new System.Text.Json.JsonException(
                    "Invalid original transaction timestamp");
            originalTimestamp = value;
            occurredAt = local;
            recordedInstant = instant;
            auditTimestamp = audit;
        }
    }

    [JsonIgnore]
    public string AuditTimestamp => auditTimestamp ?? OriginalTimestamp;

    /// <summary>
    /// Best in-memory instant for audit/accounting comparisons. Prefers OccurredAtUtc and
    /// falls back to the instant parsed from the original timestamp.
    /// </summary>
    [JsonIgnore]
    public DateTime? EventInstantUtc => OccurredAtUtc ?? recordedInstant;
    /// <summary>
    /// Exposes only the instant parsed from the original text, ignoring OccurredAtUtc, unlike
    /// EventInstantUtc.
    /// </summary>
    internal DateTime? OriginalInstantUtc => recordedInstant;

    /// <summary>
    /// Exact source instant in UTC, when one is available.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTime? OccurredAtUtc { get; set; }

    /// <summary>
    /// Where the event instant came from.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? TimeBasis { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? HistoricalTimeProof { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTime? LegacyAccountingUtc { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LegacyTimeIssue { get; set; }

    public DateTime RecordedAt { get; set; }
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Raw { get; set; } = "";
    public string Kind { get; set; } = "";

}
