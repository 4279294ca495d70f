/*
 * Tracks one presentation's phase through guarded transitions, each returning false and changing
 * nothing when called from the wrong phase, so a repeated or late call is a harmless no-op for the
 * caller.
 */
using System;

namespace MakerWorldMonitor;

/// <summary>
/// Phases move Queued to Playing to Fading, and any non-terminal phase may end in exactly one
/// terminal phase.
/// </summary>
internal sealed class PresentationLifetime
{
    internal PresentationPhase Phase { get; private set; }
    internal bool IsActive => Phase is PresentationPhase.Playing or PresentationPhase.Fading;
    internal bool IsTerminal => Phase is PresentationPhase.Completed or PresentationPhase.Cancelled or PresentationPhase.Skipped;
    internal bool Start()
    {
        if (Phase != PresentationPhase.Queued) return false;
        Phase = PresentationPhase.Playing;
        return true;
    }
    internal bool Fade()
    {
        if (Phase != PresentationPhase.Playing) return false;
        Phase = PresentationPhase.Fading;
        return true;
    }
    /// <summary>
    /// Can end straight from Queued too; the first terminal call wins, later ones return false, and
    /// a non-terminal argument throws.
    /// </summary>
    internal bool Finish(PresentationPhase terminal)
    {
        if (terminal is not (PresentationPhase.Completed or PresentationPhase.Cancelled or PresentationPhase.Skipped))
            throw new ArgumentOutOfRangeException(nameof(terminal));
        if (IsTerminal) return false;
        Phase = terminal;
        return true;
    }
}
