namespace Ixmeno.Collections;

/// <summary>
/// A binary min-heap: Peek and Dequeue give the smallest item under Comparer. Items that compare
/// equal come out in no fixed order.
/// </summary>
public class MinQueue<T>
{
    private readonly List<T> _heap = new();
    private IComparer<T> _comparer;

    /// <summary>
    /// Setting a new comparer rebuilds the heap, so items already queued follow the new order.
    /// </summary>
    public IComparer<T> Comparer
    {
        get => _comparer;
        set
        {
            _comparer = value ?? throw new ArgumentNullException(nameof(value));
            Heapify();
        }
    }

    public int Count => _heap.Count;

    public MinQueue() : this(Comparer<T>.Default)
    {
    }

    public MinQueue(IComparer<T> comparer)
    {
        _comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
    }

    public void Enqueue(T item)
    {
        _heap.Add(item);
        SiftUp(_heap.Count - 1);
    }

    public T Dequeue()
    {
        T min = Peek();
        // The last item fills the root slot and sinks to its place.
        int last = _heap.Count - 1;
        _heap[0] = _heap[last];
        _heap.RemoveAt(last);
        if (_heap.Count > 1)
            SiftDown(0);
        return min;
    }

    public T Peek()
    {
        if (_heap.Count == 0)
            throw new InvalidOperationException("The queue is empty.");
        return _heap[0];
    }

    public void Clear()
    {
        _heap.Clear();
    }

    /// <summary>
    /// Removes every item that matches and returns how many were removed.
    /// </summary>
    public int RemoveWhere(Predicate<T> match)
    {
        if (match == null)
            throw new ArgumentNullException(nameof(match));

        int removed = _heap.RemoveAll(match);
        if (removed > 0)
            Heapify();
        return removed;
    }

    private void Heapify()
    {
        for (int i = _heap.Count / 2 - 1; i >= 0; i--)
            SiftDown(i);
    }

    private void SiftUp(int index)
    {
        T item = _heap[index];
        while (index > 0)
        {
            int parent = (index - 1) / 2;
            if (_comparer.Compare(item, _heap[parent]) >= 0)
                break;
            _heap[index] = _heap[parent];
            index = parent;
        }
        _heap[index] = item;
    }

    private void SiftDown(int index)
    {
        int count = _heap.Count;
        T item = _heap[index];
        while (true)
        {
            int child = index * 2 + 1;
            if (child >= count)
                break;
            // The smaller of the two children moves up.
            if (child + 1 < count && _comparer.Compare(_heap[child + 1], _heap[child]) < 0)
                child++;
            if (_comparer.Compare(_heap[child], item) >= 0)
                break;
            _heap[index] = _heap[child];
            index = child;
        }
        _heap[index] = item;
    }
}
