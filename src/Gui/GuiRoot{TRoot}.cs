/*
 * Hosts one widget tree plus a list of top-level drop-target widgets as an app state and runs them
 * each frame. Draw sets an orthographic projection, scales the render tree from UI units to
 * pixels, raises the before-draw events, runs queued one-time callbacks, draws, then raises the
 * after-draw events. Input follows the same order around hit-testing the mouse, which asks drop
 * targets from last to first and then the root widget. UIScale ties both together: it sets the
 * matrices and the inverse scale used for mouse and bounds conversion, and is passed to the root
 * widget and each drop target when it changes. Activation decides whether InputFilter is installed
 * on App.Input.
 */
using System;
using System.Collections.Generic;
using Ixmeno.Application;
using Ixmeno.Collections;
using Ixmeno.Events;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.DragAndDrop;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Status;
using Ixmeno.Gui.Components.ToolTips;
using Ixmeno.Input;
using Ixmeno.Windows;

namespace Ixmeno.Gui
{
    public class GuiRoot<TRoot> : AppStateEx, IGuiRoot, WidgetClickController.ISimultaneousClickPreventer
        where TRoot : class, IChildWidget
    {
        public event EventHandler<ValueChangedEventArgs<float>> UIScaleChanged;
        public event EventHandler<EventArgs> BeforeFrameDraw;

        /// <summary>
        /// The descendant events are explicit interface members backed by private delegates, so
        /// only code holding the root as IFrameEvents can subscribe; Draw and Input raise each one
        /// right after the matching public event.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendants
        {
            add => e_beforeDrawDescendants += value;
            remove => e_beforeDrawDescendants -= value;
        }

        public event EventHandler<EventArgs> AfterFrameDraw;

        event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendants
        {
            add => e_afterDrawDescendants += value;
            remove => e_afterDrawDescendants -= value;
        }

        public event EventHandler<EventArgs> BeforeFrameInput;

        event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendants
        {
            add => e_beforeInputDescendants += value;
            remove => e_beforeInputDescendants -= value;
        }

        public event EventHandler<EventArgs> AfterFrameInput;

        event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendants
        {
            add => e_afterInputDescendants += value;
            remove => e_afterInputDescendants -= value;
        }

        /// <summary>
        /// Raised last in Input, after hit-testing, the after-input events and the click-flag
        /// reset.
        /// </summary>
        event EventHandler<EventArgs> IGuiRoot.OutputRetrievable
        {
            add => e_outputRetrievable += value;
            remove => e_outputRetrievable -= value;
        }

        public event EventHandler<DragAndDropEventArgs> DragAndDropStarted;
        public event EventHandler<DragAndDropEventArgs> DragAndDropMoved;
        public event EventHandler<DragAndDropEventArgs> DragAndDropCompleted;
        public event EventHandler<DragAndDropEventArgs> DragAndDropCanceled;
        public event EventHandler<DragAndDropEventArgs> DragAndDropEnded;

        /// <summary>
        /// Wraps BoundsProvider with the inverse UI scale; children receive this scaled provider,
        /// not BoundsProvider, through IWidgetParent.RectProvider.
        /// </summary>
        private readonly ScaledRectProvider _scaledRectProvider;

        private readonly SimpleWidgetStatus _widgetStatus = new SimpleWidgetStatus(true, true);
        private readonly RenderTreeRoot _renderTree = new RenderTreeRoot();

        /// <summary>
        /// One-time callbacks: ProcessCallbacks dequeues each entry as it runs it, so nothing here
        /// runs twice.
        /// </summary>
        private readonly MinQueue<CallbackWrapper<GuiRootCallback>>
            _preDrawCallbacks = new MinQueue<CallbackWrapper<GuiRootCallback>>();

        private readonly MinQueue<CallbackWrapper<GuiRootCallback>>
            _preInputCallbacks = new MinQueue<CallbackWrapper<GuiRootCallback>>();

        /// <summary>
        /// Drained by whichever of Draw or Input runs first, merged by CallOrder with that phase's
        /// own queue.
        /// </summary>
        private readonly MinQueue<CallbackWrapper<GuiRootCallback>>
            _preInputOrDrawCallbacks = new MinQueue<CallbackWrapper<GuiRootCallback>>();

        /// <summary>
        /// Top-level widgets attached beside RootWidget. The end of the list counts as front: Input
        /// and GetWidgetsUnderPoint visit it first, and RaiseToFront moves a child there.
        /// </summary>
        private readonly List<IChildWidget> _dropTargets = new List<IChildWidget>();
        /// <summary>
        /// Snapshot filled before calling into drop targets and cleared afterwards, so handlers may
        /// add, remove or raise drop targets without disturbing the loop.
        /// </summary>
        private readonly List<IChildWidget> _dropTargetsCopy = new List<IChildWidget>();

        /// <summary>
        /// True only between OnActivated and OnDeactivated; InputFilter uses it to decide whether
        /// to install a new filter on App.Input immediately.
        /// </summary>
        private bool _isActivated;
        /// <summary>
        /// Shared with WidgetClickController through ISimultaneousClickPreventer and reset near the
        /// end of each Input.
        /// </summary>
        private bool _alreadyClickedThisFrame;

        private EventHandler<EventArgs> e_beforeDrawDescendants;
        private EventHandler<EventArgs> e_afterDrawDescendants;

        private EventHandler<EventArgs> e_beforeInputDescendants;
        private EventHandler<EventArgs> e_afterInputDescendants;
        private EventHandler<EventArgs> e_outputRetrievable;

        /// <summary>
        /// Read once per Input call and converted to UI units for UIMouseLocation.
        /// </summary>
        public IInput2Axis<int> MouseLocationInputAxis { get; set; } = App.Mouse.Location;

        private IRectProvider p_boundsProvider;

        public IRectProvider BoundsProvider
        {
            get => p_boundsProvider;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Only a different instance is forwarded to _scaledRectProvider; assigning the
                // same one again does nothing.
                if (!ReferenceEquals(value, p_boundsProvider))
                {
                    p_boundsProvider = value;
                    _scaledRectProvider.RectProvider = p_boundsProvider;
                }
            }
        }

