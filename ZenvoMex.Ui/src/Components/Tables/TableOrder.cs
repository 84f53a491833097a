namespace ZenvoMex.Ui.Components.Tables;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalronor.Sdk.Ui.Components.Tables;

// Orders a page's already-filtered rows by the shared header's sort request: each SortedColumn
// compares through the caller's own column logic with its own direction, the first-listed column
// outranking the next; no requested columns leaves the rows in the order given.
public static class TableOrder
{
    public static IReadOnlyList<T> Order<T>(this TableSort sort, IEnumerable<T> rows, Func<string, T, T, int> compare)
    {
        ArgumentNullException.ThrowIfNull(sort);
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(compare);

        var requested = sort.Columns;
        if (requested.Count == 0)
        {
            // Still copies into a new list, so callers always get a materialized snapshot rather
            // than the sequence they passed in.
            return [.. rows];
        }

        return
        [
            .. rows.Order(Comparer<T>.Create((left, right) =>
            {
                foreach (var by in requested)
                {
                    var outcome = compare(by.Column, left, right);
                    if (outcome != 0)
                    {
                        // Only a nonzero result is flipped for a descending column, so a tie falls
                        // through to the next column. For example, 3 becomes -3.
                        return by.Direction == ListSortDirection.Descending ? -outcome : outcome;
                    }
                }

                return 0;
            })),
        ];
    }
}
