using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Ixmeno.Pooling;

// FastParallel is a system for executing parallel tasks at the function-call level, separated into
// evenly sized batches based on the size of the workload and the thread count, instead of the system level as
// the other parallel C# systems function, such as the Task Parallel Library (TPL) and Parallel.For.
// FastParallel uses a thread pool that is lightweight and runs at a lower priority in comparison
// to the built-in systems. The result is high performance when parallelizing tasks that are
// small in computation time needed or small in number. Other parallelizing systems incur too
// much overhead in these cases, and would see gains only when the cost of the work in parallel was
// much higher than making the function call itself. However, there are many cases where
// parallelizing inner loops in deep call chains can be useful, especially when dealing with
// heteogenous collections of objects. In these situations, no amount of batching could make a
// parallel job performant when the individual work is too small, but FastParallel is optimized
// for these small, low overhead performance situations.
// This isn't to say that other parallel systems are not appropriate in these cases, but more
// that they are recommended when the system function is appropriate. For example, TPL has very
// high overhead, but for long running tasks with high computation time, it is an excellent system.
// In a similar way, Parallel.For may not be performant enough to have underperformed FastParallel
// in some situations, but Parallel.For is well suited to dividing work based on collection objects
// and loop-style sections. FastParallel specializes more on when being split based on offsets is
// prefered, such as when you want to divide vertices into batches that directly map to the start
// and end destinations in some collection, which it simply passed in as a reference, or when
// allocation overhead from creating objects to update them in parallel becomes prohibitive,
// leading to these situations being hostile to other systems.

namespace Ixmeno.Performance
{
    /// <summary>
    /// The calling thread always takes part: it runs batch 0 itself, then claims further batches
    /// alongside the ThreadCount pool threads.
    /// </summary>
    public static class FastParallel
    {
        /// <summary>
        /// One For call. Threads claim batches through CurBatch, PendingBatches counts batches not
        /// yet finished, and RetainCount keeps the object out of the pool while any thread may
        /// still touch it.
        /// </summary>
        private sealed class ParallelTask
        {
            /// <summary>
            /// Next batch index to hand out. It starts at 1 because the calling thread runs batch 0
            /// without claiming it. It can climb past BatchCount as threads that find nothing left
            /// increment it.
            /// </summary>
            public volatile int CurBatch;
            public int BatchCount;
            public volatile int PendingBatches;
            /// <summary>
            /// Zero means the object has gone back to the pool; TryPeek never retains a task whose
            /// count is zero.
            /// </summary>
            public volatile int RetainCount;
            public int BatchSize;
            public int FromInclusive;
            public int ToExclusive;
            public FastParallelAction Body = null!;
            public object? Data;
            public DataStack.StackData StackData;
            public SynchronizationContext? SyncContext;
            public readonly List<Exception> UnhandledExceptions = new();
        }

        public record struct ProfilerTask(
            string? Name,
            int JobCount,
            int BatchSize,
            TimeSpan Start, // timestamp for when a call was made
            TimeSpan End, // timestamp for when the call returned
            TimeSpan Overhead1End, // timestamp for when the parallel tasks were added to the live list
            TimeSpan Overhead2Start // timestamp for when the calling thread joined and found list empty
        );

        public record struct ProfilerThreadInterval(
            TimeSpan Start, // timestamp for when a timing had started
            TimeSpan End // timestamp for when that timing had ended
        );

        /// <summary>
        /// Tasks that still have unclaimed batches. AddToLive replaces this field with a larger
        /// pool, so read it again each time instead of keeping the instance.
        /// </summary>
        private static FixedSizePool<ParallelTask> s_liveTasks =
            new FixedSizePool<ParallelTask>(8);

        /// <summary>
        /// The read lock lets puts run together; the write lock is held while the pool is swapped
        /// for a larger one.
        /// </summary>
        private static readonly ReaderWriterLockSlim s_resizeLock =
            new ReaderWriterLockSlim();

        /// <summary>
        /// Manual reset: the handle stays signalled from Start to Stop, so pool threads block in
        /// WaitOne only after Stop.
        /// </summary>
        private static readonly EventWaitHandle s_wait =
            new EventWaitHandle(false, EventResetMode.ManualReset);

        private static bool s_createdThreads;

        private static readonly Stopwatch s_profilerSW = new Stopwatch();

        private static readonly List<ProfilerTask> s_profilerTasks = new List<ProfilerTask>();

