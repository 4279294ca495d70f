/*
 * Holds the plain data the dashboard works with: frame-rate clamping and smoothing, the toast
 * freshness rule, the AppState settings with their defaults, and a family of message and payload
 * shapes with lowercase member names. WebMessage carries a type string and optional payload
 * members. ActivityPayload and RewardClaim add small derived values on top of their raw fields.
 */
using System;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

namespace MakerWorldMonitor;

public static class PerformanceDisplayContract
{
    /// <summary>
    /// Displayed frame rates are held to 1 through 240, so 0 shows as 1 and 500 as 240.
    /// </summary>
    public static double ClampFps(double value) => Math.Clamp(value, 1d, 240d);

    /// <summary>
    /// Exponential smoothing weighted by elapsed time, with retain = e^(-t/3). With 1 s elapsed,
    /// retain is about 0.717, so a previous value of 60 and a raw value of 30 give about 51.5;
    /// longer gaps favour the raw value.
    /// </summary>
    public static double SmoothFps(double previous, double raw, double elapsedSeconds)
    {
        // Elapsed time is clamped to 0.05–10 s. A zero or negative gap still moves the value by
        // about 1.7% toward the raw value, and a 10 s gap keeps only about 3.6% of the old value.
        var safeElapsed = Math.Clamp(elapsedSeconds, 0.05d, 10d);
        var retain = Math.Exp(-safeElapsed / 3d);
        return ClampFps((previous * retain) + (raw * (1d - retain)));
    }

    /// <summary>
    /// A toast shows only when both the event and its receipt are at most 180 s old; timestamps
    /// later than now give negative ages and pass.
    /// </summary>
    public static bool ShouldShowToast(DateTimeOffset reportedAt, DateTimeOffset receivedAt, DateTimeOffset now)
    {
        var eventAge = now - reportedAt;
        var receiptAge = now - receivedAt;
        return eventAge <= TimeSpan.FromSeconds(180) && receiptAge <= TimeSpan.FromSeconds(180);
    }
}

/// <summary>
/// Settings with their defaults; fields ending in Seconds hold seconds. The tray menu passes
/// "DASHBOARD" or "WINDOWS" to ChangeNotificationStyle, and the PerformanceToastMinFps default of
/// 240 equals the top of ClampFps.
/// </summary>
public sealed class AppState
{
    public bool MonitoringEnabled { get; set; } = true;
    public double ToastMessageBaseSeconds { get; set; } = 4.0;
    public double ToastPointsAddSeconds { get; set; } = 3.0;
    public double ToastTotalPointsSeconds { get; set; } = 1.0;
    public double ToastContinueSeconds { get; set; } = 2.0;
    public double ToastMaxSeconds { get; set; } = 20.0;
    public bool ToastsEnabled { get; set; } = true;
    public double LastPerformanceFps { get; set; }
    public double LastPerformanceGpuPercent { get; set; }
    public double GpuCalibrationPercent { get; set; }
    public double PerformanceToastMinDurationSeconds { get; set; } = 5;
    public double PerformanceToastMinFps { get; set; } = 240;
    public bool ReinjectOnReopen { get; set; } = true;
    public string Language { get; set; } = "";
    public double FontScale { get; set; } = 1;
    public string NotificationStyle { get; set; } = "WINDOWS";
    public bool PerformanceMonitorEnabled { get; set; } = true;
    public double PerformanceRefreshSeconds { get; set; } = 1.0;
    public double PerformanceClockGhzScale { get; set; } = 1.0;
    public double CpuClockStableFps { get; set; } = 31.0;
    public double CpuClockMinGhz { get; set; }
    public double CpuClockMaxGhz { get; set; }
    public DateTime? MakerWorldDisabledAt { get; set; }
    public string? LastGoalLevelKey { get; set; }
}

/// <summary>
/// One message carries a type and nullable payload members; with System.Text.Json defaults, the
/// lowercase names bind only to JSON members spelled the same way.
/// </summary>
public sealed class WebMessage
{
    public string? type { get; set; }
    public PerfPayload? perf { get; set; }
    public CreditBalancePayload? balance { get; set; }
    public ClaimItemPayload? claimItem { get; set; }
    public MissionVotePayload? vote { get; set; }
    public MissionProgressPayload? mission { get; set; }
    public ManualAddPayload? manualAdd { get; set; }
    public MessagePayload? message { get; set; }
    public ActivityPayload? activity { get; set; }
    public MissionProfilePayload? profile { get; set; }
    public string? reason { get; set; }
    public string? href { get; set; }
    public string? question { get; set; }
    public string? choice { get; set; }
}

public sealed class MessagePayload
{
    public string? text { get; set; }
    public bool show { get; set; }
    public string? tone { get; set; }
}

public sealed class ActivityPayload
{
    public string? id { get; set; }
    public string? source { get; set; }
    public string? eventDate { get; set; }
    public double points { get; set; }
    public string? action { get; set; }
    public string? item { get; set; }
    public string? detail { get; set; }
    public string? url { get; set; }
    public string? sign { get; set; }
    public double amount { get; set; }
    public string? dateTabIndex { get; set; }
    public string? currentSortValue { get; set; }
    public string? currentSortDirection { get; set; }
    public string? heading { get; set; }
    public string? category { get; set; }
    public string? timestamp { get; set; }
    public string? client { get; set; }
    public string? sender { get; set; }
    public int? senderId { get; set; }
    public string? senderProfile { get; set; }
    public string? senderBadge { get; set; }
    public bool? writerContext { get; set; }
    public string? rnd { get; set; }

