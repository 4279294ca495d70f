namespace MakerWorldMonitor;

/// <summary>
/// Counts of one historical time recovery pass; Applied rows are also counted as Recovered.
/// </summary>
internal readonly record struct HistoricalTimeResult(int Confirmed, int Recovered, int Ambiguous, int NeedsEvidence,
    int Applied);
