using System;
using System.Collections.Generic;
using System.Linq;
using ListSortDirection = System.ComponentModel.ListSortDirection;

namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>
/// An immutable sort state shared by consumers that own their data separately.
/// </summary>
public sealed class TableSort
{
	/// <summary>
	/// Only the factories and the transitions below create instances, so every column name in the
	/// list is non-blank and appears only once.
	/// </summary>
	private TableSort(IReadOnlyList<SortedColumn> columns) { Columns = columns; }

	/// <summary>The sorted columns, primary first.</summary>
	public IReadOnlyList<SortedColumn> Columns { get; }

	/// <summary>Nothing sorted.</summary>
	public static TableSort None { get; } = new([]);

	/// <summary>Sorted by a single column.</summary>
	public static TableSort By(string column, ListSortDirection direction = ListSortDirection.Ascending) { ArgumentException.ThrowIfNullOrWhiteSpace(column, "column"); return new TableSort([new SortedColumn { Column = column, Direction = direction }]); }

	/// <summary>Sorted because of a header click.</summary>
	/// <param name="column">The clicked column.</param>
	/// <param name="shift">Whether shift was held.</param>
	/// <remarks>A single click sorts alone, arrowed up and then down, and cleared on a third press. With shift every column keeps its place and its direction cycles in the same way, appended after the existing ones on its first press, dropped from the sort on its third press, and clicked again after that it starts ascending from the end.</remarks>
	public TableSort Next(string column, bool shift)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(column, "column");
		// This cycles the direction: absent becomes ascending, ascending becomes descending, and
		// descending becomes null, which means dropped.
		var direction = DirectionOf(column) is null
			? (ListSortDirection?)ListSortDirection.Ascending
			: DirectionOf(column) is ListSortDirection.Ascending
				? ListSortDirection.Descending
				: null;
		// A plain click throws away every other column, so a column that was third with Shift
		// comes back first and alone.
		if (!shift) return direction is { } here ? By(column, here) : None;
		// A column pressed with Shift for the first time goes last, so it only breaks ties left by
		// the ones before it.
		if (PositionOf(column) is null) return new TableSort([.. Columns, new SortedColumn { Column = column, Direction = ListSortDirection.Ascending }]);
		// A null direction filters the clicked column out. Otherwise it is rewritten in place, so
		// its position never shifts.
		return new TableSort([.. from sorted in Columns
			where sorted.Column != column || direction is not null
			select sorted.Column == column ? sorted with { Direction = direction!.Value } : sorted]);
	}

	/// <summary>Whether <paramref name="other"/> sorts by the same columns, in the same places and directions.</summary>
	public bool SameAs(TableSort? other) => other is not null && Columns.SequenceEqual(other.Columns);

	/// <summary>One column gone from the sort, the rest keeping their place and their direction.</summary>
	public TableSort Without(string column) => PositionOf(column) is null ? this : new TableSort([.. from each in Columns where each.Column != column select each]);

	/// <summary>Where a column is climbing or falling in the sort, or null when it is not.</summary>
	public ListSortDirection? DirectionOf(string column) => Columns.FirstOrDefault(each => each.Column == column)?.Direction;

	/// <summary>Its place among the sorted columns, primary one first, or null when it is not among them.</summary>
	public int? PositionOf(string column)
	{
		// The result is one-based, so the primary column is 1. A caller can show the number
		// directly, and a null result can't be mistaken for the primary column.
		for (var place = 0; place < Columns.Count; place += 1) if (Columns[place].Column == column) return place + 1;
		return null;
	}

	/// <summary>The rows in this order, one column breaking ties after another until something distinguishes them, and the original order for the ties that nothing does. With nothing asked for, the original order.</summary>
	/// <param name="compare">Two rows against each other, by a column named by its <see cref="SortedColumn.Column"/>, returning how they compare in ascending order.</param>
	public IReadOnlyList<T> Order<T>(IEnumerable<T> rows, Func<string, T, T, int> compare)
	{
		ArgumentNullException.ThrowIfNull(rows, "rows");
		ArgumentNullException.ThrowIfNull(compare, "compare");
		// The early copy skips the comparer entirely, and the caller still gets a new list that it
		// can mutate freely.
		if (Columns.Count is 0) return new List<T>(rows);
		// The LINQ Order is a stable sort, which is why rows equal on every column keep their
		// original order.
		return new List<T>(rows
			.Order(Comparer<T>.Create((first, second) =>
			{
				foreach (var sorted in Columns)
				{
					var compared = compare(sorted.Column, first, second);
					// Descending flips the sign rather than swapping the arguments, so the
					// comparer only needs to be written for ascending order.
					if (compared != 0) return sorted.Direction is ListSortDirection.Ascending ? compared : -compared;
				}
				return 0;
			})));
	}
}
