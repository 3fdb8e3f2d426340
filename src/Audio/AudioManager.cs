using System.Diagnostics.CodeAnalysis;
using Ixmeno.Random;
using Ixmeno.Timing;

namespace Ixmeno.Audio;

/// <summary>
/// Base class for creating audio managers.
/// </summary>
public abstract class AudioManager : IDisposable
{
    /// <summary>
    /// Gets the default audio group.
    /// </summary>
    public abstract AudioGroup DefaultAudioGroup { get; }

    /// <summary>
    /// Gets the sound factory.
    /// </summary>
    public abstract SoundFactory Sounds { get; }

    /// <summary>
    /// Handles internal tasks (event queues etc).
    /// </summary>
    /// <remarks>This should be called once per frame.</remarks>
    public abstract void HandleEvents();

    /// <summary>
    /// Plays a sound.
    /// </summary>
    /// <param name="sound">The sound.</param>
    /// <param name="volume">The volume.</param>
    /// <param name="speed">The speed.</param>
    /// <param name="start">The start time.</param>
    /// <param name="loop">True to loop, otherwise false.</param>
    /// <param name="filter">The filter parameters or null.</param>
    /// <returns>The sound instance.</returns>
    [return: NotNullIfNotNull(nameof(sound))]
    public SoundInstance? Play(Sound? sound, float volume = 1f, float speed = 1f, Time start = default, bool loop = false, FilterParams? filter = null)
    {
        // Sounds played without a group go to DefaultAudioGroup.
        return Play(sound, DefaultAudioGroup, volume, speed, start, loop, filter);
    }

    /// <summary>
    /// Plays a sound.
    /// </summary>
    /// <param name="soundEffect">The sound effect.</param>
    /// <param name="loop">True to loop, otherwise false.</param>
    /// <returns>The sound instance.</returns>
    public SoundInstance? Play(ISoundEffect? soundEffect, bool loop = false)
    {
        if (soundEffect is null)
            return null;

        // A list of two or more is sampled at random. A single entry is taken directly without a
        // random draw. A null or empty list gives a null sound, which is still passed on to Play.
        var sound = soundEffect.Sounds switch
        {
            { Count: > 1 } list => _rand.SelectElement(soundEffect.Sounds),
            { Count: 1 } list => soundEffect.Sounds[0],
            _ => null
        };

        // Only a ranged value draws from the generator; a fixed range uses Min. So the random
        // sequence advances only for ranged fields, in the order volume, speed, start.
        var volume = soundEffect.VolumeRange.IsRanged ? _rand.Single(soundEffect.VolumeRange) : soundEffect.VolumeRange.Min;
        var speed = soundEffect.SpeedRange.IsRanged ? _rand.Single(soundEffect.SpeedRange) : soundEffect.SpeedRange.Min;
        var start = soundEffect.StartRange.IsRanged ? _rand.Time(soundEffect.StartRange) : soundEffect.StartRange.Min;

        return Play(sound, volume, speed, start, loop, soundEffect.Filter);
    }

    /// <summary>
    /// Plays a sound.
    /// </summary>
    /// <param name="soundEffect">The sound effect.</param>
    /// <param name="loop">True to loop, otherwise false.</param>
    /// <returns>The sound instance.</returns>
    public SoundInstance? Play(ISoundEffect? soundEffect, AudioGroup audioGroup, bool loop = false)
    {
        if (soundEffect is null)
            return null;

        // This selection and the ranged draws below mirror the default-group overload. Keep both
        // in step so an effect plays the same whichever overload is used.
        var sound = soundEffect.Sounds switch
        {
            { Count: > 1 } list => _rand.SelectElement(soundEffect.Sounds),
            { Count: 1 } list => soundEffect.Sounds[0],
            _ => null
        };

        var volume = soundEffect.VolumeRange.IsRanged ? _rand.Single(soundEffect.VolumeRange) : soundEffect.VolumeRange.Min;
        var speed = soundEffect.SpeedRange.IsRanged ? _rand.Single(soundEffect.SpeedRange) : soundEffect.SpeedRange.Min;
        var start = soundEffect.StartRange.IsRanged ? _rand.Time(soundEffect.StartRange) : soundEffect.StartRange.Min;

        return Play(sound, audioGroup, volume, speed, start, loop, soundEffect.Filter);
    }

    /// <summary>
    /// Plays a sound.
    /// </summary>
    /// <param name="sound">The sound.</param>
    /// <param name="audioGroup">The audio group.</param>
    /// <param name="volume">The volume.</param>
    /// <param name="speed">The speed.</param>
    /// <param name="start">The start time.</param>
    /// <param name="loop">True to loop, otherwise false.</param>
    /// <param name="filter">The filter params or null.</param>
    /// <returns>The sound instance.</returns>
    [return: NotNullIfNotNull(nameof(sound))]
    public abstract SoundInstance? Play(Sound? sound, AudioGroup audioGroup, float volume = 1, float speed = 1, Time start = default, bool loop = false, FilterParams? filter = null);

    /// <summary>
    /// Creates an <see cref="AudioGroup"/>.
    /// </summary>
    /// <param name="name">The name.</param>
    public abstract AudioGroup CreateAudioGroup(string name, AudioGroup parentGroup);

    /// <summary>
    /// Gets all the sound instances.
    /// </summary>
    /// <param name="instances">The list that receives the sound instances.</param>
    public abstract void GetAllSoundInstances(IList<SoundInstance?> instances);

    /// <summary>
    /// Gets the debug windows string.
    /// </summary>
    public abstract string GetDebugText();

    /// <summary>
    /// Disposes this object.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        // A derived class that adds a finalizer won't have it run after an explicit Dispose.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes this object.
    /// </summary>
    protected virtual void Dispose(bool disposing) { }

    #region Fields

    /// <summary>
    /// One generator per manager is shared by every sound-effect play.
    /// </summary>
    private readonly Rand _rand = new FastRand();

    #endregion
}