        /// <summary>
        /// Index 0 is the slot for threads calling For and index i + 1 is the i-th pool thread.
        /// Start allocates these arrays, so they are null before the first Start.
        /// </summary>
        private static ProfilerThreadInterval[] s_profilerThreadWakeTimes = null!;

        private static List<ProfilerThreadInterval>[] s_profilerThreadJobs = null!;

#region -- Properties --
        private static int p_threadCount;
        public static int ThreadCount
        {
            get => p_threadCount;
            set
            {
                // Threads are created once with the count current at that moment; a later value
                // would not match the running threads or the profiler arrays.
                if (s_createdThreads)
                {
                    throw new InvalidOperationException(
                        "Cannot set ThreadCount after Start() has already been called."
                    );
                }
                p_threadCount = value;
            }
        }

        /// <summary>
        /// You can check if the FastParallel thread pool is running, but mutating the thread pool's
        /// <see cref="IsRunning"/> is only possible through calling <see cref="Start"/> and
        /// <see cref="Stop"/>. This prevents dangling started threads that are in a spinlock
        /// waiting for more work that will never come by disallowing stopping execution without
        /// fully waiting for all FastParallel tasks to complete.
        /// </summary>
        public static bool IsRunning { get; private set; }

        public static bool EnableProfiling { get; set; } = false;

#endregion
        static FastParallel()
        {
            ObjectPool<ParallelTask>.Allocator = new Allocator<ParallelTask>(
                () => new ParallelTask()
            );
            // One core is left for the calling thread, which also runs batches. A single core
            // gives 0, and For then runs every range inline.
            var systemInfo = App.Platform?.GetSystemInfo();
            if (systemInfo is not null && systemInfo.PhysicalCores > 0)
            {
                ThreadCount = systemInfo.PhysicalCores - 1;
            }
            else
            {
                ThreadCount = Environment.ProcessorCount - 1;
            }
        }

        public static void Start()
        {
            if (IsRunning)
            {
                throw new InvalidOperationException("FastParallel is already running.");
            }

            if (!s_createdThreads)
            {
                s_profilerThreadJobs = new List<ProfilerThreadInterval>[ThreadCount + 1];
                // even if the main thread is not in the fast parallel pool, it can still
                // execute a task while waiting for the other threads to finish the other part
                // of that task.
                s_profilerThreadJobs[0] = new List<ProfilerThreadInterval>();
                s_profilerThreadWakeTimes = new ProfilerThreadInterval[ThreadCount + 1];
                for (int i = 0; i < ThreadCount; i++)
                {
                    // Declared inside the loop so each lambda captures its own copy; the shared
                    // loop variable i could already have moved on when a thread starts.
                    int arrayIndex = i + 1;
                    s_profilerThreadJobs[arrayIndex] = new();
                    Thread thread = new Thread(
                        () => RunThread(
                            profilerJobs: s_profilerThreadJobs[arrayIndex],
                            wakeTime: ref s_profilerThreadWakeTimes[arrayIndex]
                        )
                    );
                    // Background threads do not keep the process alive, and RunThread never
                    // returns.
                    thread.IsBackground = true;
                    thread.Priority = ThreadPriority.Lowest;
                    thread.Name = "FastParallel Pool";
                    thread.Start();
                }
                s_createdThreads = true;
            }

            // Profiling data is cleared on every Start, so the results cover a single Start to
            // Stop span.
            if (EnableProfiling)
            {
                s_profilerTasks.Clear();
                for (int i = 0; i < s_profilerThreadWakeTimes.Length; i++)
                {
                    s_profilerThreadWakeTimes[i] = default;
                }
                foreach (var list in s_profilerThreadJobs)
                {
                    list.Clear();
                }
                s_profilerSW.Restart();
            }

            IsRunning = true;
            // Releases pool threads that parked in WaitOne after an earlier Stop.
            s_wait.Set();
        }

        public static void Stop()
        {
            if (!IsRunning)
            {
                throw new InvalidOperationException("FastParallel is not running.");
            }
            if (s_liveTasks.Count > 0)
            {
                throw new InvalidOperationException(
                    "Can't stop FastParallel while it is executing tasks."
                );
            }
            // Reset comes before IsRunning turns false, so a pool thread that sees false finds the
            // handle unsignalled and blocks.
            s_wait.Reset();
            IsRunning = false;
            s_profilerSW.Stop();
        }

