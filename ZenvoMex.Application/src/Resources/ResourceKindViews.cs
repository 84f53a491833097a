using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using ResourceCategory = ZenvoMex.Contracts.Resources.ResourceCategory;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Turns a kind of resource into what the frontend offers for it.
/// </summary>
internal static class ResourceKindViews
{
    /// <summary>
    /// Describes a kind of resource.
    /// </summary>
    /// <param name="kind">The kind.</param>
    /// <returns>What the Desktop offers for it.</returns>
    public static ResourceKindView Of(ResourceKind kind) => new()
    {
        Name = kind.Name,
        Label = kind.IsCustom ? kind.Label : null,
        Group = kind.Group,
        IsCustom = kind.IsCustom,
        Category = Enum.Parse<ResourceCategory>(kind.Category.ToString()),
        IsNamespaced = kind.IsNamespaced,
        ApiVersion = kind.ApiVersion,
        ManifestKind = kind.ManifestKind,
        Scaling = Enum.Parse<ResourceScaling>(kind.Scaling.ToString()),
        Restartable = kind.Restartable,
        Revisioned = kind.Revisioned
    };

    /// <summary>
    /// Describes a collection of kinds of resource.
    /// </summary>
    /// <param name="kinds">The kinds.</param>
    /// <returns>What the Desktop offers for them.</returns>
    public static IReadOnlyList<ResourceKindView> Of(IEnumerable<ResourceKind> kinds)
    {
        // Materialises the views now, so the list does not re-run the projection each time it is
        // read.
        return [.. kinds.Select(Of)];
    }
}
