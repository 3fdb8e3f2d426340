using Ixmeno.Timing;
using System;
using System.Threading.Tasks;

namespace Ixmeno.Audio
{
		/// <summary>
		/// Represents a playing instance of a <see cref="Sound"/> object.
		/// </summary>
		public abstract class SoundInstance : IAudioFilterable
		{
				/// <summary>
				/// Thrown when trying to use an invalid sound instance object.
				/// </summary>
				public class SoundInstanceInvalidException : InvalidOperationException
				{
						/// <summary>
						/// Thrown when an instance is used after it has finished and been released.
						/// </summary>
						public SoundInstanceInvalidException()
								: base("The sound instance cannot be used because it has been finished and released.")
						{ }
				}

				/// <summary>
				/// Fired when this sound is stopped.
				/// </summary>
				public abstract event EventHandler<EventArgs> Stopped;

				/// <summary>
				/// The sound being played.
				/// </summary>
				public abstract Sound Sound { get; }

				/// <summary>
				/// The audio group this sound is playing in.
				/// </summary>
				public abstract AudioGroup AudioGroup { get; }

				/// <summary>
				/// True if the sound has stopped or been stopped..
				/// </summary>
				public abstract bool IsStopped { get; }

				/// <summary>
				/// True if the sound is currently paused.
				/// </summary>
				public abstract bool Paused { get; set; }

				/// <summary>
				/// True if the sound is looping.
				/// </summary>
				public abstract bool Loop { get; set; }

				/// <summary>
				/// The current volume of this sound.
				/// </summary>
				public abstract float Volume { get; set; }

				/// <summary>
				/// The speed multiplier used to play this sound.
				/// </summary>
				public abstract float Speed { get; set; }

				/// <summary>
				/// The current play position.
				/// </summary>
				public abstract Time Position { get; set; }

				/// <summary>
				/// The filtering effect applied to the sound.
				/// </summary>
				public abstract FilterParams? Filter { get; set; }

				/// <summary>
				/// Attempts to stop this sound. No effect if this sound has already stopped or been stopped.
				/// </summary>
				public abstract void Stop();

				/// <summary>
				/// Retains this sound, preventing it and its data from being disposed.
				/// </summary>
				public abstract void Retain();
				/// <summary>
				/// Releases this sound, making it available for disposing/reclamation.
				/// </summary>
				public abstract void Release();

				/// <summary>
				/// Asynchronously waits for this sound instance to stop playing.
				/// </summary>
				public abstract Task UntilStopped();

				/// <summary>
				/// Adds a callback for when this sound instance reaches the given position.
				/// </summary>
				/// <param name="pos">The position to wait in.</param>
				/// <param name="callback">The callback to trigger when the position is reached.</param>
				/// <param name="fireOnce">If true, the callback is fired only the first time.</param>
				public abstract void AddPositionCallback(Time pos, EventHandler<EventArgs> callback, bool fireOnce = false);

				/// <summary>
				/// Asynchornously waits for this sound instance to reach the given position.
				/// </summary>
				/// <param name="pos">The position to wait for.</param>
				/// <returns>A task that resolves when the sound reaches its new position.</returns>
				public abstract Task UntilPosition(Time pos);
		}
}
