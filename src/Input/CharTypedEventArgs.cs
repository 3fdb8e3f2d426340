namespace Ixmeno.Input;

/// <summary>
/// Carries a character the keyboard received as typed text.
/// </summary>
public class CharTypedEventArgs : EventArgs {
	public char Char { get; }

	public CharTypedEventArgs(char c) {
		Char = c;
	}
}
