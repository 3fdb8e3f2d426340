namespace Ixmeno.Input;

/// <summary>
/// A control registered with an <see cref="InputManager"/> that raises its events on each Poll,
/// after the manager's state was updated.
/// </summary>
public interface IInputEventSource {
	void InvokeEvents();
}
