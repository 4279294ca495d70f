namespace MakerWorldMonitor;

/// <summary>
/// The result of re-reading a saved first-scan checkpoint. Valid resumes after the last saved page;
/// Shifted means page one moved and Stale that a later saved page changed, so the checkpoint is set
/// aside; Unavailable keeps it for a retry, because the pages could not be read.
/// </summary>
internal enum CheckpointReplayOutcome { Valid, Stale, Shifted, Unavailable }
