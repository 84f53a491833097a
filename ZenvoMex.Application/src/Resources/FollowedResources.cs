using System.Runtime.CompilerServices;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using ResourceKindModel = ZenvoMex.Domain.Resources.ResourceKind;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// What the following task delivers: a listing, the next change, or
/// the message of a failure.
/// </summary>
internal sealed record FollowedResources
{
    /// <summary>
    /// Kind tells which of Listing, Change or Message this value carries. Each member's summary
    /// names the kind it belongs to, so readers branch on Kind first.
    /// </summary>
    public required FollowedKind Kind { get; init; }

    /// <summary><see cref="FollowedKind.Listing"/>.</summary>
    public ResourceListing? Listing { get; init; }

    /// <summary><see cref="FollowedKind.Change"/> — the next change.</summary>
    public ResourceEvent? Change { get; init; }

    /// <summary><see cref="FollowedKind.Failed"/>.</summary>
    public string? Message { get; init; }
}
