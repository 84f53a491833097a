namespace ZenvoMex.Domain.Resources;

/// <summary>Phase facts of a namespace.</summary>
public sealed record NamespaceSnapshot : ResourceSnapshot
{
    /// <summary>The namespace phase.</summary>
    public required string Phase { get; init; }
}

/// <summary>Readiness facts of a node.</summary>
public sealed record NodeSnapshot : ResourceSnapshot
{
    /// <summary>Whether the node reports ready.</summary>
    public bool Ready { get; init; }

    /// <summary>Whether the node refuses new pods.</summary>
    public bool Unschedulable { get; init; }
}

/// <summary>Summary facts of a network policy.</summary>
public sealed record NetworkPolicySnapshot : ResourceSnapshot
{
    /// <summary>Whether the policy restricts inbound traffic.</summary>
    public bool Ingress { get; init; }

    /// <summary>Whether the policy restricts outbound traffic.</summary>
    public bool Egress { get; init; }

    /// <summary>The number of rules.</summary>
    public required int Rules { get; init; }
}

/// <summary>Metadata facts of a resource.</summary>
public sealed record MetadataSnapshot : ResourceSnapshot;

/// <summary>What became of a job.</summary>
public sealed record JobSnapshot : ResourceSnapshot
{
    /// <summary>Whether the job completed.</summary>
    public bool Complete { get; init; }

    /// <summary>Whether the job failed.</summary>
    public bool Failed { get; init; }
}

/// <summary>Schedule facts of a cron job.</summary>
public sealed record CronJobSnapshot : ResourceSnapshot
{
    /// <summary>The cron schedule, as written.</summary>
    public required string Schedule { get; init; }

    /// <summary>Whether the schedule is suspended.</summary>
    public bool Suspended { get; init; }
}

/// <summary>Routing facts of an ingress.</summary>
public sealed record IngressSnapshot : ResourceSnapshot
{
    /// <summary>The hosts its rules name.</summary>
    public IReadOnlyList<string> Hosts { get; init; } = [];
}

/// <summary>Address facts of an Endpoints object.</summary>
public sealed record EndpointsSnapshot : ResourceSnapshot
{
    /// <summary>The number of ready addresses.</summary>
    public int ReadyAddresses { get; init; }
}

/// <summary>Key facts of a config map or a secret.</summary>
public sealed record KeyedSnapshot : ResourceSnapshot
{
    /// <summary>The number of keys it holds.</summary>
    public int Keys { get; init; }
}

/// <summary>Facts of an event.</summary>
public sealed record EventSnapshot : ResourceSnapshot
{
    /// <summary>Normal or Warning.</summary>
    public required string Type { get; init; }

    /// <summary>The short reason.</summary>
    public required string Reason { get; init; }

    /// <summary>The kind of the object the event is about.</summary>
    public string? ObjectKind { get; init; }

    /// <summary>The name of the object the event is about.</summary>
    public string? ObjectName { get; init; }
}

/// <summary>The Ready condition of a custom resource.</summary>
public sealed record CustomSnapshot : ResourceSnapshot
{
    /// <summary>The Ready condition's status ("True", "False", "Unknown"); null when it has none.</summary>
    public string? Ready { get; init; }

    /// <summary>The Ready condition's reason, when it gives one.</summary>
    public string? ReadyReason { get; init; }
}

/// <summary>Facts of a custom resource definition: the kind it opens.</summary>
public sealed record DefinitionSnapshot : ResourceSnapshot
{
    /// <summary>The API group of the kind.</summary>
    public required string Group { get; init; }

    /// <summary>The manifest kind, such as <c>Widget</c>.</summary>
    public required string Kind { get; init; }

    /// <summary>The plural, such as <c>widgets</c>.</summary>
    public required string Plural { get; init; }

    /// <summary>The version presented.</summary>
    public required string Version { get; init; }

    /// <summary>Whether its objects live in a namespace.</summary>
    public bool IsNamespaced { get; init; }
}
