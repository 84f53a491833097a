using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Ui.Components.Topology;

internal sealed partial class LayClusterTopologyHandler
{
    /// <summary>What was sampled, by pod (namespace and name) and by everything else a node can stand for: each
    /// workload the sum of its pods, each cluster node its own figure.</summary>
    private static (Dictionary<(string? Namespace, string Name), Used> Pods, Dictionary<(string? Namespace, string Kind, string Name), Used> Others) UsedOf(
        ResourceUsageView? usage)
    {
        var pods = new Dictionary<(string?, string), Used>();
        var others = new Dictionary<(string?, string, string), Used>();
        foreach (var pod in usage?.Pods ?? [])
        {
            // A pod with neither figure was not sampled, so it adds nothing, not even to its workload's measured flag.
            if (pod.CpuMillicores is null && pod.MemoryBytes is null)
            {
                continue;
            }

            var used = new Used(true, pod.CpuMillicores ?? 0, pod.MemoryBytes ?? 0);
            pods[(pod.Namespace, pod.Name)] = used;
            var workload = (pod.Namespace, pod.WorkloadKind, pod.WorkloadName);
            others[workload] = others.GetValueOrDefault(workload).Plus(used);
        }

        foreach (var node in usage?.Nodes ?? [])
        {
            if (node.CpuMillicores is not null || node.MemoryBytes is not null)
            {
                others[(null, "Node", node.Name)] = new Used(true, node.CpuMillicores ?? 0, node.MemoryBytes ?? 0);
            }
        }

        return (pods, others);
    }
}
