using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
///     The lookup and refusal shared by the revision use cases.
/// </summary>
internal static class WorkloadRevisioning
{
    /// <summary>The kind, or <see langword="null" /> when its revisions are not kept.</summary>
    public static ResourceKind? KindOf(string name)
    {
        // An unknown name yields null here as well, so an unknown kind and one whose revisions are
        // not kept read the same to callers.
        var kind = ResourceKinds.Named(name);

        // A kind is returned only when it is known and marked revisioned.
        return kind is { Revisioned: true } ? kind : null;
    }

    /// <summary>The refusal for a kind whose revisions are not kept.</summary>
    public static WorkloadRefusal NotRevisioned(string name) => WorkloadRefusals.Of(WorkloadRefusalKind.Unsupported, $"Telnerix keeps the revisions of no kind named '{name}'.");
}
