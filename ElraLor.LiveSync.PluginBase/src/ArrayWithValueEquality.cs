using System.Collections;

namespace ElraLor.LiveSync.PluginBase;

public static class ArrayWithValueEquality
{
    public static ArrayWithValueEquality<T> Create<T>(params T[] items) => new(items);
}

/// <summary>
/// A read-only array that equals another when both hold equal items in the same order, so records
/// holding it keep value equality.
/// </summary>
public sealed class ArrayWithValueEquality<T> : IReadOnlyList<T>, IEquatable<ArrayWithValueEquality<T>>
{
    private readonly T[] _items;

    public ArrayWithValueEquality(IEnumerable<T> items)
    {
        _items = items.ToArray();
    }

    public int Count => _items.Length;

    public T this[int index] => _items[index];

    public bool Equals(ArrayWithValueEquality<T>? other) => other is not null && _items.SequenceEqual(other._items);

    public override bool Equals(object? obj) => Equals(obj as ArrayWithValueEquality<T>);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in _items)
        {
            hash.Add(item);
        }
        return hash.ToHashCode();
    }

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
