namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// Findings about one HorizontalPodAutoscaler on its own, using nothing but the object and
/// its status rather than the pods it scales.
/// </summary>
/// <remarks>
/// The two conditions here are facts the scaler has reported about itself.
/// </remarks>
public sealed record AutoscalerInspection
{
    public const string Kind = "HorizontalPodAutoscaler";
    public const string ApiVersion = "autoscaling/v2";

    /// <summary>
    /// The condition types the scaler reports in its status, matched to Active and Limited below.
    /// </summary>
    public const string ScalingActive = "ScalingActive";
    public const string ScalingLimited = "ScalingLimited";
    public const string TooManyReplicas = "TooManyReplicas";

    public required string Namespace { get; init; }
    public required string Name { get; init; }

    /// <summary>Null when the scaler does not say what it is scaling.</summary>
    public string? TargetKind { get; init; }

    /// <summary>Null when the scaler does not say.</summary>
    public string? TargetName { get; init; }

    /// <summary>
    /// Replica counts as given by the object and its status; nothing here checks that Minimum is at
    /// most Maximum.
    /// </summary>
    public required int Current { get; init; }
    public required int Minimum { get; init; }
    public required int Maximum { get; init; }

    /// <summary>
    /// Null when the scaler has not reported that condition.
    /// </summary>
    public InspectedCondition? Active { get; init; }
    public InspectedCondition? Limited { get; init; }
}
