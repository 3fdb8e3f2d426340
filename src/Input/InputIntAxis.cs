namespace Ixmeno.Input;

/// <summary>
/// Base of every integer axis; it converts to its current value, so an axis can stand where an int
/// is expected.
/// </summary>
public abstract class InputIntAxis : IInputAxis<int> {
	public abstract int Value { get; }
	public abstract int PrevValue { get; }

	protected abstract InputManager GetInputManager();
}
