namespace MakerWorldMonitor;

/// <summary>
/// A reward as the notification history lists it. OccurredAt is the site's wall time;
/// OccurredAtUtc is the event instant and LegacyDisplayUtc the legacy accounting instant, when known.
/// </summary>
internal sealed class NotificationHistoryEntry
{
    public string TransactionId { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Model { get; set; } = "";
    public double Points { get; set; }
    public DateTime OccurredAt { get; set; }
    public DateTime? OccurredAtUtc { get; set; }
    public DateTime? LegacyDisplayUtc { get; set; }
    public DateTime RecordedAt { get; set; }
}
