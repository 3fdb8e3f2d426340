using System.Collections.Generic;
using System.Collections.Specialized;

namespace Ixmeno.Gui.Components.DataBinding;

/// <summary>
/// A read-only list of items that reports every change through CollectionChanged: Add and Remove
/// with the index and items affected, Replace for an item set in place, Reset when the whole list
/// has changed.
/// </summary>
public interface IDataSource<T> : IReadOnlyList<T>, INotifyCollectionChanged
{
}
