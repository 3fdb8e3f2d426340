/*
 * Keeps an ordered list of child widgets for a host widget and keeps three views of it in step:
 * the list itself, a render node holding one toggle node per child at the same index, and a list
 * of the children currently rendered. Insert and RemoveAt register or unregister a child
 * everywhere, hook or unhook its events and invalidate the cached desired size and contents
 * bounds, which are recomputed lazily when read. A child is visible when its own rendering is
 * active and, if culling is on, it overlaps the clip rect; visibility is recomputed when a child's
 * rect, rendering status or transform changes. Mouse dispatch and hit testing walk children from
 * the last (front) to the first. The component combines the host widget's input and rendering
 * state with its own activation and relays the widget's descendant frame events to its own
 * subscribers, hooking the widget only while local handlers exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Ixmeno.Collections;
using Ixmeno.Events;
using Ixmeno.Geometry;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.DataBinding;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Status;
using Ixmeno.Gui.Components.ToolTips;
using Ixmeno.Gui.Components.Values;
using Ixmeno.Pooling;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Generic;

namespace Ixmeno.Gui.Components.Children {
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetChildren<TChild> : WidgetComponent, IWidgetParent, IChildRaiseable, IWidgetStatus, IDesiredSizeProvider, IContentsBoundsProvider, IFrameEvents, IList<TChild>, IGenericSerializable, IGenericContentDeserializable where TChild : class, IChildWidget {
        /// <summary>
        /// Per-child bookkeeping keyed by the child reference: the toggle node wrapping the child's
        /// render node and whether the child sits in _visibleChildren. Insert adds the entry and
        /// RemoveAt removes it, so each child in _children has one.
        /// </summary>
        private readonly Dictionary<TChild, ChildInfo> _childInfos = new Dictionary<TChild, ChildInfo>();
        /// <summary>
        /// Scratch list reused by mouse handling. The visible children are copied into it before
        /// calling into them, so a child callback that changes _visibleChildren does not disturb
        /// the loop; it is emptied after each pass.
        /// </summary>
        private readonly List<TChild> _visibleChildrenCopy = new List<TChild>();
        private readonly SimpleRectProvider _clipRect;
        private readonly SimpleRectProvider _clientRect;
        private readonly SimpleRectProvider _offsetClientRect;
        /// <summary>
        /// Last known input state of the host widget, kept apart from SelfActive; IsInputActive is
        /// the AND of both, and the input events fire only when that AND flips.
        /// </summary>
        private bool _widgetInputActive;
        /// <summary>
        /// Last known rendering state of the host widget; combined with SelfActive the same way as
        /// _widgetInputActive.
        /// </summary>
        private bool _widgetRenderingActive;
        /// <summary>
        /// When true, OnChildRectChanged returns at once, so child rect changes trigger no
        /// visibility refresh or size invalidation.
        /// </summary>
        private bool _suppressChildRectChanged;
        /// <summary>
        /// Dirty flags for _desiredSize. One calculation produces both axes, so refreshing either
        /// axis clears both flags.
        /// </summary>
        private bool _needsRefreshDesiredWidth;
        private bool _needsRefreshDesiredHeight;
        /// <summary>
        /// Dirty flag for _contentsBounds; it also gates ContentsBoundsPotentiallyChanged so that
        /// event fires once per dirty period.
        /// </summary>
        private bool _needsRefreshContentsBounds;
        private Vector2 _desiredSize;
        private Rect _contentsBounds;
        /// <summary>
        /// Set while OnMouseStayed dispatches to children; a mouse-left arriving in that window
        /// sets _hasQueuedMouseLeft and is run after the loop.
        /// </summary>
        private bool _isProcessingMouseStayed;
        private bool _hasQueuedMouseLeft;
        /// <summary>
        /// The current data binder, if any; BindToData disposes it before creating a new one.
        /// </summary>
        private IDisposable _dataBinder;
        /// <summary>
        /// Handler storage behind the explicit IWidgetStatus events, raised by this component when
        /// the combined activation state changes.
        /// </summary>
        private EventHandler<EventArgs> e_inputActivated;
        private EventHandler<EventArgs> e_inputDeactivated;
        private EventHandler<EventArgs> e_renderingActivated;
        private EventHandler<EventArgs> e_renderingDeactivated;
        /// <summary>
        /// Draw and input handler pairs. Each pair is served by one subscription to the host
        /// widget's matching Descendants event, held while either field of the pair is non-null.
        /// </summary>
        private EventHandler<EventArgs> e_beforeDraw;
        private EventHandler<EventArgs> e_beforeDrawDescendants;
        private EventHandler<EventArgs> e_afterDraw;
        private EventHandler<EventArgs> e_afterDrawDescendants;
        private EventHandler<EventArgs> e_beforeInput;
        private EventHandler<EventArgs> e_beforeInputDescendants;
        private EventHandler<EventArgs> e_afterInput;
        private EventHandler<EventArgs> e_afterInputDescendants;
        /// <summary>
        /// p_ fields back the public properties of the same names.
        /// </summary>
        private IRectProvider p_rectProvider;
        private Borders p_clipPadding;
        private Borders p_borderPadding;
        private bool p_cullChildren;
        private bool p_clipChildren;
        private IValueProvider<Vector2>? p_offsetProvider;
        private EventHandler<EventArgs> e_desiredScreenWidthPotentiallyChanged;
        private EventHandler<EventArgs> e_desiredScreenHeightPotentiallyChanged;
        private EventHandler<EventArgs> e_contentsBoundsPotentiallyChanged;
        /// <summary>
        /// Raised at the end of Insert, after the child is fully registered and subscribed.
        /// </summary>
        public event EventHandler<ChildEventArgs<TChild>> ChildAdded;
        /// <summary>
        /// Raised at the end of RemoveAt, after the child has been unparented and its root cleared.
        /// </summary>
        public event EventHandler<ChildEventArgs<TChild>> ChildRemoved;
        /// <summary>
        /// Raised by MoveChild and the Sort overloads only when the order actually changed; Insert
        /// and RemoveAt raise ChildAdded and ChildRemoved instead.
        /// </summary>
        public event EventHandler<EventArgs> ChildOrderChanged;

        event EventHandler<EventArgs> IWidgetStatus.InputActivated {
            add { this.e_inputActivated += value; }
            remove { this.e_inputActivated -= value; }
        }
        event EventHandler<EventArgs> IWidgetStatus.InputDeactivated {
            add { this.e_inputDeactivated += value; }
            remove { this.e_inputDeactivated -= value; }
        }
        /// <summary>
        /// The accessors discard the handler, so subscribers to this event are never called;
        /// SelfInputActive below always reports true.
        /// </summary>
        event EventHandler<EventArgs> IWidgetStatus.SelfInputActivated {
            add { }
            remove { }
        }
        event EventHandler<EventArgs> IWidgetStatus.SelfInputDeactivated {
            add { }
            remove { }
        }
        event EventHandler<EventArgs> IWidgetStatus.RenderingActivated {
            add { this.e_renderingActivated += value; }
            remove { this.e_renderingActivated -= value; }
        }
        event EventHandler<EventArgs> IWidgetStatus.RenderingDeactivated {
            add { this.e_renderingDeactivated += value; }
            remove { this.e_renderingDeactivated -= value; }
        }
        /// <summary>
        /// Maps to the component's Activated event rather than to a handler field of its own.
        /// </summary>
        event EventHandler<EventArgs> IWidgetStatus.SelfRenderingActivated {
            add { this.Activated += value; }
            remove { this.Activated -= value; }
        }
        event EventHandler<EventArgs> IWidgetStatus.SelfRenderingDeactivated {
            add { this.Deactivated += value; }
            remove { this.Deactivated -= value; }
        }
        event EventHandler<EventArgs> IFrameEvents.BeforeFrameDraw {
            add {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                // Checked before the handler is added: only the change from no before-draw
                // handlers of either kind to one hooks the widget, so the widget event gets a
                // single subscription however many local handlers exist. With no widget attached,
                // OnComponentAttached makes the hook later.
                if( this.e_beforeDraw is null && this.e_beforeDrawDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).BeforeFrameDrawDescendants += this.OnWidgetBeforeFrameDraw;
                }
                this.e_beforeDraw += value;
            }
            remove {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                this.e_beforeDraw -= value;
                // Checked after removal, so the widget is unhooked only once the last before-draw
                // handler of either kind is gone.
                if( this.e_beforeDraw is null && this.e_beforeDrawDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).BeforeFrameDrawDescendants -= this.OnWidgetBeforeFrameDraw;
                }
            }
        }
        /// <summary>
        /// Shares the widget subscription with BeforeFrameDraw; OnWidgetBeforeFrameDraw raises both
        /// local events from one widget event.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendants {
            add {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                if( this.e_beforeDraw is null && this.e_beforeDrawDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).BeforeFrameDrawDescendants += this.OnWidgetBeforeFrameDraw;
                }
                this.e_beforeDrawDescendants += value;
            }
            remove {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                this.e_beforeDrawDescendants -= value;
                if( this.e_beforeDraw is null && this.e_beforeDrawDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).BeforeFrameDrawDescendants -= this.OnWidgetBeforeFrameDraw;
                }
            }
        }
        /// <summary>
        /// Same lazy hook pattern as BeforeFrameDraw, driven by the pair e_afterDraw and
        /// e_afterDrawDescendants and the widget's AfterFrameDrawDescendants.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.AfterFrameDraw {
            add {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                if( this.e_afterDraw is null && this.e_afterDrawDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).AfterFrameDrawDescendants += this.OnWidgetAfterFrameDraw;
                }
                this.e_afterDraw += value;
            }
            remove {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                this.e_afterDraw -= value;
                if( this.e_afterDraw is null && this.e_afterDrawDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).AfterFrameDrawDescendants -= this.OnWidgetAfterFrameDraw;
                }
            }
        }
        /// <summary>
        /// Shares the widget subscription with AfterFrameDraw.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendants {
            add {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                if( this.e_afterDraw is null && this.e_afterDrawDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).AfterFrameDrawDescendants += this.OnWidgetAfterFrameDraw;
                }
                this.e_afterDrawDescendants += value;
            }
            remove {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                this.e_afterDrawDescendants -= value;
                if( this.e_afterDraw is null && this.e_afterDrawDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).AfterFrameDrawDescendants -= this.OnWidgetAfterFrameDraw;
                }
            }
        }
        /// <summary>
        /// Same lazy hook pattern for the before-input pair, using the widget's
        /// BeforeFrameInputDescendants.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.BeforeFrameInput {
            add {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                if( this.e_beforeInput is null && this.e_beforeInputDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).BeforeFrameInputDescendants += this.OnWidgetBeforeFrameInput;
                }
                this.e_beforeInput += value;
            }
            remove {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                this.e_beforeInput -= value;
                if( this.e_beforeInput is null && this.e_beforeInputDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).BeforeFrameInputDescendants -= this.OnWidgetBeforeFrameInput;
                }
            }
        }
        /// <summary>
        /// Shares the widget subscription with BeforeFrameInput.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendants {
            add {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                if( this.e_beforeInput is null && this.e_beforeInputDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).BeforeFrameInputDescendants += this.OnWidgetBeforeFrameInput;
                }
                this.e_beforeInputDescendants += value;
            }
            remove {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                this.e_beforeInputDescendants -= value;
                if( this.e_beforeInput is null && this.e_beforeInputDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).BeforeFrameInputDescendants -= this.OnWidgetBeforeFrameInput;
                }
            }
        }
        /// <summary>
        /// Same lazy hook pattern for the after-input pair, using the widget's
        /// AfterFrameInputDescendants.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.AfterFrameInput {
            add {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                if( this.e_afterInput is null && this.e_afterInputDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).AfterFrameInputDescendants += this.OnWidgetAfterFrameInput;
                }
                this.e_afterInput += value;
            }
            remove {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                this.e_afterInput -= value;
                if( this.e_afterInput is null && this.e_afterInputDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).AfterFrameInputDescendants -= this.OnWidgetAfterFrameInput;
                }
            }
        }
        /// <summary>
        /// Shares the widget subscription with AfterFrameInput.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendants {
            add {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                if( this.e_afterInput is null && this.e_afterInputDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).AfterFrameInputDescendants += this.OnWidgetAfterFrameInput;
                }
                this.e_afterInputDescendants += value;
            }
            remove {
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }

                this.e_afterInputDescendants -= value;
                if( this.e_afterInput is null && this.e_afterInputDescendants is null && this.Widget is not null ) {
                    ((IFrameEvents)this.Widget).AfterFrameInputDescendants -= this.OnWidgetAfterFrameInput;
                }
            }
        }
        /// <summary>
        /// Forwards to the component's own SelfActivated event, the same event the constructor uses
        /// to drive OnSelfActivated.
        /// </summary>
        event EventHandler<EventArgs> IWidgetStatus.SelfActivated {
            add { this.SelfActivated += value; }
            remove { this.SelfActivated -= value; }
        }
        event EventHandler<EventArgs> IWidgetStatus.SelfDeactivated {
            add { this.SelfDeactivated += value; }
            remove { this.SelfDeactivated -= value; }
        }

        // Rect events
        public event EventHandler<RectEventArgs> ClipScreenRectChanged {
            // The rect events delegate straight to the three SimpleRectProvider instances, so
            // subscribers attach to the providers themselves.
            add => this._clipRect.ScreenRectChanged += value;
            remove => this._clipRect.ScreenRectChanged -= value;
        }
        public event EventHandler<RectEventArgs> ClipScreenRectLocationChanged {
            add => this._clipRect.ScreenRectLocationChanged += value;
            remove => this._clipRect.ScreenRectLocationChanged -= value;
        }
        public event EventHandler<RectEventArgs> ClipScreenRectSizeChanged {
            add => this._clipRect.ScreenRectSizeChanged += value;
            remove => this._clipRect.ScreenRectSizeChanged -= value;
        }
        public event EventHandler<RectEventArgs> ClientScreenRectChanged {
            add => this._clientRect.ScreenRectChanged += value;
            remove => this._clientRect.ScreenRectChanged -= value;
        }
        public event EventHandler<RectEventArgs> ClientScreenRectLocationChanged {
            add => this._clientRect.ScreenRectLocationChanged += value;
            remove => this._clientRect.ScreenRectLocationChanged -= value;
        }
        public event EventHandler<RectEventArgs> ClientScreenRectSizeChanged {
            add => this._clientRect.ScreenRectSizeChanged += value;
            remove => this._clientRect.ScreenRectSizeChanged -= value;
        }
        public event EventHandler<RectEventArgs> OffsetClientScreenRectChanged {
            add => this._offsetClientRect.ScreenRectChanged += value;
            remove => this._offsetClientRect.ScreenRectChanged -= value;
        }
        public event EventHandler<RectEventArgs> OffsetClientScreenRectLocationChanged {
            add => this._offsetClientRect.ScreenRectLocationChanged += value;
            remove => this._offsetClientRect.ScreenRectLocationChanged -= value;
        }
        public event EventHandler<RectEventArgs> OffsetClientScreenRectSizeChanged {
            add => this._offsetClientRect.ScreenRectSizeChanged += value;
            remove => this._offsetClientRect.ScreenRectSizeChanged -= value;
        }

        /// <summary>
        /// The three rect providers start at Rect.Zero and are created before RectProvider is
        /// assigned, because assigning it may call OnScreenRectChanged.
        /// </summary>
        public WidgetChildren(IRectProvider rectProvider) {
            if( rectProvider is null ) {
                throw new ArgumentNullException(nameof(rectProvider));
            }

            this._clipRect = new SimpleRectProvider(Rect.Zero, this);
            this._clientRect = new SimpleRectProvider(Rect.Zero, this);
            this._offsetClientRect = new SimpleRectProvider(Rect.Zero, this);

            // Hooks its own activation so the combined rendering and input events and the
            // desired-size invalidation follow SelfActive.
            this.SelfActivated += this.OnSelfActivated;
            this.SelfDeactivated += this.OnSelfDeactivated;
            // A read-only view over _visibleChildren, so it shows later changes without being
            // recreated.
            this.VisibleChildren = this._visibleChildren.AsReadOnly();
            this.RectProvider = rectProvider;
            // Called unconditionally after the setter, so the initial rect update does not depend
            // on the setter's comparison of old and new rects.
            this.OnScreenRectChanged(null, null);
        }

        /// <summary>
        /// Copies base settings plus padding, culling, clipping and the rendering flag; children,
        /// providers and data binding are not copied, which is why T may differ from TChild.
        /// </summary>
        public void CopySettingsFrom<T>(WidgetChildren<T> other) where T : class, IChildWidget {
            if( other is null ) {
                throw new ArgumentNullException(nameof(other));
            }

            base.CopySettingsFrom(other);
            this.ClipPadding = other.ClipPadding;
            this.BorderPadding = other.BorderPadding;
            this.CullChildren = other.CullChildren;
            this.ClipChildren = other.ClipChildren;
            this.ChildrenForceParentRendering = other.ChildrenForceParentRendering;
        }

        /// <summary>
        /// Appends at Count, so the new child ends up last, the front position used by
        /// RaiseToFront.
        /// </summary>
        public void Add(TChild child) {
            this.Insert(this.Count, child);
        }
        /// <summary>
        /// Each child goes through Add separately, so ChildAdded fires once per item, and a null
        /// item throws midway with the earlier items already added.
        /// </summary>
        public void AddRange(IEnumerable<TChild> children) {
            if( children is null ) {
                throw new ArgumentNullException(nameof(children));
            }
            foreach( TChild child in children ) {
                this.Add(child);
            }
        }

        public void Insert(int index, TChild child) {
            if( child is null ) {
                throw new ArgumentNullException(nameof(child));
            }

            // The child first receives this widget's root (null while unattached) and this parent;
            // RemoveAt undoes both after unlinking it.
            child.SetRootRecursive(this.Widget?.Root);
            child.SetParent(this);
            // _children and _renderNode are inserted at the same index so render order matches
            // list order.
            this._children.Insert(index, child);
            // A new InternalNode wraps the child's render node; visibility changes toggle its
            // IsEnabled instead of removing the child from the render tree.
            ChildInfo childInfo = new ChildInfo(child, new InternalNode());
            childInfo.RenderNodeToggle.Add(child.GetRenderNode());
            this._childInfos.Add(child, childInfo);
            this._renderNode.Insert(index, childInfo.RenderNodeToggle);
            // Visibility is decided right away, which also places the child in _visibleChildren if
            // it should render.
            this.RefreshVisibilityOf(childInfo);
            this.InvalidateDesiredWidth();
            this.InvalidateDesiredHeight();
            this.InvalidateContentsBounds();

            // These subscriptions keep visibility and cached sizes current; RemoveAt unsubscribes
            // each of them.
            child.LocalRectChanged += this.OnChildRectChanged;
            child.Status.SelfActivated += this.OnChildActivatedOrDeactivated;
            child.Status.SelfDeactivated += this.OnChildActivatedOrDeactivated;
            child.Status.SelfRenderingActivated += this.OnChildRenderingActivatedOrDeactivated;
            child.Status.SelfRenderingDeactivated += this.OnChildRenderingActivatedOrDeactivated;
            child.HasIdentityTransformChanged += this.OnChildHasIdentityTransformChanged;

            this.ChildAdded?.Invoke(this, new ChildEventArgs<TChild>(child));
        }
        /// <summary>
        /// Inserting at the existing child's index shifts it up by one, so the new child sits
        /// directly before it, behind it in draw order. Example: [A,B,C] with InsertBelow(B, X)
        /// gives [A,X,B,C].
        /// </summary>
        public void InsertBelow(TChild existingChild, TChild newChild) {
            if( existingChild is null ) {
                throw new ArgumentNullException(nameof(existingChild));
            }

            if( newChild is null ) {
                throw new ArgumentNullException(nameof(newChild));
            }

            int index = this.IndexOf(existingChild);
            if( index < 0 ) {
                throw new InvalidOperationException("The specified existing child has not been added to this WidgetChildren.");
            }

            this.Insert(index, newChild);
        }
        /// <summary>
        /// Index + 1 places the new child directly after the existing one: [A,B,C] with
        /// InsertAbove(B, X) gives [A,B,X,C].
        /// </summary>
        public void InsertAbove(TChild existingChild, TChild newChild) {
            if( existingChild is null ) {
                throw new ArgumentNullException(nameof(existingChild));
            }

            if( newChild is null ) {
                throw new ArgumentNullException(nameof(newChild));
            }

            int index = this.IndexOf(existingChild);
            if( index < 0 ) {
                throw new InvalidOperationException("The specified existing child has not been added to this WidgetChildren.");
            }

            this.Insert(index + 1, newChild);
        }

        /// <summary>
        /// Returns false and raises nothing when the child is absent, including for null, which
        /// Insert never lets into the list.
        /// </summary>
        public bool Remove(TChild child) {
            int index = this.IndexOf(child);
            if( index >= 0 ) {
                this.RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An invalid index throws from the list indexer before anything changes.
        /// </summary>
        public void RemoveAt(int index) {
            TChild child = this._children[index];

            child.LocalRectChanged -= this.OnChildRectChanged;
            child.Status.SelfActivated -= this.OnChildActivatedOrDeactivated;
            child.Status.SelfDeactivated -= this.OnChildActivatedOrDeactivated;
            child.Status.SelfRenderingActivated -= this.OnChildRenderingActivatedOrDeactivated;
            child.Status.SelfRenderingDeactivated -= this.OnChildRenderingActivatedOrDeactivated;
            child.HasIdentityTransformChanged -= this.OnChildHasIdentityTransformChanged;

            // The child leaves _visibleChildren by its flag and, unlike a visibility change in
            // RefreshVisibilityOf, is not sent OnMouseLeftParent here.
            ChildInfo childInfo = this._childInfos[child];
            if( childInfo.IsInVisibleChildrenList ) {
                this._visibleChildren.Remove(child);
            }
            this._children.RemoveAt(index);
            this._childInfos.Remove(child);
            // Same index as in _children because the two lists are kept in step.
            this._renderNode.RemoveAt(index);
            child.UnsetParent();
            child.SetRootRecursive(null);
            // Clearing the toggle drops the child's render node from it; a child added again gets
            // a new toggle from Insert.
            childInfo.RenderNodeToggle.Clear();
            this.InvalidateDesiredWidth();
            this.InvalidateDesiredHeight();
            this.InvalidateContentsBounds();

            this.ChildRemoved?.Invoke(this, new ChildEventArgs<TChild>(child));
        }
        /// <summary>
        /// Removes from the end, so ChildRemoved fires once per child, last child first.
        /// </summary>
        public void Clear() {
            while( this.Count > 0 ) {
                this.RemoveAt(this.Count - 1);
            }
        }

        public bool Contains(TChild child) {
            return this._children.Contains(child);
        }
        public int IndexOf(TChild child) {
            return this._children.IndexOf(child);
        }
        void ICollection<TChild>.CopyTo(TChild[] array, int arrayIndex) {
            this._children.CopyTo(array, arrayIndex);
        }
        bool ICollection<TChild>.IsReadOnly {
            get { return false; }
        }

        /// <summary>
        /// Works by remove then insert; because the child stays in the list, valid targets run from
        /// 0 to Count - 1.
        /// </summary>
        public void MoveChild(TChild child, int newIndex) {
            if( child is null ) {
                throw new ArgumentNullException(nameof(child));
            }
            if( newIndex < 0 || newIndex >= this.Count ) {
                throw new ArgumentOutOfRangeException(nameof(newIndex));
            }

            int oldIndex = this.IndexOf(child);
            if( oldIndex < 0 ) {
                throw new InvalidOperationException("The list does not contain the specified child.");
            }
            if( newIndex != oldIndex ) {
                ChildInfo childInfo = this._childInfos[child];
                // The render list moves alongside _children to keep the same indices.
                this._children.RemoveAt(oldIndex);
                this._renderNode.RemoveAt(oldIndex);
                this._children.Insert(newIndex, child);
                this._renderNode.Insert(newIndex, childInfo.RenderNodeToggle);

                // Only a visible child needs repositioning: it goes right after the nearest
                // earlier visible child, or at 0 if there is none. Example: children [A,B,C,D],
                // visible [A,C,D]; moving D to 1 gives children [A,D,B,C]; after removing D the
                // visible list is [A,C], the scan finds A at 0, so D goes in at 1, giving [A,D,C].
                if( childInfo.IsInVisibleChildrenList ) {
                    this._visibleChildren.Remove(child);

                    int newVisIndex = 0;
                    for( int i = newIndex - 1; i >= 0; i-- ) {
                        TChild prevChild = this._children[i];
                        int visIndex = this._visibleChildren.IndexOf(prevChild);
                        if( visIndex >= 0 ) {
                            newVisIndex = visIndex + 1;
                            break;
                        }
                    }
                    this._visibleChildren.Insert(newVisIndex, child);
                }

                this.ChildOrderChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The last index is the front, matching the last-to-first order of mouse dispatch and hit
        /// testing.
        /// </summary>
        public void RaiseToFront(TChild child) {
            if( child is null ) {
                throw new ArgumentNullException(nameof(child));
            }

            this.MoveChild(child, this._children.Count - 1);
        }
        /// <summary>
        /// The cast throws InvalidCastException when the child is not a TChild.
        /// </summary>
        void IChildRaiseable.RaiseToFront(IChildWidget child) {
            this.RaiseToFront((TChild)child);
        }
        public void LowerToBack(TChild child) {
            if( child is null ) {
                throw new ArgumentNullException(nameof(child));
            }

            // Index 0 is the back.
            this.MoveChild(child, 0);
        }

        public void Sort() {
            // The old order is copied into a TempList from Alloc and disposed after the
            // comparison. List<T>.Sort is not stable, so equal children may swap places, and that
            // counts as a change.
            using( TempList<TChild> oldOrder = TempList<TChild>.Alloc((IList<TChild>)this._children) ) {
                this._children.Sort();
                // When nothing moved, there is no rebuild and no ChildOrderChanged.
                if( !ExtensionsIList.SequenceEqual(this._children, oldOrder) ) {
                    // The render list and then the visible list are rebuilt in the new order; the
                    // visibility flags are reused, not recomputed.
                    this.RebuildRenderList();
                    this.RebuildVisibilityList();
                    this.ChildOrderChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Same snapshot, compare and rebuild steps as Sort().
        /// </summary>
        public void Sort(IComparer<TChild> comparer) {
            if( comparer is null ) {
                throw new ArgumentNullException(nameof(comparer));
            }

            using( TempList<TChild> oldOrder = TempList<TChild>.Alloc((IList<TChild>)this._children) ) {
                this._children.Sort(comparer);
                if( !ExtensionsIList.SequenceEqual(this._children, oldOrder) ) {
                    this.RebuildRenderList();
                    this.RebuildVisibilityList();
                    this.ChildOrderChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Only the given range is sorted, but the whole list is compared and rebuilt.
        /// </summary>
        public void Sort(int index, int count, IComparer<TChild> comparer) {
            if( comparer is null ) {
                throw new ArgumentNullException(nameof(comparer));
            }

            using( TempList<TChild> oldOrder = TempList<TChild>.Alloc((IList<TChild>)this._children) ) {
                this._children.Sort(index, count, comparer);
                if( !ExtensionsIList.SequenceEqual(this._children, oldOrder) ) {
                    this.RebuildRenderList();
                    this.RebuildVisibilityList();
                    this.ChildOrderChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Same snapshot, compare and rebuild steps as Sort().
        /// </summary>
        public void Sort(Comparison<TChild> comparison) {
            if( comparison is null ) {
                throw new ArgumentNullException(nameof(comparison));
            }

            using( TempList<TChild> oldOrder = TempList<TChild>.Alloc((IList<TChild>)this._children) ) {
                this._children.Sort(comparison);
                if( !ExtensionsIList.SequenceEqual(this._children, oldOrder) ) {
                    this.RebuildRenderList();
                    this.RebuildVisibilityList();
                    this.ChildOrderChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Refills _renderNode with every child's toggle in _children order, disabled ones
        /// included, so its indices match _children again.
        /// </summary>
        private void RebuildRenderList() {
            this._renderNode.Clear();
            for( int i = 0; i < this._children.Count; i++ ) {
                TChild child = this._children[i];
                ChildInfo childInfo = this._childInfos[child];
                this._renderNode.Add(childInfo.RenderNodeToggle);
            }
        }
        /// <summary>
        /// Keeps only flagged children, in _children order; used after sorting, which can change
        /// their relative order.
        /// </summary>
        private void RebuildVisibilityList() {
            this._visibleChildren.Clear();
            for( int i = 0; i < this._children.Count; i++ ) {
                TChild child = this._children[i];
                ChildInfo childInfo = this._childInfos[child];
                if( childInfo.IsInVisibleChildrenList ) {
                    this._visibleChildren.Add(child);
                }
            }
        }
        private void RefreshAllVisibility() {
            // Dictionary order is not list order; RefreshVisibilityOf finds each child's position
            // itself, so the outcome does not depend on it.
            foreach( ChildInfo childInfo in this._childInfos.Values ) {
                this.RefreshVisibilityOf(childInfo);
            }
        }
        private void RefreshVisibilityOf(ChildInfo info) {
            // A child renders when its own rendering is active and one of these holds: culling is
            // off, its transform is not the identity (its LocalRect is then not tested), or the
            // clip rect mapped into children space intersects its LocalRect.
            bool shouldRender = info.Child.Status.IsSelfRenderingActive && (!this.CullChildren || !info.Child.HasIdentityTransform || this.ScreenToChildrenRect(this._clipRect.ScreenRect).IntersectsWith(info.Child.LocalRect));

            // The toggle is set every time, even when list membership below stays the same.
            info.RenderNodeToggle.IsEnabled = shouldRender;

            if( shouldRender != info.IsInVisibleChildrenList ) {
                if( shouldRender ) {
                    // Finds the insertion point by walking _children and stepping past each child
                    // that matches the next visible entry. Example: children [A,B,C], visible
                    // [A,C], B becoming visible: A matches visible[0] so the index becomes 1, then
                    // B is reached and inserted at 1, giving [A,B,C].
                    int newVisIndex = 0;
                    for( int i = 0; i < this._children.Count; i++ ) {
                        TChild child = this._children[i];
                        // The bound check also ends the walk once every visible entry has been
                        // passed, which keeps _visibleChildren[newVisIndex] below in range.
                        if( child == info.Child || newVisIndex >= this._visibleChildren.Count ) {
                            // Insert the item here, if all the items earlier in the list happen to precede the
                            // visible children with the same relative order.
                            this._visibleChildren.Insert(newVisIndex, info.Child);
                            break;
                        }
                        if( child == this._visibleChildren[newVisIndex] ) {
                            newVisIndex++;
                        }
                    }
                } else {
                    // A child dropped from the visible list no longer receives mouse dispatch, so
                    // it is told now that the mouse left.
                    this._visibleChildren.Remove(info.Child);
                    info.Child.OnMouseLeftParent();
                }

                info.IsInVisibleChildrenList = shouldRender;
            }
        }
        /// <summary>
        /// With clipping on, the render node is clipped to the current clip screen rect; null turns
        /// clipping off.
        /// </summary>
        private void RefreshClipper() {
            if( this.ClipChildren ) {
                this._renderNode.Clipper = this._clipRect.ScreenRect;
            } else {
                this._renderNode.Clipper = null;
            }
        }

        // Layouting Methods

        protected virtual void InvalidateDesiredWidth() {
            // Always raises the event, even when the width is already dirty.
            this._needsRefreshDesiredWidth = true;
            this.e_desiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void InvalidateDesiredHeight() {
            this._needsRefreshDesiredHeight = true;
            this.e_desiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises only on the change from clean to dirty; RefreshContentsBounds clears the flag,
        /// which arms the event again.
        /// </summary>
        protected virtual void InvalidateContentsBounds() {
            if( !this._needsRefreshContentsBounds ) {
                this._needsRefreshContentsBounds = true;
                this.e_contentsBoundsPotentiallyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged {
            add { this.e_desiredScreenWidthPotentiallyChanged += value; }
            remove { this.e_desiredScreenWidthPotentiallyChanged -= value; }
        }
        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged {
            add { this.e_desiredScreenHeightPotentiallyChanged += value; }
            remove { this.e_desiredScreenHeightPotentiallyChanged -= value; }
        }
        /// <summary>
        /// Recomputed lazily on read when marked dirty.
        /// </summary>
        float IDesiredSizeProvider.DesiredScreenWidth {
            get {
                this.RefreshDesiredWidth();
                return this._desiredSize.X;
            }
        }
        float IDesiredSizeProvider.DesiredScreenHeight {
            get {
                this.RefreshDesiredHeight();
                return this._desiredSize.Y;
            }
        }

        /// <summary>
        /// While SelfActive is false the desired size is zero; both flags are cleared because one
        /// calculation covers both axes.
        /// </summary>
        private void RefreshDesiredWidth() {
            if( this._needsRefreshDesiredWidth ) {
                this._desiredSize = this.SelfActive ? this.CalculateDesiredSizes() : Vector2.Zero;
                this._needsRefreshDesiredWidth = false;
                this._needsRefreshDesiredHeight = false;
            }
        }
        private void RefreshDesiredHeight() {
            if( this._needsRefreshDesiredHeight ) {
                this._desiredSize = this.SelfActive ? this.CalculateDesiredSizes() : Vector2.Zero;
                this._needsRefreshDesiredHeight = false;
                this._needsRefreshDesiredWidth = false;
            }
        }

        /// <summary>
        /// Bounds the desired rects of active children, skipping any that return null, starting
        /// from a zero-size rect at the origin. Both paddings are then added on each side. Example:
        /// children spanning 100 by 50, ClipPadding 4 and BorderPadding 2 on every side give 112 by
        /// 62.
        /// </summary>
        protected virtual Vector2 CalculateDesiredSizes() {
            Rect desiredRects = new Rect(Vector2.Zero, Vector2.Zero);
            foreach( TChild child in this ) {
                if( child.Status.SelfActive ) {
                    Rect? childRect = GetChildDesiredRect(child);
                    if( childRect.HasValue ) {
                        desiredRects = Rect.BoundRects(desiredRects, childRect.Value);
                    }
                }
            }
            return new Vector2(
                desiredRects.Width + this.ClipPadding.Left + this.ClipPadding.Right + this.BorderPadding.Left + this.BorderPadding.Right,
                desiredRects.Height + this.ClipPadding.Top + this.ClipPadding.Bottom + this.BorderPadding.Top + this.BorderPadding.Bottom);
        }
        /// <summary>
        /// Starts from LocalRect. For a Widget with auto sizing, the size is replaced by its
        /// desired size while the anchor point stays fixed. Example: X 10, Width 100, Anchor.X 0.5,
        /// desired width 60: the anchor sits at 10 + 50 = 60, so X becomes 60 - 30 = 30 with Width
        /// 60. Non-Widget children use LocalRect as is.
        /// </summary>
        protected static Rect? GetChildDesiredRect(TChild child) {
            Rect rect = child.LocalRect;
            if( child is Widget childWidget ) {
                // Such a child does not count toward the parent's desired size at all.
                if( childWidget.AutoSize.IgnoreForParentAutoSize ) {
                    return null;
                }
                if( childWidget.AutoSize.AutoWidthMode != AutoSizeMode.None ) {
                    float newWidth = childWidget.AutoSize.DesiredScreenWidth;
                    float newX = rect.X + rect.Width * childWidget.AutoSize.Anchor.X;
                    rect.X = newX - newWidth * childWidget.AutoSize.Anchor.X;
                    rect.Width = newWidth;
                }
                if( childWidget.AutoSize.AutoHeightMode != AutoSizeMode.None ) {
                    float newHeight = childWidget.AutoSize.DesiredScreenHeight;
                    float newY = rect.Y + rect.Height * childWidget.AutoSize.Anchor.Y;
                    rect.Y = newY - newHeight * childWidget.AutoSize.Anchor.Y;
                    rect.Height = newHeight;
                }
            }
            return rect;
        }

        Rect IContentsBoundsProvider.ContentsBounds {
            get {
                this.RefreshContentsBounds();
                return this._contentsBounds;
            }
        }
        event EventHandler<EventArgs> IContentsBoundsProvider.ContentsBoundsPotentiallyChanged {
            add { this.e_contentsBoundsPotentiallyChanged += value; }
            remove { this.e_contentsBoundsPotentiallyChanged -= value; }
        }

        private void RefreshContentsBounds() {
            if( this._needsRefreshContentsBounds ) {
                this._contentsBounds = this.CalculateContentsBounds();
                this._needsRefreshContentsBounds = false;
            }
        }

        /// <summary>
        /// Union of the active children's LocalRects, seeded from the first active child rather
        /// than the origin as in CalculateDesiredSizes; with no active child it is Rect.Zero. Auto
        /// sizing and padding are not applied.
        /// </summary>
        protected virtual Rect CalculateContentsBounds() {
            Rect? rect = null;
            foreach( TChild child in this ) {
                if( child.Status.SelfActive ) {
                    if( !rect.HasValue ) {
                        rect = child.LocalRect;
                    } else {
                        rect = Rect.BoundRects(rect.Value, child.LocalRect);
                    }
                }
            }
            return rect ?? Rect.Zero;
        }

        protected internal override bool OnMouseEntered(ref bool childReacted) {
            // Entering is handled as staying, so the first frame over the children dispatches like
            // any later one.
            return this.OnMouseStayed(ref childReacted);
        }
        protected internal override bool OnMouseStayed(ref bool childReacted) {
            // Only a mouse inside the clip rect counts as over the children; outside it, the path
            // falls through to OnMouseLeft.
            bool mouseIsInChildren = this.ClipScreenRect.Contains(this.Root.UIMouseLocation);
            if( mouseIsInChildren ) {
                this.IsMouseOver = true;
                bool newChildReacted = false;
                this._isProcessingMouseStayed = true;
                // Dispatch runs on a copy from last to first, so the front child is asked first,
                // and each child learns whether the caller or a child in front of it has already
                // reacted.
                this._visibleChildrenCopy.AddRange(this._visibleChildren);
                for( int i = this._visibleChildrenCopy.Count - 1; i >= 0; i-- ) {
                    newChildReacted = this._visibleChildrenCopy[i].OnMouseInParent(childReacted || newChildReacted) || newChildReacted;
                }
                // childReacted tells the caller whether anyone reacted, while the return value
                // tells only whether a child here did.
                childReacted = childReacted || newChildReacted;
                this._visibleChildrenCopy.Clear();
                this._isProcessingMouseStayed = false;
                // A leave requested during the loop runs now, after the scratch list has been
                // cleared, because ProcessMouseLeft fills it again.
                if( this._hasQueuedMouseLeft ) {
                    this.ProcessMouseLeft();
                    this._hasQueuedMouseLeft = false;
                }

                return newChildReacted;
            } else {
                this.OnMouseLeft();
                return false;
            }
        }
        protected internal override void OnMouseLeft() {
            // Does nothing when the mouse was not over; during dispatch the leave is queued
            // instead, because ProcessMouseLeft would refill the scratch list being iterated.
            if( this.IsMouseOver ) {
                if( this._isProcessingMouseStayed ) {
                    this._hasQueuedMouseLeft = true;
                    return;
                }

                this.ProcessMouseLeft();
            }
        }
        private void ProcessMouseLeft() {
            // Notifies every visible child through the scratch list, then empties it.
            this.IsMouseOver = false;
            this._visibleChildrenCopy.AddRange(this._visibleChildren);
            for( int i = 0; i < this._visibleChildrenCopy.Count; i++ ) {
                this._visibleChildrenCopy[i].OnMouseLeftParent();
            }
            this._visibleChildrenCopy.Clear();
        }

        protected internal override void OnUIScaleChanged(float newScale) {
            // Passed to every child, visible or not.
            foreach( TChild child in this ) {
                child.OnUIScaleChanged(newScale);
            }
        }

        protected override void OnComponentAttached(Widget widget) {
            // Hooks the widget's descendant frame events only for handler pairs that already have
            // subscribers, matching what the event accessors do when a widget is present.
            if( this.e_beforeDraw is not null || this.e_beforeDrawDescendants is not null ) {
                ((IFrameEvents)this.Widget).BeforeFrameDrawDescendants += this.OnWidgetBeforeFrameDraw;
            }
            if( this.e_afterDraw is not null || this.e_afterDrawDescendants is not null ) {
                ((IFrameEvents)this.Widget).AfterFrameDrawDescendants += this.OnWidgetAfterFrameDraw;
            }
            if( this.e_beforeInput is not null || this.e_beforeInputDescendants is not null ) {
                ((IFrameEvents)this.Widget).BeforeFrameInputDescendants += this.OnWidgetBeforeFrameInput;
            }
            if( this.e_afterInput is not null || this.e_afterInputDescendants is not null ) {
                ((IFrameEvents)this.Widget).AfterFrameInputDescendants += this.OnWidgetAfterFrameInput;
            }

            // Children receive the root now and again on every root change of the widget.
            foreach( TChild child in this ) {
                child.SetRootRecursive(widget.Root);
            }

            widget.RootChanged += this.OnRootChanged;

            this.Widget!.RenderingActivated += this.OnWidgetRenderingActivated;
            this.Widget.RenderingDeactivated += this.OnWidgetRenderingDeactivated;
            // The widget's current state is the starting point; activated events fire only when it
            // and SelfActive are both on, the case where IsRenderingActive and IsInputActive read
            // true.
            this._widgetRenderingActive = this.Widget.IsRenderingActive;
            if( this._widgetRenderingActive && this.SelfActive ) {
                this.e_renderingActivated?.Invoke(this, EventArgs.Empty);
            }

            this.Widget.InputActivated += this.OnWidgetInputActivated;
            this.Widget.InputDeactivated += this.OnWidgetInputDeactivated;
            this._widgetInputActive = this.Widget.IsInputActive;
            if( this._widgetInputActive && this.SelfActive ) {
                this.e_inputActivated?.Invoke(this, EventArgs.Empty);
            }
        }
        protected override void OnComponentDetaching(Widget widget) {
            // Undoes OnComponentAttached on the detaching widget. The tracked states are reset to
            // false, and deactivated events fire only if the combined state was on.
            if( this.e_beforeDraw is not null || this.e_beforeDrawDescendants is not null ) {
                ((IFrameEvents)widget).BeforeFrameDrawDescendants -= this.OnWidgetBeforeFrameDraw;
            }
            if( this.e_afterDraw is not null || this.e_afterDrawDescendants is not null ) {
                ((IFrameEvents)widget).AfterFrameDrawDescendants -= this.OnWidgetAfterFrameDraw;
            }
            if( this.e_beforeInput is not null || this.e_beforeInputDescendants is not null ) {
                ((IFrameEvents)widget).BeforeFrameInputDescendants -= this.OnWidgetBeforeFrameInput;
            }
            if( this.e_afterInput is not null || this.e_afterInputDescendants is not null ) {
                ((IFrameEvents)widget).AfterFrameInputDescendants -= this.OnWidgetAfterFrameInput;
            }

            widget.InputActivated -= this.OnWidgetInputActivated;
            widget.InputDeactivated -= this.OnWidgetInputDeactivated;
            if( this._widgetInputActive ) {
                this._widgetInputActive = false;
                if( this.SelfActive ) {
                    this.e_inputDeactivated?.Invoke(this, EventArgs.Empty);
                }
            }
            widget.RenderingActivated -= this.OnWidgetRenderingActivated;
            widget.RenderingDeactivated -= this.OnWidgetRenderingDeactivated;
            if( this._widgetRenderingActive ) {
                this._widgetRenderingActive = false;
                if( this.SelfActive ) {
                    this.e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
                }
            }

            widget.RootChanged -= this.OnRootChanged;

            // Children have no root while this component is detached.
            foreach( TChild child in this ) {
                child.SetRootRecursive(null);
            }
        }

        private void OnSelfActivated(object sender, EventArgs e) {
            // Self activation raises the combined events only for the states the widget already
            // has on; desired sizes are invalidated because RefreshDesiredWidth yields zero while
            // inactive.
            if( this._widgetRenderingActive ) {
                this.e_renderingActivated?.Invoke(this, EventArgs.Empty);
            }
            if( this._widgetInputActive ) {
                this.e_inputActivated?.Invoke(this, EventArgs.Empty);
            }
            this.InvalidateDesiredWidth();
            this.InvalidateDesiredHeight();
        }
        private void OnSelfDeactivated(object sender, EventArgs e) {
            if( this._widgetRenderingActive ) {
                this.e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
            }
            if( this._widgetInputActive ) {
                this.e_inputDeactivated?.Invoke(this, EventArgs.Empty);
            }
            this.InvalidateDesiredWidth();
            this.InvalidateDesiredHeight();
        }
        private void OnRootChanged(object sender, EventArgs e) {
            // Passes the widget's new root to every child.
            foreach( TChild child in this ) {
                child.SetRootRecursive(this.Widget!.Root);
            }
        }
        private void OnOffsetChanged(object sender, ValueChangedEventArgs<Vector2> e) {
            // An offset change goes through the same rect update that padding changes use.
            this.OnScreenRectChanged(null, null);
        }

        private void OnChildRectChanged(object sender, RectEventArgs e) {
            if( this._suppressChildRectChanged ) {
                return;
            }

            // Only children subscribed in Insert send this, so the cast and the dictionary lookup
            // hold.
            TChild child = (TChild)sender;
            ChildInfo info = this._childInfos[child];

            // A moved or resized child may cross the clip rect when culling is on, and it changes
            // both cached sizes.
            this.RefreshVisibilityOf(info);
            this.InvalidateDesiredWidth();
            this.InvalidateDesiredHeight();
            this.InvalidateContentsBounds();
        }
        private void OnChildActivatedOrDeactivated(object sender, EventArgs e) {
            // A child's self activation affects only sizes; its visibility follows its rendering
            // status through the next handler.
            this.InvalidateDesiredWidth();
            this.InvalidateDesiredHeight();
            this.InvalidateContentsBounds();
        }
        private void OnChildRenderingActivatedOrDeactivated(object sender, EventArgs e) {
            TChild child = (TChild)sender;
            ChildInfo info = this._childInfos[child];
            this.RefreshVisibilityOf(info);
        }

        /// <summary>
        /// A transform change switches whether the culling test applies to this child.
        /// </summary>
        private void OnChildHasIdentityTransformChanged(object sender, EventArgs e) {
            TChild child = (TChild)sender;
            ChildInfo info = this._childInfos[child];
            this.RefreshVisibilityOf(info);
        }

        private void OnWidgetInputActivated(object sender, EventArgs e) {
            // The flag filters out repeated notifications, so each transition raises at most one
            // event, and only while SelfActive.
            if( !this._widgetInputActive ) {
                this._widgetInputActive = true;
                if( this.SelfActive ) {
                    this.e_inputActivated?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        private void OnWidgetInputDeactivated(object sender, EventArgs e) {
            if( this._widgetInputActive ) {
                this._widgetInputActive = false;
                if( this.SelfActive ) {
                    this.e_inputDeactivated?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        private void OnWidgetRenderingActivated(object sender, EventArgs e) {
            if( !this._widgetRenderingActive ) {
                this._widgetRenderingActive = true;
                if( this.SelfActive ) {
                    this.e_renderingActivated?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        private void OnWidgetRenderingDeactivated(object sender, EventArgs e) {
            if( this._widgetRenderingActive ) {
                this._widgetRenderingActive = false;
                if( this.SelfActive ) {
                    this.e_renderingDeactivated?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        private void OnWidgetBeforeFrameDraw(object sender, EventArgs e) {
            // One widget event serves both local events; own-level handlers run before the
            // descendant-level ones.
            this.e_beforeDraw?.Invoke(this, EventArgs.Empty);
            this.e_beforeDrawDescendants?.Invoke(this, EventArgs.Empty);
        }
        private void OnWidgetAfterFrameDraw(object sender, EventArgs e) {
            this.e_afterDraw?.Invoke(this, EventArgs.Empty);
            this.e_afterDrawDescendants?.Invoke(this, EventArgs.Empty);
        }
        private void OnWidgetBeforeFrameInput(object sender, EventArgs e) {
            this.e_beforeInput?.Invoke(this, EventArgs.Empty);
            this.e_beforeInputDescendants?.Invoke(this, EventArgs.Empty);
        }
        private void OnWidgetAfterFrameInput(object sender, EventArgs e) {
            this.e_afterInput?.Invoke(this, EventArgs.Empty);
            this.e_afterInputDescendants?.Invoke(this, EventArgs.Empty);
        }

        protected internal override bool ShouldForceWidgetRenderingWhenInactive() {
            // With the setting off this is false. Otherwise it is true if any child, visible or
            // not, reports it when called with false.
            if( !this.ChildrenForceParentRendering ) {
                return false;
            }

            foreach( TChild child in this._children ) {
                if( child.ShouldForceWidgetRenderingWhenInactive(false) ) {
                    return true;
                }
            }

            return false;
        }

        protected internal override IEnumerable<Widget> GetChainedWidgets() {
            // Yields only children that are Widget instances, lazily, enumerating _children as the
            // caller iterates.
            foreach( TChild child in this ) {
                if( child is Widget widget ) {
                    yield return widget;
                }
            }
        }

        protected internal override IEnumerable<Widget> GetWidgetsUnderPoint(Vector2 uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget>? condition = null) {
            // Walks children from front to back, yielding each widget's own hits first. With
            // frontOccludesBack, an active child whose screen rect contains the point ends the
            // walk after its results, so the children behind it are skipped.
            for( int i = this.Count - 1; i >= 0; i-- ) {
                TChild child = this[i];
                if( child is Widget widget ) {
                    foreach( Widget childResult in widget.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition) ) {
                        yield return childResult;
                    }
                    if( frontOccludesBack && widget.IsActive ) {
                        if( widget.ScreenRect.Contains(uiPoint) ) {
                            break;
                        }
                    }
                }
            }
        }

        // Widget parenting methods

        bool IWidgetParent.SuppressChildAutoWidth(Widget widget) {
            return this.SuppressChildAutoWidth(widget);
        }
        bool IWidgetParent.SuppressChildAutoHeight(Widget widget) {
            return this.SuppressChildAutoHeight(widget);
        }

        /// <summary>
        /// Overridable hooks; by default every child keeps its auto width and height.
        /// </summary>
        protected virtual bool SuppressChildAutoWidth(Widget widget) {
            return false;
        }
        protected virtual bool SuppressChildAutoHeight(Widget widget) {
            return false;
        }

        IRectProvider IWidgetParent.RectProvider {
            // Children are placed against the offset client rect, not against RectProvider.
            get { return this._offsetClientRect; }
        }
        IWidgetStatus IWidgetParent.WidgetStatus {
            get { return this; }
        }
        IFrameEvents IWidgetParent.FrameEvents {
            get { return this; }
        }
        IToolTipDisplay IWidgetParent.ToolTipDisplay {
            // Null when no widget is attached.
            get { return this.Widget?.GetToolTipDisplay(); }
        }
        public IRectProvider RectProvider {
            get { return this.p_rectProvider; }
            [MemberNotNull(nameof(p_rectProvider))]
            set {
                // Throws on null, so after the constructor's assignment p_rectProvider is never
                // null, as the attribute declares.
                if( value is null ) {
                    throw new ArgumentNullException(nameof(value));
                }
                if( value != this.p_rectProvider ) {
                    // oldRect stays null on the first assignment, so that notification carries no
                    // previous rect.
                    Rect? oldRect = null;
                    if( this.p_rectProvider is not null ) {
                        // The old provider is unsubscribed before the field is replaced, while
                        // this.RectProvider still returns it.
                        WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(this.RectProvider, nameof(this.RectProvider.ScreenRectChanged), this.OnScreenRectChanged, false);
                        oldRect = this.p_rectProvider.ScreenRect;
                    }
                    this.p_rectProvider = value;
                    WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(this.RectProvider, nameof(this.RectProvider.ScreenRectChanged), this.OnScreenRectChanged, false);
                    Rect newRect = this.p_rectProvider.ScreenRect;
                    // OnScreenRectChanged runs only when Extensions.Equals reports that the old
                    // and new rects differ, not on every provider swap.
                    if( !Extensions.Equals(oldRect, newRect) ) {
                        this.OnScreenRectChanged(this.p_rectProvider, new RectEventArgs(newRect, oldRect));
                    }
                }
            }
        }

        public int Count {
            get { return this._children.Count; }
        }

        public TChild this[int index] {
            get { return this._children[index]; }
            set {
                // Assigning the child already at that index does nothing. Otherwise the old child
                // is removed and the new one inserted at the same index, raising ChildRemoved and
                // then ChildAdded.
                if( value == this._children[index] ) {
                    return;
                }
                this.RemoveAt(index);
                this.Insert(index, value);
            }
        }

        [Serialize(Optional = true)]
        public Borders ClipPadding {
            get { return this.p_clipPadding; }
            set {
                // Equal values are ignored; a change triggers the rect update, and the padding is
                // also added into CalculateDesiredSizes.
                if( !value.Equals(this.p_clipPadding) ) {
                    this.p_clipPadding = value;
                    this.OnScreenRectChanged(null, null);
                }
            }
        }
        [Serialize(Optional = true)]
        public Borders BorderPadding {
            get { return this.p_borderPadding; }
            set {
                if( !value.Equals(this.p_borderPadding) ) {
                    this.p_borderPadding = value;
                    this.OnScreenRectChanged(null, null);
                }
            }
        }
        [Serialize(Optional = true)]
        public bool CullChildren {
            get { return this.p_cullChildren; }
            set {
                // Toggling culling re-evaluates every child's visibility.
                if( value != this.p_cullChildren ) {
                    this.p_cullChildren = value;
                    this.RefreshAllVisibility();
                }
            }
        }
        [Serialize(Optional = true)]
        public bool ClipChildren {
            get { return this.p_clipChildren; }
            set {
                // Only the render node's clipper changes; visibility is not recomputed.
                if( value != this.p_clipChildren ) {
                    this.p_clipChildren = value;
                    this.RefreshClipper();
                }
            }
        }
        /// <summary>
        /// Read by ShouldForceWidgetRenderingWhenInactive; changing it triggers no update of its
        /// own.
        /// </summary>
        [Serialize(Optional = true)]
        public bool ChildrenForceParentRendering { get; set; }
        public IValueProvider<Vector2> OffsetProvider {
            get { return this.p_offsetProvider; }
            set {
                // May be set to null. After any change, including to null, the rects are updated
                // through OnOffsetChanged.
                if( value != this.p_offsetProvider ) {
                    if( this.p_offsetProvider is not null ) {
                        WeakEventHandler.Unsubscribe<IValueProvider<Vector2>, ValueChangedEventArgs<Vector2>>(this.p_offsetProvider, nameof(this.p_offsetProvider.ValueChanged), this.OnOffsetChanged, false);
                    }
                    this.p_offsetProvider = value;
                    if( this.p_offsetProvider is not null ) {
                        WeakEventHandler.Subscribe<IValueProvider<Vector2>, ValueChangedEventArgs<Vector2>>(this.p_offsetProvider, nameof(this.p_offsetProvider.ValueChanged), this.OnOffsetChanged, false);
                    }
                    this.OnOffsetChanged(null, null);
                }
            }
        }
        public Rect ClipScreenRect => this._clipRect.ScreenRect;
        public Rect ClientScreenRect => this._clientRect.ScreenRect;
        public Rect OffsetClientScreenRect => this._offsetClientRect.ScreenRect;
        /// <summary>
        /// The children currently rendered, in _children order.
        /// </summary>
        public ReadOnlyCollection<TChild> VisibleChildren { get; }
        /// <summary>
        /// Set while the mouse is inside the clip rect and reset by ProcessMouseLeft.
        /// </summary>
        public bool IsMouseOver { get; private set; }

        bool IWidgetStatus.SelfActive {
            get { return this.SelfActive; }
        }
        bool IWidgetStatus.IsInputActive {
            get { return this._widgetInputActive && this.SelfActive; }
        }
        bool IWidgetStatus.SelfInputActive {
            // Always true, since this component has no input switch of its own.
            get { return true; }
        }
        bool IWidgetStatus.IsRenderingActive {
            get { return this._widgetRenderingActive && this.SelfActive; }
        }
        bool IWidgetStatus.IsSelfRenderingActive {
            // Own rendering follows SelfActive alone.
            get { return this.SelfActive; }
        }
        /// <summary>
        /// Field initializers run before the constructor body, so both lists exist when the
        /// constructor wraps _visibleChildren.
        /// </summary>
        private readonly List<TChild> _children = new List<TChild>();
        private readonly List<TChild> _visibleChildren = new List<TChild>();

        protected virtual void WriteTo(GenericSerialWriter writer, ProgressTracker? progressTracker) {
            // Progress is split into two units: the reflective write of the serialized settings,
            // then the child list under the "Widgets" path.
            using( progressTracker?.BeginSubOperation(2f, relativeNormalSubRange: 1f) ) {
                writer.ReflectiveWrite(this, progressTracker);
                progressTracker?.IncreaseProgress(1f);
                writer.WriteToPath("Widgets", this, typeof(IList<TChild>), WriteFlags.None, null);
                progressTracker?.IncreaseProgress(1f);
            }
        }
        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker? progressTracker, System.Reflection.MemberInfo? member) {
            this.WriteTo(writer, progressTracker);
        }
        protected virtual void ReadContentFrom(GenericSerialReader reader, ProgressTracker? progressTracker) {
            // Settings are read first, then the children. A missing "Widgets" entry leaves the
            // current children as they are, but progress still advances.
            using( progressTracker?.BeginSubOperation(2f, relativeNormalSubRange: 1f) ) {
                reader.ReflectiveRead(this, false, progressTracker);
                progressTracker?.IncreaseProgress(1f);
                if( reader.HasValueAt("Widgets") ) {
                    reader.ReadContentFromPath("Widgets", this, typeof(IList<TChild>), ReadFlags.None, null);
                }
                progressTracker?.IncreaseProgress(1f);
            }
        }
        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker? progressTracker, System.Reflection.MemberInfo? member) {
            this.ReadContentFrom(reader, progressTracker);
        }

        public DataBinder<TChild, TData> BindToData<TData>(IDataSource<TData> dataSource, DataBinder<TChild, TData>.WidgetCreator widgetCreator, DataBinder<TChild, TData>.WidgetUpdater? widgetUpdater = null) {
            // Only one binder is kept: the previous one is disposed before the new one takes over
            // this collection.
            this._dataBinder?.Dispose();
            DataBinder<TChild, TData> dataBinder = new DataBinder<TChild, TData>(this, dataSource, widgetCreator, widgetUpdater);
            this._dataBinder = dataBinder;
            return dataBinder;
        }
        public DataBinder<TChild, TData> BindToData<TData>(IList<TData> staticList, DataBinder<TChild, TData>.WidgetCreator widgetCreator, DataBinder<TChild, TData>.WidgetUpdater? widgetUpdater = null) {
            // Same replacement rule when the source is a static list.
            this._dataBinder?.Dispose();
            DataBinder<TChild, TData> dataBinder = new DataBinder<TChild, TData>(this, staticList, widgetCreator, widgetUpdater);
            this._dataBinder = dataBinder;
            return dataBinder;
        }

        public IEnumerator<TChild> GetEnumerator() {
            // Enumerates _children directly, in index order from back to front.
            return this._children.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
        public Rect ScreenToChildrenRect(Rect rect) {
            // Maps only the location; the size is copied unchanged.
            Vector2 loc = this.ScreenToChildrenPoint(rect.Location);
            Vector2 size = rect.Size;
            return new Rect(in loc, in size);
        }
        public Rect ChildrenToScreenRect(Rect rect) {
            // The inverse mapping of ScreenToChildrenRect, again moving only the location.
            Vector2 loc = this.ChildrenToScreenPoint(rect.Location);
            Vector2 size = rect.Size;
            return new Rect(in loc, in size);
        }

        /// <summary>
        /// Per-child record: the toggle node that holds the child's render node inside _renderNode,
        /// and a flag mirroring membership in _visibleChildren so checks avoid scanning that list.
        /// </summary>
        private class ChildInfo {
            public readonly TChild Child;
            public readonly InternalNode RenderNodeToggle;
            /// <summary>
            /// Written only by RefreshVisibilityOf; RemoveAt, MoveChild and RebuildVisibilityList
            /// read it.
            /// </summary>
            public bool IsInVisibleChildrenList;

            public ChildInfo(TChild child, InternalNode renderNodeToggle) {
                this.Child = child;
                this.RenderNodeToggle = renderNodeToggle;
            }
        }
    }
}
