namespace MakerWorldMonitor;

/// <summary>
/// An activity's styled detail and, when it is plain text without a sort value, its row text.
/// </summary>
public sealed class ActivityDetail
{
    public string? Styled { get; init; }
    public string? Row { get; init; }
}
