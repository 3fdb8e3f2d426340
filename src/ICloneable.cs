namespace Ixmeno;

/// <summary>
/// A typed <see cref="System.ICloneable" />: Clone returns the implementing type itself.
/// </summary>
public interface ICloneable<T> : ICloneable
{
	/// <summary>
	/// Creates a copy of this instance.
	/// </summary>
	new T Clone();
}
