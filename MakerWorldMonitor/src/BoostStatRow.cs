/*
 * Holds one boost entry's time, name and points as display strings.
 */
namespace MakerWorldMonitor;

public sealed class BoostStatRow
{
    public string Time { get; set; } = "";
    public string Name { get; set; } = "";
    public string Points { get; set; } = "";
}
