using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace MakerWorldMonitor;

/// <summary>
/// How an account was operated before its rows carried event instants, as the program's own log in
/// a profile witnesses it: the first and the last verified backup of the account, the scan the first
/// backup followed, the last ledger commit, and since when the 22:00 UTC rule was in force.
/// </summary>
internal sealed class LegacyOperatingContext
{
    internal required TimeZoneInfo Zone { get; init; }
    internal required DateTime ObservedSinceUtc { get; init; }
    internal required DateTime LegacyEndUtc { get; init; }
    internal required LegacyBackupWitness Initial { get; init; }
    internal required LegacyBackupWitness LastLegacy { get; init; }
    internal LegacyCommitWitness? LastCommit { get; init; }

    // App.Log writes "[local time] message"; ActionDiagnostics prefixes its lines with "utc=<O>".
    private static readonly Regex Line = new(@"\A\[(\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2})\] (.*)\z",
        RegexOptions.CultureInvariant);
    private static readonly Regex Backup = new(
        @"\AACCOUNT BACKUP OK: .*[\\/]Accounts[\\/]([0-9A-Fa-f]{16})[\\/]Backups[\\/](data-v08_(\d{4}-\d{2}-\d{2}_\d{6}_\d{3})\.json)\z",
        RegexOptions.CultureInvariant);
    private static readonly Regex Scan = new(@"\ASCAN AUDIT: completed=True pages=\d+, rows=\d+, SHA256=([0-9A-F]{64});",
        RegexOptions.CultureInvariant);
    private static readonly Regex Commit = new(
        @"\Autc=(\S+) DIAG48 \[[^\]]+\] LEDGER\.COMMIT_OK \| rewardIds=\d+; expenses=\d+; totalRows=(\d+);",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Reads Logs/MakerWorldMonitor.log.previous, then Logs/MakerWorldMonitor.log. The backup time is
    /// the display-zone stamp of its file name, taken just before the receipt; the rule start is the
    /// last "FIX61 REWARD CYCLE MIGRATED" line before the first backup; the legacy window ends now.
    /// Returns null when a backup, its scan checksum or the rule start is not in the log.
    /// </summary>
    internal static LegacyOperatingContext? TryCapture(string originalProfile, string accountKey)
    {
        var log = Path.Combine(originalProfile, "Logs", "MakerWorldMonitor.log");
        LegacyBackupWitness? initial = null, last = null;
        LegacyCommitWitness? commit = null;
        string? scanChecksum = null;
        DateTime? ruleSince = null;
        foreach (var file in new[] { log + ".previous", log })
        {
            if (!File.Exists(file)) continue;
            using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete));
            for (string? text; (text = reader.ReadLine()) != null;)
            {
                var line = Line.Match(text);
                if (!line.Success) continue;
                string message = line.Groups[2].Value;
                Match match;
                if (message.StartsWith("FIX61 REWARD CYCLE MIGRATED", StringComparison.Ordinal))
                {
                    if (initial is null) ruleSince = Utc(line.Groups[1].Value, "yyyy-MM-dd HH:mm:ss", TimeZoneInfo.Local);
                }
                else if ((match = Scan.Match(message)).Success) { if (initial is null) scanChecksum = match.Groups[1].Value; }
                else if ((match = Commit.Match(message)).Success &&
                    DateTime.TryParseExact(match.Groups[1].Value, "O", CultureInfo.InvariantCulture,
                        DateTimeStyles.RoundtripKind, out var at) && at.Kind == DateTimeKind.Utc &&
                    int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int rows))
                    commit = new(rows, at);
                else if ((match = Backup.Match(message)).Success &&
                    string.Equals(match.Groups[1].Value, accountKey, StringComparison.OrdinalIgnoreCase) &&
                    Utc(match.Groups[3].Value, "yyyy-MM-dd_HHmmss_fff", ObdazoTimeZones.DisplayZone) is { } taken)
                {
                    last = new(match.Groups[2].Value, taken);
                    initial ??= last with { ScanChecksum = scanChecksum };
                }
            }
        }
        if (initial?.ScanChecksum is null || last is null || ruleSince is null) return null;
        return new LegacyOperatingContext
        {
            Zone = ObdazoTimeZones.TransactionZone, ObservedSinceUtc = ruleSince.Value, LegacyEndUtc = DateTime.UtcNow,
            Initial = initial, LastLegacy = last, LastCommit = commit
        };
    }

    private static DateTime? Utc(string wall, string format, TimeZoneInfo zone) =>
        DateTime.TryParseExact(wall, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
            ? TransactionTime.ResolveWall(value, zone) : null;
}
