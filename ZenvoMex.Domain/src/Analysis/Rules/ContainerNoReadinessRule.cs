namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// A pod template container that no readiness probe watches, behind a service that routes traffic. The
/// container counts as ready the moment it starts, so the service sends it requests before it can serve them.
/// </summary>
public sealed class ContainerNoReadinessRule : IAnalysisRule
{
    public FindingRule Rule => FindingRules.ContainerNoReadiness;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        foreach (WorkloadInspection workload in inspection.Workloads)
        {
            // Only the first Service that selects the template is named in Related. Workloads that
            // no Service selects are skipped entirely, because nothing routes traffic to them.
            string? service = inspection.Services
                .Where(each => each.Namespace == workload.Namespace && Chooses(each, workload.Template.Labels))
                .Select(each => each.Name)
                .FirstOrDefault();
            if (service is null)
            {
                continue;
            }
            // Each container without readiness gives its own finding. A pod with two such
            // containers therefore gives two findings.
            foreach (TemplateContainerInspection container
                in workload.Template.Containers.Where(container => !container.Readiness))
            {
                yield return WorkloadFindings.Of(Rule, workload, container) with
                {
                    Related = service
                };
            }
        }
    }

    /// <summary>
    /// ExternalName Services and Services with an empty selector never count as selecting a
    /// template. Without the empty-selector check, All over an empty selector would be true and
    /// would match every workload in the namespace.
    /// </summary>
    private static bool Chooses(ServiceInspection service, IReadOnlyDictionary<string, string> labels) =>
        service.Type != "ExternalName"
        && service.Selector.Count > 0
        && service.Selector.All(label => labels.TryGetValue(label.Key, out string? value) && value == label.Value);
}
