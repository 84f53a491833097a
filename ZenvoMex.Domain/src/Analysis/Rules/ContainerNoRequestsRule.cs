using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>A pod template container with no CPU request or no memory request.</summary>
/// <remarks>
/// A request is what the scheduler reserves on a node, and a limit stands in for a missing request. A container
/// with neither is evicted first and has no guarantee beneath it. The finding names what is
/// missing in <see cref="Finding.Detail"/>.
/// </remarks>
public sealed class ContainerNoRequestsRule : IAnalysisRule
{
    /// <summary>A request that is not one the container declared.</summary>
    public const string NoCpu = "cpu";

    /// <summary>A request that is not one the container declared.</summary>
    public const string NoMemory = "memory";

    /// <summary>
    /// Detail when both resources are missing. The two single values joined with a comma make it
    /// up.
    /// </summary>
    public const string NoCpuNorMemory = "cpu,memory";

    public FindingRule Rule => FindingRules.ContainerNoRequests;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        foreach ((WorkloadInspection workload, TemplateContainerInspection container) in WorkloadFindings.ContainersOf(inspection))
        {
            ContainerResources resources = container.Resources;
            // A limit counts as the request it stands in for. A resource is flagged only when both
            // its request and its limit are absent.
            bool cpu = resources.CpuRequest is null && resources.CpuLimit is null;
            bool memory = resources.MemoryRequest is null && resources.MemoryLimit is null;
            // A container that has at least one of request or limit for both CPU and memory raises
            // nothing.
            if (!cpu && !memory)
            {
                continue;
            }

            // The nested conditional yields "cpu,memory" when both are missing, "cpu" for CPU
            // alone and "memory" for memory alone.
            yield return WorkloadFindings.Of(Rule, workload, container) with
            {
                Detail = cpu ? memory ? NoCpuNorMemory : NoCpu : NoMemory
            };
        }
    }
}
