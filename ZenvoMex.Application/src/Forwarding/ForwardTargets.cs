using ZenvoMex.Contracts.Forwarding;
using DomainTargetKind = ZenvoMex.Domain.Forwarding.ForwardTargetKind;

namespace ZenvoMex.Application.Forwarding;

/// <summary>Mapping between the two enums that name a pod or a service over the wire and through the domain.</summary>
internal static class ForwardTargets
{
    /// <summary>The domain kind a wire kind names.</summary>
    public static DomainTargetKind Of(ForwardTargetKind kind) => kind == ForwardTargetKind.Service ? DomainTargetKind.Service : DomainTargetKind.Pod;
}
