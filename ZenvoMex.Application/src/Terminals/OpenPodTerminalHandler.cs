/*
 * Turns an open-terminal command into either a running shell session or a refusal. It asks the
 * cluster gateway for the pod's containers, checks that the named container exists and is running,
 * then execs TheShell into it at the requested size. Errors the gateway reports, from the listing
 * or from the exec, come back as refusals rather than exceptions.
 */
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Logs;
using ZenvoMex.Contracts.Terminals;

namespace ZenvoMex.Application.Terminals;

/// <summary>
/// Open PodTerminal Command Handler.
/// </summary>
internal sealed class OpenPodTerminalHandler(IClusterGateway gateway) : ICommandHandler<OpenPodTerminal, PodTerminalOpening>
{
    /// <summary>
    /// Runs the interactive shell of a container: bash where it exists, sh otherwise.
    /// </summary>
    public static readonly IReadOnlyList<string> TheShell =
    [
        "sh",
        "-c",
        "command -v bash >/dev/null 2>&1 && exec bash || exec sh"
    ];

    public async Task<PodTerminalOpening> HandleAsync(OpenPodTerminal command, CancellationToken cancellationToken)
    {
        System.ArgumentNullException.ThrowIfNull(command);

        var containers = await gateway.ListContainersAsync(
            command.Context, command.Namespace, command.Pod, cancellationToken);
        // A listing error is mapped by its code: "resource.forbidden" becomes Forbidden,
        // "resource.not-found" becomes AbsentPod, and any other code becomes Unknown.
        if (containers.Outcome.Error is { } error)
            return Refused(RefusalOf(error));

        // Names are compared exactly and case-sensitively, and the first match wins.
        var container = containers.Containers.FirstOrDefault(each => each.Name == command.Container);
        if (container is null)
            return Refused(new PodTerminalRefusal
            {
                Kind = PodTerminalRefusalKind.AbsentContainer,
                Message = $"The pod '{command.Pod}' has no container '{command.Container}'."
            });

        // Any phase other than Running refuses here, before an exec is ever attempted.
        if (container.Phase != ContainerPhase.Running)
            return Refused(new PodTerminalRefusal
            {
                Kind = PodTerminalRefusalKind.ContainerNotRunning,
                Message = $"The container '{command.Container}' of the pod '{command.Pod}' does not run."
            });

        var execution = await gateway.ExecAsync(
            command.Context, command.Namespace, command.Pod, command.Container, TheShell, command.Size, cancellationToken);
        // CommandNotFound separates a missing shell program (ShellNotFound, keeping the gateway's
        // message) from other exec errors, which go through the same code mapping as listing
        // errors.
        if (execution.Outcome.Error is { } failure)
            return Refused(execution.CommandNotFound
                ? new PodTerminalRefusal { Kind = PodTerminalRefusalKind.ShellNotFound, Message = failure.Message }
                : RefusalOf(failure));

        // Only Session is set, so Refusal stays null on success.
        return new PodTerminalOpening { Session = execution.Session };
    }

    /// <summary>Refusal of an opening that reached no shell.</summary>
    private static PodTerminalOpening Refused(PodTerminalRefusal refusal) => new()
    {
        Refusal = refusal
    };

    /// <summary>Maps a cluster error to the reason a refused opening is shown by.</summary>
    private static PodTerminalRefusal RefusalOf(Jalronor.Sdk.Domain.Error error) => new()
    {
        Kind = error.Code switch
        {
            "resource.forbidden" => PodTerminalRefusalKind.Forbidden,
            "resource.not-found" => PodTerminalRefusalKind.AbsentPod,
            _ => PodTerminalRefusalKind.Unknown
        },
        Message = error.Message
    };
}
