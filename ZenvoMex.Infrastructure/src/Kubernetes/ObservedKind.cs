/*
 * Adapts one Kubernetes resource kind's typed list and watch calls into a single untyped shape
 * that yields ObservedState values. Of wraps the typed delegates: list results go through PageOf
 * and watch streams through Read, both using the same state mapping. Callers can then page with
 * List and follow changes with Watch without knowing the item type.
 */
using System.Runtime.CompilerServices;
using k8s;
using k8s.Models;
using ZenvoMex.Domain.Timeline;

namespace ZenvoMex.Infrastructure.Kubernetes;

internal sealed class ObservedKind
{
    public required string Name { get; init; }

    /// <summary>
    /// The string and limit pass unchanged to the wrapped list call.
    /// </summary>
    public required Func<string?, int, CancellationToken, Task<ObservedPage>> List { get; init; }

    /// <summary>
    /// The exception callback is handed straight to the wrapped watch call, and cancellation flows
    /// through to the inner stream.
    /// </summary>
    public required Func<string?, Action<Exception>, CancellationToken, IAsyncEnumerable<(WatchEventType Type, ObservedState? State, string? Version)>> Watch
    { get; init; }

    public static ObservedKind Of<TList, TItem>(string name,
        Func<string?, int, CancellationToken, Task<TList>> list,
        Func<string?, Action<Exception>, CancellationToken, IAsyncEnumerable<(WatchEventType Type, TItem Item)>> watch,
        Func<TItem, ObservedState> state)
        where TList : IItems<TItem>, IMetadata<V1ListMeta> where TItem : IMetadata<V1ObjectMeta> => new()
        {
            Name = name,
            List = async (from, limit, token) => PageOf(await list(from, limit, token).ConfigureAwait(false), state),
            Watch = (version, failed, token) => Read(watch(version, failed, token), state, token),
        };

    /// <summary>
    /// A null Items yields an empty States rather than throwing, and OfType drops any null mapping
    /// results. An empty continue token such as "" becomes null, so callers test only for null.
    /// </summary>
    internal static ObservedPage PageOf<TList, TItem>(TList list, Func<TItem, ObservedState> state)
        where TList : IItems<TItem>, IMetadata<V1ListMeta> => new()
        {
            // Preserve the order the kind serialized its items in.
            States = [.. (list.Items ?? new List<TItem>()).Select(state).OfType<ObservedState>()],
            Version = list.Metadata?.ResourceVersion,
            Continue = string.IsNullOrEmpty(list.Metadata?.ContinueProperty) ? null : list.Metadata.ContinueProperty,
        };

    // A bookmark, or an event without an object, carries a null state but still reports its version.
    internal static async IAsyncEnumerable<(WatchEventType Type, ObservedState? State, string? Version)> Read<TItem>(
        IAsyncEnumerable<(WatchEventType Type, TItem Item)> events,
        Func<TItem, ObservedState> state,
        [EnumeratorCancellation] CancellationToken token = default)
        where TItem : IMetadata<V1ObjectMeta>
    {
        // WithCancellation forwards the token, so cancelling ends the inner watch stream too.
        await foreach (var (type, item) in events.WithCancellation(token).ConfigureAwait(false))
        {
            // This is read before branching so that bookmarks still report their version; a null
            // item gives a null version.
            var version = item?.Metadata?.ResourceVersion;

            yield return type == WatchEventType.Bookmark || item is null
                ? (type, null, version)
                : (type, state(item), version);
        }
    }
}
