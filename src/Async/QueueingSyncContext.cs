using System.Collections.Concurrent;
using System.Threading;

namespace Ixmeno.Async;

/// <summary>
/// A synchronization context that queues every posted callback until HandleQueue runs it on the
/// calling thread. Posting is thread safe.
/// </summary>
public class QueueingSyncContext : SynchronizationContext
{
    private readonly ConcurrentQueue<(SendOrPostCallback callback, object? state)> _queue = new();

    public override void Post(SendOrPostCallback d, object? state)
    {
        if (d == null) throw new ArgumentNullException(nameof(d));

        _queue.Enqueue((d, state));
    }

    public void Post(Action action)
    {
        if (action == null) throw new ArgumentNullException(nameof(action));

        _queue.Enqueue((static state => ((Action)state!)(), action));
    }

    /// <summary>
    /// Copies share this queue, so work posted to a copy still runs at HandleQueue.
    /// </summary>
    public override SynchronizationContext CreateCopy() => this;

    /// <summary>
    /// Runs the callbacks queued when the call starts, in posting order. Callbacks they post in
    /// turn wait for the next call, so a continuation that keeps re-posting cannot stall the caller.
    /// </summary>
    public void HandleQueue()
    {
        int count = _queue.Count;
        for (int i = 0; i < count && _queue.TryDequeue(out var item); i++)
        {
            item.callback(item.state);
        }
    }
}
