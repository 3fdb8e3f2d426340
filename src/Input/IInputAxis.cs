namespace Ixmeno.Input;

/// <summary>
/// An axis: its value this frame and the last.
/// </summary>
public interface IInputAxis<T> {
	T Value { get; }
	T PrevValue { get; }
}
