using Ixmeno.Pooling;
using System.Diagnostics.CodeAnalysis;

namespace Ixmeno.Serialization;

/// <summary>
/// Thread-local state that is tracked during a serialization operation.
/// </summary>
public class SerialState : IDisposable
{
    /// <summary>
    /// Each thread has its own current operation, so nested Begin/End calls on one thread share one
    /// state while other threads stay separate.
    /// </summary>
    [ThreadStatic]
    private static SerialState? s_cur;

    /// <summary>
    /// The nesting depth this state started at. It is 1 for a root state and the parent's depth
    /// plus one for a continued state, so EndOperation knows when this thread's part of the
    /// operation is finished.
    /// </summary>
    private readonly int _initBeginCount;
    private int _beginCount;
    /// <summary>
    /// Source-to-objects map. A continued state shares this instance with its parent across
    /// threads, which is why every access locks it.
    /// </summary>
    private readonly Dictionary<object, HashSet<object>> _trackedObjects;
    /// <summary>
    /// Object-to-source map. It is shared with continued states like _trackedObjects, and all
    /// access locks it.
    /// </summary>
    private readonly Dictionary<object, object> _trackedSources;
    /// <summary>
    /// Custom objects grouped by the nesting depth that set them. Lookups walk from the current
    /// depth outward, and EndOperation disposes only the entry of the depth being ended.
    /// </summary>
    private readonly Dictionary<int, TempDictionary<object, object>> _customObjects;

    /// <summary>
    /// The current operation for this thread or null if there is none.
    /// </summary>
    public static SerialState? CurrentOperation
    {
        get { return s_cur; }
    }

    /// <summary>
    /// Create a new SerializationState for performing a new serialization operation.
    /// </summary>
    public SerialState()
    {
        _initBeginCount = 1;
        _beginCount = 1;
        _trackedObjects = new Dictionary<object, HashSet<object>>();
        _trackedSources = new Dictionary<object, object>();
        _customObjects = new Dictionary<int, TempDictionary<object, object>>();
    }

    /// <summary>
    /// Create a new SerializationState that continues an operation started by another SerializationState.
    /// </summary>
    /// <param name="parentState">State of the serialization operation that started the new state.</param>
    public SerialState(SerialState parentState)
    {
        // Continue one level deeper than the parent. Depths the parent owns (1 up to the parent's
        // count) stay reachable for lookups, while this state only ends the levels it opens
        // itself.
        _beginCount = parentState._beginCount + 1;
        _initBeginCount = _beginCount;
        _trackedObjects = parentState._trackedObjects;
        _trackedSources = parentState._trackedSources;

        // Copies the depth-to-dictionary map but not the TempDictionary instances, so the parent's
        // custom objects are visible here. New depths added here do not show up in the parent.
        _customObjects = new Dictionary<int, TempDictionary<object, object>>(parentState._customObjects);
    }

    /// <summary>
    /// Begins a tracked serialization operation for the current thread.
    /// </summary>
    /// <param name="parentThreadSerialState">
    /// If not null, begin the new operation for this thread, but with data tracked copied over from the specified thread's serialization state.
    /// Use this to copy tracked data of one thread to a new thread.
    /// </param>
    /// <returns>The current state.</returns>
    public static SerialState BeginOperation(SerialState? parentThreadSerialState = null)
    {
        // Three cases: no state yet creates one, an existing state goes one level deeper, and a
        // parent state either seeds a new state or merges its custom-object levels into the
        // existing one.
        SerialState? cur = s_cur;
        if (parentThreadSerialState is not null)
        {
            if (cur is null)
            {
                cur = s_cur = new SerialState(parentThreadSerialState);
            }
            else
            {
                // Only depths this thread lacks are copied, so a level already set on this thread
                // wins over the parent's entry at the same depth. Depths above the current one are
                // not copied, since EndOperation disposes the dictionary of the level it closes.
                foreach (var (key, value) in parentThreadSerialState._customObjects)
                {
                    if (key <= cur._beginCount && !cur._customObjects.TryGetValue(key, out var _))
                    {
                        cur._customObjects.Add(key, value);
                    }
                }
                cur._beginCount++;
            }
        }
        else if (cur is null)
        {
            cur = s_cur = new SerialState();
        }
        else
        {
            cur._beginCount++;
        }
        return cur;
    }

