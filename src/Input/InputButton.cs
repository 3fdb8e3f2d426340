namespace Ixmeno.Input;

/// <summary>
/// Base of every button. The button takes part in its manager's Poll only while someone listens:
/// the first Pressed or Released handler registers it as an event source, and removing the last
/// one unregisters it, so an unobserved button costs nothing per frame.
/// </summary>
public abstract class InputButton : IInputButton, IInputEventSource {
	private EventHandler<EventArgs>? _pressed, _released;

	public abstract bool IsDown { get; }
	public abstract bool WasDown { get; }
	/// <summary>
	/// Down this frame but not the last.
	/// </summary>
	public virtual bool WasPressed => IsDown && !WasDown;
	/// <summary>
	/// Down the last frame but not this one.
	/// </summary>
	public virtual bool WasReleased => !IsDown && WasDown;

	public event EventHandler<EventArgs> Pressed {
		add {
			bool listened = HasHandlers;
			_pressed += value;
			OnHandlersChanged(listened);
		}
		remove {
			bool listened = HasHandlers;
			_pressed -= value;
			OnHandlersChanged(listened);
		}
	}

	public event EventHandler<EventArgs> Released {
		add {
			bool listened = HasHandlers;
			_released += value;
			OnHandlersChanged(listened);
		}
		remove {
			bool listened = HasHandlers;
			_released -= value;
			OnHandlersChanged(listened);
		}
	}

	private bool HasHandlers => _pressed != null || _released != null;

	protected abstract InputManager GetInputManager();

	private void OnHandlersChanged(bool listened) {
		bool listens = HasHandlers;
		if(listens == listened)
			return;

		var im = (InputManager.IHiddenMethods)GetInputManager();
		if(listens)
			im.RegisterEventSource(this);
		else
			im.UnregisterEventSource(this);
	}

	/// <summary>
	/// Called by the manager's Poll once the new state is in, so the edges are this frame's.
	/// </summary>
	void IInputEventSource.InvokeEvents() {
		if(WasPressed)
			_pressed?.Invoke(this, EventArgs.Empty);
		if(WasReleased)
			_released?.Invoke(this, EventArgs.Empty);
	}
}
