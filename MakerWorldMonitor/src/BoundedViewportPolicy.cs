using System;
using System.Text.Json;
using System.Windows;

namespace MakerWorldMonitor;

/// <summary>Height of a bounded screen body: the minimum or the usable viewport, whichever is larger.</summary>
public static class BoundedViewportPolicy
{
    /// <summary>
    /// Example: minimum 400, viewport 700, margins 10 and 20 give 670. A viewport smaller than the
    /// margins counts as 0.
    /// </summary>
    public static double ContentHeight(double minimum, double viewport,
        double marginTop, double marginBottom) =>
        Math.Max(minimum, Math.Max(0, viewport - marginTop - marginBottom));
}
