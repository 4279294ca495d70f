namespace MakerWorldMonitor;

/// Verification state of the remote loot history. A cached or stale history is
/// never authority by itself, even for a reader that did not perform the refresh.
public readonly record struct SourceReadSnapshot(DateTime VerifiedUtc, bool Refreshing, bool Unavailable, bool NeedsVerification);

/// Thread-safe shared owner for source freshness/failure. Callers capture local
/// ticket data around owner-origin async boundaries so a stale finisher cannot
/// advance the shared nonce or rewrite a successor read's verdict.
public sealed class SourceReadHealth
{
    private readonly object gate = new();
    private long generation;
    /// <summary>
    /// Starts unverified with a MinValue time, which the status policy always reports as Syncing.
    /// </summary>
    private SourceReadSnapshot value = new(DateTime.MinValue, false, false, true);
    public SourceReadSnapshot Snapshot { get { lock (gate) return value; } }
    /// Returns an owner ticket for this in-flight read.
    public long Begin()
    {
        lock (gate)
        {
            // Begin does not advance the generation, so overlapping reads share a ticket and the
            // last finisher decides.
            value = value with { Refreshing = true };
            return generation;
        }
    }
    /// <summary>
    /// A ticket from before Reset no longer matches the generation and is ignored.
    /// </summary>
    public void Verified(long ticket, DateTime utcNow) { lock (gate) if (ticket == generation) value = new(utcNow, false, false, false); }
    public void Failed(long ticket, bool unavailable)
    {
        lock (gate)
            if (ticket == generation)
                value = value with { Refreshing = false, Unavailable = value.Unavailable || unavailable, NeedsVerification = true };
    }
    /// Directly explains the current panel state; this does not make old data fresh.
    public void MarkUnavailable() { lock (gate) value = value with { Unavailable = true, NeedsVerification = true }; }
    public void RequireVerification() { lock (gate) value = value with { Unavailable = false, NeedsVerification = true }; }
    /// <summary>
    /// Bumping the generation invalidates every outstanding ticket.
    /// </summary>
    public void Reset() { lock (gate) { generation++; value = new(DateTime.MinValue, false, false, true); } }
}
