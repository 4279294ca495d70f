/*
 * Records the result of one scan: the account, completion flag and times, page and record counts,
 * checksums, and whether an empty history was verified.
 */
namespace MakerWorldMonitor;

/// <summary>
/// Run-bound verification receipt.
/// </summary>
public sealed class ScanAudit
{
    public string Account { get; set; } = "";
    public bool EmptyHistoryVerified { get; set; }
    public string ExpenseChecksum { get; set; } = "";
    public string Checksum { get; set; } = "";
    public bool Completed { get; set; }
    public DateTime CompletedAtUtc { get; set; }
    public DateTime LastLiveUpdateUtc { get; set; }
    public int Pages { get; set; }
    public int TransactionCount { get; set; }
    public int ExpenseCount { get; set; }
}
