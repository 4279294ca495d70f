/*
 * Maps each operational state to text, dot, background and border hex colors: red for Offline,
 * green for Live, and amber for any other state.
 */
namespace MakerWorldMonitor;

public readonly record struct OperationalPalette(string Text, string Dot, string Background, string Border);

public static class OperationalColors
{
    public static OperationalPalette For(OperationalState state) => state switch
    {
        OperationalState.Offline => new("#FF667A", "#FF4D62", "#2B1118", "#78303C"),
        OperationalState.Live => new("#58E6A9", "#00D084", "#0B261B", "#1B704C"),
        _ => new("#FFD27A", "#FFBF4D", "#20170A", "#6B4A1D")
    };
}
