/*
 * Extension helpers that remove a list's last item and add a sequence to any collection through
 * its own Add, one item at a time.
 */
namespace Ixmeno.Collections;

public static class ExtensionsCollections
{
    /// <summary>
    /// Removes the last item; an empty list throws.
    /// </summary>
    public static void RemoveLast<T>(this IList<T> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));
        if (list.Count == 0)
            throw new InvalidOperationException("The list is empty.");

        list.RemoveAt(list.Count - 1);
    }

    /// <summary>
    /// A receiver whose static type has its own AddRange, such as List or CollectionBase, calls
    /// that instead, since instance methods win over extensions.
    /// </summary>
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        if (collection == null)
            throw new ArgumentNullException(nameof(collection));
        if (items == null)
            throw new ArgumentNullException(nameof(items));

        // If an Add throws partway, the items added before it stay in the collection.
        foreach (T item in items)
            collection.Add(item);
    }
}
