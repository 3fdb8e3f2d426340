using Ixmeno.Events;
using Ixmeno.Serialization;
using Ixmeno.Timing;

namespace Ixmeno.Gui.Components.Input;

/// <summary>
/// Turns the input states of a state controller into clicks: a mouse press released over the
/// widget, or a hotkey press released. A holdable widget clicks as soon as it is pressed and then
/// repeats while it stays pressed. Two clicks within DoubleClickMaxInterval also make a double
/// click. A root that is an <see cref="ISimultaneousClickPreventer"/> lets only one click through
/// per frame.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetClickController : WidgetComponent, ITrigger
{
    readonly WidgetInputStateController _stateController;
    readonly Repeater _holdRepeater = new Repeater(Time.Zero, Time.Zero);
    Time? _lastClickTime;
    bool _isHoldRepeating;

    /// <summary>
    /// Raised on each click, from the mouse, the hotkey or a hold repeat.
    /// </summary>
    public event EventHandler<EventArgs>? Clicked;

    /// <summary>
    /// Raised after the click that completes a double click.
    /// </summary>
    public event EventHandler<EventArgs>? DoubleClicked;

    event EventHandler<EventArgs> ITrigger.Triggered
    {
        add => Clicked += value;
        remove => Clicked -= value;
    }

    /// <summary>
    /// True from a click until the start of the next frame's input.
    /// </summary>
    public bool WasClicked { get; set; }

    /// <summary>
    /// True from a double click until the start of the next frame's input.
    /// </summary>
    public bool WasDoubleClicked { get; private set; }

    /// <summary>
    /// True to click when pressed and to repeat the click while held, instead of clicking when
    /// released.
    /// </summary>
    [Serialize(Optional = true)]
    public bool Holdable { get; set; }

    /// <summary>
    /// How long a holdable widget is held before its first repeat.
    /// </summary>
    [Serialize(Optional = true)]
    public Time HoldInitialRepeatInterval { get; set; }

    /// <summary>
    /// The time between repeats after the first one.
    /// </summary>
    [Serialize(Optional = true)]
    public Time HoldRepeatInterval { get; set; }

    /// <summary>
    /// The longest time between two clicks that still counts as a double click.
    /// </summary>
    [Serialize(Optional = true)]
    public Time DoubleClickMaxInterval { get; set; }

    public WidgetClickController(WidgetInputStateController stateController)
    {
        if(stateController == null)
            throw new ArgumentNullException(nameof(stateController));
        _stateController = stateController;
        _stateController.StateChanged += OnStateChanged;
    }

    public void CopySettingsFrom(WidgetClickController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        Holdable = other.Holdable;
        HoldInitialRepeatInterval = other.HoldInitialRepeatInterval;
        HoldRepeatInterval = other.HoldRepeatInterval;
        DoubleClickMaxInterval = other.DoubleClickMaxInterval;
    }

    protected override void OnComponentActivated() => Widget!.BeforeFrameInput += OnBeforeFrameInput;

    protected override void OnComponentDeactivated()
    {
        Widget!.BeforeFrameInput -= OnBeforeFrameInput;
        _isHoldRepeating = false;
        WasClicked = false;
        WasDoubleClicked = false;
    }

    void OnBeforeFrameInput(object? sender, EventArgs e)
    {
        // The flags of the last frame are cleared before this frame's input can set them again.
        WasClicked = false;
        WasDoubleClicked = false;
        if(_isHoldRepeating && _holdRepeater.Tick(App.Clock.Time))
            Click();
    }

    void OnStateChanged(object? sender, ValueChangedEventArgs<InputState> e)
    {
        if(!IsActive)
            return;
        bool wasPressed = IsPressedState(e.OldValue);
        bool isPressed = IsPressedState(e.NewValue);
        if(Holdable)
        {
            if(isPressed && !wasPressed)
            {
                Click();
                _holdRepeater.InitialInterval = HoldInitialRepeatInterval;
                _holdRepeater.RepeatInterval = HoldRepeatInterval;
                _holdRepeater.Reset();
                // The first tick only notes the time, so the repeats count from the press.
                _holdRepeater.Tick(App.Clock.Time);
                _isHoldRepeating = true;
            }
            else if(!isPressed)
                _isHoldRepeating = false;
        }
        else
        {
            // A mouse press ends as a click only when released over the widget, which takes it
            // from pressed to highlighted; leaving the widget first takes it to normal. A hotkey
            // press ends as a click unless the widget was disabled meanwhile.
            if(e.OldValue == InputState.Pressed && e.NewValue == InputState.Highlighted)
                Click();
            else if(e.OldValue == InputState.HotkeyPressed && (e.NewValue & (InputState.Normal | InputState.Highlighted | InputState.Pressed)) != 0)
                Click();
        }
    }

    static bool IsPressedState(InputState state) => (state & (InputState.Pressed | InputState.HotkeyPressed)) != 0;

    void Click()
    {
        if(Root is ISimultaneousClickPreventer preventer)
        {
            if(preventer.AlreadyClickedThisFrame)
                return;
            preventer.AlreadyClickedThisFrame = true;
        }

        Time now = App.Clock.Time;
        bool isDoubleClick = _lastClickTime.HasValue && now - _lastClickTime.Value <= DoubleClickMaxInterval;
        // A double click starts the count again, so a third quick click is a single one.
        _lastClickTime = isDoubleClick ? null : now;

        WasClicked = true;
        Clicked?.Invoke(this, EventArgs.Empty);
        if(isDoubleClick)
        {
            WasDoubleClicked = true;
            DoubleClicked?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Implemented by a GUI root to let only one click happen per frame: the first click sets the
    /// flag, and the root clears it after each input pass.
    /// </summary>
    public interface ISimultaneousClickPreventer
    {
        bool AlreadyClickedThisFrame { get; set; }
    }
}
