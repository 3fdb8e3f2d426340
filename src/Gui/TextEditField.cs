/*
 * Builds an editable text box as a scroll box that wraps one inner TextFieldWidget. The inner
 * widget owns the text string and the components for rendering, caret and selection drawing, mouse
 * and keyboard selection, editing, clipboard and focus. The outer class mostly forwards those
 * components as properties and links them to scrolling: both text renderers take their draw offset
 * from the negated scroll bar values, and selection changes schedule a scroll that brings the
 * caret into view. Focus events from the inner widget's focus controller drive two optional
 * behaviours: enabling the keyboard IME over the field's pixel rectangle, and installing a root
 * input filter that hides most other keys while editing. Lazily built static instances, one per
 * style, act as templates that new fields copy their settings from at construction.
 */
#region

using System;
using System.Runtime.CompilerServices;
using Ixmeno.Events;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Audio;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Focus;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Gui.Components.Toggles;
using Ixmeno.Gui.Components.Values;
using Ixmeno.Input;
using Ixmeno.Serialization;
using Ixmeno.Timing;
using Ixmeno.Windows;
using Keyboard=Ixmeno.Input.Keyboard;
using Vector2=Ixmeno.Geometry.Vector2;

#endregion

namespace Ixmeno.Gui
{
    [ReflectiveSerialization(Explicit = true)]
    public class TextEditField: ScrollBox,
                                IModifiableTextProvider,
                                ITextEditProperties
    {
        /// <summary>
        /// Subscriptions are forwarded to the inner widget's event. Handlers therefore receive the
        /// inner TextFieldWidget as sender, not this field, and they fire only when the stored text
        /// actually changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<string>> TextChanged
        {
            add { this.InternalTextField.TextChanged += value; }
            remove { this.InternalTextField.TextChanged -= value; }
        }


        /// <summary>
        /// Gets the inner widget that holds the text and its editing components.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public TextFieldWidget InternalTextField { get; }

        /// <summary>
        /// This and the following component properties pass straight through to the inner widget,
        /// so changing them changes the inner components directly; this class keeps no separate
        /// copy.
        /// </summary>
        public WidgetTextRenderer StateEnabledTextRenderer
        {
            get => this.InternalTextField.StateEnabledTextRenderer;
        }

        public WidgetTextRenderer StateDisabledTextRenderer
        {
            get => this.InternalTextField.StateDisabledTextRenderer;
        }

        public WidgetInputStateCursors Cursors
        {
            get => this.InternalTextField.Cursors;
        }

        public WidgetMouseFocusController FocusController
        {
            get => this.InternalTextField.FocusController;
        }

        public TextSelectionProvider TextSelection
        {
            get => this.InternalTextField.TextSelection;
        }

        public WidgetMouseTextSelector MouseTextSelector
        {
            get => this.InternalTextField.MouseTextSelector;
        }

        public WidgetKeyboardTextSelector KeyboardTextSelector
        {
            get => this.InternalTextField.KeyboardTextSelector;
        }

        public WidgetTextSelectionRenderer TextSelectionRenderer
        {
            get => this.InternalTextField.TextSelectionRenderer;
        }

        public WidgetTextCaretRenderer TextCaretRenderer
        {
            get => this.InternalTextField.TextCaretRenderer;
        }

        public WidgetTextEditController TextEditController
        {
            get => this.InternalTextField.TextEditController;
        }

        public WidgetTextClipboardController ClipboardController
        {
            get => this.InternalTextField.ClipboardController;
        }

        /// <summary>
        /// Reads and writes go to the inner widget, so assigned text is filtered and truncated
        /// there. Reading it back can return a shorter string than the one written.
        /// </summary>
        public string Text
        {
            get => this.InternalTextField.Text;
            set => this.InternalTextField.Text = value;
        }

        /// <summary>
        /// Setting this below the current text length trims the text through the inner widget,
        /// which raises TextChanged.
        /// </summary>
        public int MaxTextLength
        {
            get => this.InternalTextField.MaxTextLength;
            set => this.InternalTextField.MaxTextLength = value;
        }

        /// <summary>
        /// Whether to automatically enable the IME when we gain focus and disable it when we lose it.
        /// </summary>
        public bool AutoEnableIME { get; set; } = true;

        /// <summary>
        /// Write-only: the same mask goes to both the enabled and the disabled renderer, so the
        /// text looks masked in either input state. To check the current mask, read it from the
        /// renderers.
        /// </summary>
        public CharacterMask CharacterMask
        {
            set
            { 
                this.StateEnabledTextRenderer.CharacterMask = value;
                this.StateDisabledTextRenderer.CharacterMask = value;
            }
        }

        /// <summary>
        /// Backing field for the single-line template; while it is null, the next read of
        /// DefaultSingleLine builds a new one.
        /// </summary>
        private static TextEditField p_defaultSingleLine;

        /// <summary>
        /// Template used by the SingleLine style. On first read it is built with a null copy
        /// source, so building it does not recurse into this getter. It then gets the ScrollBox and
        /// TextFieldWidget defaults, a height of 28 and both scroll bars hidden. The setter only
        /// swaps the static reference, so fields already constructed are not touched.
        /// </summary>
        public static TextEditField DefaultSingleLine
        {
            get
            {
                if (TextEditField.p_defaultSingleLine == null)
                {
                    TextEditField.p_defaultSingleLine = new TextEditField(null);
                    TextEditField.p_defaultSingleLine.CopySettingsFrom(ScrollBox.Default);
                    TextEditField.p_defaultSingleLine.Height = 28;
                    TextEditField.p_defaultSingleLine.InternalTextField.CopySettingsFrom(TextFieldWidget.Default);
                    // Both bars are set never to show and are also deactivated, so neither appears
                    // on a single-line field.
                    TextEditField.p_defaultSingleLine.ScrollBarController.ShowVertical =
                        ScrollBarShowMode.Never;
                    TextEditField.p_defaultSingleLine.ScrollBarController.ShowHorizontal =
                        ScrollBarShowMode.Never;
                    TextEditField.p_defaultSingleLine.HorizontalScrollBar.SelfActive =
                        false;
                    TextEditField.p_defaultSingleLine.VerticalScrollBar.SelfActive = false;
                }

                return TextEditField.p_defaultSingleLine;
            }
            set { TextEditField.p_defaultSingleLine = value; }
        }

        /// <summary>
        /// Backing field for the password template, rebuilt on the next read while null.
        /// </summary>
        private static TextEditField p_defaultSingleLinePassword;

        /// <summary>
        /// Built the same way as DefaultSingleLine, plus a character mask and a clipboard
        /// controller with copy disabled. The stored Text stays unmasked; only the renderers apply
        /// the mask.
        /// </summary>
        public static TextEditField DefaultSingleLinePassword
        {
            get
            {
                if (TextEditField.p_defaultSingleLinePassword == null)
                {
                    TextEditField.p_defaultSingleLinePassword = new TextEditField(null);
                    TextEditField.p_defaultSingleLinePassword.CopySettingsFrom(ScrollBox.Default);
                    TextEditField.p_defaultSingleLinePassword.Height = 28;
                    TextEditField.p_defaultSingleLinePassword.InternalTextField
                        .CopySettingsFrom(TextFieldWidget.Default);
                    TextEditField.p_defaultSingleLinePassword.ScrollBarController.ShowVertical =
                        ScrollBarShowMode.Never;
                    TextEditField.p_defaultSingleLinePassword.ScrollBarController.ShowHorizontal =
                        ScrollBarShowMode.Never;
                    TextEditField.p_defaultSingleLinePassword.HorizontalScrollBar.SelfActive =
                        false;
                    TextEditField.p_defaultSingleLinePassword.VerticalScrollBar.SelfActive = false;
                    // The lambda ignores its argument and returns the same dot for any character
                    // it is given, so the displayed length matches the text but not its content.
                    TextEditField.p_defaultSingleLinePassword.CharacterMask = new CharacterMask(c => '●');
                    // Copy is turned off so the masked text cannot be read out through the
                    // clipboard; the other clipboard settings stay as copied from the default.
                    TextEditField.p_defaultSingleLinePassword.ClipboardController.AllowCopy = false;
                }

                return TextEditField.p_defaultSingleLinePassword;
            }
            set { TextEditField.p_defaultSingleLinePassword = value; }
        }

        /// <summary>
        /// Backing field for the multi-line template, rebuilt on the next read while null.
        /// </summary>
        private static TextEditField p_defaultMultiLine;

        /// <summary>
        /// Template for the MultiLine style. It keeps the ScrollBox height instead of 28 and clears
        /// the character filter, and both scroll bars are always shown because the text can grow in
        /// both directions.
        /// </summary>
        public static TextEditField DefaultMultiLine
        {
            get
            {
                if (TextEditField.p_defaultMultiLine == null)
                {
                    TextEditField.p_defaultMultiLine = new TextEditField(null);
                    TextEditField.p_defaultMultiLine.CopySettingsFrom(ScrollBox.Default);
                    TextEditField.p_defaultMultiLine.InternalTextField.CopySettingsFrom(TextFieldWidget.Default);
                    // A null filter lets any character reach the edit controller. ScrollToCaretLoc
                    // also treats a null filter as accepting '\n', so vertical scrolling toward
                    // the caret is allowed.
                    TextEditField.p_defaultMultiLine.TextEditController.CharFilter = null;
                    TextEditField.p_defaultMultiLine.ScrollBarController.ShowVertical =
                        ScrollBarShowMode.Always;
                    TextEditField.p_defaultMultiLine.ScrollBarController.ShowHorizontal =
                        ScrollBarShowMode.Always;
                }

                return TextEditField.p_defaultMultiLine;
            }
            set { TextEditField.p_defaultMultiLine = value; }
        }

        /// <summary>
        /// Backing field for the wrapped multi-line template, rebuilt on the next read while null.
        /// </summary>
        private static TextEditField p_defaultMultiLineWrapped;

        /// <summary>
        /// Template for the MultiLineWrapped style: like DefaultMultiLine, but both renderers wrap
        /// long lines and only the vertical scroll bar is used.
        /// </summary>
        public static TextEditField DefaultMultiLineWrapped
        {
            get
            {
                if (TextEditField.p_defaultMultiLineWrapped == null)
                {
                    TextEditField.p_defaultMultiLineWrapped = new TextEditField(null);
                    TextEditField.p_defaultMultiLineWrapped.CopySettingsFrom(ScrollBox.Default);
                    TextEditField.p_defaultMultiLineWrapped.InternalTextField.CopySettingsFrom(TextFieldWidget.Default);
                    // Wrapping is set on both renderers so the layout does not change when the
                    // field is disabled and the disabled renderer takes over.
                    TextEditField.p_defaultMultiLineWrapped.StateEnabledTextRenderer.OversizeMode =
                        OversizeMode.Wrap;
                    TextEditField.p_defaultMultiLineWrapped.StateDisabledTextRenderer.OversizeMode =
                        OversizeMode.Wrap;
                    TextEditField.p_defaultMultiLineWrapped.TextEditController.CharFilter = null;
                    TextEditField.p_defaultMultiLineWrapped.ScrollBarController.ShowVertical =
                        ScrollBarShowMode.Always;
                    // With lines wrapped to the width, the horizontal bar is never shown and is
                    // also deactivated below.
                    TextEditField.p_defaultMultiLineWrapped.ScrollBarController.ShowHorizontal =
                        ScrollBarShowMode.Never;
                    TextEditField.p_defaultMultiLineWrapped.HorizontalScrollBar.SelfActive =
                        false;
                }

                return TextEditField.p_defaultMultiLineWrapped;
            }
            set { TextEditField.p_defaultMultiLineWrapped = value; }
        }

        ///<inheritdoc cref="ITextEditProperties.CharFilter"/>
        CharFilter ITextEditProperties.CharFilter
        {
            // Explicit interface member, reachable only through ITextEditProperties. It reads and
            // writes the same filter as TextEditController.CharFilter.
            get => this.InternalTextField.TextEditController.CharFilter;
            set => this.InternalTextField.TextEditController.CharFilter = value;
        }

        /// <summary>
        /// Whether to filter other keyboard input at the root while the text field is focused.
        /// </summary>
        public bool BlockOtherInputWhileFocused { get; set; }

        /// <summary>
        /// Paces caret scrolling during mouse drag selection. It starts with zero intervals, and
        /// both selection handlers overwrite them with the keyboard selector's hold-repeat timings
        /// before it is used.
        /// </summary>
        private readonly Repeater _scrollRepeater = new Repeater(Time.Zero, Time.Zero);

        /// <summary>
        /// Built once per field around the inner keyboard selector and clipboard controller. It is
        /// installed as the root's input filter only while the field is focused and
        /// BlockOtherInputWhileFocused is set.
        /// </summary>
        private readonly InputFilter _inputFilter;

        #region Constructors

        /// <summary>
        /// Builds the inner widget and wires it to this scroll box, then copies settings if a
        /// template is given. Passing null leaves every setting at its constructed value, which is
        /// how the static templates are built without recursion.
        /// </summary>
        public TextEditField(TextEditField copySettingsFrom): base(null)
        {
            //------------------------------------------------
            // Initialize
            //------------------------------------------------
            // parent widget
            this.InternalTextField = new TextFieldWidget(null);
            // Selection changes schedule a scroll to the caret, and drag selection ticks the
            // scroll repeater. Both handlers are attached before any settings are copied.
            this.InternalTextField.TextSelection.SelectionChanged += this.OnTextSelectionChanged;
            this.InternalTextField.MouseTextSelector.SelectingText += this.OnMouseSelectingText;
            this.Children.Add(this.InternalTextField);

            this._inputFilter = new InputFilter(this.InternalTextField.KeyboardTextSelector,
                this.InternalTextField.ClipboardController);

            //------------------------------------------------
            // Setting scroll bars to work for text field contents
            //------------------------------------------------
            this.ScrollBarController.ContentsBoundsProvider = this.InternalTextField.StateEnabledTextRenderer;
            // Scrolling does not move the children: the child offset is removed and the text
            // renderers are offset instead. The line above makes the scroll bars measure the
            // enabled renderer's contents.
            this.Children.OffsetProvider = null;

            //------------------------------------------------
            // Setup combo offset provider
            //------------------------------------------------
            IValueProvider<Vector2> comboOffsetProvider =
                new TwoFloatProvider(new NegativeFloatProvider(this.HorizontalScrollBar),
                    new NegativeFloatProvider(this.VerticalScrollBar));
            // Both renderers share one provider built from the negated horizontal and vertical
            // scroll values. Example: horizontal 40 and vertical 12 give an offset of (-40, -12),
            // shifting the text left and up.
            this.InternalTextField.StateEnabledTextRenderer.OffsetProvider = comboOffsetProvider;
            this.InternalTextField.StateDisabledTextRenderer.OffsetProvider = comboOffsetProvider;

            //------------------------------------------------
            // Register events
            //------------------------------------------------
            this.InternalTextField.FocusController.Focused += this.OnFocused;
            // Focus and defocus come from the inner widget's focus controller, so the IME and
            // input-filter handling follow the inner widget's focus, not the scroll box's.
            this.InternalTextField.FocusController.Defocused += this.OnDefocused;

            //------------------------------------------------
            // Setup settings
            //------------------------------------------------
            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// Builds a field from the template for the given style. An undefined Style value makes
        /// GetDefaultFor throw NotSupportedException before the chained constructor runs.
        /// </summary>
        public TextEditField(Style style): this(TextEditField.GetDefaultFor(style)) { }

        #endregion

        /// <summary>
        /// Copies the scroll box settings through the base copy and, in the extra step passed to
        /// DoCopySettingsFrom, the inner widget's settings and the two behaviour flags. A null
        /// source throws ArgumentNullException.
        /// </summary>
        public void CopySettingsFrom(TextEditField other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            this.DoCopySettingsFrom(base.CopySettingsFrom, other, delegate
            {
                // The inner copy includes the other field's Text and MaxTextLength, so a template
                // that holds text passes that text on too.
                this.InternalTextField.CopySettingsFrom(other.InternalTextField);

                this.BlockOtherInputWhileFocused = other.BlockOtherInputWhileFocused;
                this.AutoEnableIME = other.AutoEnableIME;
            });
        }

        #region Events

        /// <summary>
        /// Runs on every selection change. It refreshes the repeater timings and, unless a mouse
        /// drag is in progress, adds a one-shot AfterFrameInput handler. That handler scrolls to
        /// the caret with no distance cap once the frame's input has run.
        /// </summary>
        protected virtual void OnTextSelectionChanged(object sender, TextSelectionEventArgs textSelectionEventArgs)
        {
            this._scrollRepeater.InitialInterval = this.InternalTextField.KeyboardTextSelector.HoldInitialRepeatInterval;
            this._scrollRepeater.RepeatInterval = this.InternalTextField.KeyboardTextSelector.HoldRepeatInterval;

            // During a drag, scrolling is left to OnMouseSelectingText, so the view moves in steps
            // at the repeat rate instead of jumping straight to the caret.
            if (!this.InternalTextField.MouseTextSelector.IsDragSelecting)
                this.AfterFrameInput += this.ScrollToCaretAfterInput;
        }

        /// <summary>
        /// Called while the mouse selects text. Each time the repeater fires at the current clock
        /// time, the view scrolls toward the caret by at most one caret height, so dragging past an
        /// edge scrolls gradually.
        /// </summary>
        protected virtual void OnMouseSelectingText(object sender, EventArgs e)
        {
            this._scrollRepeater.InitialInterval = this.InternalTextField.KeyboardTextSelector.HoldInitialRepeatInterval;
            this._scrollRepeater.RepeatInterval = this.InternalTextField.KeyboardTextSelector.HoldRepeatInterval;

            // Example: with a caret 16 units tall, each tick that fires moves the view by at most
            // 16 units per axis.
            if (this._scrollRepeater.Tick(App.Clock.Time)) this.ScrollToCaretLoc(true);
        }

        /// <summary>
        /// Runs when the inner widget gains focus and applies whichever of the two optional
        /// behaviours are switched on.
        /// </summary>
        private void OnFocused(object sender, EventArgs e)
        {
            if (this.BlockOtherInputWhileFocused)
            {
                // The filter is set through a one-time pre-input callback rather than at once, so
                // it is assigned on the root's next pre-input pass; the second argument, 0, is
                // passed as given.
                this.Root.AddOneTimePreInputCallback(root =>
                {
                    this.Root.InputFilter = this._inputFilter;
                }, 0);
            }

            if (this.AutoEnableIME)
            {
                Keyboard keyboard = App.Keyboard;
                // The IME area is the field's screen rectangle converted to pixels by the root and
                // cast to an integer rectangle.
                Rect pixelRect = this.Root.TransformToPixels(this.ScreenRect);
                keyboard.EnableIME((IntRect)pixelRect);
                // Keeps the IME area in step with the field while it moves or resizes; OnDefocused
                // removes this handler again.
                this.ScreenRectChanged += this.OnScreenRectChangedIme;
            }
        }

        /// <summary>
        /// Runs when the inner widget loses focus and undoes what OnFocused set up for each enabled
        /// flag.
        /// </summary>
        private void OnDefocused(object sender, EventArgs e)
        {
            // Unlike the deferred install in OnFocused, the filter is cleared at once.
            if (this.BlockOtherInputWhileFocused)
                this.Root.InputFilter = null;

            if (this.AutoEnableIME)
            {
                // The handler is detached before the IME is disabled, so a later rectangle change
                // cannot re-enable it.
                this.ScreenRectChanged -= this.OnScreenRectChangedIme;
                App.Keyboard.DisableIME();
            }
        }

        /// <summary>
        /// Re-enables the IME with the new pixel rectangle each time the screen rectangle changes
        /// while the field is focused.
        /// </summary>
        private void OnScreenRectChangedIme(object sender, RectEventArgs e)
        {
            Keyboard keyboard = App.Keyboard;
            Rect pixelRect = this.Root.TransformToPixels(this.ScreenRect);
            keyboard.EnableIME((IntRect)pixelRect);
        }

        #region Scrolling

        /// <summary>
        /// Scrolls so that the caret at SelectionEnd, widened by the renderer's padding, comes into
        /// view. With limitDistance set, the move per call is capped at one caret height; otherwise
        /// the cap is float.MaxValue. Nothing happens unless the field is both input-active and
        /// active.
        /// </summary>
        protected void ScrollToCaretLoc(bool limitDistance)
        {
            if (!this.IsInputActive || !this.IsActive)
                return;

            Rect caretRect =
                this.InternalTextField.StateEnabledTextRenderer.GetCaretRect(this.InternalTextField.TextSelection
                    .SelectionEnd);

            float maxDist = limitDistance ? caretRect.Height : float.MaxValue;
            Borders padding = this.InternalTextField.StateEnabledTextRenderer.Padding;
            // The padding is added around the caret rect, so the view stops with the caret inside
            // the padded text area rather than at the field's very edge.
            caretRect = padding.ExtendRect(caretRect);

            // Vertical movement is allowed only when there is no filter or the filter returns '\n'
            // unchanged. Otherwise the third argument is 0, so a field whose filter alters
            // newlines never scrolls vertically toward the caret.
            bool canExtendVertically = this.TextEditController.CharFilter == null ||
                                       this.TextEditController.CharFilter.Invoke('\n') == '\n';
            this.ScrollBarController.ScrollTo(caretRect, maxDist, canExtendVertically ? maxDist : 0);
        }

        /// <summary>
        /// One-shot handler: it scrolls without a distance cap and then unsubscribes itself, so
        /// each subscription from OnTextSelectionChanged yields one scroll.
        /// </summary>
        private void ScrollToCaretAfterInput(object sender, EventArgs e)
        {
            this.ScrollToCaretLoc(false);
            this.AfterFrameInput -= this.ScrollToCaretAfterInput;
        }

        #endregion

        #endregion

        #region Helpers

        /// <summary>
        /// Maps a style to its shared static template. Any value outside the four named styles
        /// throws NotSupportedException with the value in the message.
        /// </summary>
        private static TextEditField GetDefaultFor(Style style) => style switch
        {
            Style.SingleLine => TextEditField.DefaultSingleLine,
            Style.SingleLinePassword => TextEditField.DefaultSingleLinePassword,
            Style.MultiLine => TextEditField.DefaultMultiLine,
            Style.MultiLineWrapped => TextEditField.DefaultMultiLineWrapped,
            _ => throw new NotSupportedException($"Unknown style '{style}'.")
        };

        #endregion

        #region Nested Types

        /// <summary>
        /// Chooses which static template the Style constructor copies from.
        /// </summary>
        public enum Style
        {
            SingleLine,
            SingleLinePassword,
            MultiLine,
            MultiLineWrapped,
        }

        /// <summary>
        /// The inner widget that owns the text string and all editing components; the outer
        /// TextEditField only scrolls it and forwards its members.
        /// </summary>
        [ReflectiveSerialization(Explicit = true)]
        public class TextFieldWidget: DynamicWidget,
                                      IModifiableTextProvider
        {
            /// <summary>
            /// Raised by the Text setter only when the filtered and truncated value differs from
            /// the stored one; it carries the old and the new text.
            /// </summary>
            public event EventHandler<ValueChangedEventArgs<string>> TextChanged;

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetTextRenderer StateEnabledTextRenderer { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetTextRenderer StateDisabledTextRenderer { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetInputStateCursors Cursors { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetMouseFocusController FocusController { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetFocusStateAudio FocusStateAudio { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public TextSelectionProvider TextSelection { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetMouseTextSelector MouseTextSelector { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetKeyboardTextSelector KeyboardTextSelector { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetTextSelectionRenderer TextSelectionRenderer { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetTextCaretRenderer TextCaretRenderer { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetTextEditController TextEditController { get; }

            [Serialize(Optional = true, ReadContentOnly = true)]
            public WidgetTextClipboardController ClipboardController { get; }

            #region Properties

            [Serialize(Optional = true)]
            public string Text
            {
                get => this.p_text;
                set
                {
                    if (value == null) throw new ArgumentNullException(nameof(value));

                    // Keep text valid.
                    value = value.RemoveCharacters(c => !char.IsWhiteSpace(c) && char.IsControl(c) || char.IsSurrogate(c));
                    // Truncation comes after filtering, so MaxTextLength counts only the kept
                    // characters. Example: "ab\tc" with a limit of 3 becomes "ab\t".
                    if (value.Length > this.MaxTextLength) value = value.Remove(this.MaxTextLength);

                    // An unchanged result skips the renderer updates and the event, so assigning
                    // the same text twice raises TextChanged only once.
                    if (value != this.p_text)
                    {
                        string oldText = this.p_text;
                        // Both renderers get the new text before p_text changes and before the
                        // event is raised, so handlers see the renderers already showing it.
                        this.StateEnabledTextRenderer.Text = value;
                        this.StateDisabledTextRenderer.Text = value;
                        this.p_text = value;
                        TextChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldText, this.Text));
                    }
                }
            }

            [Serialize(Optional = true)]
            public int MaxTextLength
            {
                get => this.p_maxTextLength;
                set
                {
                    // Negative values throw; zero is allowed and empties the text.
                    if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));

                    this.p_maxTextLength = value;

                    // Shortening goes through the Text setter, so the renderers are updated and
                    // TextChanged is raised. Example: "hello" with a new maximum of 2 becomes
                    // "he".
                    if (this.Text.Length > value)
                        this.Text = this.Text.Remove(value);
                }
            }

            #endregion

            #region Fields

            /// <summary>
            /// Starts as an empty string, not null, so the length check in MaxTextLength works
            /// before any text is set.
            /// </summary>
            private string p_text = "";
            /// <summary>
            /// int.MaxValue places no practical limit on the length until one is set.
            /// </summary>
            private int p_maxTextLength = int.MaxValue;

            #endregion

            #region Constructors

            /// <summary>
            /// Creates each component and adds it to this widget. It then ties components to focus
            /// or input state through toggles and sets up auto-size, and it copies settings last if
            /// a template is given.
            /// </summary>
            public TextFieldWidget(TextFieldWidget copySettingsFrom): base(null)
            {
                //------------------------------------------------
                // Initialize
                //------------------------------------------------
                this.Cursors = new WidgetInputStateCursors(this.InputStateController);
                this.Components.Add(this.Cursors);
                // The enabled renderer is built with the normal-state nine-slice and the disabled
                // one with the disabled-state nine-slice; the input-state toggles below decide
                // which one is on.
                this.StateEnabledTextRenderer = new WidgetTextRenderer(this.StateNormalNineSlice);
                this.Components.Add(this.StateEnabledTextRenderer);
                this.StateDisabledTextRenderer = new WidgetTextRenderer(this.StateDisabledNineSlice);
                this.Components.Add(this.StateDisabledTextRenderer);
                // Each inner widget gets its own new FocusedWidgetManager.
                this.FocusController = new WidgetMouseFocusController(new FocusedWidgetManager());
                this.Components.Add(this.FocusController);
                this.FocusStateAudio = new WidgetFocusStateAudio(this.FocusController);
                this.Components.Add(this.FocusStateAudio);

                // One TextSelectionProvider is passed to both selectors, both selection-drawing
                // renderers and the edit controller, so they all read and change the same
                // selection.
                this.TextSelection = new TextSelectionProvider(this);
                this.MouseTextSelector = new WidgetMouseTextSelector(this.TextSelection, this.StateEnabledTextRenderer);
                this.Components.Add(this.MouseTextSelector);
                this.KeyboardTextSelector =
                    new WidgetKeyboardTextSelector(this.TextSelection, this.StateEnabledTextRenderer);
                this.Components.Add(this.KeyboardTextSelector);
                this.TextSelectionRenderer =
                    new WidgetTextSelectionRenderer(this.StateEnabledTextRenderer, this.TextSelection);
                // The selection renderer is inserted just before the enabled text renderer in the
                // component list instead of being appended, so it comes ahead of the text renderer
                // in component order.
                this.Components
                    .Insert(this.Components.IndexOf(this.StateEnabledTextRenderer), this.TextSelectionRenderer);
                this.TextCaretRenderer =
                    new WidgetTextCaretRenderer(this.StateEnabledTextRenderer, this.TextSelection);
                this.Components.Add(this.TextCaretRenderer);
                this.TextEditController = new WidgetTextEditController(this.TextSelection);
                this.Components.Add(this.TextEditController);
                // The clipboard controller is built on the edit controller rather than on the
                // selection directly.
                this.ClipboardController = new WidgetTextClipboardController(this.TextEditController);
                this.Components.Add(this.ClipboardController);

                //------------------------------------------------
                // Register toggles
                //------------------------------------------------
                this.ComponentToggles[this.MouseTextSelector] = new FocusStateToggle(this.FocusController, true);
                // Together with the line above, this ties the selectors, the edit and clipboard
                // controllers and the caret and selection renderers to the focus controller's
                // state, each with the same true flag.
                this.ComponentToggles[this.KeyboardTextSelector] = new FocusStateToggle(this.FocusController, true);
                this.ComponentToggles[this.TextEditController] = new FocusStateToggle(this.FocusController, true);
                this.ComponentToggles[this.ClipboardController] = new FocusStateToggle(this.FocusController, true);
                this.ComponentToggles[this.TextCaretRenderer] = new FocusStateToggle(this.FocusController, true);
                this.ComponentToggles[this.TextSelectionRenderer] = new FocusStateToggle(this.FocusController, true);

                // The enabled renderer's mask is every input state except InactiveDisabled and
                // Disabled, and the disabled renderer's mask is exactly those two, so the two
                // masks are complements.
                this.ComponentToggles[this.StateEnabledTextRenderer] = new InputStateToggle(this.InputStateController,
                    ~(InputState.InactiveDisabled | InputState.Disabled));
                this.ComponentToggles[this.StateDisabledTextRenderer] = new InputStateToggle(this.InputStateController,
                    InputState.InactiveDisabled | InputState.Disabled);


                //------------------------------------------------
                // Setup Auto Size
                //------------------------------------------------
                this.AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add,
                    new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, this.StateNormalNineSlice,
                        this.StateHighlightedNineSlice, this.StatePressedNineSlice, this.StateDisabledNineSlice),
                    new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, this.StateEnabledTextRenderer,
                        this.StateDisabledTextRenderer));

                //------------------------------------------------
                // Setup settings
                //------------------------------------------------
                if (copySettingsFrom != null)
                    this.CopySettingsFrom(copySettingsFrom);
            }

            /// <summary>
            /// The parameterless form copies from the shared Default template, building it on first
            /// use.
            /// </summary>
            public TextFieldWidget(): this(TextFieldWidget.Default) { }

            #endregion

            /// <summary>
            /// Copies the base widget settings and each component's settings, then Text and
            /// MaxTextLength. A null source throws ArgumentNullException.
            /// </summary>
            public void CopySettingsFrom(TextFieldWidget other)
            {
                if (other == null) throw new ArgumentNullException(nameof(other));

                this.DoCopySettingsFrom(base.CopySettingsFrom, other, delegate
                {
                    this.StateEnabledTextRenderer.CopySettingsFrom(other.StateEnabledTextRenderer);
                    this.StateDisabledTextRenderer.CopySettingsFrom(other.StateDisabledTextRenderer);
                    this.Cursors.CopySettingsFrom(other.Cursors);
                    this.FocusController.CopySettingsFrom(other.FocusController);
                    this.FocusStateAudio.CopySettingsFrom(other.FocusStateAudio);
                    this.MouseTextSelector.CopySettingsFrom(other.MouseTextSelector);
                    this.KeyboardTextSelector.CopySettingsFrom(other.KeyboardTextSelector);
                    this.TextSelectionRenderer.CopySettingsFrom(other.TextSelectionRenderer);
                    this.TextCaretRenderer.CopySettingsFrom(other.TextCaretRenderer);
                    this.TextEditController.CopySettingsFrom(other.TextEditController);
                    this.ClipboardController.CopySettingsFrom(other.ClipboardController);

                    // Assigned through the setter, so the text is filtered and truncated, and
                    // TextChanged may be raised.
                    this.Text = other.Text;
                    this.MaxTextLength = other.MaxTextLength;
                });
            }

            /// <summary>
            /// Backing field for the inner widget template; while it is null, the next read of
            /// Default rebuilds it.
            /// </summary>
            private static TextFieldWidget p_default;

            /// <summary>
            /// Shared template for inner widgets, built lazily with a null copy source. Building it
            /// reads the OS I-beam cursor from App.Window.
            /// </summary>
            public static TextFieldWidget Default
            {
                get
                {
                    if (TextEditField.TextFieldWidget.p_default == null)
                    {
                        TextEditField.TextFieldWidget.p_default = new TextEditField.TextFieldWidget(null);
                        ((DynamicWidget)TextEditField.TextFieldWidget.p_default).CopySettingsFrom(DynamicWidget.Default);
                        // Stretches the inner widget to fill its parent, which in TextEditField is
                        // the scroll box.
                        TextEditField.TextFieldWidget.p_default.AnchorRect = AnchorPresets.Fill;
                        TextEditField.TextFieldWidget.p_default.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                        TextEditField.TextFieldWidget.p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                        TextEditField.TextFieldWidget.p_default.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                        TextEditField.TextFieldWidget.p_default.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                        TextEditField.TextFieldWidget.p_default.StateNormalNineSlice.CenterSprite.VertexColor = Color.White;
                        // The highlighted and pressed nine-slices copy the normal one after its
                        // centre colour is set to white, so those three states look alike.
                        TextEditField.TextFieldWidget.p_default.StateHighlightedNineSlice
                            .CopySettingsFrom(TextEditField.TextFieldWidget.p_default.StateNormalNineSlice);
                        TextEditField.TextFieldWidget.p_default.StatePressedNineSlice
                            .CopySettingsFrom(TextEditField.TextFieldWidget.p_default.StateNormalNineSlice);
                        // The disabled centre is tinted 0.8 in each colour channel and in alpha.
                        TextEditField.TextFieldWidget.p_default.StateDisabledNineSlice.CenterSprite.VertexColor =
                            new Color(.8f, 0.8f, 0.8f, 0.8f);

                        TextEditField.TextFieldWidget.p_default.StateEnabledTextRenderer.Color = Color.Black;
                        TextEditField.TextFieldWidget.p_default.StateEnabledTextRenderer.HAlignment = HAlignment.Left;
                        TextEditField.TextFieldWidget.p_default.StateEnabledTextRenderer.VAlignment = VAlignment.Top;
                        TextEditField.TextFieldWidget.p_default.StateEnabledTextRenderer.OversizeMode = OversizeMode.None;
                        TextEditField.TextFieldWidget.p_default.StateEnabledTextRenderer.XmlFormatting = false;
                        // Three units of padding on each side; ScrollToCaretLoc adds this same
                        // padding around the caret rect.
                        TextEditField.TextFieldWidget.p_default.StateEnabledTextRenderer.Padding = new Borders(3);
                        TextEditField.TextFieldWidget.p_default.StateEnabledTextRenderer.Clip = true;

                        TextEditField.TextFieldWidget.p_default.StateDisabledTextRenderer.Color = Color.Gray;
                        TextEditField.TextFieldWidget.p_default.StateDisabledTextRenderer.HAlignment = HAlignment.Left;
                        TextEditField.TextFieldWidget.p_default.StateDisabledTextRenderer.VAlignment = VAlignment.Top;
                        TextEditField.TextFieldWidget.p_default.StateDisabledTextRenderer.OversizeMode = OversizeMode.None;
                        TextEditField.TextFieldWidget.p_default.StateDisabledTextRenderer.XmlFormatting = false;
                        TextEditField.TextFieldWidget.p_default.StateDisabledTextRenderer.Padding = new Borders(3);
                        TextEditField.TextFieldWidget.p_default.StateDisabledTextRenderer.Clip = true;

                        // The same I-beam cursor is used for both the highlighted and the pressed
                        // states.
                        Cursor curs = App.Window.Cursors.GetOSCursor(OSCursor.IBeam);
                        TextEditField.TextFieldWidget.p_default.Cursors.HighlightedCursor = curs;
                        TextEditField.TextFieldWidget.p_default.Cursors.PressedCursor = curs;

                        TextEditField.TextFieldWidget.p_default.TextSelectionRenderer.HighlightColor = Color.Gray;
                        TextEditField.TextFieldWidget.p_default.TextSelectionRenderer.Clip = true;

                        TextEditField.TextFieldWidget.p_default.TextCaretRenderer.CaretColor = Color.Black;
                        TextEditField.TextFieldWidget.p_default.TextCaretRenderer.CaretWidth = 2;
                        TextEditField.TextFieldWidget.p_default.TextCaretRenderer.Clip = true;

                        // Keeps the default single-line; both multi-line templates set this filter
                        // back to null.
                        TextEditField.TextFieldWidget.p_default.TextEditController.CharFilter = CharFilters.NonNewline;

                        TextEditField.TextFieldWidget.p_default.FocusController.EnableClickInsideToFocus = true;
                        TextEditField.TextFieldWidget.p_default.FocusController.EnableClickOutsideToDefocus = true;

                        TextEditField.TextFieldWidget.p_default.AutoSize.AutoWidthMode = AutoSizeMode.CalculateOnly;
                        TextEditField.TextFieldWidget.p_default.AutoSize.AutoHeightMode = AutoSizeMode.CalculateOnly;
                    }

                    return TextEditField.TextFieldWidget.p_default;
                }
                set { TextEditField.TextFieldWidget.p_default = value; }
            }
        }

        /// <summary>
        /// InputFilter casts the keyboard selector and the clipboard controller to this interface,
        /// so both component types are expected to implement it.
        /// </summary>
        internal interface IInputFilterSuppressor
        {
            bool SuppressInputFiltering { get; }
        }

        /// <summary>
        /// Root input filter used while the field is focused with BlockOtherInputWhileFocused set.
        /// It hides buttons from the rest of the UI, except mouse, navigation, function, modifier
        /// and lock keys, which pass unless they are bound as a selection key or a copy or paste
        /// hotkey.
        /// </summary>
        private class InputFilter: BaseInputFilter
        {
            private readonly WidgetKeyboardTextSelector _keyboardTextSelector;
            private readonly WidgetTextClipboardController _clipboardController;

            public InputFilter(WidgetKeyboardTextSelector keyboardTextSelector,
                               WidgetTextClipboardController clipboardController)
            {
                this._keyboardTextSelector = keyboardTextSelector;
                this._clipboardController = clipboardController;
            }

            /// <summary>
            /// Called for each button with its state by reference; setting down to false hides the
            /// press. If either component reports SuppressInputFiltering, the method returns early
            /// and every button keeps its state.
            /// </summary>
            protected override void FilterIsDownOrWasDown(InputButtonID id,
                                                          InputButton btn,
                                                          ref bool down)
            {
                // Skip filtering while suppressed.
                if (
                    ((TextEditField.IInputFilterSuppressor)this._keyboardTextSelector)
                    .SuppressInputFiltering ||
                    ((TextEditField.IInputFilterSuppressor)this._clipboardController)
                        .SuppressInputFiltering)
                    return;

                switch (id)
                {
                    case InputButtonID.MouseLeft:
                    case InputButtonID.MouseRight:
                    case InputButtonID.MouseMiddle:
                    case InputButtonID.MouseX1:
                    case InputButtonID.MouseX2:
                    case InputButtonID.HwKeyDownArrow:
                    case InputButtonID.HwKeyEnd:
                    case InputButtonID.HwKeyEscape:
                    case InputButtonID.HwKeyF1:
                    case InputButtonID.HwKeyF2:
                    case InputButtonID.HwKeyF3:
                    case InputButtonID.HwKeyF4:
                    case InputButtonID.HwKeyF5:
                    case InputButtonID.HwKeyF6:
                    case InputButtonID.HwKeyF7:
                    case InputButtonID.HwKeyF8:
                    case InputButtonID.HwKeyF9:
                    case InputButtonID.HwKeyF10:
                    case InputButtonID.HwKeyF11:
                    case InputButtonID.HwKeyF12:
                    case InputButtonID.HwKeyF13:
                    case InputButtonID.HwKeyF14:
                    case InputButtonID.HwKeyF15:
                    case InputButtonID.HwKeyHome:
                    case InputButtonID.HwKeyInsert:
                    case InputButtonID.HwKeyLeftControl:
                    case InputButtonID.HwKeyLeftArrow:
                    case InputButtonID.HwKeyLeftAlt:
                    case InputButtonID.HwKeyNumLock:
                    case InputButtonID.HwKeyPageDown:
                    case InputButtonID.HwKeyPageUp:
                    case InputButtonID.HwKeyPause:
                    case InputButtonID.HwKeyRightControl:
                    case InputButtonID.HwKeyRightArrow:
                    case InputButtonID.HwKeyRightAlt:
                    case InputButtonID.HwKeyScrollLock:
                    case InputButtonID.HwKeyPrintScreen:
                    case InputButtonID.HwKeyUpArrow:
                    case InputButtonID.HwKeyLeftCommand:
                    case InputButtonID.HwKeyRightCommand:
                    case InputButtonID.HwKeyApps:
                    case InputButtonID.ViKeyDownArrow:
                    case InputButtonID.ViKeyEnd:
                    case InputButtonID.ViKeyEscape:
                    case InputButtonID.ViKeyF1:
                    case InputButtonID.ViKeyF2:
                    case InputButtonID.ViKeyF3:
                    case InputButtonID.ViKeyF4:
                    case InputButtonID.ViKeyF5:
                    case InputButtonID.ViKeyF6:
                    case InputButtonID.ViKeyF7:
                    case InputButtonID.ViKeyF8:
                    case InputButtonID.ViKeyF9:
                    case InputButtonID.ViKeyF10:
                    case InputButtonID.ViKeyF11:
                    case InputButtonID.ViKeyF12:
                    case InputButtonID.ViKeyF13:
                    case InputButtonID.ViKeyF14:
                    case InputButtonID.ViKeyF15:
                    case InputButtonID.ViKeyHome:
                    case InputButtonID.ViKeyInsert:
                    case InputButtonID.ViKeyControl:
                    case InputButtonID.ViKeyLeftArrow:
                    case InputButtonID.ViKeyAlt:
                    case InputButtonID.ViKeyNumLock:
                    case InputButtonID.ViKeyPageDown:
                    case InputButtonID.ViKeyPageUp:
                    case InputButtonID.ViKeyPause:
                    case InputButtonID.ViKeyRightArrow:
                    case InputButtonID.ViKeyScrollLock:
                    case InputButtonID.ViKeyPrintScreen:
                    case InputButtonID.ViKeyUpArrow:
                    case InputButtonID.ViKeyCommand:
                    case InputButtonID.ViKeyApps:
                    case InputButtonID.ViKeyPlatformCmdCtrl:
                    case InputButtonID.CapsLockToggle:
                    case InputButtonID.NumLockToggle:
                    case InputButtonID.ScrollLockToggle:
                        // A listed key is still hidden if the text field uses it. Example: if
                        // PrevKey is the left arrow, the left arrow is hidden while the unbound
                        // arrows pass through.
                        if (btn == this._keyboardTextSelector.AppendSelectionKey ||
                            btn == this._keyboardTextSelector.BeginKey ||
                            btn == this._keyboardTextSelector.DownKey ||
                            btn == this._keyboardTextSelector.EndKey ||
                            btn == this._keyboardTextSelector.NextKey ||
                            btn == this._keyboardTextSelector.PrevKey ||
                            btn == this._keyboardTextSelector.SelectAllKey ||
                            btn == this._keyboardTextSelector.UpKey ||
                            btn == this._clipboardController.CopyHotkey ||
                            btn == this._clipboardController.PasteHotkey)
                            down = false;
                        break;
                    default:
                        // Any unlisted button, such as letters, digits, Shift, Enter or Backspace,
                        // is hidden from the rest of the UI.
                        down = false;
                        break;
                }
            }
        }

        #endregion
    }
}
