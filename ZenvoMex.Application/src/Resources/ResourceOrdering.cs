using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Puts resources in the order a given column says they go in.
/// </summary>
public sealed record ResourceOrdering
{
    /// <summary>
    /// Names the column the resources are put in order of.
    /// </summary>
    public required ResourceColumn Column { get; init; }

    /// <summary>
    /// Gets a value indicating whether or not they are put in order descending, rather than ascending.
    /// </summary>
    public bool Descending { get; init; }
}
