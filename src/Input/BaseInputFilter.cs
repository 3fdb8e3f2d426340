namespace Ixmeno.Input;

/// <summary>
/// Filter that lets every value through. Both button reads go to
/// <see cref="FilterIsDownOrWasDown"/>, so a subclass that treats the current and previous state
/// alike overrides that one hook.
/// </summary>
public abstract class BaseInputFilter : IInputFilter {
	public virtual void FilterIsDown(InputButtonID id, InputButton button, ref bool isDown)
		=> FilterIsDownOrWasDown(id, button, ref isDown);

	public virtual void FilterWasDown(InputButtonID id, InputButton button, ref bool wasDown)
		=> FilterIsDownOrWasDown(id, button, ref wasDown);

	public virtual void FilterValue(InputAxisID id, InputAxis axis, ref float value) {}
	public virtual void FilterPrevValue(InputAxisID id, InputAxis axis, ref float prevValue) {}
	public virtual void FilterValue(InputIntAxisID id, InputIntAxis axis, ref int value) {}
	public virtual void FilterPrevValue(InputIntAxisID id, InputIntAxis axis, ref int prevValue) {}

	protected virtual void FilterIsDownOrWasDown(InputButtonID id, InputButton button, ref bool down) {}
}
