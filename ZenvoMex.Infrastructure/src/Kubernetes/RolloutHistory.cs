namespace ZenvoMex.Infrastructure.Kubernetes;

using System.Collections.Frozen;
using System.Globalization;
using System.Text.Json;
using ZenvoMex.Domain.Resources;
using k8s;
using k8s.Models;

/// <summary>
/// A workload's rollout history, read from the resources that hold it: for a
/// Deployment the ReplicaSets it owns, each carrying the revision number in
/// its `deployment.kubernetes.io/revision` annotation; for a StatefulSet the
/// ControllerRevisions it owns. Both the listing and the undo patch go
/// through the same ownership filter, so every reading and every change
/// agree on which set of resources the history is.
/// </summary>
internal static class RolloutHistory
{
    public const string TheRevision = "deployment.kubernetes.io/revision";
    private const string TheChangeCause = "kubernetes.io/change-cause";
    private const string ThePodTemplateHash = "pod-template-hash";

    private static readonly FrozenSet<string> TheAnnotationsADeploymentKeeps =
        new[]
        {
            "kubectl.kubernetes.io/last-applied-configuration",
            TheRevision,
            "deployment.kubernetes.io/revision-history",
            "deployment.kubernetes.io/desired-replicas",
            "deployment.kubernetes.io/max-replicas",
            "deprecated.deployment.rollback.to"
        }.ToFrozenSet();

    public static IReadOnlyList<WorkloadRevision> Of(
        V1Deployment deployment,
        IEnumerable<V1ReplicaSet> sets)
    {
        ArgumentNullException.ThrowIfNull(deployment);
        ArgumentNullException.ThrowIfNull(sets);

        return Owned(deployment, sets)
            .Select(each => new WorkloadRevision
            {
                Number = each.Revision,
                CreatedAt = CreatedAtOf(each.Set.Metadata),
                Images = each.Set.Spec.Template.Spec?.Containers?.Select(container => container.Image ?? string.Empty).ToList() ?? [],
                Cause = CauseOf(each.Set.Metadata.Annotations)
            })
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// The pod template a revision *is* — JSON-patched wholesale over the
    /// Deployment's own with replace (never add), so a revision that lacked
    /// a field the newer shape added undoes to exactly itself. The template
    /// goes without its pod-template-hash label, which names the ReplicaSet
    /// it was loaded from and is left for the controller to set. Alongside
    /// it the Deployment's annotations are rewritten: those the Deployment
    /// keeps for itself (its revision bookkeeping and last-applied
    /// configuration) stay as they are, every other one is taken from the
    /// revision's ReplicaSet.
    /// Null when the revision is not held: an undo of a number that is not
    /// there is the caller's to answer rather than silently patching to
    /// nothing.
    /// </summary>
    public static V1Patch PatchOf(
        V1Deployment deployment,
        IEnumerable<V1ReplicaSet> sets,
        long revision)
    {
        ArgumentNullException.ThrowIfNull(deployment);
        ArgumentNullException.ThrowIfNull(sets);

        // A default tuple has a null Set, so an unheld revision falls through to the null check
        // below; if two ReplicaSets carry the same revision number, the first in input order wins.
        var held = Owned(deployment, sets).FirstOrDefault(each => each.Revision == revision).Set;

        if (held is null)
        {
            return null;
        }

        var undone = held.Spec.Template;
        // This removes the label from the held ReplicaSet's own template object, so the caller's
        // ReplicaSet loses its pod-template-hash label as well.
        undone.Metadata?.Labels?.Remove(ThePodTemplateHash);

        return new V1Patch(
            KubernetesJson.Serialize(
                new object[]
                {
                    new { op = "replace", path = "/spec/template", value = undone },
                    new
                    {
                        op = "add",
                        path = "/metadata/annotations",
                        value = AnnotationsTakenBackTo(deployment.Metadata, held.Metadata)
                    }
                }),
            V1Patch.PatchType.JsonPatch);
    }

    public static IReadOnlyList<WorkloadRevision> Of(
        string uid,
        IEnumerable<V1ControllerRevision> revisions)
    {
        ArgumentNullException.ThrowIfNull(revisions);

        return
        [
            .. Owned(uid, revisions).Select(revision => new WorkloadRevision
            {
                Number = revision.Revision,
                CreatedAt = CreatedAtOf(revision.Metadata),
                Images = ImagesOf(revision.Data),
                Cause = CauseOf(revision.Metadata.Annotations)
            })
        ];
    }

    /// <summary>
    /// The undo of a revision's own `data` — the bytes the controller wrote,
    /// applied as a strategic merge rather than a replace, so the server
    /// resolves them against the StatefulSet's current spec.
    ///
    /// Null when the revision is not held, and when the StatefulSet being
    /// undone has no uid of its own to select the revisions by — the uid
    /// filter is what keeps a uid-less caller (a fixture, a hand-built
    /// object) from patching to a revision that belongs to nothing.
    /// </summary>
    public static V1Patch PatchOf(
        string uid,
        IEnumerable<V1ControllerRevision> revisions,
        long revision)
    {
        ArgumentNullException.ThrowIfNull(revisions);

        var held = Owned(uid, revisions).FirstOrDefault(each => each.Revision == revision);

        return held is null
            ? null
            : new V1Patch(KubernetesJson.Serialize(held.Data), V1Patch.PatchType.StrategicMergePatch);
    }

    /// <summary>
    /// "key=value,key=value" — the form equality selectors take on the wire,
    /// rendered from the selector's MatchLabels. MatchExpressions are not
    /// rendered; a selector without labels, like an absent one, yields null.
    /// </summary>
    public static string SelectorOf(V1LabelSelector selector)
    {
        var labels = selector?.MatchLabels;

        // Labels are joined in the dictionary's own order, so for example {app: web, tier: api}
        // renders as "app=web,tier=api".
        return labels is { Count: > 0 }
            ? string.Join(',', labels.Select(label => $"{label.Key}={label.Value}"))
            : null;
    }

    private static IEnumerable<(V1ReplicaSet Set, long Revision)> Owned(
        V1Deployment deployment,
        IEnumerable<V1ReplicaSet> sets)
    {
        // *Every* owned ReplicaSet with a pod template and a revision number,
        // current revision included — that is what rollout history is.
        //
        // "Owned" is settled by *reference*, never by label selector: a
        // ReplicaSet running under the Deployment's labels is not part of
        // its history unless its ownerRef names the Deployment.
        return sets
            .Where(set => OwnedBy(set.Metadata, deployment.Metadata?.Uid) && set.Spec?.Template is not null)
            .Select(set => (Set: set, Revision: RevisionOf(set.Metadata.Annotations)))
            .Where(each => each.Revision is not null)
            .Select(each => (each.Set, Revision: each.Revision.Value));
    }

    /// <summary>
    /// Only revisions with data are kept, since data is both the image source and the undo patch
    /// body.
    /// </summary>
    private static IEnumerable<V1ControllerRevision> Owned(
        string uid,
        IEnumerable<V1ControllerRevision> revisions) =>
        revisions.Where(revision => OwnedBy(revision.Metadata, uid) && revision.Data is not null);

    /// <summary>
    /// A null uid owns nothing, so an owner reference whose uid is also null can never match.
    /// </summary>
    private static bool OwnedBy(V1ObjectMeta metadata, string uid) =>
        uid is not null && (metadata?.OwnerReferences ?? [])
            .Any(owner => owner.Uid == uid);

    private static long? RevisionOf(IDictionary<string, string> annotations)
    {
        return annotations is not null &&
                       annotations.TryGetValue(TheRevision, out var value) &&
                       long.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var number)
            ? number
            : null;
    }

