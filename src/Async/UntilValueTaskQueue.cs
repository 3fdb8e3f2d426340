using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Ixmeno.Collections;
using Ixmeno.Pooling;

namespace Ixmeno.Async;

/// <summary>
/// Container that stores a value that can be awaited to meet a target value.
/// UntilValue(TValue value) can be called to create a Task that completes when Value has reached a specific target value.
/// <para/>
/// NOTE: this object is NOT thread safe.
/// </summary>
public class UntilValueTaskQueue<TValue> where TValue : IAdditionOperators<TValue, TValue, TValue>, new()
{
    /// <summary>
    /// Tasks are kept as one queue per distinct target value: the min-queue orders them by target,
    /// and the dictionary finds the queue for a target so awaits on an equal value share it.
    /// </summary>
    private readonly IComparer<TValue> _comparer; // _comparer.Compare(a, b) returns -1 if a is less than b
    private readonly MinQueue<TaskQueue> _tasks; // Queue of tasks with target values
    private readonly Dictionary<TValue, TaskQueue> _tasksByTargetValue;

    private TValue _value = new();
    /// <summary>
    /// The current value.
    /// </summary>
    public TValue Value
    {
        get => _value;
        set
        {
            lock (_tasks)
            {
                _value = value;

                    // Completes every queue whose target is at or below the new value, smallest
                    // first. A setter that lowers the value completes nothing.
                    while (_tasks.Count > 0 && _comparer.Compare(_tasks.Peek().TargetValue, _value) <= 0) // if (task.TargetValue <= _value)
                {
                    var taskQueue = _tasks.Dequeue();

                    while (taskQueue.CompletionSources.Count > 0)
                    {
                        taskQueue.CompletionSources.Dequeue().SetResult(null);
                    }

                    // Both collections must always hold the same queues; a mismatch here breaks
                    // that rule, so it is asserted.
                    var success = _tasksByTargetValue.Remove(taskQueue.TargetValue);
                    Debug.AssertThrow(success);
                    // The queue goes back to the pool after its sources are drained, so it must
                    // not be used after this line.
                    taskQueue.Dispose();
                }
            }
        }
    }

    public int Count => _tasks.Count;

    /// <summary>
    /// Constructs a new instance with time value equal to zero.
    /// </summary>
    public UntilValueTaskQueue()
    {
        _comparer = Comparer<TValue>.Default;
        _tasks = new(new TaskQueueComparer(_comparer));
        _tasksByTargetValue = new();
    }

    /// <summary>
    /// Constructs a new instance with time value equal to zero.
    /// <br/>
    /// Use this constructor if you are using a synchronization class (such as SynchronizedUntilValueTaskQueue).
    /// </summary>
    public UntilValueTaskQueue(IComparer<TValue> comparer, IEqualityComparer<TValue> equalityComparer)
    {
        if (comparer == null) throw new ArgumentNullException(nameof(comparer));
        if (equalityComparer == null) throw new ArgumentNullException(nameof(equalityComparer));

        _comparer = comparer;
        _tasks = new(new TaskQueueComparer(comparer));
        _tasksByTargetValue = new(equalityComparer);
    }

    /// <summary>
    /// Unlike calling Task.ContinueWith, this method does not cause the rest of the continued task to be run
    /// in the same thread that sets this Time object, given the current Time has reached the specified target.
    /// <para/>
    /// Since this returns a task, the caller can await the task using the standard 'await' keyword.
    /// <para/>
    /// NOTE: this method is NOT thread safe.
    /// </summary>
    public Task UntilValue(TValue value)
    {
        lock (_tasks) // locked for thread safety when using the task returned from this method
        {
            // A target already reached completes at once without queueing.
            if (_comparer.Compare(value, Value) <= 0)
                return Task.CompletedTask;

            if (!_tasksByTargetValue.TryGetValue(value, out var taskQueue))
            {
                taskQueue = TaskQueue.Alloc(value);
                _tasks.Enqueue(taskQueue);
                _tasksByTargetValue.Add(value, taskQueue);
            }

            var src = new TaskCompletionSource<object?>();
            taskQueue.CompletionSources.Enqueue(src);
            return src.Task;
        }
    }

    /// <summary>
    /// Completes once Value has grown by delta from what it is now.
    /// </summary>
    public Task UntilDelta(TValue delta)
    {
        return UntilValue(Value + delta);
    }

    /// <summary>
    /// Cancels all the tasks that haven't been completed yet.
    /// </summary>
    public void CancelAll()
    {
        lock (_tasks)
        {
            while (_tasks.Count > 0)
            {
                var taskQueue = _tasks.Dequeue();
                while (taskQueue.CompletionSources.Count > 0)
                    taskQueue.CompletionSources.Dequeue().SetCanceled();
                // Removes the dictionary entry too, so both collections stay in step with each
                // other.
                var removed = _tasksByTargetValue.Remove(taskQueue.TargetValue);
                Debug.AssertThrow(removed);
                taskQueue.Dispose();
            }
        }
    }

    private class TaskQueue : IDisposable
    {
        /// <summary>
        /// Registers the pool factory once per closed generic type, since the constructor is
        /// private.
        /// </summary>
        static TaskQueue() => ObjectPool<TaskQueue>.Allocator = new(() => new TaskQueue());

        private TaskQueue()
        {
        }

        public TValue TargetValue { get; private set; } = default!;
        public Queue<TaskCompletionSource<object?>> CompletionSources { get; } = new();

        public static TaskQueue Alloc(TValue targetValue)
        {
            var queue = ObjectPool<TaskQueue>.Alloc();
            queue.TargetValue = targetValue;
            return queue;
        }

        /// <summary>
        /// Clears leftover sources before recycling so a reused queue starts empty; TargetValue is
        /// reset in Alloc.
        /// </summary>
        public void Dispose()
        {
            CompletionSources.Clear();
            ObjectPool<TaskQueue>.Recycle(this);
        }
    }

    private class TaskQueueComparer : IComparer<TaskQueue>
    {
        private readonly IComparer<TValue> _valueComparer; // _comparer.Compare(a, b) returns -1 if a is less than b

        public TaskQueueComparer(IComparer<TValue> valueComparer)
        {
            _valueComparer = valueComparer;
        }

        public int Compare(TaskQueue? x, TaskQueue? y)
        {
            // Null entries are never compared, because only allocated queues are enqueued.
            return _valueComparer.Compare(x!.TargetValue, y!.TargetValue);
        }
    }
}