    /// <summary>
    /// Ends a serialization operation for the current thread.
    /// </summary>
    public static void EndOperation()
    {
        // Every EndOperation must pair with an earlier BeginOperation on the same thread.
        SerialState cur = s_cur ?? throw new InvalidOperationException("Cannot call EndOperation() before calling BeginOperation().");

        if (cur._beginCount < cur._initBeginCount)
        {
            throw new InvalidOperationException("EndOperation() called too many time.");
        }

        // Custom objects set at the depth being closed are removed and disposed, so values from an
        // inner operation never leak into the outer one.
        if (cur._customObjects.TryGetValue(cur._beginCount, out var obj))
        {
            cur._customObjects.Remove(cur._beginCount);
            obj.Dispose();
        }

        // Dropping below the starting depth means this thread's outermost Begin has been matched.
        // The thread-static is cleared so the next BeginOperation starts a fresh state.
        cur._beginCount--;
        if (cur._beginCount < cur._initBeginCount)
        {
            s_cur = null;
        }
    }

    /// <summary>
    /// Tracks an object that was loaded from or saved to a source.
    /// </summary>
    /// <param name="source">Source of the tracked object.</param>
    /// <param name="obj">Object to track.</param>
    public void TrackObject(object source, object obj)
    {
        if (source is null)
        {
            throw new ArgumentNullException(nameof(source));
        }
        if (obj is null)
        {
            throw new ArgumentNullException(nameof(obj));
        }
        // The lock is needed because continued states on other threads share this dictionary.
        lock (_trackedObjects)
        {
            if (!_trackedObjects.TryGetValue(source, out HashSet<object>? sourceTrackedObjects))
            {
                // A source can map to several objects of different types. The HashSet drops repeat
                // adds of the same object.
                _trackedObjects.Add(source, sourceTrackedObjects = new HashSet<object>());
            }
            sourceTrackedObjects.Add(obj);
        }
    }

    /// <summary>
    /// Gets one tracked object from a source that has the specified type.
    /// </summary>
    /// <param name="source">Source to get an object from.</param>
    /// <param name="ofType">Type of tracked object to return.</param>
    /// <returns>An object that was tracked from the specified source that has the specified type.</returns>
    /// <exception cref="ArgumentNullException">source or ofType is null.</exception>
    /// <exception cref="KeyNotFoundException">There are no objects associated with the provided source or there is no object of the specified type that was associated to the source.</exception>
    public object GetTrackedObject(object source, Type ofType)
    {
        if (source is null)
        {
            throw new ArgumentNullException(nameof(source));
        }
        if (ofType is null)
        {
            throw new ArgumentNullException(nameof(ofType));
        }
        lock (_trackedObjects)
        {
            // Throws KeyNotFoundException for an unknown source. First throws
            // InvalidOperationException when no tracked object matches the type. The first match
            // in set order is returned.
            return _trackedObjects[source].First(ofType.IsInstanceOfType);
        }
    }

    /// <summary>
    /// Gets one tracked object from a source that has the specified type.
    /// </summary>
    /// <param name="source">Source to get an object from.</param>
    /// <param name="ofType">Type of tracked object to return.</param>
    /// <param name="obj">The object, if found.</param>
    /// <returns>True if object was found, otherwise false.</returns>
    /// <exception cref="ArgumentNullException">source or ofType is null.</exception>
    public bool TryGetTrackedObject(object source, Type ofType, [MaybeNullWhen(false)] out object obj)
    {
        if (source is null)
        {
            throw new ArgumentNullException(nameof(source));
        }
        if (ofType is null)
        {
            throw new ArgumentNullException(nameof(ofType));
        }
        lock (_trackedObjects)
        {
            if (_trackedObjects.TryGetValue(source, out HashSet<object>? trackedObjects))
            {
                foreach (var ob in trackedObjects)
                {
                    if (ofType.IsInstanceOfType(ob))
                    {
                        obj = ob;
                        return true;
                    }
                }
            }
        }
        obj = null;
        return false;
    }

    /// <summary>
    /// Tracks a source from which an object was created.
    /// </summary>
    /// <param name="obj">Object to track the source for.</param>
    /// <param name="source">The object's source.</param>
    public void TrackSource(object obj, object source)
    {
        if (obj is null)
        {
            throw new ArgumentNullException(nameof(obj));
        }
        if (source is null)
        {
            throw new ArgumentNullException(nameof(source));
        }
        lock (_trackedSources)
        {
            // Dictionary.Add throws if the object already has a tracked source, so each object can
            // be tracked to one source only.
            _trackedSources.Add(obj, source);
        }
    }

