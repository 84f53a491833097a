using System.Collections;
using System.Collections.Generic;

namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A list copied once and never changed after: what is handed out cannot be cast back and edited.
/// </summary>
public sealed class FrozenSequence<T>(IEnumerable<T> items) : IReadOnlyList<T>
{
    private readonly T[] _items = [.. items];

    public T this[int index] => _items[index];

    public int Count => _items.Length;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
