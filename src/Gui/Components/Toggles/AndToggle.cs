/*
 * Combines several toggles into one that is on only while every one of them is on. It re-evaluates
 * whenever any of them changes and raises Toggled only when the combined result flips.
 */
namespace Ixmeno.Gui.Components.Toggles;

/// <summary>
/// On while all of its toggles are on.
/// </summary>
public class AndToggle : IToggle
{
    readonly IToggle[] _toggles;
    bool _isOn;

    public event EventHandler<EventArgs>? Toggled;

    public AndToggle(params IToggle[] toggles)
    {
        if(toggles == null)
            throw new ArgumentNullException(nameof(toggles));
        // The array is cloned, so later changes to the caller's array do not change which toggles
        // are combined.
        _toggles = (IToggle[])toggles.Clone();
        foreach(var toggle in _toggles)
            toggle.Toggled += OnToggleToggled;
        _isOn = Evaluate();
    }

    public bool IsOn => _isOn;

    bool Evaluate()
    {
        foreach(var toggle in _toggles)
        {
            if(!toggle.IsOn)
                return false;
        }
        // With no toggles the loop never runs, so an empty AndToggle is always on.
        return true;
    }

    void OnToggleToggled(object? sender, EventArgs e)
    {
        bool isOn = Evaluate();
        if(isOn != _isOn)
        {
            _isOn = isOn;
            Toggled?.Invoke(this, EventArgs.Empty);
        }
    }
}
