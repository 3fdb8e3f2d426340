using System;
using System.Collections.Generic;
using Ixmeno.Audio;
using Ixmeno.Collections;
using Ixmeno.Developer.Editing;

#pragma warning disable CS0162
#pragma warning disable CS1591

namespace Ixmeno.Audio
{
    /// <summary>
    /// A group of audio that can be stopped and played together.
    /// </summary>
    [ReflectiveEditing(Explicit = true)]
    public abstract class AudioGroup : IDisposable, IAudioFilterable
    {
        /// <summary>
        /// Gets or sets the name of the audio group.
        /// </summary>
        [Editable]
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the volume of the audio group.
        /// </summary>
        [Editable, Ranged(0, 5, HasSlider = true)]
        public abstract float Volume { get; set; }
        
        /// <summary>
        /// Gets or sets the speed of the audio group.
        /// </summary>
        [Editable, Ranged(0, 5, HasSlider = true)]
        public abstract float Speed { get; set; }
        
        /// <summary>
        /// Gets or sets the filter of this audio group.
        /// </summary>
        [Editable(Nullable = true)]
        public abstract FilterParams? Filter { get; set; }
        
        /// <summary>
        /// Gets the parent of this group, if it has one.
        /// </summary>
        [Editable]
        public AudioGroup ParentGroup { get; private set; }
        
        /// <summary>
        /// Gets the sub-groups of this audio group.
        /// </summary>
        [Editable]
        public IEnumerable<AudioGroup> SubGroups
        {
            get
            {
                // The lock is taken on the enumerating thread and held until the enumeration
                // finishes or the enumerator is disposed, so callers should not keep a partly
                // enumerated sequence alive. The lock is re-entrant, so the same thread can still
                // add or remove sub-groups while it holds the lock.
                lock (_subGroupsThreaded)
                {
                    foreach (var subGroup in _subGroupsThreaded)
                    {
                        yield return subGroup;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all of the instances controlled by this group.
        /// </summary>
        [Editable]
        public IReadOnlyCollection<SoundInstance> Instances { get; }

        /// <summary>
        /// Gets all of the instances controlled by this group, recursively checking sub-groups for instances.
        /// </summary>
        [Editable]
        public IEnumerable<SoundInstance> AllInstances
        {
            get
            {
                lock (_instancesThreaded)
                {
                    foreach (var instance in _instancesThreaded)
                    {
                        yield return instance;
                    }
                }

                // This group's instance lock is released before the sub-groups are walked, so only
                // one group's instance lock is held at a time.
                foreach (var subGroup in SubGroups)
                {
                    foreach (var instance in subGroup.AllInstances)
                    {
                        yield return instance;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of instances that are in this group or any of its sub-groups recursively.
        /// </summary>
        public int AllInstancesCount
        {
            get
            {
                var count = _instancesThreaded.Count;
                foreach (var subGroup in SubGroups)
                {
                    count += subGroup.AllInstancesCount;
                }

                return count;
            }
        }

        private readonly WeakCollection<AudioGroup> _subGroupsThreaded = new WeakCollection<AudioGroup>(8, false);
        private readonly List<SoundInstance> _instancesThreaded = new List<SoundInstance>();

        /// <param name="name">The name of the group.</param>
        /// <param name="parent">The parent group of the group. May be null.</param>
        protected AudioGroup(string name, AudioGroup parent)
        {
            Name = name;

            Instances = _instancesThreaded.AsReadOnly();

            if (parent != null)
            {
                ParentGroup = parent;

                // Other threads may be enumerating the parent's sub-groups, so changes to that
                // collection take the same lock the enumeration does.
                lock (ParentGroup._subGroupsThreaded)
                {
                    ParentGroup._subGroupsThreaded.Add(this);
                }
            }
        }

        /// <summary>
        /// Frees the group and all retained resources.
        /// </summary>
        public void Dispose()
        {
            // Iterates a copy, because each sub-group's Dispose removes itself from this group's
            // sub-group collection.
            foreach (var subGroup in new List<AudioGroup>(SubGroups))
            {
                subGroup.Dispose();
            }

            lock (_instancesThreaded)
            {
                // Iterates a copy so the instance list may change while each instance is stopped.
                // The lock is re-entrant, so a RemoveInstance call on the same thread still gets
                // through.
                foreach (var instance in new List<SoundInstance>(_instancesThreaded))
                {
                    instance.Stop();
                }
            }

            // Detaches from the parent so the parent no longer lists this group or reaches its
            // instances.
            if (ParentGroup != null)
            {
                lock (ParentGroup._subGroupsThreaded)
                {
                    ParentGroup._subGroupsThreaded.Remove(this);
                }

                ParentGroup = null;
            }

            // Runs after sub-groups are disposed, instances are stopped and the group is detached.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        [Invokable(Name = "Pause All")]
        public void PauseAll()
        {
            foreach (var instance in AllInstances)
            {
                instance.Paused = true;
            }
        }

        [Invokable(Name = "Resume All")]
        public void ResumeAll()
        {
            foreach (var instance in AllInstances)
            {
                instance.Paused = false;
            }
        }

        [Invokable(Name = "Stop All")]
        public void StopAll()
        {
            // Stops instances from a snapshot. Stopping may change group membership, and the
            // snapshot also means no group lock is held while Stop runs.
            foreach (var instance in new List<SoundInstance>(AllInstances))
            {
                instance.Stop();
            }
        }

        public override string ToString() => "AudioGroup {" + Name + "}";

        protected void AddInstance(SoundInstance instance)
        {
            // Takes the same lock that Instances enumeration and Dispose use.
            lock (_instancesThreaded)
            {
                _instancesThreaded.Add(instance);
            }
        }

        protected void RemoveInstance(SoundInstance instance)
        {
            lock (_instancesThreaded)
            {
                _instancesThreaded.Remove(instance);
            }
        }
    }
}
