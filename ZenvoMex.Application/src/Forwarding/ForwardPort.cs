using Jalronor.Sdk.Application.Commands;
using ZenvoMex.Contracts.Forwarding;

namespace ZenvoMex.Application.Forwarding;

/// The forwarding of one local port to one remote port while the stream runs; a listening item is
///   followed by connection reports until the stream leaves.
public sealed record ForwardPort : IStreamCommand<PortForwardEvent>
{
    /// The context the forwarding runs through.
    public required string Context { get; init; }

    /// What is forwarded, and so the resource the forward names.
    public required ForwardTargetKind Kind { get; init; }

    /// The namespace the target lives in.
    public required string Namespace { get; init; }

    /// The target forwarded.
    public required string Name { get; init; }

    /// The port the target listens on in the cluster.
    public required int RemotePort { get; init; }

    /// The local port to listen on, or 0 for an ephemeral one.
    public required int LocalPort { get; init; }
}
