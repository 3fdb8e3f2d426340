namespace Ixmeno;

/// <summary>
/// A clone of an object graph: each object cloned on the way is recorded in the map, original to
/// clone, so shared references stay shared in the copy.
/// </summary>
public interface IComplexCloneable<T>
{
	/// <summary>
	/// Clones this instance, recording the clones made in <paramref name="clones" />.
	/// </summary>
	T Clone(IDictionary<object, object> clones);
}
