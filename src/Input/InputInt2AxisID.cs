namespace Ixmeno.Input;

/// <summary>
/// Identifies a 2D integer axis of an <see cref="InputManager"/>; each one wraps two integer axes.
/// </summary>
public enum InputInt2AxisID {
	CursorLocation,
}
