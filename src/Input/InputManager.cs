/*
 * Lazily builds and caches one input object per ID, so each ID yields a single shared instance.
 * Subclasses create buttons, float axes and int axes, while the two-dimensional axes are built
 * here from pairs of one-dimensional ones. Each indexer reads its array without locking and takes
 * the shared lock only to create a missing entry. Poll has the subclass refresh its state through
 * UpdateState, then calls InvokeEvents on the registered event sources, which join and leave
 * through the explicitly implemented IHiddenMethods interface.
 */
using Ixmeno.Pooling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixmeno.Input
{
    public abstract class InputManager : IDisposable, InputManager.IHiddenMethods
    {
        #region Interfaces
        /// <summary>
        /// Because InputManager implements this explicitly, registration is reachable only through
        /// a reference typed as IHiddenMethods, not through the public members of InputManager.
        /// </summary>
        public interface IHiddenMethods
        {
            void RegisterEventSource(IInputEventSource eventSource);
            void UnregisterEventSource(IInputEventSource eventSource);
        }
        #endregion

        #region Fields
        #endregion

        #region Locals
        /// <summary>
        /// One lock serves all five caches, so creating any input kind waits on creation of every
        /// other kind.
        /// </summary>
        private readonly Performance.LockObject _lockObj = new Performance.LockObject();
        /// <summary>
        /// Each array has one slot per value up to the largest enum value, so an ID indexes it
        /// directly: if the largest InputButtonID were 9, the array would have 10 slots. A negative
        /// enum value would be out of range, and gaps in the numbering leave slots that stay null.
        /// </summary>
        private readonly InputButton[] _buttonCache = new InputButton[Enum.GetValues(typeof(InputButtonID)).Cast<int>().Max() + 1];
        private readonly InputAxis[] _axisCache = new InputAxis[Enum.GetValues(typeof(InputAxisID)).Cast<int>().Max() + 1];
        private readonly Input2Axis[] _float2AxisCache = new Input2Axis[Enum.GetValues(typeof(Input2AxisID)).Cast<int>().Max() + 1];
        private readonly InputIntAxis[] _intAxisCache = new InputIntAxis[Enum.GetValues(typeof(InputIntAxisID)).Cast<int>().Max() + 1];
        private readonly InputInt2Axis[] _int2AxisCache = new InputInt2Axis[Enum.GetValues(typeof(InputInt2AxisID)).Cast<int>().Max() + 1];
        private readonly List<IInputEventSource> _eventSources = new List<IInputEventSource>();
        #endregion

        #region Constructor
        protected InputManager()
        {
        }
        #endregion

        #region Properties

        public InputButton this[InputButtonID id]
        {
            get
            {
                // The fast path returns an existing entry with no lock. The lock is taken only on
                // a miss.
                int index = (int)id;
                var item = _buttonCache[index];
                if (item is not null) return item;

                lock (_lockObj)
                {
                    // The null check is repeated inside the lock so that two threads missing at
                    // once still get the same button. CreateButton runs once per ID, unless it
                    // returns null, in which case the next access calls it again.
                    _buttonCache[index] ??= CreateButton(id);
                    item = _buttonCache[index];
                }

                return item;
            }
        }

        public InputAxis this[InputAxisID id]
        {
            get
            {
                int index = (int)id;
                var item = _axisCache[index];
                if (item is not null) return item;

                lock (_lockObj)
                {
                    // Same fast-path and locked re-check scheme as the button indexer.
                    _axisCache[index] ??= CreateFloatAxis(id);
                    item = _axisCache[index];
                }

                return item;
            }
        }

        public Input2Axis this[Input2AxisID id]
        {
            get
            {
                int index = (int)id;
                var item = _float2AxisCache[index];
                if (item is not null) return item;

                lock (_lockObj)
                {
                    if (_float2AxisCache[index] is null)
                    {
                        switch(id)
                        {
                            case Input2AxisID.MouseVelocity:
                                // The inner indexer calls take the same lock again on this thread,
                                // which C# lock allows. They create or fetch the X and Y velocity
                                // axes, so those component axes are cached too.
                                _float2AxisCache[index] = new WrappingInput2Axis(this, this[InputAxisID.MouseXVelocity], this[InputAxisID.MouseYVelocity]);
                                break;

                            default:
                                // Nothing is stored for an unsupported ID, so every later access
                                // throws again.
                                throw new NotSupportedException($"Input2AxisID '{id}' is not supported.");
                        }
                    }
                    
                    item = _float2AxisCache[index];
                }

                return item;
            }
        }

        public InputIntAxis this[InputIntAxisID id]
        {
            get
            {
                int index = (int)id;
                var item = _intAxisCache[index];
                if (item is not null) return item;

                lock (_lockObj)
                {
                    // Same fast-path and locked re-check scheme as the button indexer.
                    _intAxisCache[index] ??= CreateIntAxis(id);
                    item = _intAxisCache[index];
                }

                return item;
            }
        }

        public InputInt2Axis this[InputInt2AxisID id]
        {
            get
            {
                int index = (int)id;
                var item = _int2AxisCache[index];
                if (item is not null) return item;

                lock(_lockObj)
                {
                    if (_int2AxisCache[index] is null)
                    {
                        switch(id)
                        {
                            case InputInt2AxisID.CursorLocation:
                                // Built from the cached X and Y cursor axes, in the same way as
                                // MouseVelocity.
                                _int2AxisCache[index] = new WrappingInputInt2Axis(this, this[InputIntAxisID.CursorXLocation], this[InputIntAxisID.CursorYLocation]);
                                break;

                            default:
                                throw new NotSupportedException($"InputInt2AxisID '{id}' is not supported.");
                        }
                    }

                    item = _int2AxisCache[index];
                }

                return item;
            }
        }

        public abstract Mouse Mouse { get; }
        public abstract Keyboard Keyboard { get; }

        public abstract IInputFilter InputFilter { get; set; }

        public IEnumerable<KeyValuePair<InputButtonID, InputButton>> AllButtons
        {
            get
            {
                // Walking every defined value creates any entry not yet cached, so enumerating
                // this fills the whole button cache.
                foreach (InputButtonID id in Enum.GetValues(typeof(InputButtonID)))
                {
                    yield return new KeyValuePair<InputButtonID, InputButton>(id, this[id]);
                }
            }
        }

        public IEnumerable<KeyValuePair<InputAxisID, InputAxis>> AllAxises
        {
            get
            {
                foreach (InputAxisID id in Enum.GetValues(typeof(InputAxisID)))
                {
                    yield return new KeyValuePair<InputAxisID, InputAxis>(id, this[id]);
                }
            }
        }

        public IEnumerable<KeyValuePair<InputIntAxisID, InputIntAxis>> AllIntAxises
        {
            get
            {
                foreach (InputIntAxisID id in Enum.GetValues(typeof(InputIntAxisID)))
                {
                    yield return new KeyValuePair<InputIntAxisID, InputIntAxis>(id, this[id]);
                }
            }
        }

        public IEnumerable<KeyValuePair<Input2AxisID, Input2Axis>> All2Axises
        {
            get
            {
                foreach (Input2AxisID id in Enum.GetValues(typeof(Input2AxisID)))
                {
                    // If Input2AxisID defines any value other than MouseVelocity, this enumeration
                    // throws NotSupportedException when it reaches that value.
                    yield return new KeyValuePair<Input2AxisID, Input2Axis>(id, this[id]);
                }
            }
        }

        public IEnumerable<KeyValuePair<InputInt2AxisID, InputInt2Axis>> AllInt2Axises
        {
            get
            {
                foreach (InputInt2AxisID id in Enum.GetValues(typeof(InputInt2AxisID)))
                {
                    // As with All2Axises, any InputInt2AxisID other than CursorLocation makes the
                    // enumeration throw at that value.
                    yield return new KeyValuePair<InputInt2AxisID, InputInt2Axis>(id, this[id]);
                }
            }
        }
        #endregion

        #region Events
        #endregion

        #region Methods
        public void Dispose()
        {
            // Derived classes release their resources by overriding Dispose(bool). The base
            // version does nothing.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Poll()
        {
            // State is refreshed before any events fire, so handlers observe the values from this
            // poll.
            UpdateState();

            // The loop walks the temporary list instead of _eventSources itself, and its count is
            // read once before the loop starts.
            using (var sourcesTemp = TempList<IInputEventSource>.Alloc(_eventSources))
            {
                var count = sourcesTemp.Count;
                for (int i = 0; i < count; i++)
                {
                    sourcesTemp[i].InvokeEvents();
                }
            }
        }

        public abstract void ClearAllInputs();
        public abstract void OverrideButton(InputButtonID id, IInputButton overrideWith);
        public abstract void OverrideAxis(InputAxisID id, IInputAxis<float> overrideWith);
        public abstract void OverrideIntAxis(InputIntAxisID id, IInputAxis<int> overrideWith);

        void IHiddenMethods.RegisterEventSource(IInputEventSource eventSource)
        {
            if (eventSource is null) throw new ArgumentNullException(nameof(eventSource));
            // Duplicates are not rejected, so a source added twice has InvokeEvents called twice
            // on each Poll.
            this._eventSources.Add(eventSource);
        }

        void IHiddenMethods.UnregisterEventSource(IInputEventSource eventSource)
        {
            if (eventSource is null) throw new ArgumentNullException(nameof(eventSource));
            // List.Remove drops only the first matching entry, and an unknown source is ignored.
            this._eventSources.Remove(eventSource);
        }

        public abstract string GetDebugText();
        protected abstract void UpdateState();

        /// <summary>
        /// This is called while the lock is held, so implementations should not block on other
        /// threads that also use this manager's indexers.
        /// </summary>
        protected abstract InputButton CreateButton(InputButtonID btn);

        protected abstract InputAxis CreateFloatAxis(InputAxisID axis);

        protected abstract InputIntAxis CreateIntAxis(InputIntAxisID axis);
        #endregion
    }
}
