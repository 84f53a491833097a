namespace ZenvoMex.Domain.Settings;

/// <summary>
/// How the log view renders a log stream.
/// </summary>
public sealed record AppLogOptions
{
    /// <summary>
    /// Both options off by default, so lines scroll sideways and show no arrival time.
    /// </summary>
    public static AppLogOptions Default { get; } = new();

    /// <summary>Wrap long lines rather than scrolling sideways.</summary>
    public bool SoftWrap { get; init; }

    /// <summary>Prefix each line with the time it arrived.</summary>
    public bool Timestamps { get; init; }
}
