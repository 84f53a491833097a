namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// Names the class when the list of classes was seen and lacks it; said nothing in that
/// case before, though the CLI reduced the same fact to a count.
/// </summary>
public sealed class PvcPendingRule : IAnalysisRule
{
    public const string Kind = "PersistentVolumeClaim";

    public const string ApiVersion = "v1";

    public const string ClassMissing = "StorageClassNotFound";

    public static readonly TimeSpan Grace = TimeSpan.FromMinutes(5);

    public FindingRule Rule => FindingRules.PvcPending;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // Claims in system namespaces are not filtered out here, unlike workloads.
        return inspection.Claims.Where(claim => claim.Phase == "Pending" && now - claim.CreatedAt > Grace)
            .Select(claim => new Finding
            {
                Rule = Rule,
                Resource = new FindingResource
                {
                    Kind = Kind,
                    ApiVersion = ApiVersion,
                    Namespace = claim.Namespace,
                    Name = claim.Name,
                },
                Related = claim.StorageClass,
                Detail = claim.StorageClass is { } className && !inspection.StorageClasses.Contains(className, StringComparer.Ordinal)
                    ? ClassMissing
                    : null,
                At = claim.CreatedAt,
            });
    }
}
