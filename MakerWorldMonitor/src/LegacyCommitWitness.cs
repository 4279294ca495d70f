namespace MakerWorldMonitor;

/// <summary>
/// The last ledger commit the log reports: the reward count it left and its instant.
/// </summary>
internal sealed record LegacyCommitWitness(int Rewards, DateTime AtUtc);
