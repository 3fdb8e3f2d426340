using Ixmeno.Events;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Audio;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Gui.Components.Toggles;
using Ixmeno.Input;
using Ixmeno.Serialization;
using Ixmeno.Timing;

namespace Ixmeno.Gui;

/// <summary>
/// A simple push button widget.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class Button : DynamicWidget, ITrigger, IModifiableTextProvider
{

    #region Fields
    private static Button p_default;
    #endregion

    #region Properties
    /// <summary>
    /// The default button.
    /// </summary>
    public static Button Default
    {
        get
        {

            // Built on first read. Buttons copy settings only when constructed, so assigning a new
            // Default affects only buttons created afterwards with the parameterless constructor.
            if (p_default == null)
            {

                // Passing null skips copying. The parameterless constructor would read Default
                // again and recurse.
                p_default = new Button(null);
                // Base widget settings are copied first, and the per-state text settings below
                // override whatever that copy set.
                p_default.CopySettingsFrom(DynamicWidget.Default);
                p_default.StateNormalTextRenderer.Font = Font.Default;
                p_default.StateNormalTextRenderer.Color = Color.White;
                p_default.StateNormalTextRenderer.BackgroundColor = Color.Zero;
                p_default.StateNormalTextRenderer.FontSize = 16;
                p_default.StateNormalTextRenderer.FontStyle = Graphics.Text.FontStyle.Regular;
                p_default.StateNormalTextRenderer.HAlignment = HAlignment.Center;
                p_default.StateNormalTextRenderer.VAlignment = VAlignment.Center;
                p_default.StateNormalTextRenderer.OversizeMode = OversizeMode.Wrap;
                p_default.StateNormalTextRenderer.XmlFormatting = false;

                p_default.StateHighlightedTextRenderer.Font = Font.Default;
                p_default.StateHighlightedTextRenderer.Color = Color.White;
                p_default.StateHighlightedTextRenderer.BackgroundColor = Color.Zero;
                p_default.StateHighlightedTextRenderer.FontSize = 16;
                p_default.StateHighlightedTextRenderer.FontStyle = Graphics.Text.FontStyle.Regular;
                p_default.StateHighlightedTextRenderer.HAlignment = HAlignment.Center;
                p_default.StateHighlightedTextRenderer.VAlignment = VAlignment.Center;
                p_default.StateHighlightedTextRenderer.OversizeMode = OversizeMode.Wrap;
                p_default.StateHighlightedTextRenderer.XmlFormatting = false;

                p_default.StatePressedTextRenderer.Font = Font.Default;
                p_default.StatePressedTextRenderer.Color = Color.White;
                p_default.StatePressedTextRenderer.BackgroundColor = Color.Zero;
                p_default.StatePressedTextRenderer.FontSize = 16;
                p_default.StatePressedTextRenderer.FontStyle = Graphics.Text.FontStyle.Regular;
                p_default.StatePressedTextRenderer.HAlignment = HAlignment.Center;
                p_default.StatePressedTextRenderer.VAlignment = VAlignment.Center;
                p_default.StatePressedTextRenderer.OversizeMode = OversizeMode.Wrap;
                p_default.StatePressedTextRenderer.XmlFormatting = false;

                p_default.StateDisabledTextRenderer.Font = Font.Default;
                // The disabled state differs from the other states only by its grey text.
                p_default.StateDisabledTextRenderer.Color = new Color(0.5f, 0.5f, 0.5f);
                p_default.StateDisabledTextRenderer.BackgroundColor = Color.Zero;
                p_default.StateDisabledTextRenderer.FontSize = 16;
                p_default.StateDisabledTextRenderer.FontStyle = Graphics.Text.FontStyle.Regular;
                p_default.StateDisabledTextRenderer.HAlignment = HAlignment.Center;
                p_default.StateDisabledTextRenderer.VAlignment = VAlignment.Center;
                p_default.StateDisabledTextRenderer.OversizeMode = OversizeMode.Wrap;
                p_default.StateDisabledTextRenderer.XmlFormatting = false;

                // Holding does not repeat clicks by default. The repeat intervals take effect only
                // if Holdable is turned on.
                p_default.ClickController.Holdable = false;
                p_default.ClickController.HoldInitialRepeatInterval = (Time)0.3f;
                p_default.ClickController.HoldRepeatInterval = (Time)0.05f;
                p_default.ClickController.DoubleClickMaxInterval = (Time)0.5f;

            }
            return p_default;

        }
        set
        {
            // Assigning null makes the next read rebuild the built-in default.
            p_default = value;
        }
    }
    #endregion

    /// <summary>
    /// Called when this button is clicked or triggered by a hotkey.
    /// </summary>
    public event EventHandler<EventArgs> Clicked
    {
        add
        {
            ClickController.Clicked += value;
        }
        remove
        {
            ClickController.Clicked -= value;
        }
    }

    /// <summary>
    /// Called when this button is double-clicked.
    /// </summary>
    public event EventHandler<EventArgs> DoubleClicked
    {
        add
        {
            ClickController.DoubleClicked += value;
        }
        remove
        {
            ClickController.DoubleClicked -= value;
        }
    }

    /// <summary>
    /// Triggered shares its subscriber list with Clicked, which lives on ClickController.
    /// </summary>
    event EventHandler<EventArgs> ITrigger.Triggered
    {
        add => Clicked += value;
        remove => Clicked -= value;
    }

    #region Components
    /// <summary>
    /// Drawn when the button is in the normal state.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetTextRenderer StateNormalTextRenderer
    {
        get;
    }

    /// <summary>
    /// Drawn when the button is in the highlighted state.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetTextRenderer StateHighlightedTextRenderer
    {
        get;
    }

    /// <summary>
    /// Drawn when the button is in the pressed state.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetTextRenderer StatePressedTextRenderer
    {
        get;
    }

    /// <summary>
    /// Drawn when the button is in the disabled state.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetTextRenderer StateDisabledTextRenderer
    {
        get;
    }

    /// <summary>
    /// Watches for input events and fires the <see cref="Clicked"/> event when they occur.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetClickController ClickController
    {
        get;
    }

    /// <summary>
    /// Plays an audio clip when the button is clicked.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetTriggeredAudio ClickAudio
    {
        get;
    }
    #endregion

    #region Processors
    private string p_text = "";

    /// <inheritdoc cref="TextProvider"/>
    /// <remarks>
    /// This is an alias for setting the text from the provider.
    /// </remarks>
    [Serialize(Optional = true)]
    public string Text
    {
        get => p_text;
        set
        {
            // Null is rejected, but the empty string is allowed. Setting the current value does
            // nothing and raises no event.
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (value != p_text)
            {

                string oldValue = p_text;
                // All four state renderers get the same text, so the label does not change when
                // the input state changes.
                StateNormalTextRenderer.Text = value;
                StateHighlightedTextRenderer.Text = value;
                StatePressedTextRenderer.Text = value;
                StateDisabledTextRenderer.Text = value;
                // Stored before TextChanged is raised, so handlers that read Text see the new
                // value.
                p_text = value;
                TextChanged?.Invoke(this, new(oldValue, Text));

            }
        }
    }
    #endregion

    ITextProvider p_textProvider;
    /// <summary>
    /// Controls the button's text via a text provider.
    /// </summary>
    [Serialize(Optional = true)]
    public ITextProvider TextProvider
    {
        get => p_textProvider;
        set
        {

            if (value != p_textProvider)
            {

                if (p_textProvider != null)
                {
                    // The old provider is detached first, so it no longer drives this button's
                    // text once replaced.
                    WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<string>>(p_textProvider, nameof(TextChanged), OnProvidedTextChanged);
                }
                p_textProvider = value;
                if (p_textProvider != null)
                {

                    WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<string>>(p_textProvider, nameof(TextChanged), OnProvidedTextChanged);
                    // Subscribing only catches later changes, so the current text is pulled right
                    // away. Setting the provider to null keeps the last text.
                    Text = p_textProvider.Text;
                }

            }
        }
    }
    /// <inheritdoc cref="ITextProvider.TextChanged" />
    public event EventHandler<ValueChangedEventArgs<string>> TextChanged;

    /// <summary>
    /// The hotkey with which to trigger this button from the keyboard or a controller.
    /// </summary>
    [Serialize(Optional = true)]
    public IInputButton Hotkey
    {
        get => InputStateController.Hotkey;
        set => InputStateController.Hotkey = value;
    }

    /// <summary>
    /// True if the button was clicked this frame, or false if it was not.
    /// </summary>
    public bool WasClicked
    {
        get => ClickController.WasClicked;
        set => ClickController.WasClicked = value;
    }

    /// <summary>
    /// True if the button was double-clicked this frame, or false if it was not.
    /// </summary>
    public bool WasDoubleClicked => ClickController.WasDoubleClicked;

    #region Constructors
    /// <summary>
    /// Initializes a new instance of this class, with the default settings.
    /// </summary>
    /// <param name="copySettingsFrom">
    /// A button to copy settings from (might be null).
    /// </param>
    public Button(Button copySettingsFrom) : base(null)
    {

        // Renderers are created before the toggles and the size provider below, which refer to
        // them.
        StateNormalTextRenderer = new(StateNormalNineSlice);
        Components.Add(StateNormalTextRenderer);
        StateHighlightedTextRenderer = new(StateNormalNineSlice);
        Components.Add(StateHighlightedTextRenderer);
        StatePressedTextRenderer = new(StateNormalNineSlice);
        Components.Add(StatePressedTextRenderer);
        StateDisabledTextRenderer = new(StateNormalNineSlice);
        Components.Add(StateDisabledTextRenderer);

        // Each renderer is shown for its own set of input states. A hotkey press shows the same
        // look as a mouse press.
        ComponentToggles[StateNormalTextRenderer] = new InputStateToggle(InputStateController, InputState.Normal | InputState.Inactive);
        ComponentToggles[StateHighlightedTextRenderer] = new InputStateToggle(InputStateController, InputState.Highlighted);
        ComponentToggles[StatePressedTextRenderer] = new InputStateToggle(InputStateController, InputState.Pressed | InputState.HotkeyPressed);
        ComponentToggles[StateDisabledTextRenderer] = new InputStateToggle(InputStateController, InputState.Disabled | InputState.InactiveDisabled);

        // Shares InputStateController with the toggles, which also holds Hotkey, so clicks follow
        // the same state that drives the look.
        ClickController = new(InputStateController);
        Components.Add(ClickController);
        ClickAudio = new(this);
        Components.Add(ClickAudio);

        // Desired size is the largest nine-slice plus the largest text renderer. Nine-slices at
        // most 12 by 10 and text at most 40 by 16 give 52 by 26.
        AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add, new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, StateNormalNineSlice, StateHighlightedNineSlice, StatePressedNineSlice, StateDisabledNineSlice), new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, StateNormalTextRenderer, StateHighlightedTextRenderer, StatePressedTextRenderer, StateDisabledTextRenderer));

        // Copied last so the settings land on components that already exist.
        if (copySettingsFrom != null)
        {
            CopySettingsFrom(copySettingsFrom);
        }

    }

    /// <summary>
    /// Initializes a new instance of this class, using the default settings.
    /// </summary>
    public Button() : this(Default)
    {
    }
    #endregion

    #region Methods
    /// <summary>
    /// Copies the settings from another button. This is also called by the constructor.
    /// </summary>
    /// <param name="other">
    /// The other button to copy settings from.
    /// </param>
    public void CopySettingsFrom(Button other)
    {

        if (other == null) throw new ArgumentNullException(nameof(other));
        // Base settings go through base.CopySettingsFrom. The lambda handles this class's own
        // components and text.
        DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
        {

            StateNormalTextRenderer.CopySettingsFrom(other.StateNormalTextRenderer);
            StateHighlightedTextRenderer.CopySettingsFrom(other.StateHighlightedTextRenderer);
            StatePressedTextRenderer.CopySettingsFrom(other.StatePressedTextRenderer);
            StateDisabledTextRenderer.CopySettingsFrom(other.StateDisabledTextRenderer);
            ClickController.CopySettingsFrom(other.ClickController);
            ClickAudio.CopySettingsFrom(other.ClickAudio);
            // Text is copied before TextProvider. When the other button has a provider, assigning
            // it overwrites Text with the provider's current text.
            Text = other.Text;
            TextProvider = other.TextProvider;

        });

    }

    void OnProvidedTextChanged(object sender, ValueChangedEventArgs<string> e)
    {

        Text = e.NewValue;

    }
    #endregion

}
