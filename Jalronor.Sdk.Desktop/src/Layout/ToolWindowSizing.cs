namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>How large a side's tool windows may be, in pixels.</summary>
public readonly record struct ToolWindowLimits(int Minimum, int Default, int Maximum);

/// <summary>The rules a side's size follows: a least size for the tool window, and room left for the editor.</summary>
public static class ToolWindowSizing
{
    const int Unbounded = 100_000;

    /// <summary>Whether the side's size is a height: the bottom.</summary>
    public static bool IsUnder(ToolWindowSide side) => side == ToolWindowSide.Bottom;

    /// <summary>The least size of a tool window on the side.</summary>
    public static int MinimumOn(ToolWindowSide side) => IsUnder(side) ? 120 : 180;

    /// <summary>The least room the editor keeps beside a side's tool windows.</summary>
    public static int EditorMinimumOn(ToolWindowSide side) => IsUnder(side) ? 160 : 320;

    /// <summary>The size a side starts at.</summary>
    static int DefaultOn(ToolWindowSide side) => IsUnder(side) ? 240 : 280;

    /// <summary>
    /// The limits in an area of <paramref name="area"/> pixels: at least <paramref name="minimum"/>,
    /// at most what leaves the editor <paramref name="editorMinimum"/>, by default the side's own
    /// size as far as those allow.
    /// </summary>
    public static ToolWindowLimits LimitsWithin(ToolWindowSide side, int area, int minimum, int editorMinimum)
    {
        var maximum = Math.Max(minimum, area - editorMinimum);
        return new ToolWindowLimits(minimum, Math.Clamp(DefaultOn(side), minimum, maximum), maximum);
    }

    /// <summary>The limits of a side whose area is not measured yet.</summary>
    public static ToolWindowLimits Unmeasured(ToolWindowSide side) =>
        new(MinimumOn(side), DefaultOn(side), Unbounded);

    /// <summary>The limits of the start side before it is measured.</summary>
    public static ToolWindowLimits Unmeasured() => Unmeasured(ToolWindowSide.Start);
}
