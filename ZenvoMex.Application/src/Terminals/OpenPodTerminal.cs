using Jalronor.Sdk.Application.Commands;
using ZenvoMex.Contracts.Terminals;

namespace ZenvoMex.Application.Terminals;

/// <summary>Interactive command that opens a shell inside one running container of one pod.</summary>
public sealed record OpenPodTerminal : ICommand<PodTerminalOpening>
{
    /// <summary>The kubeconfig context the pod is read through.</summary>
    public required string Context { get; init; }

    /// <summary>Namespace of the pod.</summary>
    public required string Namespace { get; init; }

    /// <summary>Name of the pod.</summary>
    public required string Pod { get; init; }

    /// <summary>Name of the container inside the pod.</summary>
    public required string Container { get; init; }

    /// <summary>Initial size of the terminal, in characters.</summary>
    public required TerminalSize Size { get; init; }
}
