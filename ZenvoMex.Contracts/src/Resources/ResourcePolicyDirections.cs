namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// The directions a network policy governs. The flags mirror the domain's by name, so its text
/// ("Ingress, Egress") reads back as IngressAndEgress.
/// </summary>
[Flags]
public enum ResourcePolicyDirections
{
    None = 0,
    Ingress = 1,
    Egress = 2,
    IngressAndEgress = Ingress | Egress,
}