        /// <summary>
        /// Runs body over contiguous slices (min, max exclusive, data) and returns only after every
        /// slice has finished. It must be called between Start and Stop, even for an empty range.
        /// </summary>
        public static void For(
            int fromInclusive,
            int toExclusive,
            FastParallelAction body,
            object? data = null,
            bool copyStackData = false,
            [CallerMemberName] string? profilerName = null
        )
        {
            if (body is null)
            {
                throw new ArgumentNullException(nameof(body));
            }
            if (toExclusive < fromInclusive)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(toExclusive),
                    "toExclusive must be at least as large as fromInclusive"
                );
            }
            if (!IsRunning)
            {
                throw new InvalidOperationException("FastParallel is not running.");
            }
            // Only the equal case is left here: an empty range returns without calling body.
            if (toExclusive <= fromInclusive)
            {
                return;
            }
            int length = toExclusive - fromInclusive;

            // Aims for about 8 batches per pool thread so faster threads can take more. Example:
            // 1000 items with ThreadCount 7 give 1000 / 56 = 17 per batch, so (1000 + 16) / 17 =
            // 59 batches.
            int batchSize = ThreadCount > 0
                ? Mathx.Max(length / (ThreadCount * 8), 1)
                : length;

            // "divide rounded up"
            // (len + batchSize - 1) / batchSize
            int numBatches = (length + batchSize - 1) / batchSize;
            // On this path body runs directly, its exceptions propagate unwrapped, and no profiler
            // entry is recorded.
            if (numBatches == 1)
            {
                // Nothing to parallelize, not worth the setup/teardown overhead.
                body(fromInclusive, toExclusive, data);
                return;
            }

            TimeSpan profilerStartTime = EnableProfiling ? s_profilerSW.Elapsed : default;

            // Every field a batch reads is set below, before AddToLive makes the task visible.
            ParallelTask task = ObjectPool<ParallelTask>.Alloc();
            task.CurBatch = 1;
            task.BatchCount = numBatches;
            task.PendingBatches = task.BatchCount;
            task.BatchSize = batchSize;
            task.FromInclusive = fromInclusive;
            task.ToExclusive = toExclusive;
            task.Body = body;
            task.Data = data;
            if (copyStackData)
            {
                task.StackData = DataStack.GetStackData();
            }
            // Pool threads install this context while they run this task's batches.
            task.SyncContext = SynchronizationContext.Current;
            task.RetainCount = 2; // once for queued and once for this thread

            // From here pool threads can claim batches. The thread that claims the last batch
            // drops the queued reference in RemoveFromLive.
            AddToLive(task);

            TimeSpan profilerOverhead1EndTime = EnableProfiling
                ? s_profilerSW.Elapsed
                : default;

            var profilerJobs = s_profilerThreadJobs[0];
            // do one inline
            RunParallelBatch(task, 0, profilerJobs);

            // run the remaining batches, then wait for the other threads to finish theirs
            RunParallelTask(task, profilerJobs);
            // Batches claimed by other threads can still be running after RunParallelTask returns,
            // so this waits on PendingBatches, not CurBatch.
            WaitForTask_NoInline(task);

            TimeSpan profilerOverhead2StartTime = EnableProfiling
                ? s_profilerSW.Elapsed
                : default;

            // Exceptions from every batch were collected and are rethrown together on the calling
            // thread; none escape on pool threads.
            if (task.UnhandledExceptions.Count > 0)
            {
                lock (task.UnhandledExceptions)
                {
                    throw new AggregateException(
                        "A FastParallel task threw one or more exceptions.",
                        task.UnhandledExceptions
                    );
                }
            }

            // Drops this thread's reference. The object is recycled once pool threads holding it
            // from TryPeek have released theirs as well.
            Release(task);

