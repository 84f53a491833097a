namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// How a kubectl-get reads from a cluster of any size, not all of it at once and not all of it at all.
/// </summary>
internal sealed record ListingLimits
{
    /// <summary>The page a listing asks for; the cluster hands that back when it has more.</summary>
    public required int PageSize { get; init; }

    /// <summary>The items a listing reads at most, in any namespace, in all of them; the rest in the count.</summary>
    public required int Cap { get; init; }

    /// <summary>The limits the product ships with.</summary>
    public static ListingLimits Default { get; } = new()
    {
        PageSize = 500,
        Cap = 5_000,
    };
}
