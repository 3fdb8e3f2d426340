namespace Ixmeno.Input;

/// <summary>
/// Identifies a 2D float axis of an <see cref="InputManager"/>; each one wraps two float axes.
/// </summary>
public enum Input2AxisID {
	MouseVelocity,
}
