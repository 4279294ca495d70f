/*
 * Builds timestamped diagnostic lines for operations and their steps and hands them to App.Log off
 * the calling thread. Expect records a pending step under the key id/step with a deadline. Done,
 * Skipped and Failed remove that entry and log the outcome, and Cancel removes every step of one
 * id. A watchdog timer reports any step still pending after its deadline as MISSING_COMPLETION.
 * All lines pass through a bounded concurrent queue that one drain worker at a time empties, and
 * Flush can empty it on the calling thread.
 */
using System.Collections.Concurrent;
using System.Globalization;

namespace MakerWorldMonitor;

internal static class ActionDiagnostics
{
    private static readonly ConcurrentQueue<string> Messages = new();
    private static readonly ConcurrentDictionary<string, Pending> PendingSteps = new(StringComparer.Ordinal);
    private static readonly object StepGate = new();
    private static readonly ConcurrentDictionary<string, string> LastState = new(StringComparer.Ordinal);
    /// <summary>
    /// Fires CheckTimeouts every 2000 ms, starting 2000 ms after the class is initialized; the
    /// static field keeps the timer referenced.
    /// </summary>
    private static readonly System.Threading.Timer Watchdog = new(_ => CheckTimeouts(), null, 2000, 2000);
    private static int messageCount;
    /// <summary>
    /// Holds 0 when no drain is queued or running and 1 otherwise. It is switched only with
    /// Interlocked, so at most one Drain runs at a time.
    /// </summary>
    private static int drainRunning;
    private static int serial;
    /// <summary>
    /// Once more than this many lines are queued, each new line evicts the oldest, so the 2049th
    /// pending line drops the first.
    /// </summary>
    private const int MaxQueued = 2048;

    internal static string NewId(string prefix)
    {
        // The serial suffix keeps ids made in the same millisecond distinct.
        return prefix + "-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "-" + Interlocked.Increment(ref serial).ToString(CultureInfo.InvariantCulture);
    }

    internal static void Event(string id, string operation, string details = "")
    {
        Enqueue("DIAG48 [" + id + "] " + operation + (details.Length == 0 ? "" : " | " + details));
    }

    internal static void Changed(string key, string value)
    {
        if (!LastState.TryGetValue(key, out var previous) || previous != value)
        {
            LastState[key] = value;
            Event("STATE", key, "before=" + (previous ?? "<unavailable>") + "; after=" + value);
        }
    }

    internal static void Expect(string id, string step, TimeSpan timeout, string details = "")
    {
        // Expecting the same id and step again replaces the earlier deadline instead of adding a
        // second entry.
        string key = id + "/" + step;
        DateTime started = DateTime.UtcNow;
        lock (StepGate)
            PendingSteps[key] = new Pending(started, started.Add(timeout), details);
        Event(id, step + ".REQUEST", "deadlineMs=" + ((int)timeout.TotalMilliseconds).ToString() + "; " + details);
    }

    internal static void Done(string id, string step, string details = "")
    {
        Pending? pending;
        // Whichever of this call and the watchdog removes the entry first reports it. A step
        // already reported missing or cancelled is therefore logged here as OBSERVED, without an
        // elapsed time.
        lock (StepGate) PendingSteps.TryRemove(id + "/" + step, out pending);
        if (pending != null)
        {
            double elapsed = (DateTime.UtcNow - pending.StartedUtc).TotalMilliseconds;
            Event(id, step + ".OK", $"elapsedMs={elapsed:0}; " + details);
        }
        else
        {
            Event(id, step + ".OBSERVED", details);
        }
    }

    internal static void Skipped(string id, string step, string reason)
    {
        lock (StepGate) PendingSteps.TryRemove(id + "/" + step, out _);
        Event(id, step + ".SKIPPED", "reason=" + reason);
    }

    internal static void Failed(string id, string step, string details)
    {
        lock (StepGate) PendingSteps.TryRemove(id + "/" + step, out _);
        Event(id, step + ".FAIL", details);
    }

    internal static void Cancel(string id, string reason)
    {
        lock (StepGate)
        {
            // The trailing slash keeps id a from matching steps of id ab. Each cancelled step is
            // logged with its full id/step key in the id position.
            foreach (var key in PendingSteps.Keys)
                if (key.StartsWith(id + "/", StringComparison.Ordinal) && PendingSteps.TryRemove(key, out _))
                    Event(key, "CANCELLED", "reason=" + reason);
        }
    }

    internal static int PendingFor(string id)
    {
        return PendingSteps.Keys.Count(key => key.StartsWith(id + "/", StringComparison.Ordinal));
    }

    private static void CheckTimeouts()
    {
        CheckTimeouts(DateTime.UtcNow);
    }

    internal static void CheckTimeouts(DateTime now)
    {
        try
        {
            lock (StepGate)
            {
                foreach (var item in PendingSteps)
                {
                    if (now < item.Value.DeadlineUtc || !PendingSteps.TryRemove(item.Key, out var pending)) continue;
                    Event(item.Key, "MISSING_COMPLETION", $"elapsedMs={(now - pending.StartedUtc).TotalMilliseconds:0}; " + pending.Details);
                }
            }
        }
        catch { }
    }

    private static void Enqueue(string line)
    {
        try
        {
            Messages.Enqueue("utc=" + DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture) + " " + line);
            if (Interlocked.Increment(ref messageCount) > MaxQueued && Messages.TryDequeue(out _)) Interlocked.Decrement(ref messageCount);
            ScheduleDrain();
        }
        catch { }
    }

    private static void ScheduleDrain()
    {
        if (Interlocked.CompareExchange(ref drainRunning, 1, 0) == 0)
            ThreadPool.QueueUserWorkItem(_ => Drain());
    }

    private static void Drain()
    {
        try
        {
            while (Messages.TryDequeue(out var message))
            {
                Interlocked.Decrement(ref messageCount);
                App.Log(message);
            }
        }
        catch { }
        finally
        {
            Interlocked.Exchange(ref drainRunning, 0);
            // Rechecking after the flag is cleared picks up lines enqueued between the end of the
            // loop and the reset.
            if (!Messages.IsEmpty) ScheduleDrain();
        }
    }

    internal static void Flush()
    {
        CheckTimeouts();
        // Waits at most 40 × 5 ms, about 200 ms, for a running drain. If one is still running
        // after that, the exchange below fails and Flush returns without draining on this thread.
        for (int attempt = 0; attempt < 40 && Volatile.Read(ref drainRunning) != 0; attempt++)
            Thread.Sleep(5);
        if (Interlocked.CompareExchange(ref drainRunning, 1, 0) == 0)
            Drain();
    }

    private sealed record Pending(DateTime StartedUtc, DateTime DeadlineUtc, string Details);
}
