/*
 * Searches a sequence for the first item a predicate accepts, in the Try pattern: a bool tells
 * whether one was found and the item comes back through an out parameter.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ixmeno.Collections;

public static class Algorithms
{
    /// <summary>
    /// Gives the first item, in enumeration order, that matches.
    /// </summary>
    public static bool TryFind<T>(IEnumerable<T> source, Predicate<T> match, [MaybeNullWhen(false)] out T found)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));
        if (match == null)
            throw new ArgumentNullException(nameof(match));

        foreach (T item in source)
        {
            if (match(item))
            {
                found = item;
                return true;
            }
        }
        // An empty source or no match leaves found as the type's default, which
        // MaybeNullWhen(false) signals to callers.
        found = default;
        return false;
    }
}
