namespace MakerWorldMonitor;

/// <summary>
/// One point of today's running reward total; Time is wall time in the display zone.
/// </summary>
internal sealed class DailySample
{
    public DateTime Time { get; set; }
    public double Earned { get; set; }
}