        public IRectProvider ScaledBoundsProvider => _scaledRectProvider;

        private TRoot p_rootWidget;

        public TRoot RootWidget
        {
            get => p_rootWidget;
            set
            {
                // The old root is detached in reverse order of attaching (render node out, parent
                // unset, root cleared). The new one is inserted at index 0 of the render tree,
                // ahead of drop targets, which AddDropTarget appends.
                if (!ReferenceEquals(value, p_rootWidget))
                {
                    if (p_rootWidget != null)
                    {
                        _renderTree.Remove(p_rootWidget.GetRenderNode());
                        p_rootWidget.UnsetParent();
                        p_rootWidget.SetRootRecursive(null);
                    }

                    p_rootWidget = value;

                    if (p_rootWidget != null)
                    {
                        _renderTree.Insert(0, p_rootWidget.GetRenderNode());
                        p_rootWidget.SetRootRecursive(this);
                        p_rootWidget.SetParent(this);
                    }
                }
            }
        }

        public bool AutoClear { get; set; }

        /// <summary>
        /// True when any widget reported taking the mouse during the last Input; OnDeactivated
        /// resets it to false.
        /// </summary>
        public bool Reacted { get; private set; }

        public Vector2 UIMouseLocation { get; private set; }

        /// <summary>
        /// Stored as the app state's cursor; Input sets it to null at the start of each frame, so a
        /// cursor from an earlier frame lasts only if something sets it again.
        /// </summary>
        public Cursor Cursor
        {
            get => GetStateCursor();
            protected set => SetStateCursor(value);
        }

