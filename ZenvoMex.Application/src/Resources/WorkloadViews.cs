using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
///     How a workload's stored values read back as the editable text the views carry.
/// </summary>
public static class WorkloadViews
{
    /// <summary>The count carried by a replica count, or <see langword="null" /> when an autoscaled one carries no count.</summary>
    public static int? ReplicasOf(string? text) => Replicas.Parse(text)?.Count;

    /// <summary>
    ///     What is wrong with an autoscaler's two bounds as they stand in the form, or <see cref="AutoscalerBoundsFault.None" />
    ///     when they hold together — naming the fault the domain would.
    /// </summary>
    public static AutoscalerBoundsFault BoundsFaultOf(string? least, string? most)
    {
        // An autoscaled or unparsable replica text gives null, which counts as an unreadable
        // bound.
        var leastCount = ReplicasOf(least);
        var mostCount = ReplicasOf(most);

        // The flags are combined, so both unreadable bounds are reported together; the range
        // faults are judged only when both counts read.
        return (leastCount is null ? AutoscalerBoundsFault.LeastNotWhole : 0)
               | (mostCount is null ? AutoscalerBoundsFault.MostNotWhole : 0)
               | (leastCount is null || mostCount is null
                   ? AutoscalerBoundsFault.None
                   : AutoscalerBounds.Of(leastCount.Value, mostCount.Value) is not null
                       ? AutoscalerBoundsFault.None
                       : leastCount.Value < AutoscalerBounds.Fewest
                           ? AutoscalerBoundsFault.LeastTooSmall
                           : AutoscalerBoundsFault.LeastAboveMost);
    }
}
