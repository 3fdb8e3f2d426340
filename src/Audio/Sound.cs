using Ixmeno.Developer.Editing;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.IO;
using Ixmeno.Serialization;
using Ixmeno.Timing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Ixmeno.Audio
{
		/// <summary>
		/// A source of sound and its creation parameters.
		/// </summary>
		[TrackMultipleReferences]
		public abstract class Sound : ISoundEffect, IDisposable, IEditable, IReadOnlyList<Sound>
		{
				/// <summary>
				/// The duration/length of this sound.
				/// </summary>
				public abstract Time Duration { get; }

				#region ISoundEffect
				/// <summary>
				/// A sound acts as a one-item list of itself, so it can be used anywhere an effect
				/// is expected and always plays as itself.
				/// </summary>
				IReadOnlyList<Sound> ISoundEffect.Sounds => this;
				/// <summary>
				/// Fixed volume and speed of 1 and start of zero mean the sound plays unchanged,
				/// with no random variation.
				/// </summary>
				Range<float> ISoundEffect.VolumeRange => (Range<float>)1f;
				Range<float> ISoundEffect.SpeedRange => (Range<float>)1f;
				Range<Time> ISoundEffect.StartRange => (Range<Time>)Time.Zero;
				FilterParams? ISoundEffect.Filter => null;
				#endregion ISoundEffect

				/// <summary>
				/// Contains the parameters that this sound was either loaded or created with.
				/// </summary>
				public CreationParameters CreateParams { get; }

				/// <summary>
				/// Constructs the base sound class.
				/// </summary>
				/// <param name="createParams">The parameters used to create the stream.</param>
				protected Sound(CreationParameters createParams)
				{
						// Every sound must carry its creation parameters, since the factory groups
						// and reuses sounds by them.
						if (createParams is null)
								throw new ArgumentNullException(nameof(createParams));

						this.CreateParams = createParams;
				}

				public void Dispose()
				{
						this.Dispose(true);
						// Subclasses release their resources in Dispose(bool); the finalizer call
						// is skipped once disposal has run.
						GC.SuppressFinalize(this);
				}
				protected virtual void Dispose(bool disposing) { }

				#region IEditable
				EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo? member, string? curPath, EditorFlags flags) => EditorFormFactor.ExpandableBelowOrPopout;
				/// <summary>
				/// Shows the duration and a preview button; the sound itself is returned because
				/// the editor never replaces it here.
				/// </summary>
				object? IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo? member, string? curPath, EditorFlags flags)
				{
						using (gui.InlineLabelLayout("Duration"))
								gui.Label($"{Duration:.00} seconds", QuickWidgetModifiers.TextAlignLeft);
						if (gui.Button("PREVIEW"))
								App.Audio.Play(this);
						return this;
				}
				#endregion IEditable

				#region IReadOnlyList<Sound>
				/// <summary>
				/// Any index returns this same sound, so callers must keep to index 0 themselves.
				/// </summary>
				int IReadOnlyCollection<Sound>.Count => 1;
				Sound IReadOnlyList<Sound>.this[int index] => this;
				IEnumerator<Sound> IEnumerable<Sound>.GetEnumerator()
				{
						yield return this;
				}
				IEnumerator IEnumerable.GetEnumerator()
				{
						yield return this;
				}
				#endregion IReadOnlyList<Sound>

				/// <summary>
				/// Contains the parameters that a <see cref="Sound"/> instance needs to function.
				/// </summary>
				public class CreationParameters : IEquatable<CreationParameters>
				{
						/// <summary>
						/// If this sound was loaded from a file, this is the path to that file.
						/// </summary>
						public AbsolutePath? FilePath { get; }
						/// <summary>
						/// The mode this sound is streamed.
						/// </summary>
						public StreamingMode StreamingMode { get; }

						/// <summary>
						/// Constructs a new instance of the <see cref="CreationParameters"/> class.
						/// </summary>
						/// <param name="streamingMode">The streaming mode for the sound to use.</param>
						public CreationParameters(AbsolutePath? filePath, StreamingMode streamingMode)
						{
								this.FilePath = filePath;
								this.StreamingMode = streamingMode;
						}

						/// <summary>
						/// Two parameter sets are equal when file path and streaming mode match; a
						/// null path equals only another null path.
						/// </summary>
						public bool Equals(CreationParameters? other)
						{
								if (other is null)
										return false;
								if (ReferenceEquals(this, other))
										return true;

								return object.Equals(this.FilePath, other.FilePath)
										&& this.StreamingMode == other.StreamingMode;
						}
						public override bool Equals(object? obj)
						{
								if (obj is null)
										return false;
								if (ReferenceEquals(this, obj))
										return true;
								// Exact type match keeps a subclass from comparing equal to a base
								// instance.
								if (obj.GetType() != this.GetType())
										return false;

								return this.Equals((CreationParameters)obj);
						}
						public override int GetHashCode()
						{
								unchecked
								{
										// A null path hashes as 0, so sounds created without a
										// file hash by streaming mode alone.
										return (((this.FilePath?.GetHashCode()) ?? 0) * 397) ^ (int)this.StreamingMode;
								}
						}

						public static bool operator ==(CreationParameters left, CreationParameters right) => object.Equals(left, right);
						public static bool operator !=(CreationParameters left, CreationParameters right) => !object.Equals(left, right);
				}
		}
}
