using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Infrastructure.Kubernetes;

// A pod's own reference when it is known, otherwise the owner's
// when the name gives one, otherwise the pod itself.
internal sealed class PodWorkloads(
    IReadOnlyDictionary<(string, string), WorkloadReference> pods,
    IReadOnlyDictionary<(string, string), WorkloadReference> owners) {

    public WorkloadReference Of(string @namespace, string pod) {
        if (pods.TryGetValue((@namespace, pod), out var reference)) {
            return reference;
        }

        // For example, the pod "web-7f9c" is looked up as the owner "web" in the same namespace.
        var cut = pod.LastIndexOf('-');

        // A dash at index 0, or no dash at all, skips the owner lookup.
        return cut > 0 && owners.TryGetValue((@namespace, pod[..cut]), out var owner)
            ? owner
            : WorkloadReference.OfPod(@namespace, pod);
    }
}
