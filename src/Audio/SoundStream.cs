using Ixmeno.Serialization;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ixmeno.Audio
{
		/// <summary>
		/// A stream that contains raw audio data for a sound.
		/// </summary>
		public abstract class SoundStream : Stream
		{
				private static readonly Dictionary<string, Func<string, SoundStream>> _soundStreamFactories;

				/// <summary>
				/// The number of channels in this sound.
				/// </summary>
				public abstract int ChannelCount { get; }
				/// <summary>
				/// The frequency, in Hz (samples per ticks per second).
				/// </summary>
				public abstract int Frequency { get; }
				/// <summary>
				/// The number of bytes that compose a singular sample for a single channel.
				/// </summary>
				public abstract int BytesPerSample { get; }
				/// <summary>
				/// The sample size of this sound stream.
				/// </summary>
				public abstract SoundStreamEncoding Encoding { get; }

				/// <summary>
				/// Sound streams are always readable and seekable and never writable; subclasses
				/// cannot change this.
				/// </summary>
				public sealed override bool CanRead => true;
				public sealed override bool CanSeek => true;
				public sealed override bool CanWrite => false;

				/// <summary>
				/// The number of samples in this sound.
				/// </summary>
				public long SampleCount => this.Length / this.BytesPerSample;
				/// <summary>
				/// The number of bytes that compose a singular sample for all channels.
				/// </summary>
				public int BytesPerBlock => this.ChannelCount * this.BytesPerSample;
				/// <summary>
				/// The number of blocks in this sound. One block is defined as a sample for all channels.
				/// </summary>
				public long BlockCount => this.Length / this.BytesPerBlock;
				/// <summary>
				/// The duration of time that this sound takes to play back, if it were played at normal speed.
				/// </summary>
				public Ixmeno.Timing.Time Duration => (Ixmeno.Timing.Time)((double)this.BlockCount / this.Frequency);

				/// <summary>
				/// Extensions are matched without the dot and without regard to case; more can be
				/// added with SetFactoryForExtension.
				/// </summary>
				static SoundStream()
				{
						_soundStreamFactories = new()
						{
								{ "wav", (path) => new WavSoundStream(path) },
								{ "ogg", (path) => new OggVorbisSoundStream(path) },
								{ "mp3", (path) => new Mp3SoundStream(path) },
						};
				}

				public sealed override void Flush() => throw new NotSupportedException();
				public sealed override void SetLength(long value) => throw new NotSupportedException();
				public sealed override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
				public sealed override long Seek(long offset, SeekOrigin origin)
				{
						switch (origin)
						{
								case SeekOrigin.Begin:
										this.Position = offset;
										break;
								case SeekOrigin.Current:
										this.Position += offset;
										break;
								case SeekOrigin.End:
										// End seeking adds the offset, so a negative offset
										// moves back from the end, as with the usual Stream sign.
										this.Position = this.Length + offset;
										break;
								default: throw new NotSupportedException($"Unknown {nameof(SeekOrigin)} '{origin}'.");
						}

						return this.Position;
				}

				/// <summary>
				/// Creates a sound stream using a provided filepath.
				/// </summary>
				/// <param name="path">The path to the file to load data from.</param>
				public static SoundStream FromFile(string path)
				{
						// The first extension that matches the end of the path wins, so "a.ogg"
						// picks the ogg reader.
						foreach (var (extension, factory) in _soundStreamFactories)
								if (path.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase))
										return factory(path);

						throw new NotSupportedException($"Could not determine {nameof(SoundStream)} type from '{path}'.");
				}

				/// <summary>
				/// Sets the <see cref="SoundStream"/> to use when loading files with the given extension.
				/// </summary>
				public static void SetFactoryForExtension(string extension, Func<string, SoundStream> factory)
				{
						// A later call for the same extension replaces the earlier factory.
						_soundStreamFactories[extension] = factory;
				}
		}

		/// <summary>
		/// Data used to configure how a sound is streamed.
		/// </summary>
		[ReflectiveSerialization(Explicit = true)]
		public class StreamingSoundConfig
		{
				/// <summary>
				/// The <see cref="StreamingSoundConfig"/> instance used by default.
				/// </summary>
				public static readonly StreamingSoundConfig Default = new((Ixmeno.Timing.Time)1f, 4);

				/// <summary>
				/// The total amount of time in the buffer.
				/// </summary>
				[Serialize]
				public Ixmeno.Timing.Time BufferTime;
				/// <summary>
				/// How many segments the buffer time is split into.
				/// </summary>
				[Serialize]
				public int BufferSegments;

				/// <summary>
				/// The amount of time each segment buffer contains.
				/// </summary>
				public Ixmeno.Timing.Time SegmentTime => BufferTime / (Ixmeno.Timing.Time)(float)BufferSegments;

				/// <summary>
				/// Constructs a new <see cref="StreamingSoundConfig"/>.
				/// </summary>
				public StreamingSoundConfig(Ixmeno.Timing.Time bufferTime, int bufferSegments)
				{
						// Segment time is buffer time divided by segments; the default of 1 second
						// and 4 segments gives 0.25 seconds each.
						this.BufferTime = bufferTime;
						this.BufferSegments = bufferSegments;
				}
		}
}
