using System.Globalization;

namespace ZenvoMex.Domain.Forwarding;

/// <summary>
/// A candidate container port of an object of a cluster, offered to pick the
/// container port of a forward against — the view of the cluster
/// behind it says only its number and its name.
/// </summary>
public sealed record DeclaredPort
{
    /// <summary>Its number — the container port.</summary>
    public required int Number { get; init; }

    /// <summary>Its name; empty when it has none.</summary>
    public string Name { get; init; }
}

/// <summary>
/// A forward of a local port to a port of the cluster the selection is of
/// — the pure value the shell carries to Kubernetes. A forward is
/// of a pod, of a service, or of a pod the service selects: the pod is the
/// one the tunnel opens on; the service only resolves
/// to one on the same cluster. The container port is the one the object of
/// the cluster is programmed to serve on, a service resolved to
/// once up front; the local port may be pinned, or left for the
/// cluster to assign.
/// </summary>
public sealed record PortForward
{
    /// <summary>The local port left for the cluster to assign.</summary>
    public const int AnyFreePort = 0;

    /// <summary>The lowest local port a forward may be pinned to.</summary>
    public const int LowestLocalPort = 1024;

    /// <summary>The highest port.</summary>
    public const int HighestPort = 65535;

    /// <summary>
    /// Private so that Of, with its checks, is the only way to build one.
    /// </summary>
    private PortForward(ForwardTargetKind kind, string @namespace, string name, int remotePort, int localPort)
    {
        Kind = kind;
        Namespace = @namespace;
        Name = name;
        RemotePort = remotePort;
        LocalPort = localPort;
    }

    /// <summary>What kind of object the tunnel is of.</summary>
    public ForwardTargetKind Kind { get; }

    /// <summary>The namespace of the object the tunnel is of.</summary>
    public string Namespace { get; }

    /// <summary>The name of the object the tunnel is of.</summary>
    public string Name { get; }

    /// <summary>The container port the forward is of.</summary>
    public int RemotePort { get; }

    /// <summary>The local port to bind — or <see cref="AnyFreePort"/>.</summary>
    public int LocalPort { get; }

    /// <summary>Whether the cluster picks the local port.</summary>
    public bool AnyFree => LocalPort == AnyFreePort;

    /// <summary>
    /// A forward of a local port to the container port of an object of a
    /// cluster of the configuration — nothing when an object no cluster
    /// serves is left out, or the container port or a pinned local port is
    /// out of range.
    /// </summary>
    public static PortForward? Of(ForwardTargetKind kind, string @namespace,
        string name, int remotePort, int localPort)
    {
        // Only here is a PortForward built, since the constructor is private, so every instance
        // holds a non-blank namespace and name, a container port in 1..65535, and a local port
        // that is 0 or in 1024..65535.
        return string.IsNullOrWhiteSpace(@namespace) || string.IsNullOrWhiteSpace(name)
            || !IsRemotePort(remotePort) || !IsLocalPort(localPort)
            ? null
            : new PortForward(kind, @namespace, name, remotePort, localPort);
    }

    /// <summary>The container port a text names — nothing when the text names none or one out of range.</summary>
    public static int? RemotePortOf(string? text)
    {
        var number = NumberOf(text);
        return number is { } port && IsRemotePort(port) ? port : null;
    }

    /// <summary>The local port a text names — nothing when the text names none or one out of range.</summary>
    public static int? LocalPortOf(string? text)
    {
        var number = NumberOf(text);
        // "0" passes and comes back as AnyFreePort, which leaves the local port for the cluster to
        // assign.
        return number is { } port && IsLocalPort(port) ? port : null;
    }

    /// <summary>
    /// A container port has no "any" value, so 0 is refused here even though it is a valid local
    /// port.
    /// </summary>
    private static bool IsRemotePort(int port) => port is >= 1 and <= HighestPort;

    /// <summary>0 (any free port) or a port the user may bind (1024..65535).</summary>
    private static bool IsLocalPort(int port) =>
        port == AnyFreePort || port is >= LowestLocalPort and <= HighestPort;

    /// <summary>The whole number a text names — nothing when the text names none.</summary>
    private static int? NumberOf(string? text)
    {
        // NumberStyles.None allows digits only, with no sign, whitespace or separators, so the
        // text is trimmed first. " 8080 " gives 8080, while "+80", "-1" and "8,080" give nothing.
        // A number too large for an int also fails to parse and gives nothing.
        return int.TryParse(text?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var number)
            ? number
            : null;
    }
}
