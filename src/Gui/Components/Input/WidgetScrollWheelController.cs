/*
 * Turns mouse wheel movement over a widget into changes of a float value, either applied at once
 * or animated toward a target. Smooth scrolling moves SmoothScrollTarget on each wheel tick and
 * advances the value once per frame from the widget's BeforeFrameInput event until the value
 * reaches the target. The _ignoreValueUpdates flag separates the controller's own writes from
 * outside ones. Any outside change cancels the animation and resets the target to the new value.
 */
using System.Diagnostics.CodeAnalysis;
using Ixmeno.Events;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Input;

[ReflectiveSerialization(Explicit = true)]
public class WidgetScrollWheelController : WidgetComponent
{
    bool _ignoreValueUpdates;

    IModifiableValueProvider<float> p_valueProvider;
    public IModifiableValueProvider<float> ValueProvider
    {
        get => p_valueProvider;
        [MemberNotNull(nameof(p_valueProvider))]
        set
        {
            if(value == null)
                throw new ArgumentNullException(nameof(value));
            if(p_valueProvider != value)
            {
                if(p_valueProvider != null)
                    WeakEventHandler.Unsubscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(p_valueProvider, "ValueChanged", OnValueChanged, false);
                p_valueProvider = value;
                // The immediate OnValueChanged call stops any animation aimed at the old provider
                // and syncs the target to the new value.
                WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(p_valueProvider, "ValueChanged", OnValueChanged, false);
                OnValueChanged(null, null);
            }
        }
    }

    bool p_enableSmoothScrolling;
    [Serialize(Optional = true)]
    public bool EnableSmoothScrolling
    {
        get => p_enableSmoothScrolling;
        set
        {
            if(p_enableSmoothScrolling != value)
            {
                p_enableSmoothScrolling = value;
                // Turning smoothing off mid-animation stops it where it is rather than jumping to
                // the target.
                if(!p_enableSmoothScrolling)
                    StopSmoothScrolling();
            }
        }
    }

    /// <summary>
    /// The amount that an increment adds/subtracts from the ValueProvider's value.
    /// </summary>
    [Serialize(Optional = true)]
    public float IncrementAmount { get; set; } = 1;

    /// <summary>
    /// The velocity is based in part on how far the smooth scroll target is from the current value. The closer it gets, the slower
    /// it goes. This property determines how much of that distance is traveled per second. A value of 1
    /// in this property indicates that distance per second traveled is equal to the distance.
    /// </summary>
    [Serialize(Optional = true)]
    public float SmoothVelocityFraction { get; set; } = 1;

    /// <summary>
    /// Floor on the smooth velocity, in value units per second. The default of 0 sets no floor.
    /// </summary>
    [Serialize(Optional = true)]
    public float MinSmoothVelocity { get; set; }

    public bool IsSmoothScrolling { get; private set; }
    public float SmoothScrollTarget { get; private set; }

    public WidgetScrollWheelController(IModifiableValueProvider<float> valueProvider)
    {
        if(valueProvider == null)
            throw new ArgumentNullException(nameof(valueProvider));
        ValueProvider = valueProvider;
    }

    public void CopySettingsFrom(WidgetScrollWheelController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        IncrementAmount = other.IncrementAmount;
        EnableSmoothScrolling = other.EnableSmoothScrolling;
        SmoothVelocityFraction = other.SmoothVelocityFraction;
        MinSmoothVelocity = other.MinSmoothVelocity;
    }

    protected override void OnComponentDeactivated() => StopSmoothScrolling();

    /// <summary>
    /// Entering counts as staying, so a wheel tick on the first frame over the widget is not lost.
    /// </summary>
    protected internal override bool OnMouseEntered(ref bool childReacted) => OnMouseStayed(ref childReacted);

    protected internal override bool OnMouseStayed(ref bool childReacted)
    {
        // Only the wheel's sign is used: a velocity of 3 and a velocity of 0.2 both give
        // +IncrementAmount, and 0 gives no change.
        float delta = Mathx.Sign(App.Mouse.WheelVelocity) * IncrementAmount;
        if(!delta.Equals(0) && Widget.IsInputActive)
        {
            if(ValueProvider is IRangedValueProvider<float> rangedProvider)
            {
                if(EnableSmoothScrolling)
                    SetSmoothScrollTarget(Mathx.Clamp(SmoothScrollTarget + delta, rangedProvider.MinValue, rangedProvider.MaxValue));
                else
                    ValueProvider.Value = Mathx.Clamp(ValueProvider.Value + delta, rangedProvider.MinValue, rangedProvider.MaxValue);
            }
            else
            {
                if(EnableSmoothScrolling)
                    SetSmoothScrollTarget(SmoothScrollTarget + delta);
                else
                    ValueProvider.Value += delta;
            }
        }
        return true;
    }

    void SetSmoothScrollTarget(float value)
    {
        SmoothScrollTarget = value;
        StartSmoothScrolling();
    }

    void StartSmoothScrolling()
    {
        // Subscribes only once however many ticks arrive, and takes the first step right away
        // instead of waiting for the next frame.
        if(!IsSmoothScrolling)
        {
            Widget.BeforeFrameInput += OnSmoothScroll;
            IsSmoothScrolling = true;
            OnSmoothScroll(null, null);
        }
    }

    void StopSmoothScrolling()
    {
        if(IsSmoothScrolling)
        {
            Widget.BeforeFrameInput -= OnSmoothScroll;
            IsSmoothScrolling = false;
        }
    }

    void OnSmoothScroll(object? sender, EventArgs? e)
    {
        float diff = SmoothScrollTarget - ValueProvider.Value;
        // With target 10, value 4, fraction 1, minimum 0.5 and a 0.1 s frame, the velocity is 6
        // and the step is 0.6. Near the target, the minimum takes over.
        float velocity = Mathx.Max(Mathx.Abs(diff) * SmoothVelocityFraction, MinSmoothVelocity);
        float step = velocity * (float)App.Clock.DeltaTime;
        float previous = ValueProvider.Value;
        float next = Mathx.MoveToward(previous, SmoothScrollTarget, step);
        // A step too small to change the value snaps it to the target.
        if(step > 0 && next.Equals(previous))
            next = SmoothScrollTarget;
        // The flag keeps this write from reaching OnValueChanged as an outside change, which would
        // cancel the animation.
        _ignoreValueUpdates = true;
        ValueProvider.Value = next;
        _ignoreValueUpdates = false;
        // The animation ends only on exact equality, which the snap above makes reachable.
        if(ValueProvider.Value.Equals(SmoothScrollTarget))
            StopSmoothScrolling();
    }

    void OnValueChanged(object? sender, ValueChangedEventArgs<float>? e)
    {
        if(_ignoreValueUpdates)
            return;
        // Any outside write, including one from non-smooth wheel scrolling, stops the animation
        // and makes the target follow the value.
        StopSmoothScrolling();
        SmoothScrollTarget = ValueProvider.Value;
    }
}
