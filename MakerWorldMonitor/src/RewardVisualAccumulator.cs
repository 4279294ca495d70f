using System;

namespace MakerWorldMonitor;

internal sealed class RewardVisualAccumulator
{
    internal int Count { get; private set; }
    internal double Points { get; private set; }
    internal string FirstDetail { get; private set; } = "";
    internal void Add(double points, string detail, int count = 1)
    {
        if (!double.IsFinite(points) || points <= 0 || count <= 0) throw new ArgumentOutOfRangeException(nameof(points));
        // Only the first detail since the last drain or clear is kept, for a single-reward notice.
        if (Count == 0) FirstDetail = detail;
        // checked makes an overflowing count throw rather than wrap to a negative number.
        Count = checked(Count + count);
        Points += points;
    }
    internal (int Count, double Points, string Detail) Drain()
    {
        // The tuple is captured before Clear resets the fields, so the caller gets the totals and
        // the accumulator starts empty.
        var value = (Count, Points, FirstDetail);
        Clear();
        return value;
    }
    internal void Clear()
    {
        Count = 0;
        Points = 0;
        FirstDetail = "";
    }
    /// <summary>
    /// A single reward shows its own detail; any other count shows a summary line.
    /// </summary>
    internal static string Detail(int count, string first) => count == 1
        ? first
        : $"REWARD SUMMARY • {count} new rewards";
}
