namespace Ixmeno.Input;

/// <summary>
/// Base of every 2D integer axis, made of an X and a Y axis.
/// </summary>
public abstract class InputInt2Axis : IInput2Axis<int> {
	public abstract InputIntAxis X { get; }
	public abstract InputIntAxis Y { get; }

	IInputAxis<int> IInput2Axis<int>.X => X;
	IInputAxis<int> IInput2Axis<int>.Y => Y;

	protected abstract InputManager GetInputManager();
}
