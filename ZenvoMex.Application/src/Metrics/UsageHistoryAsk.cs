using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Application.Metrics;

/// <summary>A renderer asking the desktop for the history of usage of a named
/// <see cref="Context"/>, over a <see cref="Window"/> ending at <see cref="Now"/>.</summary>
public sealed record UsageHistoryAsk
{
    /// <summary>The cluster the renderer means - the same identification every other question uses.</summary>
    public required string Context { get; init; }

    /// <summary>The series the renderer asks about; empty asks for every series the history holds.</summary>
    public IReadOnlyList<UsageSeriesKey> Keys { get; init; } = [];

    /// <summary>How far back, ending at <see cref="Now"/>.</summary>
    public required UsageWindow Window { get; init; }

    /// <summary>The instant the window ends at - the renderer's clock, named outright.</summary>
    public required DateTimeOffset Now { get; init; }

    /// <summary>Whether this ask is for a series of that kind - and for every kind when the ask named none.</summary>
    public bool Asks(UsageSeriesKind kind) =>
        Keys.Count == 0 || Keys.Any(key => key.Kind == kind);
}
