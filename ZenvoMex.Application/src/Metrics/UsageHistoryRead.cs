namespace ZenvoMex.Application.Metrics;

/// <summary>The usage history read for a renderer.
/// <para>Every series the <em>ask</em> named that the history holds one of - or, when it
/// named none, every one the history holds - paired with how far back it is covered. What
/// the ask named and the history does not hold is absent from the answer.</para></summary>
public sealed record UsageHistoryRead
{
    /// <summary>Whether anything <em>answered</em>. <c>false</c> means there is no history to
    /// give; see <see cref="Unanswered"/>.</summary>
    public bool Answered { get; init; } = true;

    /// <summary>The series read, each with its points. Empty, never null, when nothing is held.</summary>
    public IReadOnlyList<UsageSeriesRead> Series { get; init; } = [];

    /// <summary>
    /// A single shared instance; because records are immutable, handing it to every caller is
    /// harmless, and its Series stays the empty default.
    /// </summary>
    public static UsageHistoryRead Unanswered { get; } = new() { Answered = false };
}

/// <summary>One series of a usage history read, with how far back it is covered.</summary>
public sealed record UsageSeriesRead
{
    /// <summary>The thing measured.</summary>
    public required ZenvoMex.Domain.Metrics.UsageSeriesKey Key { get; init; }

    /// <summary>The earliest instant the series holds something at.</summary>
    public required DateTimeOffset Since { get; init; }

    /// <summary>The points over the window asked for, oldest first.</summary>
    public required IReadOnlyList<ZenvoMex.Domain.Metrics.UsagePoint> Points { get; init; }
}
