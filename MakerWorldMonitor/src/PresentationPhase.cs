/*
 * Names each phase a presentation can report, from Queued through Skipped.
 */
namespace MakerWorldMonitor;

internal enum PresentationPhase { Queued, Playing, Fading, Completed, Cancelled, Skipped }
