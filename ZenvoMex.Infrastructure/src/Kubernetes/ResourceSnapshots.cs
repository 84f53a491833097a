/*
 * Turns a Kubernetes object's creation timestamp into a UTC DateTimeOffset for resource snapshots.
 */
using k8s.Models;

using ZenvoMex.Application;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

internal static partial class ResourceSnapshots
{
    /// <summary>
    /// A missing timestamp becomes the Unix epoch; SpecifyKind relabels the value as UTC without
    /// shifting it, so the offset is zero.
    /// </summary>
    private static DateTimeOffset CreatedAt(V1ObjectMeta metadata) =>
        new(DateTime.SpecifyKind(metadata.CreationTimestamp ?? DateTime.UnixEpoch, DateTimeKind.Utc));
}
