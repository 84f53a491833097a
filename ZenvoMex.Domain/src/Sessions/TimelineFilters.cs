namespace ZenvoMex.Domain.Sessions;

/// <summary>
/// A cluster overview tab's CURRENT filter state, kept in the DOMAIN for the same reason
/// <see cref="TelnerixTab.IsDirty"/> has to be: the shell reads it for both the parenthesised tab
/// title ("Overview (2)" while some filter is set) and the notification strip — and the shell must
/// not own a second copy of what the overview is doing.
///
/// The card's own filter pills are just a projection of this (<c>OverviewViewModel.TimelineFilters</c>
/// is built from it), so there is exactly one answer to "what is being filtered out right now".
/// </summary>
public sealed record TimelineFilters
{
    /// <summary>Nothing filtered out — the cards defaults, and the state that shows no badge.</summary>
    public static TimelineFilters Default { get; } = new();

    /// <summary>"Warnings only" — keep nothing but what a human should look at first.</summary>
    public bool WarningsOnly { get => field; init; }

    /// <summary>Standalone Kubernetes event lines.</summary>
    public bool Events { get => field; init; } = true;

    /// <summary>Replica-set rollout lines.</summary>
    public bool Rollouts { get => field; init; } = true;

    /// <summary>Pod restart lines.</summary>
    public bool Restarts { get => field; init; } = true;

    /// <summary>Deployment or StatefulSet scale lines.</summary>
    public bool Scales { get => field; init; } = true;

    /// <summary>Individual pod lifecycle, readiness, and probe lines.</summary>
    public bool Pods { get => field; init; } = true;

    /// <summary>Lifecycle lines for cluster Node objects.</summary>
    public bool Nodes { get => field; init; } = true;

    /// <summary>Tracked Batch Job and CronJob lifecycle lines.</summary>
    public bool Jobs { get => field; init; } = true;

    /// <summary>Free text the timeline is narrowed to — unset when none.</summary>
    public string Text { get => field; init; }
}
