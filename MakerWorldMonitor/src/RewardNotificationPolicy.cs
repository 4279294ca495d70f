/*
 * Decides whether a newly seen reward event is queued for notification, and stores five on/off
 * presentation choices as JSON in the app's data directory. Load falls back to all-true defaults
 * when the file is missing, holds JSON null or cannot be read, while Save writes a temporary file
 * and moves it over the target.
 */
using System.IO;
using System.Text.Json;

namespace MakerWorldMonitor;
internal static class RewardNotificationPolicy
{
    internal static bool ShouldQueueNewEvent(DateTime occurred, DateTime nowLocal,
        bool catchUpBatch, bool hiddenToTray)
    {
        // MinValue marks an unknown time and never queues.
        if (occurred == DateTime.MinValue) return false;
        // Outside catch-up any event up to six hours old queues, with no upper limit on future
        // times.
        if (!catchUpBatch) return occurred >= nowLocal.AddHours(-6);
        // Catch-up events queue only while hidden to tray and within ten minutes before to two
        // minutes after now; at 12:00 an event at 11:52 queues, one at 11:45 does not.
        return hiddenToTray && occurred >= nowLocal.AddMinutes(-10)
            && occurred <= nowLocal.AddMinutes(2);
    }
}

/// <summary>User presentation choices for reward notifications and the dashboard.</summary>
internal sealed class RewardPresentationSettings
{
    public bool TrayNotifications { get; set; } = true;
    public bool GroupTrayRewards { get; set; } = true;
    public bool DashboardAnimations { get; set; } = true;
    public bool GroupDashboardRewards { get; set; } = true;
    public bool SummaryOnReturn { get; set; } = true;
    public RewardPresentationSettings Copy() => new()
    {
        TrayNotifications = TrayNotifications,
        GroupTrayRewards = GroupTrayRewards,
        DashboardAnimations = DashboardAnimations,
        GroupDashboardRewards = GroupDashboardRewards,
        SummaryOnReturn = SummaryOnReturn
    };
}

internal static class RewardPresentationSettingsStore
{
    internal static string FilePath => Path.Combine(AppPaths.DataDirectory,
        "reward-presentation-settings-v1.json");

    internal static RewardPresentationSettings Load()
    {
        try
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<RewardPresentationSettings>(
                    File.ReadAllText(FilePath)) ?? new()
                : new();
        }
        catch (Exception ex)
        {
            // Any failure, including malformed JSON, is logged and replaced by defaults rather
            // than thrown.
            App.Log("REWARD SETTINGS: invalid/unreadable preferences, retaining safe defaults: "
                + ex.Message);
            return new();
        }
    }

    /// <summary>
    /// Written beside the file, then moved over it; a failure throws and leaves the old file.
    /// </summary>
    internal static void Save(RewardPresentationSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        var temporary = FilePath + ".tmp";
        // The finally removes a leftover temporary file when the write or move fails.
        try
        {
            File.WriteAllText(temporary, JsonSerializer.Serialize(settings));
            File.Move(temporary, FilePath, true);
        }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }
}
