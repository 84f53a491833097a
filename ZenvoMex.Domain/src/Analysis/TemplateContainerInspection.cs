using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// One container or init container declared in a workload's pod template.
/// </summary>
public sealed record TemplateContainerInspection
{
    /// <summary>
    /// Pull policy value for an image that is always re-pulled.
    /// </summary>
    public const string PullAlways = "Always";

    /// <summary>
    /// Container name.
    /// </summary>
    public required string Name
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// Container image.
    /// </summary>
    public string Image
    {
        get;
        // Defaults to empty rather than null, so callers can compare or print it without a null
        // check.
        init => field = value;
    } = "";

    /// <summary>
    /// Image pull policy.
    /// </summary>
    public string PullPolicy
    {
        get;
        // Compared against PullAlways only when it holds that exact string; an empty value means
        // no policy was recorded.
        init => field = value;
    } = "";

    /// <summary>
    /// Declared resource requests and limits.
    /// </summary>
    public ContainerResources Resources
    {
        get;
        // Defaults to ContainerResources.None, so a container built without resources still has an
        // object, and the memory-limit rule reads a null MemoryLimit from it.
        init => field = value;
    } = ContainerResources.None;

    /// <summary>
    /// Whether a readiness probe is declared.
    /// </summary>
    public bool Readiness
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// Whether a liveness probe is declared.
    /// </summary>
    public bool Liveness
    {
        get;
        // The liveness rule flags every container where this stays false, except in CronJob
        // workloads.
        init => field = value;
    }

    /// <summary>
    /// Whether a startup probe is declared.
    /// </summary>
    public bool Startup
    {
        get;
        init => field = value;
    }
}
