using System.Collections.Immutable;

namespace ZenvoMex.Domain.Metrics;

/// <summary>How far back a usage series reaches.</summary>
public enum UsageWindow
{
    /// <summary>The last hour.</summary>
    OneHour,
    /// <summary>The last six hours.</summary>
    SixHours,
    /// <summary>The last day.</summary>
    OneDay,
    /// <summary>The last week.</summary>
    SevenDays,
}

/// <summary>What kind of resource a usage series is about.</summary>
public enum UsageSeriesKind
{
    /// <summary>The whole cluster, as observed by this source.</summary>
    Cluster,
    /// <summary>A node.</summary>
    Node,
    /// <summary>A container.</summary>
    Container,
}

/// <summary>Why a usage query could not be answered at all.</summary>
public enum UsageAvailability
{
    /// <summary>The source reports usage normally.</summary>
    Available,
    /// <summary>The cluster has no metrics server, so there is nothing to ask.</summary>
    MetricsServerMissing,
    /// <summary>The current credentials may not read metrics.</summary>
    Forbidden,
    /// <summary>The metrics endpoint could not be reached.</summary>
    Unreachable,
}

/// <summary>Where pod runtime spans came from, which is what decides how much to trust them.</summary>
public enum MetricsSourceKind
{
    /// <summary>Choose the best source that is available, reporting what was used.</summary>
    Automatic,
    /// <summary>A Prometheus-compatible query endpoint.</summary>
    Prometheus,
    /// <summary>Only what the polling collector observed while it was running.</summary>
    Sampled,
}

/// <summary>The phase a pod was in when a run began or ended.</summary>
public enum PodRunPhase
{
    /// <summary>Scheduled but not yet running.</summary>
    Pending,
    /// <summary>Running.</summary>
    Running,
    /// <summary>Over, one way or another.</summary>
    Ended,
}
