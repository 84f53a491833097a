namespace ZenvoMex.Application.Forwarding;

using ZenvoMex.Contracts.Forwarding;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

/// <summary>Forwards a port of a workload out of its cluster.</summary>
/// <remarks>
/// A forwarding keeps running for as long as it stands, so it is started — not merely asked for — like a thing to
/// look at. What it stands for flows back through <see cref="WatchPortForwards"/>; this answers only once the
/// forwarding stands, with the addresses to read.
/// </remarks>
public sealed record StartPortForward : ICommand<PortForwardStart>
{
    /// <summary>The context to tunnel through.</summary>
    public required string Context { get; init; }

    /// <summary>The kind of workload the forwarding leads to.</summary>
    public required ForwardTargetKind Kind { get; init; }

    /// <summary>The namespace of the workload.</summary>
    public required string Namespace { get; init; }

    /// <summary>The name of the workload.</summary>
    public required string Name { get; init; }

    /// <summary>The port the forwarding leads to on it.</summary>
    public required int RemotePort { get; init; }

    /// <summary>
    /// The port to forward to on the local computer, or <see cref="PortForwardViews.AnyFreePort"/> to let the operating
    /// system pick one free and keep it for as long as the forwarding stands.
    /// </summary>
    public required int LocalPort { get; init; }
}

/// <summary>Forwards a port of a workload out of its cluster.</summary>
internal sealed class StartPortForwardHandler(ActivePortForwards forwards) : ICommandHandler<StartPortForward, PortForwardStart>
{
    /// <summary>
    /// Hands the forwarding to <see cref="ActivePortForwards.StartAsync"/>, which answers once it runs with the addresses to read.
    /// </summary>
    public Task<PortForwardStart> HandleAsync(StartPortForward command, CancellationToken cancellationToken)
    {
        // A null command fails here rather than inside StartAsync.
        ArgumentNullException.ThrowIfNull(command);

        // The caller's token is passed on, so cancelling may abandon a start still under way; the
        // answer comes only once the forward stands, carrying the addresses to read.
        return forwards.StartAsync(
            new ForwardPort
            {
                Context = command.Context,
                Kind = command.Kind,
                Namespace = command.Namespace,
                Name = command.Name,
                RemotePort = command.RemotePort,
                LocalPort = command.LocalPort
            },
            cancellationToken);
    }
}
