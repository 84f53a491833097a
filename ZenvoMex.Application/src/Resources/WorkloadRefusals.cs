using Jalronor.Sdk.Domain;

using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
///     Maps domain <see cref="Error" />s onto the wire <see cref="WorkloadRefusal" />.
/// </summary>
internal static class WorkloadRefusals
{
    /// <summary>A refusal of a known <paramref name="kind" /> carrying a plain <paramref name="message" />.</summary>
    public static WorkloadRefusal Of(WorkloadRefusalKind kind, string message) => new() { Kind = kind, Message = message };

    /// <summary>The refusal for a domain <paramref name="error" />, decided by its stable code.</summary>
    public static WorkloadRefusal Of(Error error) => Of(error.Code switch
    {
        "resource.not-found" => WorkloadRefusalKind.NotFound,
        "resource.forbidden" => WorkloadRefusalKind.Forbidden,
        _ => WorkloadRefusalKind.Rejected
    }, error.Message);
}
