/*
 * An audio backend that outputs no sound but still simulates playback over real time, so
 * positions, looping, stops and position callbacks behave as if audio were playing. Play takes a
 * pooled or new instance, initializes it and lists it in _instancesThreaded. Each HandleEvents
 * call advances the real-time clock, moves every listed instance forward by the elapsed time
 * scaled by its speed and its group's total speed, and drops instances that have stopped. A
 * released instance goes back to a concurrent pool for the next Play to reuse. Group speeds are
 * multiplied down the group tree and cached in each group.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Ixmeno.Collections;
using Ixmeno.IO;
using Ixmeno.Timing;

namespace Ixmeno.Audio.Null;


public class NullAudioManager : AudioManager
{
    private class NullSound : Sound
    {
        public NullSound(AbsolutePath filepath, StreamingMode streamingMode, float duration) : base(new CreationParameters(filepath, streamingMode))
        {
            Duration = duration;
        }

        public override Time Duration { get; }

        /// <summary>
        /// Instances come from the manager's pool, so InitAndPlay must reset every field a previous
        /// use may have left behind.
        /// </summary>
        internal NullSoundInstance Play(NullAudioManager aud, float volume, float speed, Time start, bool loop, NullAudioGroup audioGroup, FilterParams? filter)
        {
            var inst = aud.AllocNullSoundInstance();
            inst.InitAndPlay(this, volume, speed, start, loop, audioGroup, filter);
            return inst;
        }
    }

    public class NullSoundFactory : SoundFactory
    {
        /// <summary>
        /// Only the stream's duration is kept; no sample data is read. The stream is disposed here
        /// only when the factory was given ownership of it.
        /// </summary>
        protected override Sound CreateSound(SoundStream stream, bool ownsStream, AbsolutePath filepath, StreamingMode streamingMode, StreamingSoundConfig streamingConfig)
        {
            var sound = new NullSound(filepath, streamingMode, (float)stream.Duration);
            if (ownsStream) stream.Dispose();
            return sound;
        }
    }

    private class NullSoundInstance : BaseSoundInstance
    {
        public NullSoundInstance(NullAudioManager aud)
        {
            _aud = aud;
        }

        private readonly NullAudioManager _aud;

        private NullSound? _sound;
        /// <summary>
        /// Throws once the instance has been released to the manager, because ReleaseToManagerImpl
        /// clears _sound.
        /// </summary>
        public override Sound Sound => _sound ?? throw new InvalidOperationException("Sound instance is not playing.");
        private NullAudioGroup? _audioGroup;
        public override AudioGroup AudioGroup => _audioGroup ?? throw new InvalidOperationException("Sound instance is not playing.");

        private bool _stopped = true;
        public override bool IsStopped => _stopped;

        private bool p_paused = false;
        public override bool Paused { get => p_paused; set { lock (_lockObj) p_paused = value; } }

        private bool p_loop = false;
        public override bool Loop { get => p_loop; set { lock (_lockObj) p_loop = value; } }

        private float p_volume;
        public override float Volume
        {
            get { return p_volume; }
            set { if (value < 0f) throw new ArgumentOutOfRangeException(nameof(value), "Volume must not be less than zero."); p_volume = value; }
        }

        private float p_speed;
        public override float Speed
        {
            get { return p_speed; }
            set { if (value < 0f) throw new ArgumentOutOfRangeException(nameof(value), "Speed must not be less than zero."); lock (_lockObj) p_speed = value; }
        }

        private Time p_position;
        /// <summary>
        /// Start of the range for the next position-callback call. Time.MinValue is only the
        /// initial value; InitAndPlay replaces it through the Position setter.
        /// </summary>
        private Time _prevPosition = Time.MinValue; // information to help play position callbacks
        public override Time Position
        {
            get { return p_position; }
            set
            {
                // Setting _prevPosition along with the position means a seek fires no callbacks
                // for the skipped span; the next Update reports only from the new position onward.
                lock (_lockObj)
                {
                    p_position = value;
                    _prevPosition = value;
                }
            }
        }

        public override FilterParams? Filter { get; set; } = null;

        /// <summary>
        /// Assigns through the properties, so a negative volume or speed throws
        /// ArgumentOutOfRangeException from their setters. The instance is added to the group last,
        /// after its state is set.
        /// </summary>
        public void InitAndPlay(NullSound sound, float volume, float speed, Time start, bool loop, NullAudioGroup audioGroup, FilterParams? filter)
        {
            _sound = sound;
            _stopped = false;
            Position = start;
            Paused = false;
            Volume = volume;
            Speed = speed;
            Loop = loop;
            _audioGroup = audioGroup;
            Filter = filter;

            audioGroup.AddInstance(this);
        }

        /// <summary>
        /// Removes the instance from its group; the manager's list drops it on the next
        /// HandleEvents, once Update sees IsStopped.
        /// </summary>
        protected override void StopImpl()
        {
            _stopped = true;
            _audioGroup!.RemoveInstance(this);
        }

        /// <summary>
        /// Clearing the references makes Sound and AudioGroup throw until the instance is reused,
        /// and the instance is queued for AllocNullSoundInstance.
        /// </summary>
        protected override void ReleaseToManagerImpl()
        {
            _sound = null!;
            _audioGroup = null!;
            _aud.ReleaseNullSoundInstance(this);
        }

        internal void Update(Time dt)
        {
            lock (_lockObj)
            {
                if (Paused || IsStopped) return;

                // Group speeds multiply down the group tree, so at speed 2 in a group with total
                // speed 0.5, one second of real time moves the position by one second. The field is
                // set, not Position, whose setter would also move _prevPosition past the callbacks.
                p_position += Speed * _audioGroup!.TotalSpeed * (float)dt;

                // When looping, the position restarts at zero rather than carrying over the
                // overshoot. Without looping, it is clamped to the duration, callbacks are fired
                // up to Time.MaxValue so every remaining one runs, and the instance stops.
                if (Position > Sound.Duration)
                {
                    if (Loop)
                    {
                        p_position = 0;
                    }
                    else
                    {
                        p_position = Sound.Duration;
                        InvokePositionCallbacks(_prevPosition, Time.MaxValue);
                        Stop();
                    }
                }

                // Some other thread could stop this instance if its position moved too far (which invokes the position callbacks with value Time.MaxValue)
                // In that case, don't invoke position callbacks, since the instance has already stopped.
                if (!IsStopped)
                {
                    // The range runs from the last reported position to the current one, so each
                    // callback point is passed once per update.
                    InvokePositionCallbacks(_prevPosition, Position);
                    _prevPosition = Position;
                }
            }
        }
    }

    private class NullAudioGroup : AudioGroup
    {
        /// <summary>
        /// For a group without a parent, TotalSpeed equals its own Speed, since UpdateTotalSpeed
        /// multiplies by a parent only when one exists.
        /// </summary>
        public NullAudioGroup(string name, AudioGroup parent) : base(name, parent)
        {
            // A new group plays at its parent's total speed until its own speed changes.
            UpdateTotalSpeed();
        }

        public override float Volume { get; set; }

        private float p_speed = 1f;
        public override float Speed
        {
            get { return p_speed; }
            set
            {
                if (value < 0f) throw new ArgumentOutOfRangeException(nameof(value), "Speed must not be less than zero.");
                // An unchanged speed skips the recursive recomputation over all subgroups.
                if (!value.Equals(p_speed))
                {
                    p_speed = value;
                    UpdateTotalSpeed();
                }
            }
        }
        internal float TotalSpeed { get; private set; } = 1f;

        public override FilterParams? Filter { get; set; }

        internal void AddInstance(NullSoundInstance instance) => base.AddInstance(instance);
        internal void RemoveInstance(NullSoundInstance instance) => base.RemoveInstance(instance);

        /// <summary>
        /// A parent must be updated before its children read its TotalSpeed, which the recursion
        /// ensures. Example: parent total 0.5, own speed 2 gives a total of 1, which is passed on
        /// to each subgroup.
        /// </summary>
        private void UpdateTotalSpeed()
        {
            TotalSpeed = Speed;
            if (ParentGroup != null) TotalSpeed *= ((NullAudioGroup)ParentGroup).TotalSpeed;

            foreach (var subGroup in SubGroups)
                ((NullAudioGroup)subGroup).UpdateTotalSpeed();
        }
    }

    public NullAudioManager() : base()
    { }

    private readonly RealTimeClock _clock = new RealTimeClock();

    private readonly List<NullSoundInstance> _instancesThreaded = new();
    private readonly ConcurrentQueue<NullSoundInstance> _unusedSoundInstances = new();

    /// <summary>
    /// Every instance is updated under the list lock, with the elapsed time from the single clock
    /// that was advanced once per call.
    /// </summary>
    public override void HandleEvents()
    {
        _clock.AdvanceRealTime();

        lock (_instancesThreaded)
        {
            for (int i = 0; i < _instancesThreaded.Count; i++)
            {
                var inst = _instancesThreaded[i];
                inst.Update(_clock.DeltaTime);
                // Decrementing i after RemoveAt makes the loop check the element that moved into
                // the freed slot. With [A, B, C] and A stopped at i = 0, i becomes -1 and then 0,
                // so B is updated next.
                if (inst.IsStopped)
                    _instancesThreaded.RemoveAt(i--);
            }
        }
    }

    public override AudioGroup DefaultAudioGroup { get; } = new NullAudioGroup("Default", null!);

    public override AudioGroup CreateAudioGroup(string name, AudioGroup parentGroup) => new NullAudioGroup(name, parentGroup);

    public override SoundFactory Sounds { get; } = new NullSoundFactory();

    [return: NotNullIfNotNull(nameof(sound))]
    public override SoundInstance? Play(Sound sound, AudioGroup audioGroup, float volume = 1, float speed = 1, Time start = default, bool loop = false, FilterParams? filter = null)
    {
        // Matches the NotNullIfNotNull contract: a null sound gives a null instance.
        if (sound == null) return null;

        // Only sounds created by NullSoundFactory can be played; any other Sound type makes these
        // casts throw InvalidCastException. A null group falls back to DefaultAudioGroup.
        var nsound = (NullSound)sound;
        var inst = nsound.Play(this, volume, speed, start, loop, (NullAudioGroup)(audioGroup ?? DefaultAudioGroup), filter);

        // A pooled instance stopped since the last HandleEvents is still listed, so it is not
        // added twice (it would advance twice per update).
        lock (_instancesThreaded)
            if (!_instancesThreaded.Contains(inst))
                _instancesThreaded.Add(inst);

        return inst!;
    }

    /// <summary>
    /// Appends to the caller's list without clearing it, copying under the lock so the listed set
    /// is stable while it is copied.
    /// </summary>
    public override void GetAllSoundInstances(IList<SoundInstance> instances)
    {
        if (instances == null) throw new ArgumentNullException(nameof(instances));

        lock (_instancesThreaded)
        {
            foreach (var item in _instancesThreaded)
                instances.Add(item);
        }
    }

    public override string GetDebugText()
    {
        var sb = new StringBuilder("");
        sb.Append($"{GetType().Name}\n");
        lock (_instancesThreaded) sb.Append($"  Sound Instances: { _instancesThreaded.Count}\n");
        return sb.ToString();
    }

    private NullSoundInstance AllocNullSoundInstance()
    {
        // Falls back to a new instance when the pool is empty; the concurrent queue lets release
        // and allocation happen on different threads.
        if (_unusedSoundInstances.TryDequeue(out var inst))
            return inst;
        return new NullSoundInstance(this);
    }
    private void ReleaseNullSoundInstance(NullSoundInstance instance)
    {
        _unusedSoundInstances.Enqueue(instance);
    }
}
