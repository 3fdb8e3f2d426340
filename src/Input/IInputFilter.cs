namespace Ixmeno.Input;

/// <summary>
/// Set as an <see cref="InputManager.InputFilter"/> to rewrite what every control of that manager
/// reports: each read passes the device's value by reference for the filter to change.
/// </summary>
public interface IInputFilter {
	void FilterIsDown(InputButtonID id, InputButton button, ref bool isDown);
	void FilterWasDown(InputButtonID id, InputButton button, ref bool wasDown);
	void FilterValue(InputAxisID id, InputAxis axis, ref float value);
	void FilterPrevValue(InputAxisID id, InputAxis axis, ref float prevValue);
	void FilterValue(InputIntAxisID id, InputIntAxis axis, ref int value);
	void FilterPrevValue(InputIntAxisID id, InputIntAxis axis, ref int prevValue);
}
