namespace Ixmeno.Input;

/// <summary>
/// Base of every 2D float axis, made of an X and a Y axis.
/// </summary>
public abstract class Input2Axis : IInput2Axis<float> {
	public abstract InputAxis X { get; }
	public abstract InputAxis Y { get; }

	IInputAxis<float> IInput2Axis<float>.X => X;
	IInputAxis<float> IInput2Axis<float>.Y => Y;

	protected abstract InputManager GetInputManager();
}
