/*
 * Pins the rules behind reward banners and pop-ups: when a new event may be queued, how grouped
 * tray rewards collapse into one line, how reward kinds are localized, how the presentation queue
 * caps itself, and how one presentation moves through start, fade and finish. Each test builds its
 * own objects, and every time is measured against one fixed UTC instant.
 */
using Xunit;

namespace MakerWorldMonitor.Tests;

// The rules that the dashboard banners and the desktop pop-ups rest on.
public sealed class RewardPresentationRulesTests
{
    /// <summary>
    /// A fixed instant makes the boundaries exact, whatever the clock says when the tests run.
    /// </summary>
    private static readonly DateTime Now = new(2026, 5, 10, 14, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void LiveEventsNotifyUpToSixHoursOldAndNeverWithoutATime()
    {
        Assert.True(RewardNotificationPolicy.ShouldQueueNewEvent(Now.AddHours(-6), Now, false, false));
        // The six-hour limit is inclusive: exactly six hours old is queued, one second older is
        // not.
        Assert.False(RewardNotificationPolicy.ShouldQueueNewEvent(Now.AddHours(-6).AddSeconds(-1), Now, false, true));
        // DateTime.MinValue stands for an event without a time and is always refused.
        Assert.False(RewardNotificationPolicy.ShouldQueueNewEvent(DateTime.MinValue, Now, false, true));
    }

    [Fact]
    public void CatchUpEventsNotifyOnlyInTheTrayFromTenMinutesBeforeToTwoAfter()
    {
        // Catch-up events pass from ten minutes before to two minutes after the reference time,
        // both ends included.
        Assert.True(RewardNotificationPolicy.ShouldQueueNewEvent(Now.AddMinutes(-10), Now, true, true));
        Assert.True(RewardNotificationPolicy.ShouldQueueNewEvent(Now.AddMinutes(2), Now, true, true));
        Assert.False(RewardNotificationPolicy.ShouldQueueNewEvent(Now.AddMinutes(-11), Now, true, true));
        Assert.False(RewardNotificationPolicy.ShouldQueueNewEvent(Now.AddMinutes(3), Now, true, true));
        // With the last flag false, a catch-up event is refused even at the exact reference time.
        Assert.False(RewardNotificationPolicy.ShouldQueueNewEvent(Now, Now, true, false));
    }

    [Fact]
    public void GroupedTrayRewardsDrainAsOneSummaryOrTheLoneRewardsDetail()
    {
        var grouped = new RewardVisualAccumulator();
        grouped.Add(5, "BOOST  •  Vase");
        // The count of 2 makes three rewards and 8.5 points in all, while the detail stays the
        // first one added.
        grouped.Add(3.5, "PRINT REWARD  •  Hook", 2);
        var (count, points, detail) = grouped.Drain();
        Assert.Equal((3, 8.5, "BOOST  •  Vase"), (count, points, detail));
        Assert.Equal("REWARD SUMMARY • 3 new rewards", RewardVisualAccumulator.Detail(count, detail));
        // Drain empties the accumulator, so a second drain returns zeros and an empty detail.
        Assert.Equal((0, 0d, ""), grouped.Drain());
        grouped.Add(4, "MODEL REWARD  •  Lamp");
        Assert.Equal("MODEL REWARD  •  Lamp", RewardVisualAccumulator.Detail(1, grouped.Drain().Detail));
        Assert.Throws<ArgumentOutOfRangeException>(() => grouped.Add(double.NaN, "x"));
    }

    [Fact]
    public void RewardKindsShowInTheChosenLanguage()
    {
        Assert.Equal("PRINT REWARD", ObdazoLocale.RewardKind("EN", "print_profile"));
        Assert.Equal("NAGRODA ZA DRUK", ObdazoLocale.RewardKind("PL", "print_profile"));
        Assert.Equal("加成", ObdazoLocale.RewardKind("ZH-CN", "boost"));
    }

    [Fact]
    public void PresentationQueueKeepsTheNewestSixtyFour()
    {
        var queue = new BoundedPresentationQueue<int>();
        // Enqueuing 65 items into a 64-item queue drops the oldest, leaving 2 at the head and 65
        // at the tail.
        for (int i = 1; i <= BoundedPresentationQueue<int>.Capacity + 1; i++) queue.Enqueue(i);
        Assert.Equal(64, queue.Count);
        Assert.Equal(2, queue.Dequeue());
        Assert.Equal(65, queue.ToArray()[^1]);
    }

    [Fact]
    public void APresentationPlaysFadesAndEndsOnce()
    {
        var lifetime = new PresentationLifetime();
        // Fading before Start does nothing.
        Assert.False(lifetime.Fade());
        Assert.True(lifetime.Start());
        Assert.False(lifetime.Start());
        Assert.True(lifetime.IsActive);
        Assert.True(lifetime.Fade());
        Assert.True(lifetime.IsActive);
        // Only the first Finish counts; a later Cancelled returns false and the phase stays
        // Completed.
        Assert.True(lifetime.Finish(PresentationPhase.Completed));
        Assert.False(lifetime.Finish(PresentationPhase.Cancelled));
        Assert.Equal(PresentationPhase.Completed, lifetime.Phase);
        Assert.False(lifetime.IsActive);
        // Fading is not an ending phase, so Finish rejects it.
        Assert.Throws<ArgumentOutOfRangeException>(() => lifetime.Finish(PresentationPhase.Fading));
    }

    [Fact]
    public void ASkippedPresentationNeverStarts()
    {
        var lifetime = new PresentationLifetime();
        // A presentation finished as Skipped can never start.
        Assert.True(lifetime.Finish(PresentationPhase.Skipped));
        Assert.False(lifetime.Start());
        Assert.False(lifetime.IsActive);
    }
}
