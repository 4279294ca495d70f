namespace MakerWorldMonitor;

/// <summary>
/// A verified backup the log reports: its bare file name in the account's Backups folder, the
/// instant it was taken and, for the first one, the checksum of the scan it followed.
/// </summary>
internal sealed record LegacyBackupWitness(string FileName, DateTime AtUtc, string? ScanChecksum = null);
