using ZenvoMex.Domain.Analysis;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// Shared plumbing for the finding-emitting analysers.
/// </summary>
internal static class PodFindings
{
    /// <summary>
    /// Every pod finding names its resource with Kind "Pod", so container findings and pod findings
    /// point at the same object.
    /// </summary>
    public static FindingResource ResourceOf(PodInspection pod) => new()
    {
        Kind = "Pod",
        Namespace = pod.Namespace,
        Name = pod.Name,
    };

    /// <summary>A finding against one container, so the fix can name it with the <c>-c</c> flag.</summary>
    public static Finding Of(FindingRule rule, PodInspection pod, ContainerInspection container) => new()
    {
        Rule = rule,
        Resource = ResourceOf(pod),
        Container = container.Name,
    };

    /// <summary>
    /// Every container on every pod.
    /// </summary>
    public static IEnumerable<(PodInspection Pod, ContainerInspection Container)> ContainersOf(
        ClusterInspection inspection)
    {
        // A pod without containers yields no pairs, so it produces no container findings.
        return inspection.Pods.SelectMany(
            pod => pod.Containers.Select(container => (pod, container)));
    }
}
