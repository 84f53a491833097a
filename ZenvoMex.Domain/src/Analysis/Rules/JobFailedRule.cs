namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>A Job carrying a standing <c>Failed</c> condition — its work did not finish.</summary>
/// <remarks>
/// A status, not an event: the reason is still there after the events have aged out.
/// </remarks>
public sealed class JobFailedRule : IAnalysisRule
{
    public const string Kind = "Job";

    public const string ApiVersion = "batch/v1";

    public FindingRule Rule => FindingRules.JobFailed;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // Only a Failed condition that holds raises the finding. Related names the owning CronJob
        // when the Job has one.
        return inspection.Jobs.Where(job => job.Failure is { Holds: true })
            .Select(job => new Finding
            {
                Rule = Rule,
                Resource = new FindingResource
                {
                    Kind = Kind,
                    ApiVersion = ApiVersion,
                    Namespace = job.Namespace,
                    Name = job.Name
                },
                Detail = job.Failure!.Reason,
                Related = job.CronJob,
                At = job.Failure.Since
            });
    }
}
