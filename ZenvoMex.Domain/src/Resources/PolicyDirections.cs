using System;

namespace ZenvoMex.Domain.Resources;

/// <summary>
/// Which traffic a NetworkPolicy isolates.
/// </summary>
[Flags]
public enum PolicyDirections
{
    None = 0,
    Ingress = 1,
    /// <summary>
    /// Values are distinct bits, so Ingress | Egress (3) isolates both directions.
    /// </summary>
    Egress = 2,
}
