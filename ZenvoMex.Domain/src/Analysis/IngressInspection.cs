using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenvoMex.Domain.Analysis;

/// <summary>The backends an Ingress routes to, reduced to what reachability cares about.</summary>
public sealed record IngressInspection
{
    /// <summary>The Ingress's namespace.</summary>
    public required string Namespace { get; init; }

    /// <summary>The Ingress's name.</summary>
    public required string Name { get; init; }

    /// <summary>Every Service-typed backend in the Ingress's rules and default backend.</summary>
    public IReadOnlyList<IngressBackendInspection> Backends { get; init; } = Array.Empty<IngressBackendInspection>();
}

/// <summary>One Service-typed Ingress backend: which Service, and which port of it.</summary>
public sealed record IngressBackendInspection
{
    /// <summary>The named Service the backend routes to.</summary>
    public required string Service { get; init; }

    /// <summary>The numeric port declared on the backend, when it declared one — <see langword="null"/> when it named a port instead.</summary>
    public int? PortNumber { get; init; }

    /// <summary>The named port declared on the backend, when it declared one.</summary>
    public string? PortName { get; init; }

    /// <summary>The backend's port: its number, or else its name.</summary>
    public string? Port => PortNumber?.ToString(System.Globalization.CultureInfo.InvariantCulture)
        ?? PortName;

    /// <summary>
    /// Whether <paramref name="service"/> declares the port this backend routes to. A backend that declares
    /// no port at all is taken as declared.
    /// </summary>
    public bool IsDeclaredBy(ServiceInspection service)
    {
        // A null service throws instead of counting as undeclared.
        ArgumentNullException.ThrowIfNull(service);
        // A declared number wins over a name: with PortNumber 80 and PortName "http" only port 80
        // is searched. A backend with neither is treated as satisfied, so an Ingress without ports
        // is never flagged for a port mismatch. Name matching is exact and case-sensitive through
        // string equality. An empty Ports list makes any numbered or named backend undeclared.
        return PortNumber is { } wanted
            ? service.Ports.Any(port => port.Port == wanted)
            : PortName is { } named
                ? service.Ports.Any(port => port.Name == named)
                : true;
    }
}
