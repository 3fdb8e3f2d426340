namespace Ixmeno.Input;

/// <summary>
/// Base of every float axis; it converts to its current value, so an axis can stand where a float
/// is expected.
/// </summary>
public abstract class InputAxis : IInputAxis<float> {
	public abstract float Value { get; }
	public abstract float PrevValue { get; }

	protected abstract InputManager GetInputManager();

	public static implicit operator float(InputAxis axis) => axis.Value;
}
