namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// Builds autoscaler findings so each autoscaler rule shares one resource
/// shape.
/// </summary>
internal static class AutoscalerFindings
{
    /// <summary>
    /// Describes an inspected autoscaler as a finding resource.
    /// </summary>
    /// <param name="autoscaler">Autoscaler to describe.</param>
    public static FindingResource ResourceOf(AutoscalerInspection autoscaler) => new()
    {
        Kind = "HorizontalPodAutoscaler",
        ApiVersion = "autoscaling/v2",
        Namespace = autoscaler.Namespace,
        Name = autoscaler.Name,
    };
}
