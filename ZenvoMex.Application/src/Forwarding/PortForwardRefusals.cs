namespace ZenvoMex.Application.Forwarding;

using ZenvoMex.Contracts.Forwarding;
using Jalronor.Sdk.Domain;

/// <summary>Names a refusal the API returned by what it may be meant to, from its machine code.</summary>
internal static class PortForwardRefusals
{
    /// <remarks>
    /// Refusals the cluster grants in its own time — forwarding being switched off, or being denied for a while —
    /// remain the default, so when the cluster reopens to them, retrying is what is needed.
    /// </remarks>
    public static PortForwardRefusal Of(Error error) => new()
    {
        Kind = error.Code switch
        {
            "resource.not-found" => PortForwardRefusalKind.Gone,
            "resource.forbidden" => PortForwardRefusalKind.Denied,
            _ => PortForwardRefusalKind.Unknown
        },
        Message = error.Message
    };
}
