/*
 * Filters a supplied list of kind views by a search string and groups the kinds that match by
 * category, keeping categories in the order they first appear. With an empty search, the first
 * kind whose name equals First is lifted out of the groups and returned on its own.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

public sealed record ListKindChoices : IQuery<KindChoices>
{
    /// <summary>
    /// Search defaults to empty, which leaves the kinds unfiltered.
    /// </summary>
    public ListKindChoices() => Search = string.Empty;

    public required IReadOnlyList<ResourceKindView> Kinds { get; init; }

    public string Search { get; init; }

    public string? First { get; init; }
}

internal sealed class ListKindChoicesHandler : IQueryHandler<ListKindChoices, KindChoices>
{
    public Task<KindChoices> HandleAsync(ListKindChoices query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        string trimmed = query.Search.Trim();
        ResourceKindView? first = null;
        List<(ResourceCategory, List<ResourceKindView>)> groups = [];
        // Maps each category to its index in groups, so a category seen again appends to its
        // existing group. For example, kinds in categories A, B, A give two groups: A with two
        // kinds, then B.
        Dictionary<ResourceCategory, int> located = [];

        foreach (ResourceKindView kind in query.Kinds)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (trimmed.Length > 0 && !kind.ManifestKind.Contains(trimmed, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (trimmed.Length == 0 && first is null && kind.Name == query.First)
            {
                first = kind;
                continue;
            }

            if (!located.TryGetValue(kind.Category, out int index))
            {
                index = groups.Count;
                located[kind.Category] = index;
                groups.Add((kind.Category, []));
            }

            groups[index].Item2.Add(kind);
        }

        return Task.FromResult(new KindChoices { First = first, Groups = [.. groups.Select(group => new KindChoiceGroup
        {
            Category = group.Item1,
            Kinds = group.Item2
        })] });
    }
}
