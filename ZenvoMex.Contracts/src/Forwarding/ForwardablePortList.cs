namespace ZenvoMex.Contracts.Forwarding;

/// <summary>The ports of a pod a forward may target, or why they are unknown.</summary>
/// <remarks>
/// The ports are DECLARED, not live — a container may listen on ports it did not declare, so
/// the form shows them as a list to pick from, never as the only choice. The refusal travels
/// beside the list rather than replacing it: a chart that cannot be read is a REASON to keep a
/// manual port entry, not an error — the operator may still know the number.
/// </remarks>
public sealed record ForwardablePortList
{
    /// <summary>The declared ports, sorted; empty when there are none or they are unknown.</summary>
    public IReadOnlyList<ForwardablePortView> Ports { get; init; } = Array.Empty<ForwardablePortView>();

    /// <summary>Why the ports are not shown — absent when they were read.</summary>
    public PortForwardRefusal? Refusal { get; init; }
}

/// <summary>One selectable port.</summary>
public sealed record ForwardablePortView
{
    /// <summary>The port the forward targets.</summary>
    public required int Number { get; init; }

    /// <summary>The port's name, when the pod names it.</summary>
    public string? Name { get; init; }
}

/// <summary>The result of trying to start a forward.</summary>
/// <remarks>
/// <see cref="Forward"/> is non-null exactly when the forward is now running;
/// <see cref="Refusal"/> is non-null exactly when it is not, so the form has two cases, not four.
/// </remarks>
public sealed record PortForwardStart
{
    /// <summary>The running forward; absent when it did not start.</summary>
    public ActivePortForward? Forward { get; init; }

    /// <summary>Why it did not start; absent when it did.</summary>
    public PortForwardRefusal? Refusal { get; init; }
}
