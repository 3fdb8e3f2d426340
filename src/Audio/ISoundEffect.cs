using System.Collections.Generic;
using Ixmeno.Serialization;
using Ixmeno.Timing;


namespace Ixmeno.Audio
{
    /// <summary>
    /// Content read as this interface is built as a SoundEffect. Every member may be left out of
    /// the content, and the three ranges also accept the shorter names Volume, Speed and Start, so
    /// data files may use either spelling.
    /// </summary>
    [DeserializeAs(typeof(SoundEffect))]
    [ReflectiveSerialization(Explicit = true)]
    public interface ISoundEffect
    {
        /// <summary>
        /// The sounds used by the effect.
        /// </summary>
        [Serialize(Optional = true)]
        IReadOnlyList<Sound> Sounds { get; }

        /// <summary>
        /// The range of volume multipliers used by the effect.
        /// </summary>
        [Serialize(Optional = true,
            AlternateAliases = new string[] { "Volume" })]
        Range<float> VolumeRange { get; }

        /// <summary>
        /// The range of speed multipliers used by the effect.
        /// </summary>
        [Serialize(Optional = true,
            AlternateAliases = new string[] { "Speed" })]
        Range<float> SpeedRange { get; }

        /// <summary>
        /// The time in which the sound should start playing.
        /// </summary>
        /// <value>The start time.</value>
        [Serialize(Optional = true,
            AlternateAliases = new string[] { "Start" })]
        Range<Time> StartRange { get; }

        /// <summary>
        /// Any effects to apply to the sound.
        /// </summary>
        /// <value>The params.</value>
        [Serialize(Optional = true)]
        FilterParams? Filter { get; }
    }
}
