using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using k8s.Models;
using ZenvoMex.Domain.Forwarding;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Knows what holds a port in what Kubernetes shape holds one: the number a pod owns, the
/// number a Service exports and the pod a local port is relayed to — answered from the fields
/// already read, for as long as the caller asks.
/// </summary>
internal static class PortForwards
{
    /// <summary>
    /// Compared with ordinal equality against the phase string the API reports, so a pod in any
    /// other phase, or with no status, is never picked.
    /// </summary>
    private const string TheRunningPhase = "Running";

    /// <summary>
    /// A field selector in the API's own syntax, for asking the server for running pods only; the
    /// ready check below still has to be made on what comes back.
    /// </summary>
    public const string TheRunning = "status.phase=Running";

    private const string TheReadyCondition = "Ready";

    /// <summary>
    /// The ports <paramref name="pod"/> declares, in the order they are declared, each once and
    /// named when its container names it.
    /// </summary>
    public static IReadOnlyList<DeclaredPort> PortsOf(V1Pod pod)
    {
        ArgumentNullException.ThrowIfNull(pod);

        var ports = new List<DeclaredPort>();
        // DistinctBy keeps the first port of each number, so when two containers declare the same
        // number the earlier container's name is the one kept.
        ports.AddRange((pod.Spec?.Containers ?? [])
            .SelectMany(container => container.Ports ?? [])
            .Select(port => new DeclaredPort { Number = port.ContainerPort, Name = NameOf(port.Name) })
            .DistinctBy(port => port.Number));

        return ports.AsReadOnly();
    }

    /// <summary>
    /// The ports <paramref name="service"/> exports, in the order they are exported, each once
    /// and named when it is named.
    /// </summary>
    public static IReadOnlyList<DeclaredPort> PortsOf(V1Service service)
    {
        ArgumentNullException.ThrowIfNull(service);

        var ports = new List<DeclaredPort>();
        // Two Service ports with the same number but different protocols collapse into one entry,
        // the first as listed.
        ports.AddRange((service.Spec?.Ports ?? [])
            .Select(port => new DeclaredPort { Number = port.Port, Name = NameOf(port.Name) })
            .DistinctBy(port => port.Number));

        return ports.AsReadOnly();
    }

    /// <summary>
    /// The label selector a Service holds its pods with, written back exactly as a Service
    /// manifest writes it, or <c>null</c> when it selects nothing — because it is pods that a
    /// relay dials, no matter whether the caller asked after a Service or a Deployment.
    /// </summary>
    public static string? SelectorOf(V1Service service)
    {
        ArgumentNullException.ThrowIfNull(service);

        if (service.Spec?.Selector is not { Count: > 0 } labels)
        {
            return null;
        }

        // The ordering is the point: it is the same selector ever, whoever has to ask after it.
        return string.Join(',', labels.OrderBy(label => label.Key, StringComparer.Ordinal)
            .Select(label => label.Key + "=" + label.Value));
    }

    /// <summary>
    /// The pod among <paramref name="pods"/> a cluster would route a connection to: not being
    /// deleted, running and holding a ready container — the lowest name when more than one
    /// holds, so the relay a cluster fields is the relay that is always fielded.
    /// </summary>
    public static V1Pod? ReadyOf(IEnumerable<V1Pod> pods)
    {
        ArgumentNullException.ThrowIfNull(pods);

        // A pod being deleted can still report Running and Ready for its grace period; the
        // deletion timestamp keeps the relay off it.
        return pods.Where(pod => pod.Metadata?.DeletionTimestamp is null
                && pod.Status?.Phase == TheRunningPhase
                && (pod.Status.Conditions ?? []).Any(condition =>
                    condition.Type == TheReadyCondition && condition.Status == bool.TrueString))
            .OrderBy(pod => pod.Metadata?.Name, StringComparer.Ordinal)
            .FirstOrDefault();
    }

    /// <summary>
    /// The container port <paramref name="pod"/> holds behind the Service port
    /// <paramref name="port"/> exports, named or numbered — or <c>null</c> when the Service
    /// exports no such port or no port of the pod answers to it.
    /// </summary>
    public static int? TargetOf(V1Service service, int port, V1Pod pod)
    {
        ArgumentNullException.ThrowIfNull(service);
        ArgumentNullException.ThrowIfNull(pod);

        // Matched on the exported port number only, so a Service that exports the same number for
        // two protocols answers with the first one listed.
        if ((service.Spec?.Ports ?? []).FirstOrDefault(each => each.Port == port) is not { } exported)
        {
            return null;
        }

        var target = exported.TargetPort?.Value;
        // An absent or empty target port means the container port equals the Service port, as the
        // API defaults it.
        if (string.IsNullOrEmpty(target))
        {
            return port;
        }

        // NumberStyles.None rejects signs, spaces and separators, so "8080" parses but " 8080" or
        // "+8080" is taken as a port name.
        if (int.TryParse(target, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
        {
            return number;
        }

        // A named target resolves to the first container port of that name across all containers;
        // no match gives null.
        return (pod.Spec?.Containers ?? [])
            .SelectMany(container => container.Ports ?? [])
            .FirstOrDefault(each => each.Name == target)?.ContainerPort;
    }

    /// <summary>
    /// The name a port goes by, absent when it has none — Kubernetes answers the empty string
    /// for an unnamed port, and the absent one is the answer this library traffics in.
    /// </summary>
    private static string? NameOf(string? name) =>
        string.IsNullOrEmpty(name) ? null : name;
}