        /// <summary>
        /// The interface exposes a public setter for the protected one, so code holding IGuiRoot
        /// can change the cursor.
        /// </summary>
        Cursor IGuiRoot.Cursor
        {
            get => Cursor;
            set => Cursor = value;
        }

        private bool p_overrideUIScale;

        /// <summary>
        /// Non-null pins UIScale and stops it following GuiRoot.GlobalUIScale; null resumes
        /// following. Example: global 1.5 and override 2 give UIScale 2, a later global change to 3
        /// is ignored, and setting null then makes UIScale 3.
        /// </summary>
        public float? OverrideUIScale
        {
            get => p_overrideUIScale ? UIScale : (float?)null;
            set
            {
                if (value.HasValue)
                {
                    p_overrideUIScale = true;
                    UIScale = value.Value;
                }
                else
                {
                    p_overrideUIScale = false;
                    UIScale = GuiRoot.GlobalUIScale;
                }
            }
        }

        private float p_uiScale = 1f;

        public float UIScale
        {
            get => p_uiScale;
            private set
            {
                // Rejected because 1/value below would be infinite or negative.
                if (value <= 0f)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                if (!value.Equals(p_uiScale))
                {
                    float oldScale = p_uiScale;
                    p_uiScale = value;
                    // Example: value 2 gives InverseUIScale 0.5, UIToPixelMatrix scaling x and y
                    // by 2, PixelToUIMatrix by 0.5 and a rect-provider scale of (0.5, 0.5); z
                    // stays 1 in both matrices.
                    InverseUIScale = 1f / value;
                    UIToPixelMatrix = Matrix.Scaling(value, value, 1f);
                    PixelToUIMatrix = Matrix.Scaling(1f / value, 1f / value, 1f);
                    _scaledRectProvider.Scale = new Vector2(InverseUIScale, InverseUIScale);

                    // Widgets are told before UIScaleChanged fires, so its handlers run after the
                    // root widget and drop targets were notified. The event's sender is null.
                    RootWidget?.OnUIScaleChanged(value);

                    foreach (IChildWidget dropTarget in _dropTargets)
                    {
                        dropTarget.OnUIScaleChanged(value);
                    }

                    UIScaleChanged?.Invoke(null, new ValueChangedEventArgs<float>(oldScale, value));
                }
            }
        }

        private float p_inverseUIScale = 1f;

        public float InverseUIScale
        {
            get => p_inverseUIScale;
            private set => p_inverseUIScale = value;
        }

        private Matrix p_uiToPixelMatrix = Matrix.Identity;

        public Matrix UIToPixelMatrix
        {
            get => p_uiToPixelMatrix;
            private set => p_uiToPixelMatrix = value;
        }

        private Matrix p_pixelToUIMatrix = Matrix.Identity;

        public Matrix PixelToUIMatrix
        {
            get => p_pixelToUIMatrix;
            private set => p_pixelToUIMatrix = value;
        }

        public IToolTipDisplay ToolTipDisplay { get; set; }

        public Audio.AudioGroup DefaultAudioGroup { get; set; }

        private IInputFilter p_inputFilter;

        public IInputFilter InputFilter
        {
            get => p_inputFilter;
            set
            {
                if (!ReferenceEquals(value, p_inputFilter))
                {
                    if (_isActivated)
                    {
                        // While active, a new filter, null included, replaces the one on App.Input
                        // at once; otherwise OnActivated installs it later.
                        App.Input.InputFilter = value;
                    }

                    p_inputFilter = value;
                }
            }
        }

        IChildWidget IGuiRoot.RootWidget => RootWidget;

        /// <summary>
        /// Children see the scaled bounds, not BoundsProvider itself.
        /// </summary>
        IRectProvider IWidgetParent.RectProvider => _scaledRectProvider;

        IWidgetStatus IWidgetParent.WidgetStatus => _widgetStatus;

