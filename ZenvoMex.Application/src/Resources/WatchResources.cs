using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>Asks for a live feed of one kind's resources in a context, optionally narrowed to a
/// namespace and a label selector.</summary>
public sealed record WatchResources : IStreamQuery<ResourceWatchEvent>
{
    public static readonly TimeSpan ChangeInterval = TimeSpan.FromMilliseconds(100);
    public static readonly TimeSpan FilterPause = TimeSpan.FromMilliseconds(200);

    public ResourceArrangement Arrangement { get; init; }
    public required string Context { get; init; }
    public required string Kind { get; init; }
    /// <summary>
    /// Both filters are optional. Leaving either one null means the feed is not narrowed by it.
    /// </summary>
    public string? Namespace { get; init; }
    public string? Labels { get; init; }
}
