namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>An Ingress rule's backend that names no Service in its namespace.</summary>
/// <remarks>
/// Also raised when the Service exists but does not declare the backend's port; the port is then named in
/// <see cref="Finding.Detail"/>.
/// </remarks>
public sealed class IngressMissingServiceRule : IAnalysisRule
{
    public const string Kind = "Ingress";

    public const string ApiVersion = "networking.k8s.io/v1";

    public FindingRule Rule => FindingRules.IngressMissingService;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        foreach (IngressInspection ingress in inspection.Ingresses)
        {
            // Duplicate backends, as the backend type defines equality, raise one finding per
            // Ingress rather than one per rule that repeats them.
            foreach (IngressBackendInspection backend in ingress.Backends.Distinct())
            {
                ServiceInspection? service = inspection.Services.FirstOrDefault(each =>
                    each.Namespace == ingress.Namespace && each.Name == backend.Service);

                // A Service that exists but does not declare the backend's port is still reported,
                // the same as a missing Service.
                if (service is not null && backend.IsDeclaredBy(service))
                {
                    continue;
                }

                // Part tells apart findings for one Service on different ports, as in "web:80".
                // Detail stays null when the Service itself is missing and carries the port only
                // when the Service exists without it.
                yield return new Finding
                {
                    Rule = Rule,
                    Resource = new FindingResource
                    {
                        Kind = Kind,
                        ApiVersion = ApiVersion,
                        Namespace = ingress.Namespace,
                        Name = ingress.Name
                    },
                    Part = backend.Port is null ? backend.Service : $"{backend.Service}:{backend.Port}",
                    Related = backend.Service,
                    Detail = service is null ? null : backend.Port
                };
            }
        }
    }
}
