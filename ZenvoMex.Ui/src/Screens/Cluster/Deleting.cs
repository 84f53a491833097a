/*
 * Holds one deletion: the kind, the resources, their names for the dialog, and an observed
 * progress count that starts null and that Done reads back.
 */
using Jalronor.Sdk.Ui;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>A deletion in flight.</summary>
internal sealed class Deleting
{
    /// <summary>
    /// Named is worked out once, from the resources' names, when the deletion is made.
    /// </summary>
    public static Deleting Of(ResourceKindView kind, IReadOnlyList<NamedResource> resources) => new()
    {
        Kind = kind,
        Resources = resources,
        Named = DeleteDialog.NamedOf(new Names(resources)),
    };

    public required ResourceKindView Kind { get; init; }

    public required IReadOnlyList<NamedResource> Resources { get; init; }

    public ObservedState<int?> Progress { get; } = new(null);

    /// <summary>What is deleted, as the destructive screen reads it.</summary>
    public int? Done => Progress.Value;

    public required IReadOnlyList<string> Named { get; init; }

    /// <summary>
    /// A live view over the resources that gives only their names. It indexes and enumerates the
    /// list it wraps instead of copying names out.
    /// </summary>
    private sealed class Names(IReadOnlyList<NamedResource> resources) : IReadOnlyList<string>
    {
        public int Count => resources.Count;

        public string this[int index] => resources[index].Name;

        public IEnumerator<string> GetEnumerator()
        {
            foreach (var resource in resources)
            {
                yield return resource.Name;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
