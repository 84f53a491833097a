namespace ZenvoMex.Contracts.Resources;

/// <summary>The outcome of a resource application: either the applied version, or a refusal reason.</summary>
public sealed record ResourceApplication
{
    /// <summary>The resource that was — or was refused from — writing.</summary>
    public ResourceIdentity? Identity { get; init; }

    /// <summary>The applied resource YAML. Set only when applied.</summary>
    public string? Yaml { get; init; }

    /// <summary>The applied version, the basis for the next edit's conflict check. Set only when applied.</summary>
    public string? Version { get; init; }

    /// <summary>Why the edit was not applied. Null when applied.</summary>
    public ResourceApplyRefusal? Refusal { get; init; }
}
