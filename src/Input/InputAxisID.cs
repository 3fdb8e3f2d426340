namespace Ixmeno.Input;

/// <summary>
/// Identifies a float axis of an <see cref="InputManager"/>.
/// </summary>
public enum InputAxisID {
	MouseXVelocity,
	MouseYVelocity,
	MouseWheelVelocity,
}
