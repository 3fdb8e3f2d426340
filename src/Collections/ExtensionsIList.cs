namespace Ixmeno.Collections;

public static class ExtensionsIList
{
    /// <summary>
    /// True when both lists have the same count and equal items at every index, under the default
    /// equality comparer.
    /// </summary>
    public static bool SequenceEqual<T>(IList<T> a, IList<T> b)
    {
        if (a == null)
            throw new ArgumentNullException(nameof(a));
        if (b == null)
            throw new ArgumentNullException(nameof(b));

        if (a.Count != b.Count)
            return false;

        var comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < a.Count; i++)
        {
            if (!comparer.Equals(a[i], b[i]))
                return false;
        }
        return true;
    }
}
