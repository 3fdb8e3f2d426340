using System.Threading.Tasks;
using Ixmeno.Pooling;

namespace Ixmeno.Async;


/// <summary>
/// Describes an object's behavior when its awaiting has resumed with an object as a result.
/// <para />
/// Can be used to delegate a resumable awaiting behavior from a parent to child classes.
/// </summary>
public class AwaitResumer<TResult>
{
    /// <summary>
    /// Each pending await gets its own source; Resume completes and removes them all at once.
    /// </summary>
    private readonly List<TaskCompletionSource<TResult>> _completionSources = new();

    /// <summary>
    /// Unlike calling Task.ContinueWith, this method does not cause the rest of the continued task to be run
    /// in the same thread as the caller of Resume.
    /// <para />
    /// Since this returns a task, that caller can await the task using the standard 'await' keyword.
    /// </summary>
    public Task<TResult> UntilResumed()
    {
        var src = new TaskCompletionSource<TResult>();
        lock (_completionSources) _completionSources.Add(src);
        return src.Task;
    }

    /// <summary>
    /// Resumes all paused awaits.
    /// </summary>
    public void Resume(TResult result)
    {
        // Sources are copied out and completed outside the lock, so continuations that run inline
        // and call UntilResumed again cannot deadlock or change the list while it is enumerated.
        using (var tcsList = TempList<TaskCompletionSource<TResult>>.Alloc())
        {
            lock (_completionSources)
            {
                if (_completionSources.Count > 0)
                {
                    tcsList.AddRange(_completionSources);
                    _completionSources.Clear();
                }
            }

            foreach (var src in tcsList)
                src.SetResult(result);
        }
    }
}

/// <summary>
/// Describes an object's behavior when its awaiting has resumed.
/// <para />
/// Can be used to delegate a resumable awaiting behavior from a parent to child classes.
/// </summary>
public class AwaitResumer
{
    private readonly List<TaskCompletionSource<object?>> _completionSources = new();

    /// <summary>
    /// Unlike calling Task.ContinueWith, this method does not cause the rest of the continued task to be run
    /// in the same thread as the caller of Resume.
    /// <para />
    /// Since this returns a task, that caller can await the task using the standard 'await' keyword.
    /// </summary>
    public Task UntilResumed()
    {
        var src = new TaskCompletionSource<object?>();
        lock (_completionSources) _completionSources.Add(src);
        return src.Task;
    }

    /// <summary>
    /// Resumes all paused awaits.
    /// </summary>
    public void Resume()
    {
        // Same copy-then-complete order as the generic version; awaits registered during this
        // Resume wait for the next one.
        using (var tcsList = TempList<TaskCompletionSource<object?>>.Alloc())
        {
            lock (_completionSources)
            {
                if (_completionSources.Count > 0)
                {
                    tcsList.AddRange(_completionSources);
                    _completionSources.Clear();
                }
            }

            foreach (var src in tcsList)
                src.SetResult(null);
        }
    }
}
