namespace Ixmeno.Async;

/// <summary>
/// Can be used to create a Task that completes when/if a specific event has been raised.
/// </summary>
public static class Until
{
    /// <summary>
    /// Subscriber to an event handler.
    /// </summary>
    public delegate void EventSubscriber<TEventArgs>(EventHandler<TEventArgs> eventHandler) where TEventArgs : EventArgs;

    /// <summary>
    /// Creates a task that completes when a specified event has been raised.
    /// 
    /// Arguments:
    /// - <paramref name="subscribe"/> will be invoked once with the internal event handler as an argument. This handler should be used for subscribing to your event.
    /// - <paramref name="unsubscribe"/> will also be invoked once with the same internal event handler, in order for unsubscribing from the event. This step will take place automatically before the task has been completed.
    /// </summary>
    /// <param name="subscribe">The action that will be invoked once with an event handler to subscribe to your event.</param>
    /// <param name="unsubscribe">Function that will be invoked once with an event handler to unsubscribe from the event.</param>
    public static Task<TEventArgs> Event<TEventArgs>(EventSubscriber<TEventArgs> subscribe, EventSubscriber<TEventArgs> unsubscribe) where TEventArgs : EventArgs
    {
        if (subscribe == null) throw new ArgumentNullException(nameof(subscribe));
        if (unsubscribe == null) throw new ArgumentNullException(nameof(unsubscribe));

        // The handler needs this source and the unsubscribe delegate, so it is a local function
        // that captures them both.
        TaskCompletionSource<TEventArgs> tcs = new TaskCompletionSource<TEventArgs>();

        // If subscribe raises the event at once, the task is already complete when returned.
        subscribe(EventHandler);

        return tcs.Task;

        // Local Functions
        void EventHandler(object? obj, TEventArgs e)
        {
            // Unsubscribing before SetResult means later raises never reach the handler, so
            // SetResult cannot be called twice. If two threads raise the event at the same time,
            // the second SetResult throws.
            unsubscribe(EventHandler);
            tcs.SetResult(e);
        }
    }

    /// <summary>
    /// Creates a task that completes when a specified instance event has been raised.
    /// 
    /// This method is the same as calling Event(EventSubscriber, EventSubscriber) that uses a custom getter method to retrieve the event and you have to specify the EventArgs type that must be provided.
    /// </summary>
    /// <param name="eventSource">An object instance.</param>
    /// <param name="eventName">Name of the event to listen to.</param>
    /// <exception cref="ArgumentNullException">If any non-nullable parameter is null.</exception>
    /// <exception cref="InvalidOperationException">If the target object does not inherit the specified event.</exception>
    public static Task<TEventArgs> Event<TEventArgs>(object eventSource, string eventName) where TEventArgs : EventArgs
    {
        if (eventSource == null) throw new ArgumentNullException(nameof(eventSource));
        if (eventName == null) throw new ArgumentNullException(nameof(eventName));

        Type tObj = eventSource.GetType();
        // Only public instance events are found; the handler is attached through reflection, so
        // TEventArgs must match the event's delegate type or AddEventHandler throws.
        System.Reflection.EventInfo? info = tObj.GetEvent(eventName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (info == null) throw new InvalidOperationException($"Object '{eventSource}' does not contain a public instance event named '{eventName}'.");

        return Event<TEventArgs>(
            (eh) => info.AddEventHandler(eventSource, eh),
            (eh) => info.RemoveEventHandler(eventSource, eh));
    }

    /// <summary>
    /// Creates a task that completes when a specified static event has been raised.
    /// This method is the same as calling Event(EventSubscriber, EventSubscriber) using a custom getter method to retrieve the event and you have to specify the EventArgs type that must be provided.
    /// </summary>
    /// <param name="staticEventSource">A type.</param>
    /// <param name="staticEventName">Name of the event to listen to.</param>
    /// <exception cref="ArgumentNullException">If any non-nullable parameter is null.</exception>
    /// <exception cref="InvalidOperationException">If the target type does not contain the specified event.</exception>
    public static Task<TEventArgs> Event<TEventArgs>(Type staticEventSource, string staticEventName) where TEventArgs : EventArgs
    {
        if (staticEventSource == null) throw new ArgumentNullException(nameof(staticEventSource));
        if (staticEventName == null) throw new ArgumentNullException(nameof(staticEventName));

        // Static events are bound with a null target for both adding and removing the handler.
        System.Reflection.EventInfo? info = staticEventSource.GetEvent(staticEventName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
        if (info == null) throw new InvalidOperationException($"Type '{staticEventSource.FullName}' does not contain a public static event named '{staticEventName}'.");

        return Event<TEventArgs>(
            (eh) => info.AddEventHandler(null, eh),
            (eh) => info.RemoveEventHandler(null, eh));
    }
}