        IFrameEvents IWidgetParent.FrameEvents => this;

        /// <summary>
        /// The root has no widget of its own to offer as a parent.
        /// </summary>
        Widget IWidgetParent.Widget => null;

        bool WidgetClickController.ISimultaneousClickPreventer.AlreadyClickedThisFrame
        {
            get => _alreadyClickedThisFrame;
            set => _alreadyClickedThisFrame = value;
        }

        public GuiRoot(IRectProvider customBoundsProvider = null) : base(0.016666f)
        {
            // With no provider given, the application window supplies the bounds.
            if (customBoundsProvider == null)
            {
                customBoundsProvider = App.Window;
            }

            // Must exist before BoundsProvider is assigned, since that setter writes to it. It
            // starts with the global inverse scale so it is correct even when the UIScale
            // assignment below changes nothing because the global scale equals the initial 1.
            _scaledRectProvider =
                new ScaledRectProvider(customBoundsProvider, new Vector2(1f / GuiRoot.GlobalUIScale, 1f / GuiRoot.GlobalUIScale));
            BoundsProvider = customBoundsProvider;
            // Recomputes the matrices only when GlobalUIScale differs from the initial 1;
            // RootWidget is still null here, so no widget is notified.
            UIScale = GuiRoot.GlobalUIScale;
            AutoClear = true;
            _renderTree.Name = GetType().Name;

            // Subscribed by type and event name through WeakEventHandler; OnGlobalUIScaleChanged
            // then follows the global scale unless an override is set.
            WeakEventHandler.SubscribeStatic<ValueChangedEventArgs<float>>(typeof(GuiRoot), nameof(GuiRoot.GlobalUIScaleChanged), OnGlobalUIScaleChanged);
        }

        /// <summary>
        /// Runs the callback once, before the next render-tree draw. When merged with the
        /// pre-input-or-draw queue, the head with the lower CallOrder runs first and a tie goes to
        /// this queue.
        /// </summary>
        public void AddOneTimePreDrawCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            _preDrawCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        /// <summary>
        /// Runs the callback once, before the next hit-test, merged by CallOrder with the
        /// pre-input-or-draw queue the same way.
        /// </summary>
        public void AddOneTimePreInputCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            _preInputCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        /// <summary>
        /// Runs once, in whichever of Draw or Input comes first after it is added.
        /// </summary>
        public void AddOneTimePreInputOrDrawCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            _preInputOrDrawCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        protected override void ActivatedDelayed()
        {
            OnActivated();
        }

        protected override void DeactivatedDelayed()
        {
            OnDeactivated();
        }

        private void OnGlobalUIScaleChanged(object sender, ValueChangedEventArgs<float> e)
        {
            if (!OverrideUIScale.HasValue)
            {
                UIScale = GuiRoot.GlobalUIScale;
            }
        }

        /// <summary>
        /// The AppStateEx draw hook forwards to the public Draw; drawParent is not called.
        /// </summary>
        protected override void Draw(Action drawParent)
        {
            Draw();
        }

