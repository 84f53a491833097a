using Jalronor.Sdk.Application.Queries;

namespace ZenvoMex.Application.Terminals;

/// <summary>Stream query that yields, in order, everything that happened in one running pod terminal.</summary>
public sealed record ReadPodTerminal : IStreamQuery<PodTerminalEvent>
{
    /// <summary>The terminal whose shell the events belong to, as <see cref="PodTerminalStart"/> names it.</summary>
    public required Guid Terminal { get; init; }
}