    private static Dictionary<string, string> AnnotationsTakenBackTo(V1ObjectMeta deployment, V1ObjectMeta held)
    {
        var taken = new Dictionary<string, string>(StringComparer.Ordinal);

        // The kept names come from the Deployment first, so its revision bookkeeping survives even
        // when the ReplicaSet carries the same names.
        foreach (var (name, value) in deployment?.Annotations ?? new Dictionary<string, string>())
        {
            if (TheAnnotationsADeploymentKeeps.Contains(name))
            {
                taken[name] = value;
            }
        }

        // Every other name comes from the ReplicaSet alone: an annotation only the Deployment has
        // is dropped, because the whole map is written by the patch.
        foreach (var (name, value) in held?.Annotations ?? new Dictionary<string, string>())
        {
            if (!TheAnnotationsADeploymentKeeps.Contains(name))
            {
                taken[name] = value;
            }
        }

        return taken;
    }

    /// <summary>
    /// A blank or whitespace-only change cause reads as null, the same as an absent one.
    /// </summary>
    private static string CauseOf(IDictionary<string, string> annotations) =>
        annotations is not null &&
        annotations.TryGetValue(TheChangeCause, out var cause) &&
        !string.IsNullOrWhiteSpace(cause)
            ? cause
            : null;

    /// <summary>
    /// The timestamp is taken to be UTC whatever its Kind; a missing one becomes MinValue, so those
    /// entries sort before every dated one.
    /// </summary>
    private static DateTimeOffset CreatedAtOf(V1ObjectMeta metadata) =>
        metadata?.CreationTimestamp is { } at
            ? new DateTimeOffset(DateTime.SpecifyKind(at, DateTimeKind.Utc))
            : DateTimeOffset.MinValue;

    /// <summary>
    /// The container images named in a revision's `data`, read as JSON:
    /// a JsonElement as it stands, anything else serialised first.
    /// </summary>
    private static IReadOnlyList<string> ImagesOf(object data)
    {
        if (data is JsonElement element)
        {
            return ImagesOf(element);
        }

        // Serialising through KubernetesJson keeps the same property names the server uses, so the
        // lookup of "spec" below matches.
        using var document = JsonDocument.Parse(KubernetesJson.Serialize(data));

        return ImagesOf(document.RootElement);
    }

    private static IReadOnlyList<string> ImagesOf(JsonElement data)
    {
        // Any step that is missing or has the wrong JSON kind yields an empty list rather than
        // throwing.
        return data.ValueKind == JsonValueKind.Object &&
               data.TryGetProperty("spec", out var spec) &&
               spec.ValueKind == JsonValueKind.Object &&
               spec.TryGetProperty("template", out var template) &&
               template.ValueKind == JsonValueKind.Object &&
               template.TryGetProperty("spec", out var podSpec) &&
               podSpec.ValueKind == JsonValueKind.Object &&
               podSpec.TryGetProperty("containers", out var containers) &&
               containers.ValueKind == JsonValueKind.Array
            ? [.. containers.EnumerateArray().Select(container => container.ValueKind == JsonValueKind.Object &&
                                                                  container.TryGetProperty("image", out var image) &&
                                                                  image.ValueKind == JsonValueKind.String
                ? image.GetString()
                : string.Empty)]
            : [];
    }
}
