using System;
using Jalronor.Sdk.Desktop.Sessions;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Timeline;
using ZenvoMex.Domain.Topology;

namespace ZenvoMex.Domain.Sessions;

/// <summary>
/// One session content tab's identity. The framework owns where content tabs go; the app's
/// own vocabulary is kinds of page a tab contains. The framework sees only <see cref="Key"/>.
/// </summary>
public abstract record TelnerixTab : IEditorSessionTab
{
    /// <summary>
    /// What the framework uses to spot a tab that is already open rather than opening another
    /// one.
    /// </summary>
    public abstract string Key { get; }

    /// <summary>
    /// The one content tab that cannot be closed: where a connection lands.
    /// </summary>
    public static TelnerixTab Overview { get; } = new OverviewSessionTab();

    /// <summary>
    /// A page with nothing particular about it yet, the one a toolbar button adds.
    /// </summary>
    public static TelnerixTab OfKind(string kind) => new KindSessionTab { Kind = kind };

    /// <summary>
    /// A YAML editor's page.
    /// </summary>
    public static TelnerixTab OfResource(string apiVersion, string kind, string @namespace, string name) =>
        new ManifestSessionTab { ApiVersion = apiVersion, Kind = kind, Namespace = @namespace, Name = name };

    /// <summary>
    /// A metrics page. <paramref name="showsEvents"/> is what says whether its timeline has a
    /// filter control, which is not something the resource names.
    /// </summary>
    public static TelnerixTab OfMetrics(string kind, string? @namespace, string name, bool showsEvents = true) =>
        new MetricsSessionTab { Kind = kind, Namespace = @namespace, Name = name, ShowsEvents = showsEvents };

    /// <summary>
    /// A topology page.
    /// </summary>
    public static TelnerixTab OfTopology(TopologyResource focus, TopologyOptions options, bool topToBottom) =>
        new TopologySessionTab { Focus = focus, Options = options, TopToBottom = topToBottom };

    /// <summary>
    /// A timeline page. <paramref name="end"/> is null while following, a stopped one's last
    /// instant in the range; <see cref="TimelineSessionTab.Following"/> says which it is
    /// without asking the caller to re-derive it.
    /// </summary>
    public static TelnerixTab OfTimeline(TimelineResource focus, UsageWindow window, DateTimeOffset? end, TimelineFilters filters) =>
        new TimelineSessionTab { Focus = focus, Window = window, Following = end is null, End = end, Filters = filters };

    /// <summary>
    /// A dashboard's page.
    /// </summary>
    public static TelnerixTab OfDashboard(Guid dashboard) =>
        new DashboardSessionTab { Dashboard = dashboard };

    /// <summary>
    /// Only types in this assembly can derive, so the kinds of tab stay the closed set declared
    /// here.
    /// </summary>
    private protected TelnerixTab() { }

    private protected static string Named(string value, string name)
    {
        // Throws for null, empty or whitespace, naming the property that was given it.
        ArgumentException.ThrowIfNullOrWhiteSpace(value, name);
        // Returning the value lets an init accessor validate and assign in one expression.
        return value;
    }
}

/// <summary>
/// A YAML editor's page. <see cref="Edited"/> and <see cref="Unencodable"/> take part in
/// equality, so the framework notices when the session has moved to a new one of its own work.
/// </summary>
public sealed record ManifestSessionTab : TelnerixTab
{
    /// <summary>
    /// Left null only until the required initializers run; each init accessor rejects a blank
    /// value, including one set in a with expression.
    /// </summary>
    private readonly string apiVersion = null!;
    private readonly string kind = null!;
    private readonly string? @namespace;
    private readonly string name = null!;
    private readonly string? edited;
    private readonly string? unencodable;

    /// <summary>
    /// The group and version. Two resources share a kind with different ones.
    /// </summary>
    public required string ApiVersion
    {
        get => apiVersion;
        init => apiVersion = Named(value, nameof(ApiVersion));
    }

    /// <summary>
    /// The kind.
    /// </summary>
    public required string Kind
    {
        get => kind;
        init => kind = Named(value, nameof(Kind));
    }

    /// <summary>
    /// The namespace, null for a cluster-scoped resource.
    /// </summary>
    public string? Namespace
    {
        get => @namespace;
        // Null is how a cluster-scoped resource is recorded, so a blank string is rejected rather
        // than allowed to mean none. With "apps/v1", "Deployment", "default", "web" the key is
        // "apps/v1/Deployment:default/web"; with a null namespace, "v1/Node" and "worker", it is
        // "v1/Node:/worker".
        init => @namespace = value is null ? null : Named(value, nameof(Namespace));
    }

    /// <summary>
    /// The resource's name.
    /// </summary>
    public required string Name
    {
        get => name;
        init => name = Named(value, nameof(Name));
    }

    /// <summary>
    /// The version the text was last applied and a delete was last authorised against.
    /// </summary>
    public string? Edited
    {
        get => edited;
        // Not validated, and left out of the key, so two tabs differing only here share a key but
        // are unequal.
        init => edited = value;
    }

    /// <summary>
    /// What could not be carried across, one line per thing, for the banner.
    /// </summary>
    public string? Unencodable
    {
        get => unencodable;
        // Like Edited, this changes equality but not the key.
        init => unencodable = value;
    }

    /// <inheritdoc />
    public override string Key =>
        $"{ApiVersion}/{Kind}:{Namespace}/{Name}";
}

/// <summary>
/// Which namespaces a page may use for new content, the namespace selector's value.
/// </summary>
public sealed record NamespaceChoice
{
    /// <summary>
    /// No namespace at all: a cluster-scoped page, or one that has none to offer.
    /// </summary>
    public static NamespaceChoice None { get; } = new(false, null);

    /// <summary>
    /// Every namespace, taken as the page finds them.
    /// </summary>
    public static NamespaceChoice Every { get; } = new(true, null);

    /// <summary>
    /// Private so that only None, Every and Named can build one; a non-null name therefore always
    /// comes with Chosen true.
    /// </summary>
    private NamespaceChoice(bool chosen, string? name)
    {
        Chosen = chosen;
        Name = name;
    }

    /// <summary>
    /// Not <see cref="None"/>.
    /// </summary>
    public bool Chosen { get; }

    /// <summary>
    /// Null with <see cref="Chosen"/> false, or with it true for <see cref="Every"/>.
    /// </summary>
    public string? Name { get; }

    /// <summary>
    /// One named namespace.
    /// </summary>
    public static NamespaceChoice Named(string name)
    {
        // A blank name would leave nothing to tell a named namespace apart from Every.
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        return new NamespaceChoice(true, name);
    }
}
