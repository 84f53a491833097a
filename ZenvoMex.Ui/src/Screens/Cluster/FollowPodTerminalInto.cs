/*
 * Declares a stream query that pairs a terminal id with the Terminal panel's feed, whose result
 * stream yields PodTerminalEnded items.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Terminals;
using ZenvoMex.Application.Terminals;

namespace ZenvoMex.Ui.Screens.Cluster;

// Follow the terminal into the Terminal panel's feed.
internal sealed record FollowPodTerminalInto : IStreamQuery<PodTerminalEnded>
{
    public required Guid Terminal { get; init; }
    public required TerminalFeed Feed { get; init; }
}
