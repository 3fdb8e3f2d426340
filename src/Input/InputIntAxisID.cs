namespace Ixmeno.Input;

/// <summary>
/// Identifies an integer axis of an <see cref="InputManager"/>.
/// </summary>
public enum InputIntAxisID {
	CursorXLocation,
	CursorYLocation,
}
