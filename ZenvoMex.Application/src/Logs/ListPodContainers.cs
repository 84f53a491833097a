using System.Linq;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Logs;

namespace ZenvoMex.Application.Logs;

/// <summary>
/// A pod's containers, in the order they run. See <see cref="ListPodContainersHandler"/>.
/// Init containers are included and marked: reading their logs is no use, since
/// they only ever ran to completion, but seeing them in the dropdown shows where
/// the pod starts and what its last one did.
/// </summary>
public sealed record ListPodContainers : IQuery<PodContainerList>
{
    // Already resolved: the caller names the pod itself, because the log view
    // wants it named as whatever it came from - a listed pod, or the one pod a
    // follow named - rather than found by a selector again.
    public required string Context { get; init; }
    public required string Namespace { get; init; }
    public required string Pod { get; init; }
}

internal sealed class ListPodContainersHandler(IClusterGateway gateway) : IQueryHandler<ListPodContainers, PodContainerList>
{
    public async Task<PodContainerList> HandleAsync(ListPodContainers query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var reading = await gateway.ListContainersAsync(query.Context, query.Namespace, query.Pod, cancellationToken);
        // Any error refuses the whole list, and the containers in that reading are dropped.
        if (reading.Outcome.Error is { } failure)
        {
            return new PodContainerList { Refusal = PodLogRefusals.Of(failure) };
        }

        // Select keeps the reading's order, and a reading with no containers gives an empty list
        // rather than a refusal. Every phase other than Running or Terminated shows as Waiting.
        // Previous is null when the container has no last termination.
        return new PodContainerList
        {
            Containers =
            [
                .. reading.Containers
                    .Select(container => new PodContainerView
                    {
                        Name = container.Name,
                        IsInit = container.IsInit,
                        State = container.Phase switch
                        {
                            ContainerPhase.Running => PodContainerState.Running,
                            ContainerPhase.Terminated => PodContainerState.Terminated,
                            _ => PodContainerState.Waiting
                        },
                        Restarts = container.Restarts,
                        Previous = container.LastTermination is not null
                            ? new PreviousContainerView
                            {
                                Reason = container.LastTermination.Reason,
                                ExitCode = container.LastTermination.ExitCode
                            }
                            : null
                    })
            ]
        };
    }
}