    /// <summary>
    /// Styled always gets detail unchanged. Row gets detail only when detail has text, is not JSON
    /// and no sort value is present: "Boost claimed" with no sort value fills Row, while "{...}" or
    /// any sort value leaves it null.
    /// </summary>
    public ActivityDetail ToActivityDetail()
    {
        // The JSON check looks only at whether the first non-space character is '{'.
        var detailIsJson = !string.IsNullOrWhiteSpace(detail)
            && detail.TrimStart().StartsWith("{", StringComparison.Ordinal);
        var row = string.IsNullOrWhiteSpace(currentSortValue)
            && !string.IsNullOrWhiteSpace(detail)
            && !detailIsJson
            ? detail
            : null;
        return new ActivityDetail { Styled = detail, Row = row };
    }
}

public sealed class MissionProgressPayload
{
    public string? text { get; set; }
    public string? buttonText { get; set; }
    public double progress { get; set; }
    public bool visible { get; set; }
    public MissionContinueButton? continueButton { get; set; }
}

public sealed class MissionContinueButton
{
    public string? label { get; set; }
    public double progress { get; set; }
}

public sealed class PerfPayload
{
    public double? fps { get; set; }
    public double minFps { get; set; }
    public double gpu { get; set; }
    public long frames { get; set; }
    public long rawFrames { get; set; }
    public long reportIndex { get; set; }
    public double cpu { get; set; }
    public double cpuClockGhz { get; set; }
    public double ram { get; set; }
    public double ramUsedMb { get; set; }
    public double ramTotalMb { get; set; }
}

public sealed class PointsPayload
{
    public long points { get; set; }
    public long minPoints { get; set; }
    public long claimablePoints { get; set; }
    public long previousPoints { get; set; }
    public long sourcePreviousPoints { get; set; }
    public string tier { get; set; } = "default";
    public bool claimable { get; set; }
    public bool canClaim { get; set; }
    public bool softLimit { get; set; }
}

public sealed class CreditBalancePayload { public long points { get; set; } }

public sealed class ClaimItemPayload
{
    public string? action { get; set; }
    public string? button { get; set; }
    public string? activityId { get; set; }
    public string? timestamp { get; set; }
    public string? client { get; set; }
    public string? source { get; set; }
    public string? itemType { get; set; }
    public string? item { get; set; }
    public string? url { get; set; }
    public string? urlToken { get; set; }
    public string? itemToken { get; set; }
    public double points { get; set; }
    public bool claimable { get; set; }
    public bool claimed { get; set; }
    public string? rnd { get; set; }
}

public sealed record RewardClaim(
    string Key,
    string ActivityId,
    string Time,
    string Client,
    string Source,
    string ItemType,
    string Item,
    string? Url,
    double Points)
{
    /// <summary>
    /// Source is upper-cased and searched with BOOST tested first. "daily boost" and "Boost
    /// contest" both give BOOST, "contest" gives CONTEST, and anything else, including an empty
    /// source, gives MISSION.
    /// </summary>
    public string RewardType => Source.ToUpperInvariant().Contains("BOOST") ? "BOOST" : Source.ToUpperInvariant().Contains("CONTEST") ? "CONTEST" : "MISSION";
}

public sealed class MissionVotePayload
{
    public string? question { get; set; }
    public string? topic { get; set; }
    public string? selected { get; set; }
    public bool? agreesWithPopular { get; set; }
    public int nay { get; set; }
    public int yay { get; set; }
    public double missionProgress { get; set; }
    public double centerProgress { get; set; }
    public MissionVoteItem? left { get; set; }
    public MissionVoteItem? right { get; set; }
    public MissionVoteItem? mostVotes { get; set; }
    public MissionVoteItem? leastVotes { get; set; }
}

public sealed class MissionVoteItem
{
    public string? id { get; set; }
    public string? label { get; set; }
    public int count { get; set; }
    public double progress { get; set; }
}

public sealed class MissionProfilePayload
{
    public int level { get; set; }
    public string? title { get; set; }
    public double progress { get; set; }
    public string? progressText { get; set; }
}

public sealed class PointsFactsPayload
{
    public bool ok { get; set; }
    public string error { get; set; } = "";
    public long sessionPoints { get; set; }
    public string? pointsTransaction { get; set; }
    public string? pointsCreditsPath { get; set; }
    public string? tier { get; set; }
}

public sealed class DbPointsState
{
    public long Points { get; set; }
    public long MinPoints { get; set; }
    public string Tier { get; set; } = "default";
}

public sealed class ManualAddPayload
{
    public bool ok { get; set; }
    public string message { get; set; } = "";
    public double progress { get; set; }
    public double amount { get; set; }
    public double total { get; set; }
    public bool earned { get; set; }
    public bool waiting { get; set; }
}
