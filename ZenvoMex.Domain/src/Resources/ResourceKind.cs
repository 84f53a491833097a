namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A thing a cluster holds that this application manages: how to name it, what may be done to it, and
/// what its table and editor show.
/// </summary>
/// <remarks>
/// The one place a kind of thing is described. The row, the detail and the editor are one mechanism
/// read against a kind's own part, so a kind is declared once rather than three times.
/// </remarks>
public sealed record ResourceKind
{
    /// <summary>Its name in listings, in the API's own words.</summary>
    public required string Name { get; init; }

    /// <summary>The API group it lives in: empty for the core group.</summary>
    public required string Group { get; init; }

    /// <summary>The version of its definition this application edits: "v1", "v1beta1", "v2".</summary>
    public required string Version { get; init; }

    /// <summary>What a manifest calls it: "Pod", "Deployment", "HorizontalPodAutoscaler".</summary>
    public required string ManifestKind { get; init; }

    /// <summary>The collection its API paths are on: "pods", "deployments".</summary>
    public required string Plural { get; init; }

    /// <summary>Whether it lives in a namespace.</summary>
    public required bool IsNamespaced { get; init; }

    /// <summary>What sort of thing it is, for the kinds pane.</summary>
    public required ResourceCategory Category { get; init; }

    /// <summary>What may be requested of it number-wise.</summary>
    public Scaling Scaling { get; init; } = Scaling.None;

    /// <summary>Whether re-creating its pods is a thing done to it.</summary>
    public bool Restartable { get; init; }

    /// <summary>Whether it keeps the histories a rollout is undone against.</summary>
    public bool Revisioned { get; init; }

    /// <summary>Whether it is declared by an operator rather than the core group.</summary>
    public bool IsCustom { get; init; }

    /// <summary>What the kind is shown as where it is named: its plural, in the company of a kinds pane.</summary>
    public string Label => IsCustom && Plural.Length > 0
        ? char.ToUpperInvariant(Plural[0]) + Plural[1..]
        : Name;

    /// <summary>The API version, formed the way a manifest writes it and a request names it.</summary>
    public string ApiVersion => Type.ApiVersion;

    /// <summary>What a stream of this kind's changes names each one by.</summary>
    public ResourceType Type => new()
    {
        Group = Group,
        Version = Version,
        Kind = ManifestKind,
        Plural = Plural,
        IsNamespaced = IsNamespaced,
    };
}
