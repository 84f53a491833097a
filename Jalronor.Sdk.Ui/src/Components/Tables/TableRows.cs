using System.Collections;

namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>
/// The rows a <see cref="DataTable{TItem}"/> draws, in the order drawn, each known by a stable key,
/// so a row is found by its key and a selection of places follows its rows into a later listing.
/// </summary>
public sealed class TableRows<T> : IReadOnlyList<T>
{
    private readonly T[] _rows;
    private readonly string[] _keys;
    private readonly Dictionary<string, int> _places;
    private readonly Func<T, string> _key;

    private TableRows(T[] rows, string[] keys, Func<T, string> key)
    {
        _rows = rows;
        _key = key;
        _keys = keys;
        _places = new Dictionary<string, int>(rows.Length, StringComparer.Ordinal);

        // With a key given twice, the first row carrying it is the one found.
        for (var place = 0; place < keys.Length; place++)
            _places.TryAdd(keys[place], place);
    }

    public int Count => _rows.Length;

    public T this[int place] => _rows[place];

    /// <summary>The rows of <paramref name="rows"/>, in their order, each keyed by <paramref name="key"/>.</summary>
    public static TableRows<T> Of(IEnumerable<T> rows, Func<T, string> key)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(key);

        var laid = rows.ToArray();
        return new(laid, [.. laid.Select(key)], key);
    }

    /// <summary>The place of the row keyed <paramref name="key"/>, or -1 when no row is.</summary>
    public int IndexOf(string key) => _places.TryGetValue(key, out var place) ? place : -1;

    public string KeyAt(int place) => _keys[place];

    /// <summary>The key of a row, as the listing was given it.</summary>
    internal string KeyOf(T row) => _key(row);

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_rows).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
