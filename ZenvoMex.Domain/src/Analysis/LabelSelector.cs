namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// A Kubernetes label selector: the pointer a controller points at a group of pods. Every
/// Service, Deployment, DaemonSet and StatefulSet carries one, which is how a Service finds
/// its pods at all.
///
/// A pod matches when it carries every pair in <see cref="MatchLabels"/> and satisfies every
/// requirement in <see cref="MatchExpressions"/>. An empty selector matches everything — Kubernetes
/// treats that as "select all", and so do we.
/// </summary>
public sealed record LabelSelector
{
    /// <summary>
    /// Starts empty rather than null, so Matches can enumerate it without a check.
    /// </summary>
    public IReadOnlyDictionary<string, string> MatchLabels { get; init; } =
        new Dictionary<string, string>();

    public IReadOnlyList<LabelRequirement> MatchExpressions { get; init; } =
        Array.Empty<LabelRequirement>();

    /// <summary>
    /// Whether a pod's labels satisfy this selector.
    /// </summary>
    public bool Matches(IReadOnlyDictionary<string, string> labels)
    {
        // Throws on a null label set; a pod without labels should pass an empty dictionary.
        ArgumentNullException.ThrowIfNull(labels);

        // A key the pod lacks fails the match, and values compare with ordinal equality, so "Web"
        // does not match "web". Empty MatchLabels and empty MatchExpressions both pass, which is
        // why an empty selector selects every pod.
        return MatchLabels.All(label => labels.TryGetValue(label.Key, out string? actual) && actual == label.Value)
            && MatchExpressions.All(requirement => requirement.IsMetBy(labels));
    }

    /// <summary>An empty selector — matches every resource.</summary>
    public static LabelSelector Everything { get; } = new();
}

/// <summary>One entry of a <see cref="LabelSelector"/>: a <c>key</c>, an <c>operator</c> and values.</summary>
public sealed record LabelRequirement
{
    public required string Key { get; init; }

    /// <summary>In / NotIn / Exists / DoesNotExist. The wire format is the contract here — no enum owns it.</summary>
    public required string Operator { get; init; }

    public IReadOnlyList<string> Values { get; init; } = Array.Empty<string>();

    public bool IsMetBy(IReadOnlyDictionary<string, string> labels)
    {
        ArgumentNullException.ThrowIfNull(labels);

        bool present = labels.TryGetValue(Key, out string? value);

        // An unrecognised operator is never met, so a selector carrying one matches no pod. NotIn
        // is met when the key is missing altogether; In with an empty Values list is never met.
        return Operator switch
        {
            "In" => present && Values.Contains(value, StringComparer.Ordinal),
            "NotIn" => !present || !Values.Contains(value, StringComparer.Ordinal),
            "Exists" => present,
            "DoesNotExist" => !present,
            _ => false,
        };
    }
}
