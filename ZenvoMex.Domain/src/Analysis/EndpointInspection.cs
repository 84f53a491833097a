namespace ZenvoMex.Domain.Analysis;

/// <summary>One address's entry in an endpoint slice: the pod it names and whether that pod is ready.</summary>
public sealed record EndpointInspection
{
    /// <summary>
    /// The pod name as the slice names it, which may be empty when the address has no target
    /// reference.
    /// </summary>
    public required string Pod { get; init; }

    /// <summary>The endpoint's <c>ready</c> condition.</summary>
    public required bool Ready { get; init; }
}
