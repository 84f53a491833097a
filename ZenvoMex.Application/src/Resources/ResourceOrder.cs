using System.ComponentModel;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Puts resources in the order a table shows them: one column at a time, ascending or descending, over the same rows
/// every time.
///
/// <para>Comparing is all there is to it, with the one hot path there is to take into account: a table re-orders a
/// page that is already in memory, every single time its header is clicked. So there is an instance per ordering, and
/// it is asked the same thing every time rather than being made anew, and the comparison allocates nothing.</para>
/// </summary>
internal sealed class ResourceOrder : IComparer<ResourceSummaryView>
{
    /// <summary>
    /// Only these columns have orders; any other column, or an undefined direction, is refused by
    /// By.
    /// </summary>
    private static readonly ResourceColumn[] TheColumns = [ResourceColumn.Name, ResourceColumn.Namespace, ResourceColumn.Status, ResourceColumn.Age];

    /// <summary>
    /// Every pair of column and direction is built once, so By hands back the same shared instance
    /// each time.
    /// </summary>
    private static readonly IReadOnlyDictionary<(ResourceColumn Column, ListSortDirection Direction), ResourceOrder> TheOrders =
        TheColumns
            .SelectMany(column => new[] { ListSortDirection.Ascending, ListSortDirection.Descending }, (column, direction) => new ResourceOrder(column, direction))
            .ToDictionary(order => (order.Column, order.Direction));

    private ResourceOrder(ResourceColumn column, ListSortDirection direction)
    {
        Column = column;
        Direction = direction;
    }

    /// <summary>
    /// Gets the order a table starts out in: by the names, ascending.
    /// </summary>
    public static ResourceOrder ByName => By(ResourceColumn.Name, ListSortDirection.Ascending);

    /// <summary>
    /// Gets the column the resources are put in order of.
    /// </summary>
    public ResourceColumn Column { get; }

    /// <summary>
    /// Gets the direction, ascending or descending, the resources are put in order of their column in.
    /// </summary>
    public ListSortDirection Direction { get; }

    /// <summary>
    /// Turns a column and a direction into the order that puts resources in that column, that way.
    /// </summary>
    /// <param name="column">The column.</param>
    /// <param name="direction">The direction.</param>
    /// <returns>The order.</returns>
    public static ResourceOrder By(ResourceColumn column, ListSortDirection direction)
    {
        if (!TheOrders.TryGetValue((column, direction), out var order))
        {
            // Names the column as the bad argument when it is undefined, and otherwise blames the
            // direction.
            throw new ArgumentOutOfRangeException(
                Enum.IsDefined(column) ? nameof(direction) : nameof(column),
                "The order is by none of the columns, or in none of the directions.");
        }

        return order;
    }

    /// <inheritdoc />
    public int Compare(ResourceSummaryView? x, ResourceSummaryView? y)
    {
        // The same reference, or two nulls, are equal; nulls otherwise sort first whatever the
        // direction.
        if (x == y)
        {
            return 0;
        }

        if (x is null)
        {
            return -1;
        }

        if (y is null)
        {
            return 1;
        }

        // Which way around the resources go, given their column puts any two resources the same, apart: then the declared
        // order is what tells them apart, and flipping this as well would turn a descending order into an ascending one
        // again, for whichever resources it was that tied.
        var direction = Direction == ListSortDirection.Descending ? -1 : 1;
        // Name skips the column comparison, since the tie-break below is the name itself.
        var compared = Column == ResourceColumn.Name ? 0 : CompareBy(Column, x, y);

        if (compared != 0)
        {
            return direction * compared;
        }

        // Name order follows the direction; any other column breaks ties by ascending name, e.g.
        // two Failing rows are always A before B.
        return (Column == ResourceColumn.Name ? direction : 1) * ByTheName(x, y);
    }

    /// <summary>
    /// Compares two resources by one column, ascending.
    /// </summary>
    /// <param name="column">The column.</param>
    /// <param name="x">First resource.</param>
    /// <param name="y">Second resource.</param>
    /// <returns>The result of the comparison between both resources.</returns>
    public static int CompareBy(ResourceColumn column, ResourceSummaryView x, ResourceSummaryView y)
    {
        ArgumentNullException.ThrowIfNull(x);
        ArgumentNullException.ThrowIfNull(y);

        return column switch
        {
            ResourceColumn.Name => ByTheName(x, y),
            ResourceColumn.Namespace => StringComparer.OrdinalIgnoreCase.Compare(x.Namespace, y.Namespace),
            ResourceColumn.Status =>
                RankOf(x.Health) is var xRank && RankOf(y.Health) is var yRank && xRank.CompareTo(yRank) is not 0 and var worst
                    ? worst
                    : StringComparer.OrdinalIgnoreCase.Compare(x.StatusText, y.StatusText),
            ResourceColumn.Age => x.CreatedAt.CompareTo(y.CreatedAt),
            _ => throw new ArgumentOutOfRangeException(nameof(column), column, "The column is none of those of every kind."),
        };
    }

    /// <summary>
    /// Case-insensitive first so names read in order, then ordinal so names differing only in case
    /// still differ, then namespace so rows sharing a name stay in one fixed order.
    /// </summary>
    private static int ByTheName(ResourceSummaryView x, ResourceSummaryView y) =>
        StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name) is not 0 and var visible
            ? visible
            : StringComparer.Ordinal.Compare(x.Name, y.Name) is not 0 and var distinct
                ? distinct
                : StringComparer.Ordinal.Compare(x.Namespace, y.Namespace);

    private static int RankOf(ResourceHealth health) => health switch
    {
        ResourceHealth.Failing => 0,
        ResourceHealth.Warning => 1,
        ResourceHealth.Progressing => 2,
        ResourceHealth.Healthy => 3,
        _ => 4,
    };
}
