namespace Ixmeno.Input;

/// <summary>
/// Two axes read together, such as a location or a velocity.
/// </summary>
public interface IInput2Axis<T> {
	IInputAxis<T> X { get; }
	IInputAxis<T> Y { get; }
}
