namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// One workload with the values raw checkups decide on.
/// </summary>
public sealed record WorkloadInspection
{
    /// <summary>
    /// Rollout condition reason that means a rollout will never finish.
    /// </summary>
    public const string ProgressDeadlineExceeded = "ProgressDeadlineExceeded";

    /// <summary>
    /// Rollout condition reason that means a rollout is in flight.
    /// </summary>
    public const string Progressing = "Progressing";

    /// <summary>
    /// Workload kind.
    /// </summary>
    public required string Kind
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// Namespace of the workload.
    /// </summary>
    public required string Namespace
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// Name of the workload.
    /// </summary>
    public required string Name
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// Creation time, for new-workload grace.
    /// </summary>
    public required DateTimeOffset CreatedAt
    {
        get;
        // Unlike the other properties, this init has no body, so the value is stored exactly as
        // given.
        init;
    }

    /// <summary>
    /// Desired replica count.
    /// </summary>
    public required int Desired
    {
        get;
        // Desired and Ready are stored as reported; nothing here forces Ready to be at most
        // Desired or either to be non-negative.
        init => field = value;
    }

    /// <summary>
    /// Ready replica count.
    /// </summary>
    public required int Ready
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// Rollout progress condition; has no value when the controller never
    /// reported one.
    /// </summary>
    public InspectedCondition? Rollout
    {
        get;
        // Null means the controller never reported a condition, which is not the same as a
        // condition with reason Progressing or ProgressDeadlineExceeded.
        init => field = value;
    }

    /// <summary>
    /// The pod template this workload runs.
    /// </summary>
    public PodTemplateInspection Template
    {
        get;
        // Defaults to PodTemplateInspection.Empty, so a workload built without a template still
        // has one, and code reading its containers needs no null check.
        init => field = value;
    } = PodTemplateInspection.Empty;

    /// <summary>
    /// Nodes currently hosting at least one Ready pod of this workload,
    /// sorted and unique. Empty when the inspection was sliced to the
    /// resources a user selected, since no pod-to-node data is kept then.
    /// </summary>
    public IReadOnlyList<string> ReadyNodes
    {
        get;
        // An empty list can mean either no Ready pods or a sliced inspection, so callers cannot
        // read it alone as proof that nothing is running.
        init => field = value;
    } = [];
}
