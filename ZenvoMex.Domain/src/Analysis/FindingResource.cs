namespace ZenvoMex.Domain.Analysis;

/// <summary>A finding's <em>subject</em>: the one object it concerns.</summary>
/// <remarks>
/// Identified by kind, API version, namespace and name. The identifier is all the interface needs to address it - to select one subject rather
/// than one finding of it, and to join findings that share a subject. The severity is kept out: the subject's own severity is projected from its findings.
/// </remarks>
public sealed record FindingResource
{
    /// <summary>
    /// Kind strings compared by value, so they must match the API's kind spelling exactly.
    /// </summary>
    public const string Pod = "Pod";

    public const string Node = "Node";

    /// <summary>A resource of <em>this application</em> rather than of the analysed cluster: findings about the analyser's own inputs.</summary>
    /// <remarks>
    /// Neither namespaced nor cluster-scoped, so <see cref="Namespace"/> is simply absent.
    /// </remarks>
    public const string AnalysisRule = "AnalysisRule";

    /// <summary>
    /// For workloads this is the workload's kind, and OfWorkload supplies an API version only for
    /// the kinds it names.
    /// </summary>
    public required string Kind { get; init; }

    public string ApiVersion { get; init; }

    /// <summary>
    /// Null for cluster-scoped kinds such as Node and for AnalysisRule.
    /// </summary>
    public string Namespace { get; init; }

    public required string Name { get; init; }

    /// <remarks>Built once so a subject's name is derived in one place rather than restated per producer.</remarks>
    public static FindingResource OfWorkload(WorkloadInspection workload)
    {
        System.ArgumentNullException.ThrowIfNull(workload);

        // Record equality over all four fields is what joins findings sharing a subject, so every
        // producer must build them alike.
        return new FindingResource
        {
            Kind = workload.Kind,

            ApiVersion = workload.Kind switch
            {
                "DaemonSet" => "apps/v1",
                "CronJob" => "batch/v1",
                _ => null,
            },

            Namespace = workload.Namespace,
            Name = workload.Name,
        };
    }
}
