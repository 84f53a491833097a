using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Contracts.Recommendations;

/// <summary>The rightsizing recommendations for one kubeconfig context — everything the 
/// desktop may build from that context's two sources: live usage from the metrics stack, 
/// declared requests from the same workloads and pods its Workloads view reads. There is 
/// no history, and the declared-resources read lays 
/// out no percentiles across a window; cost is deliberately absent too. The numbers below 
/// rest on one window of sustained usage, never a peak; each recommendation names how much
/// evidence it covered and from where. A context whose workloads declare no requests
/// answers with no recommendations — there is nothing of its own to compare live usage
/// against.</summary>
public sealed record RecommendationsView
{
    public required string Context { get; init; }
    /// <summary>
    /// Empty when no workload declares requests. The two totals re-sum this list on every read, so
    /// slacks of 200 and 50 millicores give 250. Enumerable.Sum over long is checked, so an
    /// overflowing total throws.
    /// </summary>
    public required IReadOnlyList<RecommendationView> Recommendations { get; init; }

    /// <summary>The total slack across the context's containers, in millicores.</summary>
    public long CpuSlackMillicores => this.Recommendations.Sum(recommendation => recommendation.CpuSlackMillicores);

    /// <summary>The total slack across the context's containers, in bytes.</summary>
    public long MemorySlackBytes => this.Recommendations.Sum(recommendation => recommendation.MemorySlackBytes);
}

/// <summary>One workload container's recommendation. The one recommendation 
/// rule recommends against OBSERVED USAGE: where today's requests sit above a sustained 
/// percentile of what the container's matching pods actually used over the window, the 
/// difference is wasted capacity the scheduler still reserves.</summary>
public sealed record RecommendationView
{
    /// <summary>The one rule the recommendations are named by.</summary>
    public const string SlackRule = "requests-above-usage";

    /// <summary>
    /// Kind, Namespace, Name and Container together locate one container, and a workload with
    /// several containers gets one recommendation for each.
    /// </summary>
    public required string Kind { get; init; }
    public required string Namespace { get; init; }
    public required string Name { get; init; }
    public required string Container { get; init; }
    /// <summary>
    /// Where this says up, both slack fields stay zero, so upward recommendations never pull the
    /// context totals down.
    /// </summary>
    public required RecommendationOutcome Outcome { get; init; }
    /// <summary>How many hours of usage data backed this recommendation.</summary>
    public required int CoveredHours { get; init; }
    /// <summary>How many pods the usage data is measured over.</summary>
    public int Replicas { get; init; }
    /// <summary>
    /// These are the declared requests that slack is measured from. For example, 500m declared
    /// against 120m observed at Percentile, over 3 replicas, gives 1140 millicores.
    /// </summary>
    public required RightsizingResourcesView Current { get; init; }
    /// <summary>What the container's requests would change to.</summary>
    public RightsizingResourcesView? Recommended { get; init; }
    /// <summary>The sustained memory peak, or null where no memory samples exist.</summary>
    public long? PeakMemoryBytes { get; init; }
    /// <summary>Declared minus observed CPU, in millicores, summed over the context's 
    /// replicas; zero where the recommendation says up.</summary>
    public long CpuSlackMillicores { get; init; }
    /// <summary>Declared minus observed memory, in bytes, summed over the context's 
    /// replicas; zero where the recommendation says up.</summary>
    public long MemorySlackBytes { get; init; }
    /// <summary>Whether writing the recommendation needs human weighing.</summary>
    public bool Risk { get; init; }
    /// <summary>The percentile the observed figures are measured at.</summary>
    public int Percentile { get; init; }
    /// <summary>Where the usage came from.</summary>
    public UsageSourceKind Source { get; init; }
    /// <summary>
    /// The Prometheus endpoint behind the usage, so the evidence can be traced to the stack it came
    /// from.
    /// </summary>
    public PrometheusEndpointView? Prometheus { get; init; }
}

/// <summary>A manifest with its Deployment's requests raised to a recommendation, in the 
/// context the manifest is from — never sent, and the connection is never contacted for 
/// preparing one: the file already holds the evidence the numbers were read from, and an 
/// already-open file's question stays readable when the connection is off. 
/// The desktop never applies, even on the explicit confirm it adds.</summary>
public sealed record RightsizedManifest
{
    public ZenvoMex.Contracts.Resources.ResourceIdentity Resource { get; init; }
    /// <summary>The manifest's text in kubectl's own order, every line of it byte for byte 
    /// as opened apart from the lines the change re-wrote — written to a file and passed to 
    /// kubectl diff -f, which compares nothing it was not handed.</summary>
    public string? Yaml { get; init; }
    public string? Version { get; init; }
    /// <summary>The autoscalers already governing the Deployment. Empty for a slice that
    /// extracted none, which may as easily have worked on a cluster with unreadable
    /// autoscaler listings as on one with no autoscalers at all.</summary>
    public IReadOnlyList<string> UtilizationAutoscalers { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Tells the reviewer whether applying would roll the Deployment's pods, not just change its
    /// stored spec.
    /// </summary>
    public bool RecreatesPods { get; init; }
    /// <summary>
    /// Explains why no rightsized manifest could be prepared.
    /// </summary>
    public ZenvoMex.Contracts.Resources.ResourceManifestRefusal? Refusal { get; init; }
}
