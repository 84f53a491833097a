using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Domain.Topology;

/// <summary>One resource, with what it is and how it is doing.</summary>
public sealed record TopologyNode
{
    /// <summary>What it is.</summary>
    public required TopologyResource Resource { get; init; }

    /// <summary>How it is doing, from observed state rather than intent.</summary>
    public required ResourceHealth Health { get; init; }

    /// <summary>
    ///     How many pods it has—the controllers.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Carried only when every pod that counts came from somewhere that knows the answer, and
    ///         absent otherwise. A live source and a recorded file together would make a count no
    ///         member of the population sustains, so a mixed count is not shown rather than shown
    ///         confidently. What happens to each pod is carried per node in <see cref="PodNames" />, so
    ///         a ring segment is a count of something visible and a count the viewer could not check
    ///         against what they can see is refused.
    ///     </para>
    ///     <para>Absent on anything that is not a controller, and on the pods themselves.</para>
    /// </remarks>
    public int? Pods { get; init; }

    /// <summary>The names of those pods—the members of the <see cref="Pods" /> count, by name.</summary>
    /// <remarks>
    ///     Carried rather than derived afterwards because the timeline's path to a pod lives in a
    ///     different namespace from the health that grouped the controller, and reconciling those
    ///     two after the fact is how this went wrong before.
    /// </remarks>
    public IReadOnlyList<string> PodNames { get; init; } = [];
}
