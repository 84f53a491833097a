namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>
/// What <see cref="TimeLanes"/> draws, laid out once: each lane's items that fall in the window, placed as shares of
/// it, the time ticks in the reader's zone and where now falls.
/// </summary>
public sealed class TimeLanesLayout
{
    private TimeLanesLayout()
    {
    }

    public DateTimeOffset From { get; private init; }

    public DateTimeOffset To { get; private init; }

    /// <summary>The lanes, top to bottom, each with its placed items; a lane with nothing in the window is left out.</summary>
    public IReadOnlyList<Lane> Lanes { get; private init; } = [];

    /// <summary>Where now falls as a share of the window, or <see langword="null"/> when it is outside it or not given.</summary>
    public double? Now { get; private init; }

    /// <summary>No lane has anything in the window.</summary>
    public bool IsEmpty => Lanes.Count == 0;

    internal IReadOnlyList<(double Place, string Text)> Ticks { get; private init; } = [];

    /// <summary>Lays <paramref name="lanes"/> out over the window from <paramref name="from"/> to <paramref name="to"/>, ticked in <paramref name="zone"/>.</summary>
    public static TimeLanesLayout Of(IReadOnlyList<TimeLane> lanes, DateTimeOffset from, DateTimeOffset to, DateTimeOffset? now, TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(lanes);
        var span = (to - from).Ticks;
        double ShareOf(DateTimeOffset at) => span <= 0 ? 0 : Math.Clamp((double)(at - from).Ticks / span, 0, 1);

        var laid = new List<Lane>(lanes.Count);
        foreach (var lane in lanes)
        {
            var pieces = new List<Piece>();
            foreach (var item in lane.Items)
            {
                // An open span reaches the window's end; a moment ends where it starts.
                var end = item.Open ? to : item.End ?? item.Start;
                if (end < from || item.Start > to)
                {
                    continue;
                }

                var start = ShareOf(item.Start);
                pieces.Add(new Piece(item, start, item.Open || item.End is not null ? ShareOf(end) - start : 0));
            }

            if (pieces.Count > 0)
            {
                laid.Add(new Lane(lane, pieces));
            }
        }

        return new TimeLanesLayout
        {
            From = from,
            To = to,
            Lanes = laid,
            Now = now is { } moment && moment >= from && moment <= to ? ShareOf(moment) : null,
            Ticks = ChartScales.TicksOf(from, to, zone),
        };
    }

    /// <summary>A lane with the items that fall in the window.</summary>
    public sealed record Lane(TimeLane Of, IReadOnlyList<Piece> Pieces);

    /// <summary>An item placed in the window: where it starts and how wide it is, as shares of the window (no width for a moment).</summary>
    public sealed record Piece(TimeLaneItem Item, double Start, double Width);
}
