/*
 * Keeps the newest items in a first-in, first-out queue capped at Capacity and drops the oldest on
 * overflow.
 */
using System.Collections.Generic;

namespace MakerWorldMonitor;

/// <summary>Queue that keeps at most the newest 64 items.</summary>
sealed class BoundedPresentationQueue<T> : IEnumerable<T>
{
    internal const int Capacity = 64;
    private readonly Queue<T> items = new();
    internal int Count => items.Count;
    internal void Enqueue(T item)
    {
        // With 64 items already queued, enqueueing a 65th removes the oldest first, so Count stays
        // at 64.
        if (items.Count >= Capacity)
            items.Dequeue();
        items.Enqueue(item);
    }
    internal T Dequeue() => items.Dequeue();
    internal T[] ToArray() => items.ToArray();
    internal void Clear() => items.Clear();
    public System.Collections.Generic.IEnumerator<T> GetEnumerator() => items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
