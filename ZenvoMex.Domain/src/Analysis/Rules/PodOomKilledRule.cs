namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// The CLI matched messages naming a memory limit, and missed a container whose limit
/// was enforced by the kernel via cgroups without the runtime saying so in words.
/// </summary>
public sealed class PodOomKilledRule : IAnalysisRule
{
    public const string OomKilled = "OOMKilled";

    /// <summary>How the deprecated docker runtime reports the same kill.</summary>
    public const string Error = "Error";

    public const int KilledExitCode = 137;

    public static readonly TimeSpan Window = TimeSpan.FromHours(24);

    public FindingRule Rule => FindingRules.PodOomKilled;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        return PodFindings.ContainersOf(inspection)
            .Where(each => KilledForItsMemory(each.Container) && each.Container.LastEnd?.At is { } at && now - at < Window)
            .Select(each => PodFindings.Of(Rule, each.Pod, each.Container) with { Detail = OomKilled, At = each.Container.LastEnd!.At });
    }

    /// <summary>
    /// An exit of 137 under the deprecated runtime counts only when the container had a memory
    /// limit; without one the kill could have had another cause.
    /// </summary>
    private static bool KilledForItsMemory(ContainerInspection container) => container.LastEnd switch
    {
        { Reason: OomKilled } => true,
        { Reason: Error, ExitCode: KilledExitCode } => container.MemoryLimited,
        _ => false,
    };
}
