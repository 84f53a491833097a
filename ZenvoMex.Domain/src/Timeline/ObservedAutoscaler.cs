using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Timeline;

/// <summary>One autoscaler's live status—what it is giving the workload it scales.</summary>
/// <remarks>
///     <para>
///         Not derived from <see cref="WorkloadScale" />, and the difference is the point of carrying
///         it: scale recovers what the observed manifests say, and an observed autoscaler is a
///         manifest no one wrote. What scale can only report is what an autoscaler settled the
///         workload at when the records were taken; this is the autoscaler as it is, and the two
///         agree or disagree for a reason rather than by construction.
///     </para>
/// </remarks>
public sealed record ObservedAutoscaler : ObservedState
{
    /// <summary>TimelineResource kind shared with the manifest form.</summary>
    public const string Kind = "HorizontalPodAutoscaler";

    /// <summary>Which namespace it was in.</summary>
    public required string Namespace { get; init; }

    /// <summary>Its name.</summary>
    public required string Name { get; init; }

    /// <summary>The replica count it computed for the workload's latest evaluation.</summary>
    public required int Desired { get; init; }

    /// <summary>The workload it scales.</summary>
    public WorkloadReference? Target { get; init; }

    /// <inheritdoc />
    public override TimelineResource Resource => TimelineResource.Of(Kind, Namespace, Name);
}
