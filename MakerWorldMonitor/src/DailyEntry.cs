namespace MakerWorldMonitor;

/// <summary>
/// One day of profile analytics, cached as a JSON array in the daily analytics file.
/// </summary>
public sealed class DailyEntry
{
    public DateTime Date { get; set; }
    public double Prints { get; set; }
    public double Downloads { get; set; }
    public double Followers { get; set; }
    public double Views { get; set; }
}
