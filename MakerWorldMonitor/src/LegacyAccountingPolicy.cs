namespace MakerWorldMonitor;

/// <summary>
/// The zone rules and window under which rows without an event instant were accounted before the
/// instant-based ledger; a record, so a stored policy compares by value after a JSON round trip.
/// </summary>
internal sealed record LegacyAccountingPolicy(string ZoneId, string FrozenRules, DateTime ObservedSinceUtc,
    DateTime LegacyEndUtc, string BackupDataSha256);
