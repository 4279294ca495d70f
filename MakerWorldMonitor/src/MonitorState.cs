namespace MakerWorldMonitor;

/// <summary>
/// The persisted state of one account, stored as data-v08.json. Member names are the JSON names,
/// and a member missing from an older file keeps its initializer value.
/// </summary>
internal sealed class MonitorState
{
    public Dictionary<string, TransactionRecord> Transactions { get; set; } = new(StringComparer.Ordinal);
    public Dictionary<string, TransactionRecord> Expenses { get; set; } = new(StringComparer.Ordinal);
    public LegacyAccountingPolicy? LegacyAccounting { get; set; }
    public bool ImportComplete { get; set; }
    public int ImportPage { get; set; }
    public int ImportTotalPages { get; set; }
    public string CreatorName { get; set; } = "";
    public int LastObservedOnlinePages { get; set; }
    public DateTime LastObservedOnlinePagesUtc { get; set; }
    public string Theme { get; set; } = "AMBER";
    public string Language { get; set; } = ObdazoLocale.SystemLanguage();
    public string NotificationStyle { get; set; } = "DASHBOARD";

    /// <summary>
    /// The night mode chosen by hand; null leaves it to the evening schedule.
    /// </summary>
    public bool? NightMode { get; set; }
    public List<NotificationHistoryEntry> NotificationHistory { get; set; } = [];

    /// <summary>
    /// 0 marks a file written before the 22:00 UTC rule, which EnsureCurrentDay migrates to 3.
    /// </summary>
    public int AccountingDayRuleVersion { get; set; }
    public string DayKey { get; set; } = "";
    public decimal TodayEarnedExact { get; set; }
    public decimal LastDayEarnedExact { get; set; }
    public decimal TodayBoostEarnedExact { get; set; }
    public decimal TodayOtherEarnedExact { get; set; }

    /// <summary>
    /// Derived from the exact sums; they are still written, so a file keeps its day totals as
    /// plain numbers.
    /// </summary>
    public double TodayEarned => (double)TodayEarnedExact;
    public double LastDayEarned => (double)LastDayEarnedExact;
    public List<DailySample> DailySamples { get; set; } = [];
    public decimal DayStartBalance { get; set; }
    public decimal PreviousDaySnapshot { get; set; }
    public string PreviousDaySnapshotKey { get; set; } = "";
    public decimal Snapshot2359 { get; set; }
    public DateTime Snapshot2359ReadUtc { get; set; }
    public bool DayStartSourceVerified { get; set; }
    public bool CloseSourceVerified { get; set; }
    public bool BalanceInitialized { get; set; }
    public bool BalanceSourceVerified { get; set; }
    public decimal LastObservedBalance { get; set; }
    public DateTime LastBalanceReadUtc { get; set; }

    /// <summary>
    /// Null means the source did not report the split, which differs from a zero balance.
    /// </summary>
    public decimal? RegularPoints { get; set; }
    public decimal? BalanceExclusivePoints { get; set; }
    public decimal CashUsd { get; set; }

    /// <summary>
    /// The exclusive points the cash page reported with CashUsd; null until one read did.
    /// </summary>
    public decimal? ExclusivePoints { get; set; }
    public bool CashSourceVerified { get; set; }
    public int CachedDownloads { get; set; }
    public int CachedPrints { get; set; }
    public int CachedBoosts { get; set; }
    public int CachedLikes { get; set; }
    public int CachedFollowers { get; set; }
    public bool CachedProfileExact { get; set; }

    /// <summary>
    /// Local time of the last exact profile read; MinValue means never.
    /// </summary>
    public DateTime LastProfileMetricsSync { get; set; }
    public bool MilestonesInitialized { get; set; }
    public int DownloadMilestone { get; set; }
    public int PrintMilestone { get; set; }
    public int BoostMilestone { get; set; }
    public int LikeMilestone { get; set; }
    public int FollowerMilestone { get; set; }
    public decimal PointMilestone { get; set; }
    public int? PointGoal { get; set; }
    public bool GoalPreferenceInitialized { get; set; }
}
