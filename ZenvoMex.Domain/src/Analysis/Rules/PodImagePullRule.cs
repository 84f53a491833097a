namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// Names the image that could not be pulled, which is almost always the typo or the
/// missing tag the finding exists to catch. It is not a credential, and a surface's
/// scrubbing does not apply here — the owner wants to see the string.
/// </summary>
public sealed class PodImagePullRule : IAnalysisRule
{
    public FindingRule Rule => FindingRules.PodImagePull;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        return PodFindings.ContainersOf(inspection)
            .Where(each => each.Container.WaitingReason is "ErrImagePull" or "ImagePullBackOff")
            .Select(each => PodFindings.Of(Rule, each.Pod, each.Container) with { Detail = each.Container.Image });
    }
}
