/*
 * Reports each service that is not ExternalName, has a non-empty selector and has zero ready
 * endpoints, with its selector labels as the finding's detail.
 */
namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// A service whose selector matches no pod receives no traffic.
/// </summary>
public sealed class ServiceNoEndpointsRule : IAnalysisRule
{
    public const string Kind = "Service";

    public const string ApiVersion = "v1";

    public FindingRule Rule => FindingRules.ServiceNoEndpoints;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // The detail sorts labels by key with ordinal comparison, so the same selector always
        // gives the same text: {tier=web, app=api} becomes app=api,tier=web.
        return inspection.Services
            .Where(service => service is { Type: not "ExternalName", Selector.Count: > 0, ReadyEndpoints: 0 })
            .Select(service => new Finding
            {
                Rule = Rule,
                Resource = new FindingResource
                {
                    Kind = Kind,
                    ApiVersion = ApiVersion,
                    Namespace = service.Namespace,
                    Name = service.Name,
                },
                Detail = string.Join(',', service.Selector
                    .OrderBy(label => label.Key, StringComparer.Ordinal)
                    .Select(label => $"{label.Key}={label.Value}")),
            });
    }
}
