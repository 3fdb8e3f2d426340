using System;
using System.Net;
using System.Threading;
using Ixmeno.Collections;
using Ixmeno.Random;
using Ixmeno.Timing;

namespace Ixmeno.Network
{
	/// <summary>
	/// A virtual socket that emulates a bad network connection.
	/// Packets may be lost, delayed, corrupted, and/or duplicated.
	/// </summary>
	public class BadNetworkEmulatorVirtualSocket : IVirtualSocket
	{
		/// <summary>
		/// The delegate that is invoked when a packet is received.
		/// </summary>
		/// <param name="data">The data that was received.</param>
		/// <param name="sender">The source address of the packet.</param>
		public event PacketReceiveHandler PacketReceivedAsync;
		
		/// <summary>
		/// Gets or sets the probability that a packet will be lost when sent.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is outside of [0.0 and 1.0].</exception>
		public float SentPacketLoss
		{
			// All probabilities are checked to lie in [0, 1]. Zero turns the effect off, and one
			// applies it to every packet.
			get => this.p_sentPacketLoss;
			set
			{
				if (value < 0.0f || value > 1.0f) throw new ArgumentOutOfRangeException(nameof(value));
				this.p_sentPacketLoss = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the probability that a packet will be lost when received.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is outside of [0.0 and 1.0].</exception>
		public float ReceivedPacketLoss
		{
			get => this.p_receivedPacketLoss;
			set
			{
				if (value < 0.0f || value > 1.0f) throw new ArgumentOutOfRangeException(nameof(value));
				this.p_receivedPacketLoss = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the range of delay for packets when sent.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The minimum and maximum are invalid.</exception>
		public Range<Time> SentPacketDelay
		{
			get => this.p_sentPacketDelay;
			set
			{
				// A delay range must be non-negative and ordered. A range of zero to zero means no
				// delay, and packets are passed straight through.
				if (value.Min < Time.Zero || value.Max < Time.Zero || value.Min > value.Max) throw new ArgumentOutOfRangeException(nameof(value));
				this.p_sentPacketDelay = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the range of delay for packets when received.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The minimum and maximum are invalid.</exception>
		public Range<Time> ReceivedPacketDelay
		{
			get => this.p_receivedPacketDelay;
			set
			{
				if (value.Min < Time.Zero || value.Max < Time.Zero || value.Min > value.Max) throw new ArgumentOutOfRangeException(nameof(value));
				this.p_receivedPacketDelay = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the probability that a packet will be corrupted when sent.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is outside of [0.0 and 1.0].</exception>
		public float SentPacketCorruption
		{
			get => this.p_sentPacketCorruption;
			set
			{
				if (value < 0.0f || value > 1.0f) throw new ArgumentOutOfRangeException(nameof(value));
				this.p_sentPacketCorruption = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the probability that a packet will be corrupted when received.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is outside of [0.0 and 1.0].</exception>
		public float ReceivedPacketCorruption
		{
			get => this.p_receivedPacketCorruption;
			set
			{
				if (value < 0.0f || value > 1.0f) throw new ArgumentOutOfRangeException(nameof(value));
				this.p_receivedPacketCorruption = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the probability that a packet will be duplicated when sent.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is outside of [0.0 and 1.0].</exception>
		public float SentPacketDuplication
		{
			get => this.p_sentPacketDuplication;
			set
			{
				if (value < 0.0f || value > 1.0f) throw new ArgumentOutOfRangeException(nameof(value));
				this.p_sentPacketDuplication = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the probability that a packet will be duplicated when received.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is outside of [0.0 and 1.0].</exception>
		public float ReceivedPacketDuplication
		{
			get => this.p_receivedPacketDuplication;
			set
			{
				if (value < 0.0f || value > 1.0f) throw new ArgumentOutOfRangeException(nameof(value));
				this.p_receivedPacketDuplication = value;
			}
		}
		
		/// <summary>
		/// Gets the maximum message length that can be sent via the socket.
		/// </summary>
		public int MaxPacketSize => this._socket.MaxPacketSize;
		
		/// <summary>
		/// Gets the broadcast endpoint for the adapter.
		/// </summary>
		public EndPoint BroadcastEndPoint => this._socket.BroadcastEndPoint;
		
		/// <summary>
		/// Creates a bad network emulator that wraps another virtual socket.
		/// </summary>
		/// <param name="socket">The socket to wrap around.</param>
		/// <param name="ownsSocket">If the emulator will close the underlying socket.</param>
		/// <exception cref="ArgumentNullException">socket is null.</exception>
		public BadNetworkEmulatorVirtualSocket(IVirtualSocket socket, bool ownsSocket = true)
		{
			// The wrapped socket does the real sending. This class only decides whether, when, and
			// how many times a packet reaches it.
			if (socket == null) throw new ArgumentNullException(nameof(socket));
			this._socket = socket;
			this._ownsSocket = ownsSocket;
			
			// Start our background thread
			var thread = new Thread(this.QueueProcessThread);
			thread.Name = "Bad Network Emulator";
			// The thread is started before the receive handler is attached, so queued packets can
			// be drained as soon as any arrive. It runs until Close sets the closed flag.
			thread.Start();
			
			// Every packet received by the inner socket passes through the simulated faults before
			// it reaches this socket's listeners.
			socket.PacketReceivedAsync += this.OnPacketReceivedAsync;
		}
		
		/// <summary>
		/// Closes the socket, disposing of any unmanaged resources held by this instance.
		/// </summary>
		/// <exception cref="ObjectDisposedException">The adapter is closed.</exception>
		public void Close()
		{
			// A second Close throws instead of detaching or closing the inner socket twice.
			if (this._closed) throw new ObjectDisposedException("BadNetworkEmulatorVirtualSocket");
			this._closed = true;
			
			this._socket.PacketReceivedAsync -= this.OnPacketReceivedAsync;
			// The inner socket is closed only if this instance owns it. Otherwise the caller keeps
			// using it after the emulator is gone.
			if (this._ownsSocket) this._socket.Close();
		}
		
		/// <summary>
		/// Sends a message to the specified endpoint.
		/// </summary>
		/// <param name="data">The data to send.</param>
		/// <param name="destination">The address to send the data to.</param>
		/// <returns>True if the message was successfully sent, false otherwise.</returns>
		/// <exception cref="ArgumentNullException">data and/or destination are null.</exception>
		/// <exception cref="ObjectDisposedException">The adapter is closed.</exception>
		public bool SendPacket(MessageData data, EndPoint destination)
		{
			// Arguments are checked before any simulated loss, so bad arguments always throw even
			// when the packet would have been dropped.
			if (data == null) throw new ArgumentNullException(nameof(data));
			if (destination == null) throw new ArgumentNullException(nameof(destination));
			if (this._closed) throw new ObjectDisposedException("BadNetworkEmulatorVirtualSocket");
			
			// Packet loss?
			if (this.SentPacketLoss > 0.0f && this._rand.Single() <= this.SentPacketLoss) return true;
			
			// Corrupt?
			MessageData corruptedBytes = null;
			// Corruption works on a copy, so the caller's buffer is never changed. One random byte
			// in the copy is overwritten with a random value.
			if (this.SentPacketCorruption > 0.0f && this._rand.Single() <= this.SentPacketCorruption)
			{
				corruptedBytes = MessageData.Alloc(data);
				var ptr = corruptedBytes.GetStream(true).GetBuffer();
				ptr[this._rand.Int32(0, corruptedBytes.Length - 1)] = this._rand.UInt8();
				data = corruptedBytes;
			}
			
			// Generate delay?
			Time delay;
			// A random delay is drawn only when the range is not zero to zero. Each packet draws
			// its delay once, and all of its duplicates share it.
			if (this.SentPacketDelay.Min != Time.Zero || this.SentPacketDelay.Max != Time.Zero)
			{
				delay = this._rand.Time(this.SentPacketDelay);
			}
			else
			{
				delay = Time.Zero;
			}
			
			// In all cases, this method returns true. At this point, all failures
			// when sending a packet are simulated.
			do
			{
				// Delay it or send it now?
				if (delay > Time.Zero)
				{
					// The queue keeps its own reference. The queue thread releases that reference
					// after a successful send, so the caller may release its own reference
					// straight away.
					data.Retain();
					lock (this._sendQueue)
					{
						this._sendQueue.Enqueue(new QueuedMessage(data, this._clock.Time + delay, destination));
					}
				}
				else if (!this._socket.SendPacket(data, destination))
				{
					// The socket didn't send the packet, add it to the queue so we'll try again
					data.Retain();
					lock (this._sendQueue)
					{
						// An immediate send that fails is queued with the current time, so the
						// background thread retries it on its next pass.
						this._sendQueue.Enqueue(new QueuedMessage(data, this._clock.Time, destination));
					}
				}
			} while (this.SentPacketDuplication > 0.0f && this._rand.Single() <= this.SentPacketDuplication);
			
			// This releases only the reference held by the corrupted copy. Queued duplicates keep
			// the copy alive through their own Retain calls.
			corruptedBytes?.Release();
			return true;
		}
		
		private void QueueProcessThread()
		{
			// The loop polls about once per millisecond. The closed flag is its only exit.
			while (!this._closed)
			{
				// Update the time our clock uses
				this._clock.AdvanceRealTime();
				
				// Dequeue all send messages
				while (true)
				{
					// Get the message
					if (!this.TryDequeue(this._sendQueue, out var current)) break;
					
					// Send it to the socket
					var wasSent = this._socket.SendPacket(current.Data, current.EndPoint);
					
					// Requeue it if it failed
					if (!wasSent)
					{
						lock (this._sendQueue)
						{
							this._sendQueue.Enqueue(current);
						}
						// Sending stops for this pass after a failure, so a packet that keeps
						// failing is not retried in a tight loop.
						break;
					}
					
					// Release it, it's finished now
					current.Data.Release();
				}
				
				// Dequeue all received messages
				while (true)
				{
					// Get the message
					if (!this.TryDequeue(this._receiveQueue, out var current)) break;
					
					// Send it
					this.PacketReceivedAsync?.Invoke(current.Data, current.EndPoint);
					
					// Release it, it's finished now
					current.Data.Release();
				}
				
				// Sleep and loop back around
				Thread.Sleep(1);
			}
		}
		
		/// <summary>
		/// Only packets whose due time has been reached are removed. The queue orders by time, so
		/// checking the head is enough.
		/// </summary>
		private bool TryDequeue(MinQueue<QueuedMessage> queue, out QueuedMessage qm)
		{
			lock (queue)
			{
				// The check and the removal happen under the same lock, so producers on other
				// threads cannot change the head between them.
				if (queue.Count > 0 && queue.Peek().Time <= this._clock.Time)
				{
					qm = queue.Dequeue();
					return true;
				}
			}
			
			qm = default(QueuedMessage);
			return false;
		}
		
		private void OnPacketReceivedAsync(MessageData data, EndPoint sender)
		{
			// Packets that arrive after Close are dropped before any other simulated fault is
			// applied.
			if (this._closed) return;
			
			// Packet loss?
			if (this.ReceivedPacketLoss > 0.0f && this._rand.Single() <= this.ReceivedPacketLoss) return;
			
			// Corrupt?
			MessageData corruptedBytes = null;
			// As on the send side, corruption changes a private copy and never the buffer owned by
			// the inner socket.
			if (this.ReceivedPacketCorruption > 0.0f && this._rand.Single() <= this.ReceivedPacketCorruption)
			{
				corruptedBytes = MessageData.Alloc(data);
				var ptr = corruptedBytes.GetStream(true).GetBuffer();
				ptr[this._rand.Int32(0, corruptedBytes.Length - 1)] = this._rand.UInt8();
				data = corruptedBytes;
			}
			
			// Generate delay?
			Time delay;
			if (this.ReceivedPacketDelay.Min != Time.Zero || this.ReceivedPacketDelay.Max != Time.Zero)
			{
				delay = this._rand.Time(this.ReceivedPacketDelay);
			}
			else
			{
				delay = Time.Zero;
			}
			
			// Do/don't delay while duplicating 0+ times
			do
			{
				// Delay it?
				if (delay > Time.Zero)
				{
					// Add it to our queue for later transmittal
					data.Retain();
					// The retained reference is released by the queue thread after the listeners
					// have been invoked.
					lock (this._receiveQueue)
					{
						this._receiveQueue.Enqueue(new QueuedMessage(data, this._clock.Time + delay, sender));
					}
					
				}
				else
				{
					// Transmit it now
					this.PacketReceivedAsync?.Invoke(data, sender);
				}
			} while (this.ReceivedPacketDuplication > 0.0f && this._rand.Single() <= this.ReceivedPacketDuplication);
			
			// Release any corrupted bytes we may have allocated
			corruptedBytes?.Release();
		}
		
		// Constants
		private readonly RealTimeClock _clock = new RealTimeClock();
		/// <summary>
		/// Used from both the caller's thread and the receive thread, as well as for every random
		/// choice.
		/// </summary>
		private readonly FastRand _rand = new FastRand();
		
		// State
		private readonly IVirtualSocket _socket;
		private readonly bool _ownsSocket;
		private bool _closed;
		private readonly MinQueue<QueuedMessage> _receiveQueue = new MinQueue<QueuedMessage>();
		private readonly MinQueue<QueuedMessage> _sendQueue = new MinQueue<QueuedMessage>();
		private float p_sentPacketLoss;
		private float p_receivedPacketLoss;
		private Range<Time> p_sentPacketDelay;
		private Range<Time> p_receivedPacketDelay;
		private float p_sentPacketCorruption;
		private float p_receivedPacketCorruption;
		private float p_sentPacketDuplication;
		private float p_receivedPacketDuplication;
		
		// Private Types
		private readonly struct QueuedMessage : IComparable<QueuedMessage>
		{
			public readonly MessageData Data;
			public readonly Time Time;
			public readonly EndPoint EndPoint;
			
			public QueuedMessage(MessageData data, Time time, EndPoint endPoint)
			{
				this.Data = data;
				this.Time = time;
				this.EndPoint = endPoint;
			}
			
			/// <summary>
			/// Orders messages by due time, so the min-queue always has the earliest due packet at
			/// its head.
			/// </summary>
			public int CompareTo(QueuedMessage other)
			{
				return this.Time.CompareTo(other.Time);
			}
		}
	}
}
