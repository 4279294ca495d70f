namespace MakerWorldMonitor;

/// <summary>
/// Places rewards in the inclusive reward-day windows of the analytics averages. A null reward
/// day is a row that cannot be placed but may lie inside the window; DateTime.MinValue lies
/// outside every window.
/// </summary>
internal static class AnalyticsPartition
{
    /// <summary>
    /// The row's exact points when its reward day lies in [today - (days - 1), today], else 0:
    /// with days 7 and today the 10th, the 4th to the 10th count.
    /// </summary>
    internal static decimal RewardPointsInclusive(decimal exact, double points, DateTime? rewardDate, DateTime today, int days) =>
        points > 0 && rewardDate is { } day && day.Date >= today.Date.AddDays(1 - days) && day.Date <= today.Date ? exact : 0m;

    /// <summary>An unplaced row may belong to the window, so its total is only a lower bound.</summary>
    internal static bool IncludesIncomplete(DateTime? rewardDate, DateTime today, int days) =>
        rewardDate is null && days > 0;
}
