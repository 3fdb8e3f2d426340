namespace Ixmeno.Scene2D;

/// <summary>
/// Scene objects grouped by an integer bucket, each object in at most one bucket. The root runs a
/// step over them in ascending bucket order, and within a bucket in the order they were added.
/// </summary>
public class SceneBuckets<T> where T : class
{
    private readonly SortedDictionary<int, List<T>> _buckets = new();
    private readonly Dictionary<T, int> _bucketOf = new(ReferenceEqualityComparer.Instance);

    public int Count => _bucketOf.Count;

    public void Add(int bucket, T obj)
    {
        ArgumentNullException.ThrowIfNull(obj);

        _bucketOf.Add(obj, bucket);
        if (!_buckets.TryGetValue(bucket, out List<T>? list))
            _buckets.Add(bucket, list = new List<T>());
        list.Add(obj);
    }

    /// <summary>
    /// Returns false when the object is not in that bucket.
    /// </summary>
    public bool Remove(int bucket, T obj)
    {
        if (!_buckets.TryGetValue(bucket, out List<T>? list) || !list.Remove(obj))
            return false;

        _bucketOf.Remove(obj);
        if (list.Count == 0)
            _buckets.Remove(bucket);
        return true;
    }

    public bool Contains(T obj) => _bucketOf.ContainsKey(obj);

    /// <summary>
    /// Appends every object in step order to the list, so that a step can run over this snapshot
    /// while objects are added and removed.
    /// </summary>
    public void CopyTo(List<T> list)
    {
        foreach (List<T> bucket in _buckets.Values)
            list.AddRange(bucket);
    }
}
