/*
 * Decides when the latest analytics window must be fetched and whether the last fetch still covers
 * it, with all state guarded by one lock. Every public entry first calls Observe. Observe
 * retargets to the current window end and bumps generation when that end changes or the clock
 * steps back more than 5 seconds. A caller uses IsDue or TryBegin to get a Ticket and may use
 * CanAccept to test whether results are still wanted. It must then call Finish with the same
 * ticket, which frees the single active slot and schedules the next attempt. Stop and ResetOwner
 * bump generation, so outstanding tickets can no longer succeed.
 */
namespace MakerWorldMonitor;

/// <summary>
/// Tracks whether the one latest seven-day analytics window is continuously current.
/// </summary>
public sealed class AnalyticsRefreshScheduler
{
    public static readonly TimeSpan ClockCheckInterval = TimeSpan.FromSeconds(30);
    private readonly object gate = new();
    private DateTime target = DateTime.MinValue;
    private DateTime observedUtc = DateTime.MinValue;
    private DateTime completeEnd = DateTime.MinValue;
    private DateTime verifiedUtc = DateTime.MinValue;
    private DateTime nextAttemptUtc = DateTime.MinValue;
    private long generation;
    private long sequence;
    private Ticket? active;
    private int failures;
    private bool stopped;

    public readonly record struct Ticket(long Generation, long Id, DateTime EndUtc);

    /// <summary>
    /// Local times are converted; Unspecified times are relabeled as UTC without shifting.
    /// </summary>
    private static DateTime Utc(DateTime time) => time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
    public static DateTime NextBoundaryUtc(DateTime time)
    {
        DateTime value = Utc(time);
        DateTime today = value.Date.AddMinutes(5);
        // Returns the next 00:05 UTC strictly after the input. For example, 00:03 gives 00:05 the
        // same day, while 00:05 or 23:00 gives 00:05 the next day.
        return value < today ? today : today.AddDays(1);
    }

    private void Observe(DateTime now)
    {
        DateTime expected = AnalyticsUtcWindow.EndDate(now);
        if (expected != target || (observedUtc != DateTime.MinValue && now < observedUtc.AddSeconds(-5)))
        {
            target = expected;
            generation++;
            failures = 0;
            completeEnd = verifiedUtc = DateTime.MinValue;
            // Makes the new window due at once.
            nextAttemptUtc = now;
        }
        observedUtc = now;
    }

    public void ObserveClock(DateTime utcNow)
    {
        lock (gate) Observe(Utc(utcNow));
    }

    public bool HasCurrentWindow(DateTime utcNow)
    {
        lock (gate)
        {
            DateTime now = Utc(utcNow);
            Observe(now);
            return !stopped && completeEnd == target && verifiedUtc != DateTime.MinValue && verifiedUtc <= now;
        }
    }

    public bool IsRefreshing { get { lock (gate) return active != null; } }
    public DateTime LastCompleteEndUtc { get { lock (gate) return completeEnd; } }

    public bool IsDue(DateTime utcNow)
    {
        lock (gate)
        {
            DateTime now = Utc(utcNow);
            Observe(now);
            return !stopped && active == null && now >= nextAttemptUtc;
        }
    }

    public bool TryBegin(DateTime utcNow, out Ticket ticket)
    {
        lock (gate)
        {
            DateTime now = Utc(utcNow);
            Observe(now);
            ticket = default;
            if (stopped || active != null || now < nextAttemptUtc) return false;
            // The rising Id makes every ticket distinct, so an old ticket with the same generation
            // and end never equals a newer active one.
            ticket = new Ticket(generation, ++sequence, target);
            active = ticket;
            return true;
        }
    }

    public bool CanAccept(Ticket ticket, DateTime utcNow)
    {
        lock (gate) { Observe(Utc(utcNow)); return !stopped && active == ticket && ticket.Generation == generation && ticket.EndUtc == target; }
    }

    public bool Finish(Ticket ticket, bool complete, DateTime utcNow)
    {
        lock (gate)
        {
            DateTime now = Utc(utcNow);
            Observe(now);
            if (active != ticket) return false;
            // The slot is freed even for a stale ticket, so a late Finish cannot block further
            // refreshes.
            active = null;
            if (stopped || ticket.Generation != generation || ticket.EndUtc != target) return false;
            if (complete)
            {
                completeEnd = target; verifiedUtc = now; failures = 0; nextAttemptUtc = now.AddHours(1);
            }
            else
            {
                failures = Math.Min(failures + 1, 4);
                // Consecutive failures back off 1, 2, 5, then 15 minutes; a success waits one
                // hour.
                int minutes = failures switch { 1 => 1, 2 => 2, 3 => 5, _ => 15 };
                nextAttemptUtc = now.AddMinutes(minutes);
            }
            DateTime boundary = NextBoundaryUtc(now);
            // Example: a failure at 23:58 with a 15-minute backoff is moved to 00:05, when the
            // window end advances.
            if (boundary < nextAttemptUtc) nextAttemptUtc = boundary;
            return complete;
        }
    }

    public TimeSpan WaitDelay(DateTime utcNow)
    {
        lock (gate)
        {
            DateTime now = Utc(utcNow);
            Observe(now);
            TimeSpan delay = nextAttemptUtc - now;
            if (delay <= TimeSpan.Zero) return TimeSpan.Zero;
            // Capped at 30 seconds, so the caller rechecks the clock through Observe at least that
            // often.
            return delay < ClockCheckInterval ? delay : ClockCheckInterval;
        }
    }

    public void ResetOwner()
    {
        lock (gate)
        {
            generation++;
            failures = 0;
            completeEnd = verifiedUtc = nextAttemptUtc = DateTime.MinValue;
        }
    }

    public void Stop()
    {
        // stopped is never cleared in this class, so stopping is permanent for the instance.
        lock (gate) { stopped = true; generation++; }
    }
}