    /// <summary>
    /// Gets the tracked source of an object.
    /// </summary>
    /// <param name="obj">Object to get the source of.</param>
    /// <returns>The source of the specifies object.</returns>
    public object GetTrackedSource(object obj)
    {
        if (obj is null)
        {
            throw new ArgumentNullException(nameof(obj));
        }
        lock (_trackedSources)
        {
            return _trackedSources[obj];
        }
    }

    /// <summary>
    /// Gets the tracked source of an object.
    /// </summary>
    /// <param name="obj">Object to get the source of.</param>
    /// <param name="node">The object's source, if found.</param>
    /// <returns>True if source was found, otherwise false.</returns>
    public bool TryGetTrackedSource(object obj, [MaybeNullWhen(false)] out object node)
    {
        lock (_trackedSources)
        {
            return _trackedSources.TryGetValue(obj, out node);
        }
    }

    /// <summary>
    /// Sets a custom object that can be retrieved only during the current serialization operation, or deeper operations nested within it.
    /// </summary>
    /// <param name="key">Key to associate with the custom object.</param>
    /// <param name="value">Value of the custom object.</param>
    /// <exception cref="ArgumentNullException">key is null.</exception>
    public void SetCustomObject(object key, object value)
    {
        if (key is null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        // Values are stored under the current depth, so they disappear when that depth's
        // EndOperation runs.
        if (!_customObjects.TryGetValue(_beginCount, out var temp))
        {
            _customObjects.Add(_beginCount, temp = TempDictionary<object, object>.Alloc() );
        }
        temp.Add(key, value);
    }

    /// <summary>
    /// Sets a custom object that can be retrieved only during the current serialization operation, or deeper operations nested within it.
    /// </summary>
    /// <param name="value">Value of the custom object.</param>
    public void SetCustomObject<T>(T value)
    {
        // The type is used as the key, so each type holds one value per depth. Setting the same
        // type twice at one depth throws from Add.
        SetCustomObject(typeof(T), value!);
    }

    /// <summary>
    /// Gets a custom object associated with the current serialization operation or any outer operations that this operation is nested in.
    /// </summary>
    /// <param name="key">Key that associates an object with the serialization operation.</param>
    /// <returns>Object associated with the key.</returns>
    /// <exception cref="KeyNotFoundException">The provided key is not currently associated with any object.</exception>
    public object GetCustomObject(object key)
    {
        if (TryGetCustomObject(key, out object? value))
        {
            return value;
        }
        throw new KeyNotFoundException();
    }

    /// <summary>
    /// Gets a custom object associated with the current serialization operation or any outer operations that this operation is nested in.
    /// </summary>
    /// <returns>Object associated with the type of the object.</returns>
    /// <exception cref="KeyNotFoundException">The provided key is not currently associated with any object.</exception>
    public T GetCustomObject<T>()
    {
        if (TryGetCustomObject(typeof(T), out object? value))
        {
            return (T)value;
        }
        throw new KeyNotFoundException();
    }

    /// <summary>
    /// Tries to get a custom object associated with the current serialization operation or any outer operations that this operation is nested in.
    /// </summary>
    /// <param name="key">Key that associates an object with the serialization operation.</param>
    /// <param name="value">Object associated with the key.</param>
    /// <returns>True if an object associated with the specified key was found, otherwise false.</returns>
    /// <exception cref="ArgumentNullException">key is null.</exception>
    public bool TryGetCustomObject(object key, [MaybeNullWhen(false)] out object value)
    {
        if (key is null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        // The search runs from the innermost depth outward, so a value set in a nested operation
        // hides the same key set further out.
        for (int i = _beginCount; i >= 1; i--)
        {
            if (_customObjects.TryGetValue(i, out var obj) && obj.TryGetValue(key, out value))
            {
                return true;
            }
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Tries to get a custom object associated with the current serialization operation or any outer operations that this operation is nested in.
    /// </summary>
    /// <param name="value">Object associated with the type of the object.</param>
    /// <returns>True if an object associated was found, otherwise false.</returns>
    public bool TryGetCustomObject<T>([MaybeNullWhen(false)] out T value)
    {
        if (TryGetCustomObject(typeof(T), out var obj))
        {
            value = (T)obj;
            return true;
        }
        value = default(T);
        return false;
    }

    /// <summary>
    /// Calls EndOperation.
    /// </summary>
    void IDisposable.Dispose()
    {
        // Allows `using var s = SerialState.BeginOperation();`. It ends the thread's current
        // operation, not necessarily this instance.
        EndOperation();
    }
}
