/*
 * Lists pods through a raw HTTP request to the Kubernetes API and turns the JSON into a page of
 * pod snapshots, along with the next continue token and the resource version. Watch builds a
 * LeanWatch that starts at a given version and maps each event to a bookmark or a changed pod
 * snapshot. SnapshotOf is shared by listing and watching, so both produce the same pod shape.
 * Container details come from the pod's status.containerStatuses array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using k8s;
using k8s.Autorest;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Reads and watches the state of the pods as the protocol prints it.
/// </summary>
internal static class PodStates
{
    /// <summary>
    /// Lists the pods, the whole namespace when none is chosen.
    /// </summary>
    public static async Task<ResourcePage> ReadAsync(IKubernetes client, string? space, int limit, string? from,
        CancellationToken token)
    {
        // The limit is formatted with the invariant culture, so 500 always becomes "limit=500"
        // whatever the thread culture is.
        var query = new StringBuilder("limit=").Append(limit.ToString(CultureInfo.InvariantCulture));
        if (from is not null)
        {
            // The continue token is opaque and may hold characters such as '+' or '=', so it is
            // escaped to keep the query string intact.
            query.Append("&continue=").Append(Uri.EscapeDataString(from));
        }

        // The cast requires the concrete k8s.Kubernetes type, whose HttpClient sends the request.
        // Any other IKubernetes implementation throws InvalidCastException here.
        var kubernetes = (k8s.Kubernetes)client;
        using var request = await ResourceMetadata
            .RequestAsync(kubernetes, ResourceKinds.Pods, space, query.ToString(), "application/json", token)
            .ConfigureAwait(false);
        // ResponseHeadersRead lets the body be streamed straight into JsonDocument instead of
        // being buffered first.
        using var response = await kubernetes.HttpClient
            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The raw error body is attached to the exception, so callers can read the API's own
            // explanation along with the status code.
            throw new HttpOperationException($"The listing of the pods answered {(int)response.StatusCode}.")
            {
                Response = new HttpResponseMessageWrapper(response, await response.Content
                    .ReadAsStringAsync(token).ConfigureAwait(false))
            };
        }

        await using var body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
        using var document = await JsonDocument.ParseAsync(body, cancellationToken: token).ConfigureAwait(false);
        var root = document.RootElement;
        var items = new List<ResourceSnapshot>();
        // A missing or non-array items field gives an empty page rather than a failure.
        if (root.TryGetProperty("items", out var list) && list.ValueKind == JsonValueKind.Array)
        {
            foreach (var pod in list.EnumerateArray())
            {
                items.Add(SnapshotOf(pod));
            }
        }

        // When metadata is absent, a default element is passed on, and TextOf is then asked for
        // the continue and resourceVersion values from it.
        var metadata = root.TryGetProperty("metadata", out var meta) ? meta : default;
        var continueToken = LeanWatches.TextOf(metadata, "continue");
        var version = LeanWatches.TextOf(metadata, "resourceVersion");
        // Empty strings become null, so a final page whose continue is "" reports Continue as
        // null.
        return new ResourcePage
        {
            Items = items,
            Continue = continueToken is { Length: > 0 } ? continueToken : null,
            Version = version is { Length: > 0 } ? version : null,
        };
    }

    /// <summary>
    /// Follows the changes of the pods.
    /// </summary>
    public static LeanWatch Watch(string? version) => new()
    {
        Accepted = LeanWatches.Whole,
        Version = version,
        Read = (change, resource, _) => ValueTask.FromResult(change == ResourceEventKind.Bookmark
            ? ResourceEvent.Bookmark(LeanWatches.VersionOf(resource))
            : ResourceEvent.Changed(change, SnapshotOf(resource), LeanWatches.VersionOf(resource))),
    };

    /// <summary>
    /// Reads the snapshot of one pod as its JSON names it.
    /// </summary>
    internal static PodSnapshot SnapshotOf(JsonElement pod)
    {
        var common = ResourceMetadata.SnapshotOf(pod);
        // A missing or non-object status leaves a default element. Its ValueKind is Undefined, so
        // no containers are read.
        var status = pod.ValueKind == JsonValueKind.Object && pod.TryGetProperty("status", out var field)
            ? field : default;
        var containers = new List<ContainerSnapshot>();
        if (status.ValueKind == JsonValueKind.Object && status.TryGetProperty("containerStatuses", out var items)
            && items.ValueKind == JsonValueKind.Array)
        {
            foreach (var container in items.EnumerateArray())
            {
                // A missing ready flag counts as false, and a missing or non-int32 restartCount
                // gives 0. The reasons come from state.waiting.reason and
                // lastState.terminated.reason, and each is null when that state is absent.
                containers.Add(new ContainerSnapshot
                {
                    Name = LeanWatches.TextOf(container, "name") ?? string.Empty,
                    Ready = container.TryGetProperty("ready", out var ready) && ready.ValueKind == JsonValueKind.True,
                    RestartCount = container.TryGetProperty("restartCount", out var counted)
                        && counted.TryGetInt32(out var restarts) ? restarts : 0,
                    WaitingReason = ReasonOf(container, "state", "waiting"),
                    LastTerminationReason = ReasonOf(container, "lastState", "terminated"),
                });
            }
        }

        // Without a status phase, the pod reports "Unknown".
        return new PodSnapshot
        {
            Name = common.Name,
            Namespace = common.Namespace,
            CreatedAt = common.CreatedAt,
            IsTerminating = common.IsTerminating,
            Phase = LeanWatches.TextOf(status, "phase") ?? "Unknown",
            Containers = containers,
        };
    }

    /// <summary>
    /// One reason the container has said.
    /// </summary>
    private static string? ReasonOf(JsonElement container, string field, string state) =>
        container.TryGetProperty(field, out var said) && said.ValueKind == JsonValueKind.Object
        && said.TryGetProperty(state, out var at)
            ? LeanWatches.TextOf(at, "reason") : null;
}
