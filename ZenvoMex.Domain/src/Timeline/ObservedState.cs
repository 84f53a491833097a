namespace ZenvoMex.Domain.Timeline;

using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;

/// <summary>The last known state of a Kubernetes object, as observed.</summary>
public abstract record ObservedState
{
    /// <summary>The object this state belongs to.</summary>
    public abstract TimelineResource Resource { get; }

    /// <summary>A key identifying what this state is about.</summary>
    public virtual string Key => Resource.ToString();
}

/// <summary>
/// A pod as observed: its identity, its phase, the workload that owns it and
/// its containers.
/// </summary>
public sealed record ObservedPod : ObservedState
{
    /// <summary>The phase of a pod that has not been admitted.</summary>
    public const string Pending = "Pending";

    /// <summary>The namespace.</summary>
    public required string Namespace { get; init; }

    /// <summary>The pod's name.</summary>
    public required string Name { get; init; }

    /// <summary>When the pod was created.</summary>
    public required DateTimeOffset CreatedAt { get; init; }

    /// <summary>The scheduling phase.</summary>
    public required string Phase { get; init; }

    /// <summary>The workload the pod belongs to, when one owns it.</summary>
    public WorkloadReference? Workload { get; init; }

    /// <summary>Its container statuses.</summary>
    public IReadOnlyList<ObservedContainer> Containers { get; init; } = [];

    /// <inheritdoc />
    public override TimelineResource Resource =>
        TimelineResource.Of("Pod", Namespace, Name);

    /// <inheritdoc />
    public bool Equals(ObservedPod? other) =>
        other is not null
        && string.Equals(Namespace, other.Namespace, StringComparison.Ordinal)
        && string.Equals(Name, other.Name, StringComparison.Ordinal)
        && CreatedAt == other.CreatedAt
        && string.Equals(Phase, other.Phase, StringComparison.Ordinal)
        && Workload == other.Workload
        && Containers.SequenceEqual(other.Containers);

    /// <inheritdoc />
    public override int GetHashCode() =>
        HashCode.Combine(Namespace, Name, CreatedAt, Phase, Workload, Containers.Count);
}

/// <summary>A warning event touching an observed object.</summary>
public sealed record ObservedEvent : ObservedState
{
    /// <summary>The event type that signals trouble.</summary>
    public const string Warning = "Warning";

    /// <summary>The provider-unique identity of the event.</summary>
    public required string Uid { get; init; }

    /// <summary>The event type, such as <see cref="Warning"/>.</summary>
    public required string Type { get; init; }

    /// <summary>The machine-readable reason.</summary>
    public required string Reason { get; init; }

    /// <summary>The human-readable message, when there is one.</summary>
    public string Message { get; init; } = string.Empty;

    /// <summary>The object the event is about.</summary>
    public required TimelineResource Regarding { get; init; }

    /// <summary>When the cluster first recorded it.</summary>
    public required DateTimeOffset First { get; init; }

    /// <summary>The most recent record of it.</summary>
    public required DateTimeOffset Last { get; init; }

    /// <summary>How many times it has been recorded.</summary>
    public int Count { get; init; } = 1;

    /// <summary>The workload the event concerns, when it can be resolved.</summary>
    public WorkloadReference? Workload { get; init; }

    /// <inheritdoc />
    public override TimelineResource Resource => Regarding;

    /// <inheritdoc />
    public override string Key => TimelineEntry.KeyOfEvent(Uid);
}

/// <summary>A node as observed: its readiness and the health of its conditions.</summary>
public sealed record ObservedNode : ObservedState
{
    /// <summary>The kind recorded for nodes.</summary>
    public const string Kind = "Node";

    /// <summary>The node's name.</summary>
    public required string Name { get; init; }

    /// <summary>The node's conditions, as inspected.</summary>
    public IReadOnlyList<InspectedCondition> Conditions { get; init; } = [];

    /// <inheritdoc />
    public override TimelineResource Resource => TimelineResource.Of(Kind, null, Name);

    /// <inheritdoc />
    public bool Equals(ObservedNode? other) =>
        other is not null
        && string.Equals(Name, other.Name, StringComparison.Ordinal)
        && Conditions.SequenceEqual(other.Conditions);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(Name, Conditions.Count);
}

/// <summary>A workload as observed: its identity and its rollout state.</summary>
public sealed record ObservedWorkload : ObservedState
{
    /// <summary>The kind, such as Deployment.</summary>
    public required string Kind { get; init; }

    /// <summary>The namespace.</summary>
    public required string Namespace { get; init; }

    /// <summary>The workload's name.</summary>
    public required string Name { get; init; }

    /// <summary>The provider's unique identifier.</summary>
    public string? Uid { get; init; }

    /// <summary>The revision or generation currently reconciled.</summary>
    public string? Revision { get; init; }

    /// <summary>The desired count, when there is one.</summary>
    public int? Desired { get; init; }

    /// <summary>Whether every desired instance is available.</summary>
    public bool Complete { get; init; }

    /// <summary>The identity the workload monitor tracks it by.</summary>
    public WorkloadReference Reference =>
        new() { Kind = Kind, Namespace = Namespace, Name = Name };

    /// <inheritdoc />
    public override TimelineResource Resource => TimelineResource.Of(Kind, Namespace, Name);
}
