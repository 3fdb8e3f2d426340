namespace Ixmeno.Input;

/// <summary>
/// A button: its state this frame and the last, and events for its press and release edges.
/// </summary>
public interface IInputButton {
	bool IsDown { get; }
	bool WasDown { get; }
	bool WasPressed { get; }
	bool WasReleased { get; }

	event EventHandler<EventArgs> Pressed;
	event EventHandler<EventArgs> Released;
}
