namespace MakerWorldMonitor;

/// <summary>
/// Display row of the rewards and expenses tabs; every value is preformatted text.
/// </summary>
public sealed class RewardTabRow
{
    public string Time { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Name { get; set; } = "";
    public string Points { get; set; } = "";
}
