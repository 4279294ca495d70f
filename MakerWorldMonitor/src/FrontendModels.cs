/*
 * Declares the dashboard's page and layout vocabulary and the boost item model the views bind to.
 * DashboardNavigationLayout describes how the navigation row is packed, and
 * DashboardAdaptiveLayout bundles it with the other size-driven switches, so one value carries a
 * whole layout decision. BoostProduct derives ownership and image availability from its raw
 * fields.
 */
using System;
using System.Windows;

namespace MakerWorldMonitor;

public enum DashboardPage { Live, Daily, Models, Analytics, Goal, Rewards, Boosts, Expenses, History }

public enum WindowActionPlacement { Inline, Trailing, Collapse }

internal readonly record struct DashboardNavigationLayout(
    int PageCount,
    int WideSummaryCount,
    int SecondaryScore,
    WindowActionPlacement WindowActions,
    Thickness NavigationMargin)
{
    /// <summary>
    /// The fallback arrangement: seven page buttons, no wide summaries, zero secondary score,
    /// window actions inline and a 3-unit top margin on the navigation row.
    /// </summary>
    public static DashboardNavigationLayout Standard { get; } =
        new(7, 0, 0, WindowActionPlacement.Inline, new Thickness(0, 3, 0, 0));
}

internal readonly record struct DashboardAdaptiveLayout(
    double Width,
    double Height,
    DashboardNavigationLayout Navigation,
    bool CompactHeader,
    bool CompactNavigation,
    bool StackedPage,
    bool CompactWindowHeader,
    bool CompactFooter,
    bool CompactContent,
    double FooterEventMaxWidth,
    bool OverlaySummary,
    bool StackSummary,
    bool CompactSummaryCards,
    int SummaryCardsPerRow,
    bool StackBoostRows,
    bool StackCompetitionCards,
    bool CompactTableHeader,
    bool StackTableRows,
    double ButtonFontSize,
    double CompactButtonFontSize);

public enum BoostFilter { All, Owned, Store }

public sealed class BoostProduct
{
    public string ProductId { get; init; } = "";
    public string Title { get; init; } = "";
    public string Category { get; init; } = "";
    public string Frequency { get; init; } = "";
    public string IconUrl { get; init; } = "";
    public string PointsText { get; init; } = "";
    public string LimitText { get; init; } = "";
    public string CountdownText { get; init; } = "";
    public int Balance { get; init; }
    public int UsageCountInWindow { get; init; }
    public DateTimeOffset? WhenClaimed { get; init; }
    public DateTimeOffset? ResetAt { get; init; }
    /// <summary>
    /// Ownership depends only on a claim time being present; Balance and UsageCountInWindow play no
    /// part in it.
    /// </summary>
    public bool IsOwned => WhenClaimed.HasValue;

    /// <summary>
    /// True only for an absolute URI, so the empty default and relative paths give false.
    /// </summary>
    public bool HasImage => Uri.TryCreate(IconUrl, UriKind.Absolute, out _);
}
