namespace ZenvoMex.Domain.Metrics;

/// <summary>The span and the ladder of one window of the history.</summary>
public static class UsageWindows
{
    /// <summary>
    /// One hour, six hours, one day or seven days; any other value of the enum throws rather than
    /// yielding a span.
    /// </summary>
    public static TimeSpan SpanOf(this UsageWindow window)
    {
        return window switch
        {
            UsageWindow.OneHour   => TimeSpan.FromHours(1),
            UsageWindow.SixHours  => TimeSpan.FromHours(6),
            UsageWindow.OneDay    => TimeSpan.FromDays(1),
            UsageWindow.SevenDays => TimeSpan.FromDays(7),
            _ => throw new ArgumentOutOfRangeException(nameof(window), window, "The window is none of the windows of the history."),
        };
    }

    /// <summary>The finest of the ladder of the window the tiles read from.</summary>
    public static TimeSpan ResolutionOf(this UsageWindow window)
    {
        // Six hours and one day share the five-minute rung; seven days reads hourly points, so
        // that window holds at most 168 of them.
        return window switch
        {
            UsageWindow.OneHour   => UsageHistory.SampleInterval,
            UsageWindow.SixHours  => UsageHistory.FiveMinutes,
            UsageWindow.OneDay    => UsageHistory.FiveMinutes,
            UsageWindow.SevenDays => UsageHistory.OneHour,
            _ => throw new ArgumentOutOfRangeException(nameof(window), window, "The window is none of the windows of the history."),
        };
    }
}