        public virtual void Draw()
        {
            if (AutoClear)
            {
                App.Graphics.Clear();
            }

            using (App.Graphics.PushTransform())
            {
                App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics);

                // The render tree is scaled by UIScale to reach pixels: at UIScale 1.5 a 100-unit
                // box covers 150 pixels.
                _renderTree.Transform = UIToPixelMatrix;

                BeforeFrameDraw?.Invoke(this, EventArgs.Empty);
                e_beforeDrawDescendants?.Invoke(this, EventArgs.Empty);

                // Callbacks run after the before-draw events and before anything is drawn, so
                // changes they make show in this frame.
                ProcessCallbacks(_preDrawCallbacks, _preInputOrDrawCallbacks);

                _renderTree.Draw(App.Graphics);

                AfterFrameDraw?.Invoke(this, EventArgs.Empty);
                e_afterDrawDescendants?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void Input(Action inputParent)
        {
            Input();
        }

        public virtual void Input()
        {
            Cursor = null;

            // Example: mouse at pixel (300, 120) with UIScale 1.5 gives InverseUIScale about 0.667
            // and UIMouseLocation (200, 80).
            UIMouseLocation = TransformToUI(new Vector2(MouseLocationInputAxis.X.Value,
                MouseLocationInputAxis.Y.Value));

            BeforeFrameInput?.Invoke(this, EventArgs.Empty);
            e_beforeInputDescendants?.Invoke(this, EventArgs.Empty);

            ProcessCallbacks(_preInputCallbacks, _preInputOrDrawCallbacks);

            // reacted becomes true once a widget has taken the mouse. Widgets handled after that
            // are told the mouse is already used.
            bool reacted = false;
            foreach (IChildWidget dropTarget in _dropTargets)
            {
                _dropTargetsCopy.Add(dropTarget);
            }

            for (int i = _dropTargetsCopy.Count - 1; i >= 0; i--)
            {
                // The call sits left of ||, so each drop target is still asked after one has
                // reacted, receiving true to know the mouse is taken; once true, reacted stays
                // true.
                reacted = _dropTargetsCopy[i].OnMouseInParent(reacted) || reacted;
            }

            _dropTargetsCopy.Clear();

            if (RootWidget != null)
            {
                // The root widget is asked after every drop target, so drop targets get the mouse
                // first.
                reacted = RootWidget.OnMouseInParent(reacted) || reacted;
            }

            Reacted = reacted;

            AfterFrameInput?.Invoke(this, EventArgs.Empty);
            e_afterInputDescendants?.Invoke(this, EventArgs.Empty);

            // Reset after the after-input events, so handlers in this frame still see it and the
            // next frame starts with no click recorded.
            _alreadyClickedThisFrame = false;

            e_outputRetrievable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called by ActivatedDelayed; installs this root's InputFilter, if any, on App.Input.
        /// </summary>
        public void OnActivated()
        {
            _isActivated = true;

            if (InputFilter != null)
            {
                App.Input.InputFilter = InputFilter;
            }
        }

        public void OnDeactivated()
        {
            _isActivated = false;

            // App.Input.InputFilter is cleared only when this root had a filter; otherwise it is
            // left untouched.
            if (InputFilter != null)
            {
                App.Input.InputFilter = null;
            }

            foreach (IChildWidget dropTarget in _dropTargets)
            {
                _dropTargetsCopy.Add(dropTarget);
            }

            for (int i = _dropTargetsCopy.Count - 1; i >= 0; i--)
            {
                // Every widget is told the mouse is taken, as in Input after another widget
                // reacted.
                _dropTargetsCopy[i].OnMouseInParent(true);
            }

            _dropTargetsCopy.Clear();

            if (RootWidget != null)
            {
                RootWidget.OnMouseInParent(true);
            }

            Reacted = false;
        }

        /// <summary>
        /// Attaches a top-level widget in front of existing drop targets; null or an already-added
        /// widget throws. The order matches the RootWidget setter: render node, then root, then
        /// parent.
        /// </summary>
        public void AddDropTarget(IChildWidget dropTarget)
        {
            if (dropTarget == null)
            {
                throw new ArgumentNullException(nameof(dropTarget));
            }

            if (_dropTargets.Contains(dropTarget))
            {
                throw new InvalidOperationException(
                    "The specified drop target was already added to the GuiRoot.");
            }

            _renderTree.Add(dropTarget.GetRenderNode());
            dropTarget.SetRootRecursive(this);
            dropTarget.SetParent(this);

            _dropTargets.Add(dropTarget);
        }

        public bool RemoveDropTarget(IChildWidget dropTarget)
        {
            if (dropTarget == null)
            {
                throw new ArgumentNullException(nameof(dropTarget));
            }

            // Returns false without touching the widget when it was not added; otherwise detaches
            // in reverse order of AddDropTarget.
            if (_dropTargets.Remove(dropTarget))
            {
                _renderTree.Remove(dropTarget.GetRenderNode());
                dropTarget.UnsetParent();
                dropTarget.SetRootRecursive(null);

                return true;
            }

            return false;
        }

        public float TransformToPixels(float ui)
        {
            return ui * UIScale;
        }

        /// <summary>
        /// Only x and y scale; z passes through, matching the matrices, which use 1 for z.
        /// </summary>
        public Vector3 TransformToPixels(Vector3 uiVector)
        {
            return new Vector3(uiVector.X * UIScale, uiVector.Y * UIScale, uiVector.Z);
        }

        /// <summary>
        /// Position and size both scale: Rect(10, 20, 100, 50) at UIScale 2 becomes (20, 40, 200,
        /// 100).
        /// </summary>
        public Rect TransformToPixels(Rect uiRect)
        {
            return new Rect(uiRect.X * UIScale,
                uiRect.Y * UIScale,
                uiRect.Width * UIScale,
                uiRect.Height * UIScale);
        }

        /// <summary>
        /// Each vertex location goes through the Vector3 overload and the modified quad is
        /// returned.
        /// </summary>
        public Quad TransformToPixels(Quad uiQuad)
        {
            uiQuad.V1.Location = TransformToPixels(uiQuad.V1.Location);
            uiQuad.V2.Location = TransformToPixels(uiQuad.V2.Location);
            uiQuad.V3.Location = TransformToPixels(uiQuad.V3.Location);
            uiQuad.V4.Location = TransformToPixels(uiQuad.V4.Location);
            return uiQuad;
        }


        public float TransformToUI(float pixel)
        {
            return pixel * InverseUIScale;
        }

        /// <summary>
        /// Multiplies by the stored InverseUIScale, as Input does for the mouse.
        /// </summary>
        public Vector2 TransformToUI(Vector2 pixelVector)
        {
            return new Vector2(pixelVector.X * InverseUIScale, pixelVector.Y * InverseUIScale);
        }

        public Vector3 TransformToUI(Vector3 pixelVector)
        {
            return new Vector3(pixelVector.X * InverseUIScale, pixelVector.Y * InverseUIScale, pixelVector.Z);
        }

        public Rect TransformToUI(Rect pixelRect)
        {
            return new Rect(pixelRect.X * InverseUIScale,
                pixelRect.Y * InverseUIScale,
                pixelRect.Width * InverseUIScale,
                pixelRect.Height * InverseUIScale);
        }

        public Quad TransformToUI(Quad pixelQuad)
        {
            pixelQuad.V1.Location = TransformToUI(pixelQuad.V1.Location);
            pixelQuad.V2.Location = TransformToUI(pixelQuad.V2.Location);
            pixelQuad.V3.Location = TransformToUI(pixelQuad.V3.Location);
            pixelQuad.V4.Location = TransformToUI(pixelQuad.V4.Location);
            return pixelQuad;
        }

        /// <summary>
        /// Lazily yields hits front to back: drop targets from last to first, then the root widget,
        /// skipping drop targets that are not Widget. With frontOccludesBack, an active drop target
        /// whose ScreenRect contains the point ends the search after its own hits, so the root and
        /// the targets behind it are not searched.
        /// </summary>
        public IEnumerable<Widget> GetWidgetsUnderPoint(Vector2 uiPoint, bool inputActiveOnly = false,
            bool frontOccludesBack = false, Predicate<Widget> condition = null)
        {
            for (int i = _dropTargets.Count - 1; i >= 0; i--)
            {
                IChildWidget dropTarget = _dropTargets[i];
                if (dropTarget is Widget w)
                {
                    foreach (Widget found in w.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack,
                                 condition))
                    {
                        yield return found;
                    }

                    if (frontOccludesBack && w.IsActive)
                    {
                        Rect rect = w.ScreenRect;
                        if (rect.Contains(in uiPoint))
                        {
                            yield break;
                        }
                    }
                }
            }

            if (RootWidget is Widget rw)
            {
                foreach (Widget found in rw.GetWidgetsUnderPoint(uiPoint, inputActiveOnly,
                             frontOccludesBack, condition))
                {
                    yield return found;
                }
            }
        }

        /// <summary>
        /// The root never suppresses automatic width or height on its children.
        /// </summary>
        bool IWidgetParent.SuppressChildAutoWidth(Widget widget)
        {
            return false;
        }

        bool IWidgetParent.SuppressChildAutoHeight(Widget widget)
        {
            return false;
        }

        /// <summary>
        /// Only drop targets can be raised; the root widget or an unknown child is ignored. The
        /// child moves to the end of both the render tree and the list, so hit-testing visits it
        /// first.
        /// </summary>
        void IChildRaiseable.RaiseToFront(IChildWidget child)
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }

