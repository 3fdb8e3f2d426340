using Ixmeno.Collections;
using Ixmeno.IO;
using Ixmeno.ObjectText;
using Ixmeno.Pooling;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Ixmeno.Audio
{
		/// <summary>
		/// Factory used to create and load <see cref="Sound"/> instances.
		/// </summary>
		public abstract class SoundFactory : IEnumerable<Sound>, IObjectTextSerializer, IObjectTextDeserializer
		{
				/// <summary>
				/// Contains group key information.
				/// </summary>
				private readonly struct SoundKey : IEquatable<SoundKey>
				{
						/// <summary>
						/// The path to the file.
						/// </summary>
						private readonly AbsolutePath _filePath;
						/// <summary>
						/// The streaming mode used.
						/// </summary>
						private readonly StreamingMode _streamingMode;

						/// <summary>
						/// Constructs a new instance of the <see cref="SoundKey"/> struct.
						/// </summary>
						public SoundKey(AbsolutePath filePath, StreamingMode streamingMode)
						{
								this._filePath = filePath;
								this._streamingMode = streamingMode;
						}
						/// <summary>
						/// Constructs a new instance of the <see cref="SoundKey"/> struct.
						/// </summary>
						public SoundKey(Sound sound)
						{
								// Sounds created without a file have a null path here, so all such
								// sounds with one streaming mode share a single key.
								this._filePath = sound.CreateParams.FilePath!;
								this._streamingMode = sound.CreateParams.StreamingMode;
						}

						public bool Equals(SoundKey other)
						{
								// Two keys match only when both path and streaming mode match, so
								// one file loaded in two modes is cached twice.
								return object.Equals(this._filePath, other._filePath)
										&& this._streamingMode == other._streamingMode;
						}
						public override bool Equals(object? obj) => obj is SoundKey v && this.Equals(v);
						/// <summary>
						/// Hash uses the same two fields as Equals, so equal keys hash equally.
						/// </summary>
						public override int GetHashCode() => HashCode.Combine(this._filePath, this._streamingMode);
				}

				/// <summary>
				/// Stores all sounds associated with this factory.
				/// </summary>
				private readonly Dictionary<SoundKey, WeakCollection<Sound>> _sounds = new();

				/// <summary>
				/// Constructs a new <see cref="SoundFactory"/>.
				/// </summary>
				protected SoundFactory() { }

				/// <summary>
				/// Constructs a new sound object that uses the given <see cref="SoundStream"/> as its
				/// data source.
				/// </summary>
				/// <param name="stream">The sound stream.</param>
				/// <param name="ownsStream">If true, the sound will take ownership of the stream, and dispose of it once all sound instances are disposed.</param>
				/// <param name="filepath">The path to the file this sound was loaded from, or <see langword="null"/> if the sound was created generically. This is so it can be duplicated if needed.</param>
				/// <param name="streamingMode">The streaming mode to create this sound with.</param>
				/// <param name="streamingConfig">Configuration settings for streamed sonds. Has no effect if <paramref name="streamingMode"/> is <see cref="StreamingMode.Off"/>.</param>
				protected abstract Sound CreateSound(SoundStream stream, bool ownsStream, AbsolutePath? filepath, StreamingMode streamingMode, StreamingSoundConfig? streamingConfig);

				/// <summary>
				/// Loads a sound from the given file path. If the file does not exist, or cannot be loaded correctly, an exception is thrown.
				/// </summary>
				[return: NotNullIfNotNull("filepath")]
				public Sound? Load(string? filepath, StreamingMode streamingMode = StreamingMode.Auto, StreamingSoundConfig? streamingConfig = null, bool useExisting = true)
				{
						// Undefined enum values are rejected before the null check, so a bad mode
						// throws even with a null path.
						if (!Enum.IsDefined(streamingMode))
								throw new InvalidEnumArgumentException(nameof(streamingMode), (int)streamingMode, typeof(StreamingMode));
						if (filepath is null)
								return null;

						var fp = new AbsolutePath(filepath);

						WeakCollection<Sound> list;
						// The dictionary lock is held only to find or add the bucket; loading
						// happens under the per-key lock so different files load in parallel.
						lock (this._sounds)
						{
								var soundKey = new SoundKey(fp, streamingMode);
								if (!this._sounds.TryGetValue(soundKey, out list!))
										this._sounds.Add(soundKey, list = new WeakCollection<Sound>());
						}

						lock (list)
						{
								// With useExisting, any live sound for this file and mode is
								// returned instead of opening the file again.
								if (useExisting)
								{
										var existing = list.FirstOrDefault();
										if (existing is not null)
												return existing;
								}

								// Opening the stream and creating the sound stay inside the lock,
								// so two callers can't both load the same key.
								var stream = SoundStream.FromFile(filepath);
								// The factory-loaded sound always owns its stream, since nothing
								// else keeps a reference to it.
								var sound = this.CreateSound(stream, true, fp, streamingMode, streamingConfig);
								list.Add(sound);

								return sound;
						}
				}
				/// <summary>
				/// Creates a new sound using the given sound stream.
				/// </summary>
				/// <param name="stream">The sound stream.</param>
				/// <param name="ownsStream">If true, the sound will take ownership of the stream, and dispose of it once all sound instances are disposed.</param>
				/// <param name="streamingMode">The streaming mode to create this sound with.</param>
				/// <param name="streamingConfig">Configuration settings for streamed sonds. Has no effect if <paramref name="streamingMode"/> is <see cref="StreamingMode.Off"/>.</param>
				[return: NotNullIfNotNull("stream")]
				public Sound? Create(SoundStream stream, bool ownsStream, StreamingMode streamingMode = StreamingMode.Auto, StreamingSoundConfig? streamingConfig = null)
				{
						if (!Enum.IsDefined(streamingMode))
								throw new InvalidEnumArgumentException(nameof(streamingMode), (int)streamingMode, typeof(StreamingMode));
						if (stream is null)
								return null;

						// Created sounds have no path, so they go into the shared null-path bucket
						// for their mode and are never returned by Load.
						var sound = this.CreateSound(stream, ownsStream, null, streamingMode, streamingConfig);

						WeakCollection<Sound> list;
						lock (this._sounds)
						{
								var soundKey = new SoundKey(sound);
								if (!this._sounds.TryGetValue(soundKey, out list!))
										this._sounds.Add(soundKey, list = new WeakCollection<Sound>());
						}

						lock (list)
								list.Add(sound);

						return sound;
				}

				#region IEnumerable

				IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
				public IEnumerator<Sound> GetEnumerator()
				{
						// Both locks are held for as long as the caller enumerates, since the
						// method yields inside them; long or nested use blocks loading.
						lock (this._sounds)
						{
								TempList<SoundKey>? toRemove = null;
								try
								{
										foreach (var (key, collection) in this._sounds)
										{
												lock (collection)
												{
														var empty = true;
														foreach (var sound in collection)
														{
																yield return sound;
																empty = false;
														}

														// A bucket whose weak references have all been
														// collected is disposed and dropped once enumeration
														// passes it.
														if (empty)
														{
																collection.Dispose();
																toRemove ??= TempList<SoundKey>.Alloc();
																toRemove.Add(key);
														}
												}
										}
								}
								finally
								{
										// Keys are removed after the loop because the dictionary cannot
										// change while it is being enumerated; the finally also runs when
										// the caller stops early.
										if (toRemove is not null)
										{
												foreach (var key in toRemove)
														this._sounds.Remove(key);
												toRemove.Dispose();
										}
								}
						}
				}

				#endregion IEnumerable

				#region OTSerialization

				bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type) => typeof(Sound).IsAssignableFrom(type);
				void IBaseSerializer<ObjectTextSerializer, IOTNode>.Write(ObjectTextSerializer s, IOTNode node, object? obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
				{
						if (s is null)
								throw new ArgumentNullException(nameof(s));
						if (node is null)
								throw new ArgumentNullException(nameof(node));

						var sound = (Sound?)obj;
						// A null sound writes an empty path; a sound without a file path can't be
						// written and throws below.
						var filePath = sound is not null ? (string?)(FilePath?)sound.CreateParams.FilePath : "";
						if (filePath is null)
								throw new SerializeException("Cannot serialize the path of a sound that was not originally created from a file.");

						if (node is OTFieldNode)
						{
								// A plain field node holds only a path, so it is kept only when the
								// streaming mode is Auto, which is what Read takes for a missing one.
								if (sound is null || sound.CreateParams.StreamingMode is StreamingMode.Auto)
								{
										s.Write(node, (FilePath)filePath);
										return;
								}
						}

						var group = (node as OTGroupNode) ?? OTGroupNode.Replace(node);

						// An empty path is skipped unless the group already has a "File" entry,
						// which is then overwritten.
						if (filePath is not "" || group.Contains("File"))
								s.WriteToPath(group, "File", (FilePath)filePath);

						if (sound is not null)
						{
								// StreamingMode is written only when not Auto, or to overwrite an
								// entry that is already there.
								if (sound.CreateParams.StreamingMode is not StreamingMode.Auto
									|| group.Contains("StreamingMode"))
										s.WriteToPath(group, "StreamingMode", sound.CreateParams.StreamingMode);
						}
				}

				/// <summary>
				/// Reading accepts only the exact Sound type, while writing accepts any subclass.
				/// </summary>
				bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type) => type == typeof(Sound);
				object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
				{
						if (s is null)
								throw new ArgumentNullException(nameof(s));
						if (node is null)
								throw new ArgumentNullException(nameof(node));

						AbsolutePath? fp = null;
						var mode = StreamingMode.Auto;
						if (node is OTFieldNode)
						{
								var str = s.Read<String>(node);
								// An empty string means no file, so the path stays null and Load
								// returns null.
								if (str is not "")
										fp = s.Read<AbsolutePath>(node);
						}
						else
						{
								// Any node that is not a field node is assumed to be a group;
								// other node kinds fail this cast.
								var group = (OTGroupNode)node;
								if (group.Contains("File"))
								{
										var str = s.Read<String>(group["File"]);
										if (str is not "")
												fp = s.Read<AbsolutePath>(group["File"]);
								}
								if (group.Contains("StreamingMode"))
										mode = s.Read<StreamingMode>(group["StreamingMode"]);
						}

						// Reads go through Load, so equal paths and modes share one cached sound.
						return this.Load((string?)(FilePath?)fp, mode);
				}

				#endregion OTSerialization
		}
}
