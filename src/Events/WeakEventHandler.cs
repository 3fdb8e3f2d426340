using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ixmeno.Events;

/// <summary>
/// Attaches handlers to events found by name through a forwarder that holds the handler's target
/// weakly, so a subscription never keeps its subscriber alive. Once the target has been collected,
/// the forwarder detaches itself the next time the event is raised. A handler must be a method of
/// its subscriber (a lambda may capture only <c>this</c>); a lambda capturing locals has a target
/// nothing else holds, and would stop being called soon after subscribing.
/// </summary>
public static class WeakEventHandler
{
    /// <summary>
    /// Forwarders by event source (the Type for static events), so Unsubscribe can find them. The
    /// table keeps no source alive.
    /// </summary>
    private static readonly ConditionalWeakTable<object, List<Forwarder>> s_forwarders = new();

    /// <summary>
    /// Subscribes to the instance event of that name. The event is looked up on TSource, so an
    /// interface event that a class implements explicitly is found; nonPublic also finds protected
    /// and internal events.
    /// </summary>
    public static void Subscribe<TSource, TArgs>(TSource source, string eventName, EventHandler<TArgs> handler, bool nonPublic = false)
        where TArgs : EventArgs
    {
        if (source is null) throw new ArgumentNullException(nameof(source));

        EventInfo info = FindEvent(typeof(TSource), eventName, BindingFlags.Instance, nonPublic);
        Attach(source, info, handler, nonPublic);
    }

    /// <summary>
    /// Removes one subscription made with the same source, event name and handler. Nothing happens
    /// when there is none.
    /// </summary>
    public static void Unsubscribe<TSource, TArgs>(TSource source, string eventName, EventHandler<TArgs> handler, bool nonPublic = false)
        where TArgs : EventArgs
    {
        if (source is null) throw new ArgumentNullException(nameof(source));
        if (eventName == null) throw new ArgumentNullException(nameof(eventName));
        if (handler == null) throw new ArgumentNullException(nameof(handler));

        if (!s_forwarders.TryGetValue(source, out var list))
            return;

        Forwarder? found = null;
        lock (list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Matches(eventName, handler))
                {
                    found = list[i];
                    list.RemoveAt(i);
                    break;
                }
            }
        }
        found?.RemoveFromEvent();
    }

    /// <summary>
    /// Subscribes to the static event of that name declared by type.
    /// </summary>
    public static void SubscribeStatic<TArgs>(Type type, string eventName, EventHandler<TArgs> handler)
        where TArgs : EventArgs
    {
        if (type == null) throw new ArgumentNullException(nameof(type));

        EventInfo info = FindEvent(type, eventName, BindingFlags.Static, false);
        Attach(type, info, handler, false);
    }

    private static EventInfo FindEvent(Type type, string eventName, BindingFlags flags, bool nonPublic)
    {
        if (eventName == null) throw new ArgumentNullException(nameof(eventName));

        flags |= BindingFlags.Public;
        if (nonPublic)
            flags |= BindingFlags.NonPublic;

        EventInfo? info = type.GetEvent(eventName, flags);
        // Interfaces do not report the events of the interfaces they extend.
        if (info == null && type.IsInterface)
        {
            foreach (Type baseInterface in type.GetInterfaces())
            {
                if ((info = baseInterface.GetEvent(eventName, flags)) != null)
                    break;
            }
        }
        return info ?? throw new InvalidOperationException($"Type '{type}' does not contain an event named '{eventName}'.");
    }

    private static void Attach<TArgs>(object source, EventInfo info, EventHandler<TArgs> handler, bool nonPublic)
        where TArgs : EventArgs
    {
        if (handler == null) throw new ArgumentNullException(nameof(handler));

        MethodInfo add = info.GetAddMethod(nonPublic) ?? throw new InvalidOperationException($"Event '{info.Name}' has no accessible add method.");
        MethodInfo remove = info.GetRemoveMethod(nonPublic) ?? throw new InvalidOperationException($"Event '{info.Name}' has no accessible remove method.");
        // A static event is attached with a null target; the source is then the declaring Type.
        object? eventTarget = add.IsStatic ? null : source;

        var forwarder = new Forwarder<TArgs>(source, eventTarget, info.Name, remove, handler);
        EventHandler<TArgs> invoke = forwarder.Invoke;
        forwarder.Attached = info.EventHandlerType == typeof(EventHandler<TArgs>)
            ? invoke
            : Delegate.CreateDelegate(info.EventHandlerType!, forwarder, invoke.Method);

        var list = s_forwarders.GetValue(source, static _ => new List<Forwarder>());
        lock (list)
        {
            list.Add(forwarder);
        }
        add.Invoke(eventTarget, new object[] { forwarder.Attached });
    }

    private abstract class Forwarder
    {
        private readonly object _source;
        private readonly object? _eventTarget;
        private readonly string _eventName;
        private readonly MethodInfo _remove;
        private readonly MethodInfo _method;
        /// <summary>
        /// Null for a static handler method, which has no target to outlive.
        /// </summary>
        private readonly WeakReference<object>? _target;

        public Delegate Attached = null!;

        protected Forwarder(object source, object? eventTarget, string eventName, MethodInfo remove, Delegate handler)
        {
            _source = source;
            _eventTarget = eventTarget;
            _eventName = eventName;
            _remove = remove;
            _method = handler.Method;
            _target = handler.Target is null ? null : new WeakReference<object>(handler.Target);
        }

        public bool Matches(string eventName, Delegate handler)
        {
            if (_eventName != eventName || _method != handler.Method)
                return false;
            if (_target is null)
                return handler.Target is null;
            return _target.TryGetTarget(out object? target) && ReferenceEquals(target, handler.Target);
        }

        public void RemoveFromEvent()
        {
            _remove.Invoke(_eventTarget, new object[] { Attached });
        }

        /// <summary>
        /// Gives the live target, or detaches this forwarder when the target has been collected.
        /// A static handler gives true with a null target.
        /// </summary>
        protected bool TryGetTarget(out object? target)
        {
            if (_target is null)
            {
                target = null;
                return true;
            }
            if (_target.TryGetTarget(out target))
                return true;

            if (s_forwarders.TryGetValue(_source, out var list))
            {
                lock (list)
                {
                    list.Remove(this);
                }
            }
            RemoveFromEvent();
            return false;
        }

        protected MethodInfo Method => _method;
    }

    private sealed class Forwarder<TArgs> : Forwarder
        where TArgs : EventArgs
    {
        private readonly EventHandler<TArgs>? _staticHandler;

        public Forwarder(object source, object? eventTarget, string eventName, MethodInfo remove, EventHandler<TArgs> handler)
            : base(source, eventTarget, eventName, remove, handler)
        {
            if (handler.Target is null)
                _staticHandler = handler;
        }

        public void Invoke(object? sender, TArgs e)
        {
            if (!TryGetTarget(out object? target))
                return;

            if (_staticHandler is not null)
                _staticHandler(sender, e);
            else
                Method.CreateDelegate<EventHandler<TArgs>>(target)(sender, e);
        }
    }
}
