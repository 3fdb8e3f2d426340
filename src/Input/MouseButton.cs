namespace Ixmeno.Input;

/// <summary>
/// A mouse button, in the order of the mouse block of <see cref="InputButtonID"/>.
/// </summary>
public enum MouseButton {
	Left,
	Right,
	Middle,
	X1,
	X2,
}
