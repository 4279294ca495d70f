/*
 * Holds the size of the latest saved batch and the UTC instant it stops showing, twelve seconds
 * after its commit; a new batch replaces the count rather than adding to it.
 */
using System;

namespace MakerWorldMonitor;

internal sealed class RecentSavedBatch
{
    internal static readonly TimeSpan DisplayPeriod = TimeSpan.FromSeconds(12);
    internal int Count { get; private set; }
    internal DateTime VisibleUntilUtc { get; private set; } = DateTime.MinValue;

    internal void Acknowledge(int newRecordCount, DateTime committedAtUtc)
    {
        if (newRecordCount <= 0) return;
        if (committedAtUtc.Kind != DateTimeKind.Utc) throw new ArgumentException("UTC is required", nameof(committedAtUtc));
        Count = newRecordCount;
        VisibleUntilUtc = committedAtUtc.Add(DisplayPeriod);
    }
    /// <summary>
    /// A non-UTC time always reads as not visible; a commit at t shows up to, but not including, t
    /// plus 12 seconds.
    /// </summary>
    internal bool IsVisible(DateTime nowUtc) => Count > 0 && nowUtc.Kind == DateTimeKind.Utc && nowUtc < VisibleUntilUtc;
    internal bool ExpireIfNeeded(DateTime nowUtc)
    {
        if (Count == 0 || IsVisible(nowUtc)) return false;
        Count = 0;
        VisibleUntilUtc = DateTime.MinValue;
        return true;
    }
    internal void Clear() { Count = 0; VisibleUntilUtc = DateTime.MinValue; }
}
