/*
 * Carries out the gateway's writes against contexts opened elsewhere in the class. Each public
 * method first looks up the context's client with ClientOf and, when there is none, returns a
 * failed result naming the context as not open without touching the network. Manifest writes go
 * through WrittenAsync, which returns the resource as YAML or turns a refusal's HTTP status into a
 * resource error. Plain writes go through DoneAsync, which reports only success. Counts and
 * autoscaler bounds are patched, then read back from the spec of the answer. Exceptions that
 * Answered accepts become failed results; any other goes on up to the caller.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using k8s;
using k8s.Autorest;
using k8s.Models;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>The gateway's writes: manifests applied and created, deletions, and the workload operations.</summary>
internal sealed partial class ClusterGateway
{
    /// <summary>
    /// Media type that makes a PATCH a server-side apply; the body sent under it is YAML, not JSON.
    /// </summary>
    private const string TheApplyPatch = "application/apply-patch+yaml";
    /// <summary>
    /// Media type of a JSON merge patch: objects merge key by key, so a patch naming only one spec
    /// field leaves the other spec fields as they are.
    /// </summary>
    private const string TheMergePatch = "application/merge-patch+json";
    /// <summary>
    /// Annotation RestartAsync writes on the pod template; a new value is what makes the template
    /// differ from the running one.
    /// </summary>
    private const string TheRestartedAt = "kubectl.kubernetes.io/restartedAt";

    public async Task<ResourceWriting> ApplyAsync(string context, ResourceType type, ResourceManifest manifest, bool force, bool dryRun, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(manifest);
        if (ClientOf(context) is not { } client)
        {
            return ResourceWriting.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        // Server-side apply: the fields the manifest names become this manager's, and a field
        // another manager owns is a conflict unless forced.
        var query = "fieldManager=" + TheFieldManager + (force ? "&force=true" : string.Empty) + (dryRun ? "&dryRun=All" : string.Empty);
        // The manifest goes out as YAML to match the apply media type; the StringContent
        // constructor sets text/plain, which the next line replaces.
        var body = new StringContent(ManifestYaml.Of(manifest.Body), Encoding.UTF8);
        body.Headers.ContentType = new MediaTypeHeaderValue(TheApplyPatch);
        // The apply targets the named resource's own path; creating is false, so a 409 that lists
        // no field conflicts reads as Changed, not AlreadyExists.
        return await WrittenAsync(client, type, HttpMethod.Patch, PathOf(type, manifest.Namespace, manifest.Name), query, body, manifest.Name, creating: false, cancellationToken);
    }

    /// <summary>
    /// Creation posts the whole manifest and fails with AlreadyExists when the name is taken, where
    /// apply would update the existing resource.
    /// </summary>
    public async Task<ResourceWriting> CreateAsync(string context, ResourceType type, ResourceManifest manifest, bool dryRun, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(manifest);
        if (ClientOf(context) is not { } client)
        {
            return ResourceWriting.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        // Only the field manager and the dry run go in the query; force is an apply option and is
        // not sent here.
        var query = "fieldManager=" + TheFieldManager + (dryRun ? "&dryRun=All" : string.Empty);
        // The same manifest body is sent as JSON here, under an explicit application/json type.
        var body = new StringContent(ManifestJson.Of(manifest.Body).GetRawText(), Encoding.UTF8, "application/json");
        // The POST goes to the collection path, built without a name, so the name travels only in
        // the body; creating is true for the status mapping.
        return await WrittenAsync(client, type, HttpMethod.Post, PathOf(type, manifest.Namespace), query, body, manifest.Name, creating: true, cancellationToken);
    }

    public async Task<Result> DeleteAsync(string context, ResourceType type, string? @namespace, string name, DeletionOptions options, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(options);
        if (ClientOf(context) is not { } client)
        {
            return Result.Failure(ResourceErrors.Failed(type, NotOpen(context)));
        }

        // The options travel as a DeleteOptions body on the DELETE; the propagation enum's member
        // name is sent as it stands, so those names must be ones the API accepts.
        var deletion = new JsonObject
        {
            ["kind"] = "DeleteOptions",
            ["apiVersion"] = "v1",
            ["propagationPolicy"] = options.Propagation.ToString(),
        };
        // With no grace period given the field is left out and the server's default applies; a
        // given zero is sent as zero.
        if (options.GracePeriodSeconds is { } grace)
        {
            deletion["gracePeriodSeconds"] = grace;
        }

        // DoneAsync is used because a deletion's answer is not read, only whether it succeeded.
        return await DoneAsync(client, type, HttpMethod.Delete, PathOf(type, @namespace, name),
            new StringContent(deletion.ToJsonString(), Encoding.UTF8, "application/json"), cancellationToken);
    }

    /// <summary>
    /// A null count makes CountAsync only read spec.replicas, with a GET and no patch.
    /// </summary>
    public Task<ReplicasReading> ReadReplicasAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken) =>
        CountAsync(context, type, @namespace, name, "replicas", null, cancellationToken);

    /// <summary>
    /// Passing the count makes CountAsync merge-patch spec.replicas and return the value the
    /// cluster then holds.
    /// </summary>
    public Task<ReplicasReading> ScaleAsync(string context, ResourceType type, string? @namespace, string name, Replicas replicas, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(replicas);
        return CountAsync(context, type, @namespace, name, "replicas", replicas.Count, cancellationToken);
    }

    /// <summary>
    /// Reads spec.parallelism the same way; a resource whose spec lacks that whole number fails
    /// with a "has no parallelism count" error.
    /// </summary>
    public Task<ReplicasReading> ReadParallelismAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken) =>
        CountAsync(context, type, @namespace, name, "parallelism", null, cancellationToken);

    /// <summary>
    /// Patches spec.parallelism alone through the same path as scaling, then reads it back from the
    /// answer.
    /// </summary>
    public Task<ReplicasReading> SetParallelismAsync(string context, ResourceType type, string? @namespace, string name, Replicas parallelism, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(parallelism);
        return CountAsync(context, type, @namespace, name, "parallelism", parallelism.Count, cancellationToken);
    }

    /// <summary>
    /// A null bounds value makes BoundsAsync only read minReplicas and maxReplicas.
    /// </summary>
    public Task<AutoscalerBoundsReading> ReadAutoscalerBoundsAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken) =>
        BoundsAsync(context, type, @namespace, name, null, cancellationToken);

    /// <summary>
    /// Both bounds are always written together in one patch, never one alone.
    /// </summary>
    public Task<AutoscalerBoundsReading> SetAutoscalerBoundsAsync(string context, ResourceType type, string? @namespace, string name, AutoscalerBounds bounds, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(bounds);
        return BoundsAsync(context, type, @namespace, name, bounds, cancellationToken);
    }

    /// <summary>
    /// The time is written to the second with its offset, so two restarts stamped in the same
    /// second write the same value and the second patch changes nothing.
    /// </summary>
    public Task<Result> RestartAsync(string context, ResourceType type, string? @namespace, string name, DateTimeOffset at, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(type);
        // A new annotation on the pod template is a new template, so the workload rolls its pods.
        var patch = new JsonObject
        {
            ["spec"] = new JsonObject
            {
                ["template"] = new JsonObject
                {
                    ["metadata"] = new JsonObject
                    {
                        ["annotations"] = new JsonObject { [TheRestartedAt] = at.ToString("yyyy-MM-dd'T'HH:mm:ssK", CultureInfo.InvariantCulture) },
                    },
                },
            },
        };
        // Sent as a merge patch, so existing template annotations other than this one are kept.
        return PatchedAsync(context, type, @namespace, name, patch, cancellationToken);
    }

    /// <summary>
    /// Setting spec.paused to true stops the Deployment controller from rolling out template
    /// changes until it is set to false again.
    /// </summary>
    public Task<Result> PauseRolloutAsync(string context, string? @namespace, string name, CancellationToken cancellationToken) =>
        PatchedAsync(context, ResourceKinds.Deployments.Type, @namespace, name, new JsonObject { ["spec"] = new JsonObject { ["paused"] = true } }, cancellationToken);

    /// <summary>
    /// The same patch with false; ResourceKinds.Deployments.Type fixes the kind, so these two
    /// cannot reach other workloads.
    /// </summary>
    public Task<Result> ResumeRolloutAsync(string context, string? @namespace, string name, CancellationToken cancellationToken) =>
        PatchedAsync(context, ResourceKinds.Deployments.Type, @namespace, name, new JsonObject { ["spec"] = new JsonObject { ["paused"] = false } }, cancellationToken);

    /// <summary>
    /// Reads the workload and its revision objects, then builds the history from them; it makes no
    /// writes.
    /// </summary>
    public async Task<RevisionsReading> ListRevisionsAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(name);
        if (ClientOf(context) is not { } client)
        {
            return RevisionsReading.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        // A null or empty namespace becomes "default" for every call below.
        var space = SpaceOf(@namespace);
        try
        {
            // A Deployment's revisions are its ReplicaSets; a StatefulSet's and a DaemonSet's are
            // their ControllerRevisions.
            IReadOnlyList<WorkloadRevision> revisions;
            // Kind is matched as an exact string, so a kind spelled in any other case falls to the
            // default branch.
            switch (type.Kind)
            {
                case "Deployment":
                {
                    var (deployment, sets) = await DeploymentRevisionsAsync(client, space, name, cancellationToken);
                    revisions = RolloutHistory.Of(deployment, sets);
                    break;
                }

                case "StatefulSet" or "DaemonSet":
                {
                    var (uid, held) = await ControllerRevisionsAsync(client, type, space, name, cancellationToken);
                    revisions = RolloutHistory.Of(uid, held);
                    break;
                }

                // Any other kind fails here without a request to the cluster.
                default:
                    return RevisionsReading.Failed(ResourceErrors.Failed(type, $"A {type.Kind} keeps no revisions."));
            }

            return RevisionsReading.Read(WorkloadRevision.History(revisions));
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            // Errors from either read, such as a missing workload, come back as a failed reading
            // instead of throwing.
            return RevisionsReading.Failed(ErrorOf(type, failure));
        }
    }

    /// <summary>
    /// Finds the wanted revision in the same data ListRevisionsAsync reads, then patches the
    /// workload back to it.
    /// </summary>
    public async Task<Result> RollBackAsync(string context, ResourceType type, string? @namespace, string name, long revision, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(name);
        if (ClientOf(context) is not { } client)
        {
            return Result.Failure(ResourceErrors.Failed(type, NotOpen(context)));
        }

        var space = SpaceOf(@namespace);
        try
        {
            switch (type.Kind)
            {
                case "Deployment":
                {
                    var (deployment, sets) = await DeploymentRevisionsAsync(client, space, name, cancellationToken);
                    // When RolloutHistory finds no patch for that revision number, nothing is sent
                    // and the answer is NotFound.
                    if (RolloutHistory.PatchOf(deployment, sets, revision) is not { } patch)
                    {
                        return Result.Failure(NoRevision(type, name, revision));
                    }

                    // The typed patch also carries the field manager, so the rolled-back fields
                    // are owned by this client.
                    await client.AppsV1.PatchNamespacedDeploymentAsync(patch, name, space, fieldManager: TheFieldManager, cancellationToken: cancellationToken);
                    return Result.Success();
                }

                case "StatefulSet" or "DaemonSet":
                {
                    var (uid, revisions) = await ControllerRevisionsAsync(client, type, space, name, cancellationToken);
                    if (RolloutHistory.PatchOf(uid, revisions, revision) is not { } patch)
                    {
                        return Result.Failure(NoRevision(type, name, revision));
                    }

                    // Kind picks the endpoint; the case above already admits only StatefulSet or
                    // DaemonSet, so the else branch is always a DaemonSet.
                    if (type.Kind == "StatefulSet")
                    {
                        await client.AppsV1.PatchNamespacedStatefulSetAsync(patch, name, space, fieldManager: TheFieldManager, cancellationToken: cancellationToken);
                    }
                    else
                    {
                        await client.AppsV1.PatchNamespacedDaemonSetAsync(patch, name, space, fieldManager: TheFieldManager, cancellationToken: cancellationToken);
                    }

                    return Result.Success();
                }

                default:
                    return Result.Failure(ResourceErrors.Failed(type, $"A {type.Kind} keeps no revisions."));
            }
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            return Result.Failure(ErrorOf(type, failure));
        }
    }

    /// <summary>A deployment and the ReplicaSets its selector picks.</summary>
    private static async Task<(V1Deployment Deployment, IReadOnlyList<V1ReplicaSet> Sets)> DeploymentRevisionsAsync(IKubernetes client, string space, string name, CancellationToken cancellationToken)
    {
        // The deployment is read first because its selector decides which ReplicaSets are listed.
        var deployment = await client.AppsV1.ReadNamespacedDeploymentAsync(name, space, cancellationToken: cancellationToken);
        // The list is chosen by labels alone; the deployment is returned alongside so
        // RolloutHistory has both.
        var sets = await client.AppsV1.ListNamespacedReplicaSetAsync(space, labelSelector: RolloutHistory.SelectorOf(deployment.Spec?.Selector), cancellationToken: cancellationToken);
        // A null item list becomes an empty list, so callers never see null.
        return (deployment, [.. sets.Items ?? []]);
    }

    /// <summary>A StatefulSet's or DaemonSet's uid and the ControllerRevisions its selector picks.</summary>
    private static async Task<(string Uid, IReadOnlyList<V1ControllerRevision> Revisions)> ControllerRevisionsAsync(IKubernetes client, ResourceType type, string space, string name, CancellationToken cancellationToken)
    {
        // Both kinds give the same two things: the workload's uid and its label selector.
        string uid;
        V1LabelSelector? selector;
        if (type.Kind == "StatefulSet")
        {
            var set = await client.AppsV1.ReadNamespacedStatefulSetAsync(name, space, cancellationToken: cancellationToken);
            (uid, selector) = (set.Metadata.Uid, set.Spec?.Selector);
        }
        else
        {
            var daemon = await client.AppsV1.ReadNamespacedDaemonSetAsync(name, space, cancellationToken: cancellationToken);
            (uid, selector) = (daemon.Metadata.Uid, daemon.Spec?.Selector);
        }

        // ControllerRevisions are listed with the workload's own selector, in the same namespace.
        var revisions = await client.AppsV1.ListNamespacedControllerRevisionAsync(space, labelSelector: RolloutHistory.SelectorOf(selector), cancellationToken: cancellationToken);
        return (uid, [.. revisions.Items ?? []]);
    }

    /// <summary>
    /// The invariant culture writes the revision number the same way whatever the current culture
    /// is.
    /// </summary>
    private static Error NoRevision(ResourceType type, string name, long revision) =>
        ResourceErrors.NotFound(type, string.Create(CultureInfo.InvariantCulture, $"'{name}' has no revision {revision}."));

    /// <summary>
    /// Reads a count under <c>spec</c>, or sets it first when <paramref name="count"/> is given -
    /// only the field, as <c>kubectl scale</c> does - and reads it back from the answer.
    /// </summary>
    private async Task<ReplicasReading> CountAsync(string context, ResourceType type, string? @namespace, string name, string field, int? count, CancellationToken cancellationToken)
    {
        // One path serves reads and writes: a count given means patch, then read; no count means
        // GET, then read.
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(name);
        if (ClientOf(context) is not { } client)
        {
            return ReplicasReading.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        try
        {
            // A patch answer is the updated resource, so one round trip both sets and reads; a
            // count of 3 sends {"spec":{"replicas":3}}.
            var resource = count is { } value
                ? await SendAsync(client, HttpMethod.Patch, PathOf(type, @namespace, name), "fieldManager=" + TheFieldManager,
                    MergePatchOf(new JsonObject { ["spec"] = new JsonObject { [field] = value } }), cancellationToken)
                : await SendAsync(client, HttpMethod.Get, PathOf(type, @namespace, name), null, null, cancellationToken);
            // A field that is missing or not a 32-bit whole number is reported as the kind having
            // no such count.
            return SpecNumberOf(resource, field) is { } read
                ? ReplicasReading.Read(read)
                : ReplicasReading.Failed(ResourceErrors.Failed(type, $"A {type.Kind} has no {field} count."));
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            return ReplicasReading.Failed(ErrorOf(type, failure));
        }
    }

    /// <summary>Reads an autoscaler's bounds, or sets both first when <paramref name="bounds"/> are given.</summary>
    private async Task<AutoscalerBoundsReading> BoundsAsync(string context, ResourceType type, string? @namespace, string name, AutoscalerBounds? bounds, CancellationToken cancellationToken)
    {
        // Same shape as CountAsync, but over the two autoscaler fields together.
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(name);
        if (ClientOf(context) is not { } client)
        {
            return AutoscalerBoundsReading.Failed(ResourceErrors.Failed(type, NotOpen(context)));
        }

        // Bounds with Least 2 and Most 5 send {"spec":{"minReplicas":2,"maxReplicas":5}}; a read
        // is a plain GET.
        try
        {
            var resource = bounds is not null
                ? await SendAsync(client, HttpMethod.Patch, PathOf(type, @namespace, name), "fieldManager=" + TheFieldManager,
                    MergePatchOf(new JsonObject { ["spec"] = new JsonObject { ["minReplicas"] = bounds.Least, ["maxReplicas"] = bounds.Most } }), cancellationToken)
                : await SendAsync(client, HttpMethod.Get, PathOf(type, @namespace, name), null, null, cancellationToken);
            // An unset lower bound is the API's default of one.
            return SpecNumberOf(resource, "maxReplicas") is { } most
                ? AutoscalerBoundsReading.Read(SpecNumberOf(resource, "minReplicas") ?? 1, most)
                : AutoscalerBoundsReading.Failed(ResourceErrors.Failed(type, $"A {type.Kind} has no bounds."));
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            // Patch or read failures that Answered accepts become a failed bounds reading.
            return AutoscalerBoundsReading.Failed(ErrorOf(type, failure));
        }
    }

    /// <summary>A merge patch of one resource, with what the cluster said.</summary>
    private async Task<Result> PatchedAsync(string context, ResourceType type, string? @namespace, string name, JsonObject patch, CancellationToken cancellationToken)
    {
        // The field manager is appended to the path as a query string, and DoneAsync splits it
        // back off before sending.
        ArgumentNullException.ThrowIfNull(name);
        // A closed context fails before any request is made.
        return ClientOf(context) is { } client
            ? await DoneAsync(client, type, HttpMethod.Patch, PathOf(type, @namespace, name) + "?fieldManager=" + TheFieldManager, MergePatchOf(patch), cancellationToken)
            : Result.Failure(ResourceErrors.Failed(type, NotOpen(context)));
    }

    /// <summary>One write whose answer is only whether it was done.</summary>
    private static async Task<Result> DoneAsync(IKubernetes client, ResourceType type, HttpMethod method, string path, HttpContent body, CancellationToken cancellationToken)
    {
        try
        {
            // The split is at the first '?': "a/b?c=d" sends path "a/b" with query "c=d", and a
            // path with no '?' sends a null query.
            var query = path.IndexOf('?', StringComparison.Ordinal);
            await SendAsync(client, method, query < 0 ? path : path[..query], query < 0 ? null : path[(query + 1)..], body, cancellationToken);
            // The answer's body is discarded; reaching this line without an exception counts as
            // done.
            return Result.Success();
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            // The error is built by ErrorOf from the failure and the resource type.
            return Result.Failure(ErrorOf(type, failure));
        }
    }

    /// <summary>A manifest write, answered with the resource as the cluster holds it, or with all the cluster said against it.</summary>
    private static async Task<ResourceWriting> WrittenAsync(IKubernetes client, ResourceType type, HttpMethod method, string path, string query, HttpContent body, string name, bool creating, CancellationToken cancellationToken)
    {
        try
        {
            // The answer is the resource as the cluster now holds it, which can include fields the
            // manifest never named.
            var resource = await SendAsync(client, method, path, query, body, cancellationToken);
            // When the answer has no metadata an empty element stands in, so the field reads below
            // still run.
            var metadata = resource.TryGetProperty("metadata", out var meta) ? meta : default;
            // An answer without a resource version gives an empty string, and one without a name
            // falls back to the name that was sent.
            return ResourceWriting.Written(ManifestYaml.Of(resource), LeanWatches.VersionOf(resource) ?? string.Empty,
                LeanWatches.TextOf(metadata, "namespace")!, LeanWatches.TextOf(metadata, "name") ?? name);
        }
        catch (HttpOperationException refused)
        {
            // The body of a refusal is read as an API status when it is one; its message wins over
            // the generic text from Said.
            var status = ApiStatus.Of(refused.Response?.Content);
            var message = status?.Message ?? Said(refused);
            // Order matters: listed field conflicts mean another manager owns the fields, then a
            // 409 on create means the name is taken, and any other 409 means the resource changed
            // meanwhile.
            var error = refused.Response?.StatusCode switch
            {
                HttpStatusCode.Conflict when status?.Conflicts.Count > 0 => ResourceErrors.Conflict(name, message),
                HttpStatusCode.Conflict when creating => ResourceErrors.AlreadyExists(name, message),
                HttpStatusCode.Conflict => ResourceErrors.Changed(name, message),
                HttpStatusCode.UnprocessableEntity or HttpStatusCode.BadRequest => ResourceErrors.Invalid(name, message),
                HttpStatusCode.Forbidden => ResourceErrors.Forbidden(type, message),
                HttpStatusCode.NotFound => ResourceErrors.NotFound(type, message),
                _ => ResourceErrors.Failed(type, message),
            };
            // Causes and conflicts are passed on as the status gives them, which is null when the
            // body was not a status.
            return ResourceWriting.Failed(error, status?.Causes, status?.Conflicts);
        }
        catch (Exception failure) when (Answered(failure, cancellationToken))
        {
            // Other accepted failures, such as a lost connection, report the innermost exception's
            // message.
            return ResourceWriting.Failed(ResourceErrors.Failed(type, Innermost(failure).Message));
        }
    }

    /// <summary>
    /// Builds merge-patch bodies; the constructor's text/plain type is replaced by the merge-patch
    /// type.
    /// </summary>
    private static StringContent MergePatchOf(JsonObject patch)
    {
        var body = new StringContent(patch.ToJsonString(), Encoding.UTF8);
        body.Headers.ContentType = new MediaTypeHeaderValue(TheMergePatch);
        return body;
    }

    /// <summary>A whole number under the resource's <c>spec</c>, or <see langword="null"/> when it has none.</summary>
    private static int? SpecNumberOf(JsonElement resource, string field) =>
        resource.TryGetProperty("spec", out var spec) && spec.ValueKind == JsonValueKind.Object
            && spec.TryGetProperty(field, out var value) && value.TryGetInt32(out var number)
            ? number
            : null;
}
