namespace Ixmeno.Input;

/// <summary>
/// How a <see cref="MultiInputButton"/> turns the number of its buttons that are down into one state:
/// all of them, at least one, exactly one, or none.
/// </summary>
public enum ButtonCombineMode {
	All,
	Any,
	One,
	None,
}
