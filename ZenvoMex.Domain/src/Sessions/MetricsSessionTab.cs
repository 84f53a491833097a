namespace ZenvoMex.Domain.Sessions;

/// <summary>A per-workload metrics tab: MEASURE points for one Deployment / StatefulSet.</summary>
public sealed record MetricsSessionTab : TelnerixTab
{
    /// <summary>Deployment or StatefulSet — "what kind of thing am I charting?".</summary>
    public required string Kind { get => field; init => field = TelnerixTab.Named(value, nameof(Kind)); }

    /// <summary>The workload's namespace.</summary>
    public required string Namespace { get => field; init => field = TelnerixTab.Named(value, nameof(Namespace)); }

    /// <summary>The workload's own name (also what its pods are prefixed with).</summary>
    public required string Name { get => field; init => field = TelnerixTab.Named(value, nameof(Name)); }

    /// <summary>Roll the workload's in-window events up to one-line warnings under the chart.</summary>
    public bool ShowsEvents { get => field; init; } = true;

    /// <summary>
    /// Keyed by kind AND identity, so "Deployment alpha/web" and "StatefulSet alpha/web" are
    /// different tabs — and never collide with the cluster Overview.
    /// </summary>
    public override string Key => $"metrics:{Kind}:{Namespace}/{Name}";
}
