/*
 * Implements the shared lifecycle of a sound instance on top of the StopImpl and
 * ReleaseToManagerImpl hooks that subclasses supply. Stop runs the subclass hook, completes any
 * UntilStopped tasks, raises Stopped, and then hands the instance back to its manager once no
 * caller still retains it. Retain and Release keep a count under _lockObj, and a release that
 * reaches zero on a stopped instance also hands it back. Position callbacks and UntilPosition
 * tasks sit in a list sorted by position, and subclasses fire them by reporting each advance of
 * playback through InvokePositionCallbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixmeno.Performance;
using Ixmeno.Timing;

namespace Ixmeno.Audio
{
    /// <summary>
    /// A simple sound instance implementation that provides reference counting and "Stopped" events.
    /// </summary>
    public abstract class BaseSoundInstance : SoundInstance
    {
        /// <inheritdoc/>
        public sealed override event EventHandler<EventArgs> Stopped;

        /// <summary>
        /// Counts callers holding the instance; the instance is handed back only when this is zero
        /// and the instance is stopped.
        /// </summary>
        private int _retainCount;
        /// <summary>
        /// Created on the first UntilStopped call that has to wait; completed by Stop, or cancelled
        /// by ReleaseToManager if still pending.
        /// </summary>
        private List<TaskCompletionSource<object>> _stoppedTasks;
        /// <summary>
        /// Kept sorted by Position through binary-search insertion.
        /// </summary>
        private List<PosCallback> _posCallbacks;

        protected readonly LockObject _lockObj = new LockObject();

        protected abstract void StopImpl();

        protected abstract void ReleaseToManagerImpl();

        protected BaseSoundInstance()
        {
        }

        public sealed override void Stop()
        {
            lock (_lockObj)
            {
                // A repeated Stop returns here without raising Stopped or releasing a second time.
                if (IsStopped)
                {
                    // This could happen if the sound's "ReleaseToManager" was called sometime after it had been stopped,
                    // but before it was recycled.
                    return;
                }

                StopImpl();

                if (_stoppedTasks != null)
                {
                    foreach (var task in _stoppedTasks)
                    {
                        task.SetResult(null);
                    }

                    _stoppedTasks.Clear();
                }

                // Raising the count around the event means a handler that calls Release cannot
                // bring it to zero and hand the instance back while the event is still being
                // raised.
                _retainCount++;
                Stopped?.Invoke(this, EventArgs.Empty);
                _retainCount--;

                // With no retainers left after the handlers run, the stopped instance goes
                // straight back to the manager.
                if (_retainCount <= 0)
                {
                    ReleaseToManager();
                }
            }
        }

        public sealed override void Retain()
        {
            lock (_lockObj)
            {
                _retainCount++;
            }
        }

        public sealed override void Release()
        {
            lock (_lockObj)
            {
                // Each Release must match an earlier Retain or a Stop in progress, so the count
                // cannot go below zero.
                if (_retainCount <= 0)
                {
                    throw new InvalidOperationException("Cannot lower the retain count past zero.");
                }

                _retainCount--;

                // A retained instance that has already stopped is handed back when its last holder
                // releases it.
                if (_retainCount <= 0 && IsStopped)
                {
                    ReleaseToManager();
                }
            }
        }

        public sealed override Task UntilStopped()
        {
            // Checked once without the lock as a fast path, then again under the lock because Stop
            // may run between the two checks.
            if (IsStopped)
            {
                return Task.CompletedTask;
            }

            lock (_lockObj)
            {
                if (IsStopped)
                {
                    return Task.CompletedTask;
                }

                _stoppedTasks ??= new List<TaskCompletionSource<object>>();

                var tcs = new TaskCompletionSource<object>();
                _stoppedTasks.Add(tcs);
                return tcs.Task;
            }
        }

        public sealed override void AddPositionCallback(Time pos, EventHandler<EventArgs> callback, bool fireOnce = false)
        {
            _posCallbacks ??= new List<PosCallback>();

            var newCallback = new PosCallback(pos, callback, fireOnce);
            // BinarySearch returns the bitwise complement of the insertion point when no equal
            // position exists; with positions 1s and 3s, adding 2s yields ~1, so it is inserted at
            // index 1.
            var index = _posCallbacks.BinarySearch(newCallback);
            if (index < 0)
            {
                index = ~index;
            }

            _posCallbacks.Insert(index, newCallback);
        }

        public sealed override Task UntilPosition(Time pos)
        {
            _posCallbacks ??= new List<PosCallback>();

            var tcs = new TaskCompletionSource<object>();

            var posCallback = new PosCallback(pos, tcs);

            var index = _posCallbacks.BinarySearch(posCallback);
            if (index < 0)
            {
                index = ~index;
            }

            _posCallbacks.Insert(index, posCallback);
            return tcs.Task;
        }

        private void ReleaseToManager()
        {
            // Clearing the subscribers means handlers attached before release are not raised for
            // whatever the instance does next.
            Stopped = null;

            if (_stoppedTasks != null)
            {
                foreach (var task in _stoppedTasks)
                {
                    task.SetCanceled();
                }

                _stoppedTasks.Clear();
            }

            if (_posCallbacks != null)
            {
                foreach (var callback in _posCallbacks)
                {
                    // Only UntilPosition entries carry a completion source; plain callbacks are
                    // simply dropped.
                    callback.CompletionSource?.SetCanceled();
                }

                _posCallbacks.Clear();
            }

            ReleaseToManagerImpl();
        }

        protected void InvokePositionCallbacks(Time prevPos, Time curPos)
        {
            if (_posCallbacks == null) return;

            // On a wrap, the range is split so callbacks after prevPos and those up to curPos both
            // fire.
            if (curPos < prevPos)
            {
                // The sound looped over back to its start.
                InvokePositionCallbacks(prevPos, Time.MaxValue);
                InvokePositionCallbacks(Time.MinValue, curPos);
                return;
            }

            for (var i = 0; i < _posCallbacks.Count; i++)
            {
                var posCallback = _posCallbacks[i];
                // The window is open at prevPos and closed at curPos, so with a callback at 2s, a
                // step from 1.9s to 2s fires it and the next step from 2s does not fire it again.
                if (posCallback.Position > prevPos && posCallback.Position <= curPos)
                {
                    posCallback.Callback?.Invoke(this, EventArgs.Empty);
                    posCallback.CompletionSource?.SetResult(null);

                    // A callback may have shrunk the list, so the scan stops rather than indexing
                    // past its end.
                    if (i >= _posCallbacks.Count)
                    {
                        return;
                    }

                    if (posCallback.RemoveAfterCalled)
                    {
                        _posCallbacks.RemoveAt(i);
                        // Stepping back keeps the element that moved into slot i from being
                        // skipped.
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Holds either an event handler or a completion source, never both; CompareTo orders only
        /// by Position, so equal positions compare as equal.
        /// </summary>
        private readonly struct PosCallback : IComparable<PosCallback>
        {
            public readonly Time Position;
            public readonly EventHandler<EventArgs> Callback;
            public readonly TaskCompletionSource<object> CompletionSource;
            public readonly bool RemoveAfterCalled;

            public PosCallback(Time position, EventHandler<EventArgs> callback, bool removeAfterCalled)
            {
                Position = position;
                Callback = callback;
                CompletionSource = null;
                RemoveAfterCalled = removeAfterCalled;
            }

            public PosCallback(Time position, TaskCompletionSource<object> completionSource)
            {
                Position = position;
                Callback = null;
                CompletionSource = completionSource;
                // Awaited positions fire once and are then removed.
                RemoveAfterCalled = true;
            }

            public int CompareTo(PosCallback other) => Position.CompareTo(other.Position);
        }
    }
}
