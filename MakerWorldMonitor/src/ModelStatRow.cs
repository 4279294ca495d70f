/*
 * Holds one model's rank, name, count and points as display strings.
 */
namespace MakerWorldMonitor;

public class ModelStatRow
{
    public string Rank { get; set; } = "";
    public string Name { get; set; } = "";
    public string Count { get; set; } = "";
    public string Points { get; set; } = "";
}
