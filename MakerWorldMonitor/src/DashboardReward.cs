using System.Diagnostics;
using System.Windows.Threading;

namespace MakerWorldMonitor;

/// <summary>
/// One queued dashboard reward banner. Rewards are compared by reference, so this stays a class.
/// </summary>
internal sealed class DashboardReward
{
    internal DashboardReward(double points, string kind, string model, bool isTest, int count, bool isSummary, string correlationId)
    {
        Points = points; Kind = kind; Model = model; IsTest = isTest; Count = count; IsSummary = isSummary; CorrelationId = correlationId;
    }
    internal double Points { get; }
    internal string Kind { get; }
    internal string Model { get; }
    internal bool IsTest { get; }
    internal int Count { get; }
    internal bool IsSummary { get; }
    internal string CorrelationId { get; }
    internal PresentationLifetime Lifetime { get; } = new();
    /// <summary>
    /// The banner's timers with their Tick handlers, so each can be unhooked when released.
    /// </summary>
    internal List<(DispatcherTimer Timer, EventHandler Callback)> Timers { get; } = new();
    internal Stopwatch Elapsed { get; } = new();
}
