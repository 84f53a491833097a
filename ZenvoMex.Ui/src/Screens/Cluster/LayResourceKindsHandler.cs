using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Ui.Components.Trees;
using ZenvoMex.Contracts.Resources;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>Organizes the kind list into labelled, tree-ready category branches.</summary>
/// <remarks>Categories keep the order in which they first appear in the kind list. An unchanged kind list
/// reuses the previous layout. Built-in kinds borrow their localized label from the screen's string
/// resources; other kinds keep their own label, and custom kinds get grouped under the API group they
/// belong to.</remarks>
internal sealed class LayResourceKindsHandler(IStringLocalizer<ClusterScreen> text)
    : IQueryHandler<LayResourceKinds, ResourceKindsLayout>
{
    /// <inheritdoc/>
    public Task<ResourceKindsLayout> HandleAsync(LayResourceKinds query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Kinds, nameof(query));

        var kinds = query.Kinds;
        var before = query.Before;

        // An unchanged kind list, compared element by element in order, returns the previous
        // layout flagged Same; Gone is emptied so removals already reported are not reported
        // again.
        if (before is not null && before.Kinds.SequenceEqual(kinds))
        {
            return Task.FromResult(before with { Same = true, Gone = [] });
        }

        var labels = new Dictionary<string, string>(kinds.Count, StringComparer.Ordinal);
        var named = new Dictionary<string, ResourceKindView>(kinds.Count, StringComparer.Ordinal);

        foreach (var kind in kinds)
        {
            // Label precedence is the localized built-in label, then the kind's own label, then
            // its name. A duplicate name keeps the last entry's label and view.
            labels[kind.Name] = KindLabels.BuiltIn(text, kind.Name) ?? kind.Label ?? kind.Name;
            named[kind.Name] = kind;
        }

        // Only custom kinds that vanished since the previous layout are listed; built-in kinds are
        // never reported gone. With no previous layout the list is empty.
        var gone = before?.Kinds
            .Where(kind => kind.IsCustom && !named.ContainsKey(kind.Name))
            .Select(kind => kind.Name).ToList() ?? [];

        return Task.FromResult(new ResourceKindsLayout
        {
            Kinds = kinds,
            Branches = kinds
                .GroupBy(kind => kind.Category)
                .Select(category => BranchOf(category, labels))
                .ToList(),
            Labels = labels,
            Named = named,
            Gone = gone,
        });
    }

    private TreeItem BranchOf(IGrouping<ResourceCategory, ResourceKindView> category, Dictionary<string, string> labels)
    {
        var branch = new TreeItem
        {
            Key = ClusterScreen.BranchOf(category.Key),
            Label = KindLabels.Category(text, category.Key),
            Icon = "nodes/folder",
        };

        // Only the custom-resources category gets an extra level, one folder per API group,
        // labelled with the raw group key.
        branch = branch with { Children = category.Key is not ResourceCategory.Custom
            ? category.Select(kind => LeafOf(kind, labels)).ToList()
            : category.GroupBy(kind => kind.Group).Select(group => new TreeItem
            {
                Key = ClusterScreen.BranchOfGroup(group.Key),
                Label = group.Key,
                Icon = "nodes/folder",
                Children = group.Select(kind => LeafOf(kind, labels)).ToList(),
            }).ToList() };

        return branch;
    }

    private static TreeItem LeafOf(ResourceKindView kind, Dictionary<string, string> labels) => new()
    {
        Key = kind.Name,
        Label = labels[kind.Name],
    };
}