            if (EnableProfiling)
            {
                TimeSpan end = s_profilerSW.Elapsed;

                var profilerTask = new ProfilerTask(
                    Name: profilerName,
                    JobCount: length,
                    BatchSize: batchSize,
                    Start: profilerStartTime,
                    End: end,
                    Overhead1End: profilerOverhead1EndTime,
                    Overhead2Start: profilerOverhead2StartTime
                );

                lock (s_profilerTasks)
                {
                    s_profilerTasks.Add(profilerTask);
                }
            }
        }

        /// <summary>
        /// tasks is the live list, not a copy: later For calls add to it and the next Start with
        /// profiling clears it.
        /// </summary>
        public static void GetProfilerResults(
            out TimeSpan totalTime,
            out IReadOnlyList<ProfilerTask> tasks,
            out int threadCount
        )
        {
            totalTime = s_profilerSW.Elapsed;
            tasks = s_profilerTasks;
            threadCount = ThreadCount + 1; // including the 1 main thread
        }

        /// <summary>
        /// threadIndex 0 is the calling-thread slot, and 1 to ThreadCount are the pool threads.
        /// Valid only after Start has created the arrays.
        /// </summary>
        public static void GetProfilerThreadInfo(
            int threadIndex,
            out ProfilerThreadInterval wakeTime,
            out IReadOnlyList<ProfilerThreadInterval> jobs
        )
        {
            wakeTime = s_profilerThreadWakeTimes[threadIndex];
            jobs = s_profilerThreadJobs[threadIndex];
        }

        /// <summary>
        /// Loop of one pool thread; it never returns. wakeTime refers to this thread's own element
        /// of s_profilerThreadWakeTimes, so writes land in the array.
        /// </summary>
        private static void RunThread(
            List<ProfilerThreadInterval> profilerJobs,
            ref ProfilerThreadInterval wakeTime)
        {
            if (EnableProfiling)
            {
                wakeTime.Start = s_profilerSW.Elapsed;
            }
            var spin = new SpinWait();
            while (true)
            {
                // While running, an idle thread keeps spinning instead of blocking, so new tasks
                // are picked up without any signal. It blocks only after Stop.
                if (!RunUntilEmpty(profilerJobs))
                {
                    if (!IsRunning)
                    {
                        if (EnableProfiling)
                        {
                            wakeTime.End = s_profilerSW.Elapsed;
                        }
                        // Stop resets s_wait, so this blocks until the next Start.
                        s_wait.WaitOne();
                        if (EnableProfiling)
                        {
                            wakeTime.Start = s_profilerSW.Elapsed;
                        }
                        spin.Reset();
                    }
                    else
                    {
                        // A threshold of -1 turns off Thread.Sleep(1), so the wait only spins and
                        // yields and never sleeps for milliseconds.
                        spin.SpinOnce(sleep1Threshold: -1);
                    }
                }
                else
                {
                    spin.Reset();
                }
            }
        }

        // Returns whether any task was run
        private static bool RunUntilEmpty(List<ProfilerThreadInterval> profilerJobs)
        {
            bool success = false;
            // The requirements here are that:
            // 1) Each batch is claimed by a single thread
            // 2) The thread that claims the last batch of a task is the only one
            //    that removes it from the live list.
            while (TryPeek(out var task))
            {
                // Run the task with the synchronization context and stack data
                // of the thread that submitted it.
                SynchronizationContext.SetSynchronizationContext(task.SyncContext);
                DataStack.PushStackData(task.StackData);
                RunParallelTask(task, profilerJobs);
                DataStack.PopStackData(task.StackData);
                // Cleared so the next task, or idle spinning, does not run under this task's
                // context.
                SynchronizationContext.SetSynchronizationContext(null);

                // Drop the reference taken in TryPeek.
                Release(task);
                success = true;
            }
            return success;
        }

        private static void RunParallelTask(
            ParallelTask task,
            List<ProfilerThreadInterval> profilerJobs)
        {
            // A plain read before the interlocked loop; a stale value costs only one increment
            // that claims nothing.
            if (task.CurBatch > task.BatchCount)
            {
                // Every batch has already been claimed.
                return;
            }

            int batch;
            // Increment returns the new value, so minus 1 is the index this thread claimed, and
            // each index is handed out exactly once. Example: CurBatch 1 becomes 2, so this thread
            // gets batch 1.
            while ((batch = Interlocked.Increment(ref task.CurBatch) - 1) < task.BatchCount)
            {
                if (batch == task.BatchCount - 1)
                {
                    // The last batch of this task has been claimed,
                    // so no thread needs to find it any more.
                    RemoveFromLive(task);
                }

                RunParallelBatch(task, batch, profilerJobs);
            }
        }

        private static void RunParallelBatch(
            ParallelTask task,
            int batch,
            List<ProfilerThreadInterval> profilerJobs)
        {
            // Example: FromInclusive 0, BatchSize 17, batch 58 give min 986 and max Min(1003,
            // 1000) = 1000; only the final batch is shorter.
            int min = task.FromInclusive + batch * task.BatchSize;
            int max = Mathx.Min(min + task.BatchSize, task.ToExclusive);

            TimeSpan start = EnableProfiling ? s_profilerSW.Elapsed : default;

            // Exceptions are caught so the decrement below always runs; otherwise the caller would
            // spin in WaitForTask_NoInline forever.
            try
            {
                task.Body(min, max, task.Data);
            }
            catch (Exception e)
            {
                lock (task.UnhandledExceptions)
                {
                    task.UnhandledExceptions.Add(e);
                }
            }

            if (EnableProfiling)
            {
                TimeSpan end = s_profilerSW.Elapsed;

                lock (profilerJobs)
                {
                    profilerJobs.Add(new ProfilerThreadInterval(start, end));
                }
            }

            // Last step for this batch. Once the count reaches 0 the caller stops waiting, reads
            // UnhandledExceptions and releases the task.
            Interlocked.Decrement(ref task.PendingBatches);
        }

        /// <summary>
        /// Returns a live task whose RetainCount has already been incremented, and the caller must
        /// Release it. Nothing is removed from the pool.
        /// </summary>
        private static bool TryPeek([MaybeNullWhen(returnValue: false)] out ParallelTask task)
        {
            // We don't want locking here.
            // Just try to get a task (not retaining!) until we've got a retained one.
            while (s_liveTasks.TryPeek(out task))
            {
                // We need to retain it before another thread removes it,
                // otherwise it could be cleaned-up/pooled/reused prematurely.
                int old;
                do
                {
                    old = task.RetainCount;
                }
                // Increments only from a nonzero count, because zero means the task was released
                // for recycling and must not be brought back.
                while (old != 0 && Interlocked.CompareExchange(
                    ref task.RetainCount,
                    value: old + 1,
                    comparand: old) != old);

                if (old != 0)
                {
                    return true;
                }

                // Task was pooled by the other thread while we tried to address it, so try again.
            }

            return false;
        }

        private static void AddToLive(ParallelTask task)
        {
            // Try the fast path first: any number of threads can add to the pool at once
            // while holding the read lock.
            s_resizeLock.EnterReadLock();

            bool added = s_liveTasks.TryPut(task);

            s_resizeLock.ExitReadLock();

            if (!added)
            {
                // The pool is full. Take the write lock and try again, in case another thread
                // already grew the pool; otherwise replace it with one twice the size.
                s_resizeLock.EnterWriteLock();

                if (!s_liveTasks.TryPut(task))
                {
                    // Capacity doubles (8, 16, 32, ...) and the new pool is built from the current
                    // one. The pool only ever grows.
                    var newPool = new FixedSizePool<ParallelTask>(
                        s_liveTasks.Capacity * 2,
                        s_liveTasks
                    );
                    added = newPool.TryPut(task);
                    // Swapped while the write lock is held, so no put is in progress on the old
                    // pool.
                    s_liveTasks = newPool;
                }

                s_resizeLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// TryTake can return any task, so the others taken along the way are put back. After that
        /// the queued reference is dropped.
        /// </summary>
        private static void RemoveFromLive(ParallelTask task)
        {
            ParallelTask t;
            TempList<ParallelTask>? putBack = null;
            while ((t = WaitForTask_Inline(putBack)) != task)
            {
                // another thread got a later task - put it back
                putBack ??= TempList<ParallelTask>.Alloc();
                putBack.Add(t);
            }

            if (putBack is not null)
            {
                for (int i = 0; i < putBack.Count; i++)
                {
                    AddToLive(putBack[i]);
                }
                putBack.Dispose();
            }

            Release(task);
        }

        /// <summary>
        /// Whichever thread brings the count to zero cleans up. References are cleared so a pooled
        /// object keeps neither body nor data alive.
        /// </summary>
        private static void Release(ParallelTask task)
        {
            int retainCount = Interlocked.Decrement(ref task.RetainCount);
            if (retainCount == 0)
            {
                task.Body = null!;
                task.Data = null;
                task.StackData.Dispose();
                task.SyncContext = null;
                task.UnhandledExceptions.Clear();
                ObjectPool<ParallelTask>.Recycle(task);
            }
        }

#region --- Wait for Task & Helpers ---
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WaitForTask_NoInline(ParallelTask task)
        {
            var spin = new SpinWait();
            while (task.PendingBatches > 0)
            {
                spin.SpinOnce(sleep1Threshold: -1);
            }
        }

        /// <summary>
        /// Spins until some task can be taken. Handing back the tasks collected so far matters: two
        /// threads each holding the task the other looks for would otherwise both wait forever.
        /// </summary>
        private static ParallelTask WaitForTask_Inline(
            List<ParallelTask>? putBack
        )
        {
            ParallelTask? task;
            while (!s_liveTasks.TryTake(out task))
            {
                // While waiting, return the tasks taken so far to the live list
                if (putBack is not null)
                {
                    for (int i = 0; i < putBack.Count; i++)
                    {
                        AddToLive(putBack[i]);
                    }
                    putBack.Clear();
                }
            }
            return task;
        }
#endregion --- Wait for Task & Helpers ---
    }
}
