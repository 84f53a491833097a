using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Timeline;
using ZenvoMex.Domain.Topology;

namespace ZenvoMex.Domain.Sessions;

/// <summary>
/// The timeline view opened beside others for a kubernetes resource. The
/// focus is optional — a session opens covering every namespace and can be
/// narrowed afterwards. Carries the whole view (window, following, end) so
/// reopening it restores the interval being followed rather than a default view.
/// </summary>
public sealed record TimelineSessionTab : TelnerixTab
{
    public const string TheKey = "timeline";

    public TimelineResource? Focus { get; init; }

    public UsageWindow Window { get; init; }

    /// <summary>
    /// New tabs start following the live interval unless set otherwise.
    /// </summary>
    public bool Following { get; init; } = true;

    public DateTimeOffset? End { get; init; }

    public required TimelineFilters Filters { get; init; }

    /// <summary>
    /// The key is what stops the same view opening twice: an unfocused tab always keys as
    /// "timeline", so only one all-namespace timeline can exist, while a focused one adds kind,
    /// namespace and name, e.g. "timeline:Pod:default/web".
    /// </summary>
    public override string Key => KeyOf(Focus);

    public static string KeyOf(TimelineResource? focus) => focus is null
        ? TheKey
        : $"{TheKey}:{focus.Kind}:{focus.Namespace}/{focus.Name}";
}

/// <summary>
/// The topology view opened beside others for a kubernetes resource. The
/// focus is optional — a session opens covering every namespace and can be
/// narrowed afterwards.
/// </summary>
public sealed record TopologySessionTab : TelnerixTab
{
    public const string TheKey = "topology";

    public TopologyResource? Focus { get; init; }

    public required TopologyOptions Options { get; init; }

    public bool TopToBottom { get; init; }

    /// <summary>
    /// Built the same way as the timeline key, so each topology focus gets its own tab and the
    /// unfocused view stays single.
    /// </summary>
    public override string Key => Focus is null
        ? TheKey
        : $"{TheKey}:{Focus.Kind}:{Focus.Namespace}/{Focus.Name}";
}
