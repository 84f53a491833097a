namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// A budget allowing no disruptions is fine during a deliberate drain; as a standing
/// condition, after a grace it is either sabotage or a configuration that makes node
/// maintenance impossible.
/// </summary>
public sealed class PdbBlocksDisruptionRule : IAnalysisRule
{
    public static readonly TimeSpan Grace = TimeSpan.FromMinutes(10);

    public FindingRule Rule => FindingRules.PdbBlocksDisruption;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        foreach (DisruptionBudgetInspection budget in inspection.DisruptionBudgets.Where(b => WorkloadFindings.IsAnalysed(b.Namespace)))
        {
            // Only a budget that allows no disruption while every expected pod is healthy is
            // reported; with pods short, zero allowed is the budget working as meant, and zero
            // expected pods means nothing is guarded.
            if (budget.DisruptionsAllowed != 0 || budget.ExpectedPods <= 0 || budget.CurrentHealthy < budget.ExpectedPods)
                continue;

            // The clock starts when the Allowed condition last turned false, falling back to the
            // budget's creation when no such time is known.
            DateTimeOffset since = budget.Allowed is { Holds: false, Since: { } allowedSince } ? allowedSince : budget.CreatedAt;
            // Exactly ten minutes is still within the grace; only a longer stretch is reported.
            if (now - since <= Grace)
                continue;

            yield return new Finding
            {
                Rule = Rule,
                Resource = new FindingResource
                {
                    Kind = "PodDisruptionBudget",
                    ApiVersion = "policy/v1",
                    Namespace = budget.Namespace,
                    Name = budget.Name,
                },
                Count = budget.CurrentHealthy,
                Total = budget.ExpectedPods,
                At = since,
                Detail = budget.MinAvailable is { } min ? $"minAvailable: {min}" : $"maxUnavailable: {budget.MaxUnavailable}",
            };
        }
    }
}
