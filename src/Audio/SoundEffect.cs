using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Timing;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixmeno.Audio
{
		/// <summary>
		/// Contains data on a sound effect, that combines multiple sounds.
		/// </summary>
		[ReflectiveSerialization(Explicit = true)]
		public class SoundEffect : ISoundEffect, IObjectTextSerializable, IObjectTextContentDeserializable
		{
				/// <summary>
				/// The sounds in this effect. These will be selected from randomly.
				/// </summary>
				[Serialize(Optional = true)]
				public List<Sound>? Sounds { get; set; }
				/// <summary>
				/// The null-forgiving operator hides a null list; callers reading effect sounds get
				/// null when no sounds are set.
				/// </summary>
				IReadOnlyList<Sound> ISoundEffect.Sounds => Sounds!;

				/// <summary>
				/// The range of volume multipliers to pick from.
				/// </summary>
				[Serialize(Optional = true, AlternateAliases = new[] { "Volume" })]
				public Range<float> VolumeRange { get; set; } = (Range<float>)1f;

				/// <summary>
				/// The range of speed multipliers to pick from.
				/// </summary>
				[Serialize(Optional = true, AlternateAliases = new[] { "Speed" })]
				public Range<float> SpeedRange { get; set; } = (Range<float>)1f;

				/// <summary>
				/// The range of the starting offset to pick from.
				/// </summary>
				[Serialize(Optional = true, AlternateAliases = new[] { "Start" })]
				public Range<Time> StartRange { get; set; }

				/// <summary>
				/// The filtering effects to use when playing the sound.
				/// </summary>
				[Serialize(Optional = true)]
				public FilterParams? Filter { get; set; }

				/// <summary>
				/// Constructs a new sound effect with no sounds configured.
				/// </summary>
				public SoundEffect()
				{ }
				/// <summary>
				/// Constructs a new sound effect from the given sound and numbers.
				/// </summary>
				public SoundEffect(Sound sound, float volume = 1f, float speed = 1f, Time start = default)
						: this(new[] { sound }, volume, speed, start)
				{ }
				/// <summary>
				/// Constructs a new sound effect from the given sound and ranges.
				/// </summary>
				public SoundEffect(Sound sound, Range<float> volumeRange, Range<float> speedRange, Range<Time> startRange)
						: this(new[] { sound }, volumeRange, speedRange, startRange)
				{ }
				/// <summary>
				/// Constructs a new sound effect from the given sounds and numbers.
				/// </summary>
				public SoundEffect(IEnumerable<Sound> sounds, float volume = 1f, float speed = 1f, Time start = default)
				{
						this.Sounds = new List<Sound>(sounds);
						// A single value becomes a range whose minimum and maximum are both that
						// value.
						this.VolumeRange = (Range<float>)volume;
						this.SpeedRange = (Range<float>)speed;
						this.StartRange = (Range<Time>)start;
				}
				/// <summary>
				/// Constructs a new sound effect from the given sounds and ranges.
				/// </summary>
				public SoundEffect(IEnumerable<Sound> sounds, Range<float> volumeRange, Range<float> speedRange, Range<Time> startRange)
				{
						this.Sounds = new List<Sound>(sounds);
						this.VolumeRange = volumeRange;
						this.SpeedRange = speedRange;
						this.StartRange = startRange;
				}
				/// <summary>
				/// Constructs a clone of the given <see cref="ISoundEffect"/>.
				/// </summary>
				public SoundEffect(ISoundEffect soundEffect)
				{
						if (soundEffect is null)
								throw new ArgumentNullException(nameof(soundEffect));

						// The list is copied, so changes to this effect's sounds never reach the
						// source effect.
						this.Sounds = soundEffect.Sounds is null ? null : new List<Sound>(soundEffect.Sounds);
						this.VolumeRange = soundEffect.VolumeRange;
						this.SpeedRange = soundEffect.SpeedRange;
						this.StartRange = soundEffect.StartRange;
						this.Filter = soundEffect.Filter;
				}

				#region OTSerialization
				void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker, MemberInfo? member) => this.WriteTo(s, node, member);
				void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, MemberInfo? member) => this.ReadContentFrom(s, source, member, progressTracker);

				protected virtual void WriteTo(ObjectTextSerializer s, IOTNode node, MemberInfo? member)
				{
						// A non-group node is replaced by a group so the named fields below have
						// somewhere to go.
						var group = node as OTGroupNode ?? OTGroupNode.Replace(node);

						// More than one sound is written as "RandomSounds", exactly one as
						// "Sound"; a null or empty list writes neither.
						if (this.Sounds is { Count: > 1 })
								s.WriteToPath(group, "RandomSounds", this.Sounds);
						else if (this.Sounds is { Count: 1 })
								s.WriteToPath(group, "Sound", this.Sounds[0]);

						// Settings at their defaults (volume and speed 1, start zero) are left out
						// to keep the text short; reading falls back to the same defaults.
						if (!this.VolumeRange.Min.Equals(1f) || !this.VolumeRange.Max.Equals(1f))
								s.WriteToPath(group, "Volume", this.VolumeRange);
						if (!this.SpeedRange.Min.Equals(1f) || !this.SpeedRange.Max.Equals(1f))
								s.WriteToPath(group, "Speed", this.SpeedRange);
						if (!this.StartRange.Min.Equals(Time.Zero) || !this.StartRange.Max.Equals(Time.Zero))
								s.WriteToPath(group, "Start", this.StartRange);
						if (this.Filter is not null)
								s.WriteToPath(group, "Filter", this.Filter);
				}

				protected virtual void ReadContentFrom(ObjectTextSerializer s, IOTNode source, MemberInfo? member, ProgressTracker? pt)
				{
						// Effects are only read from group nodes; a plain field node cannot hold
						// the named settings.
						if (source is not OTGroupNode group)
								throw new DeserializeException($"Unable to read SoundEffect from non-Group node at path '{source.PathWithFile}'.");

						// "RandomSounds" takes precedence when both keys are present; if neither
						// is present, Sounds keeps its current value.
						if (group.Contains("RandomSounds"))
								this.Sounds = s.ReadFromPath<List<Sound>>(group, "RandomSounds");
						else if (group.Contains("Sound"))
								this.Sounds = new() { s.ReadFromPath<Sound>(group, "Sound") };

						// Older or short-form text uses the same "Volume", "Speed" and "Start"
						// names that the writer emits.
						if (group.Contains("Volume"))
								this.VolumeRange = s.ReadFromPath<Range<float>>(group, "Volume");
						if (group.Contains("Speed"))
								this.SpeedRange = s.ReadFromPath<Range<float>>(group, "Speed");
						if (group.Contains("Start"))
								this.StartRange = s.ReadFromPath<Range<Time>>(group, "Start");
						if (group.Contains("Filter"))
								this.Filter = s.ReadFromPath<FilterParams>(group, "Filter");
				}
				#endregion OTSerialization
		}
}