            int index = _dropTargets.IndexOf(child);
            if (index >= 0)
            {
                _renderTree.Remove(child.GetRenderNode());
                _dropTargets.Remove(child);
                _renderTree.Add(child.GetRenderNode());
                _dropTargets.Add(child);
            }
        }

        /// <summary>
        /// Each drag-and-drop hook checks its arguments and raises the matching public event with
        /// this root as sender; a completed drop also requires a target, and a cancel always
        /// reports a null target.
        /// </summary>
        void IGuiRoot.OnDragAndDropStarted(Widget source, Widget target, object data)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            DragAndDropStarted?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        void IGuiRoot.OnDragAndDropMoved(Widget source, Widget target, object data)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            DragAndDropMoved?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        void IGuiRoot.OnDragAndDropCompleted(Widget source, Widget target, object data)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            DragAndDropCompleted?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        void IGuiRoot.OnDragAndDropCanceled(Widget source, object data)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            DragAndDropCanceled?.Invoke(this, new DragAndDropEventArgs(source, null, data));
        }

        void IGuiRoot.OnDragAndDropEnded(Widget source, Widget target, object data)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            DragAndDropEnded?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        /// <summary>
        /// Merges two queues by CallOrder until both are empty, re-checking counts each pass, so
        /// callbacks enqueued while running also run in this pass. On equal CallOrder queue1 wins.
        /// Example: queue1 with orders 0 and 5 and queue2 with 0 and 3 run as q1:0, q2:0, q2:3,
        /// q1:5.
        /// </summary>
        private void ProcessCallbacks(
            MinQueue<CallbackWrapper<GuiRootCallback>> queue1,
            MinQueue<CallbackWrapper<GuiRootCallback>> queue2)
        {
            while (queue1.Count > 0 || queue2.Count > 0)
            {
                if (queue1.Count > 0)
                {
                    if (queue2.Count == 0 || queue1.Peek().CallOrder <= queue2.Peek().CallOrder)
                    {
                        queue1.Dequeue().Callback(this);
                        continue;
                    }
                }

                // Reached when queue1 is empty or its head has a higher CallOrder than queue2's.
                queue2.Dequeue().Callback(this);
            }
        }

        /// <summary>
        /// Pairs a callback with its CallOrder; CompareTo looks only at CallOrder, so two wrappers
        /// with equal orders compare as equal whatever their callbacks.
        /// </summary>
        private readonly struct CallbackWrapper<T> : IComparable<CallbackWrapper<T>>
        {
            public readonly T Callback;
            public readonly int CallOrder;

            public CallbackWrapper(T callback, int callOrder)
            {
                Callback = callback;
                CallOrder = callOrder;
            }

            public int CompareTo(CallbackWrapper<T> other)
            {
                return CallOrder.CompareTo(other.CallOrder);
            }
        }
    }
}
