using System;
using System.Collections.Generic;
using System.Net;

namespace Ixmeno.Network
{
	/// <summary>
	/// Sends messages between connections. Acts as a kind of like a simple server.
	/// </summary>
	public abstract class Broadcaster : IChannel, IDisposable
	{
		// Interface
		/// <summary>
		/// Gets the number of messages queued for a call to GetMessage.
		/// </summary>
		public abstract int QueuedMessageCount { get; }
		
		/// <summary>
		/// Gets the broadcast endpoint.
		/// </summary>
		public abstract EndPoint BroadcastEndPoint { get; }
		
		/// <summary>
		/// Occurs when the connection or channel is closed.
		/// </summary>
		event EventHandler<EventArgs> IChannel.Closed
		{
			// The Closed event is implemented explicitly and stored in a private field, so that
			// InvokeClosed can raise it from derived classes.
			add => this.e_closedEvent += value;
			remove => this.e_closedEvent -= value;
		}
		
		/// <summary>
		/// Gets the local messenger.
		/// </summary>
		public NetworkMessenger LocalMessenger { get; }
		
		/// <summary>
		/// Gets if the connection or channel is open.
		/// </summary>
		bool IChannel.IsOpen => this.GetIsOpen();
		
		/// <summary>
		/// Gets or sets if exceptions should be thrown when reliable messages
		/// are sent. This defaults to true.
		/// </summary>
		public bool ThrowIfReliable { get; set; }
		
		/// <summary>
		/// Gets an enumerator that enumerates all active connections.
		/// </summary>
		IEnumerable<Connection> IChannel.Connections
		{
			get
			{
				// Always yields an empty sequence. A broadcaster tracks no individual connections.
				yield break;
			}
		}
		
		/// <summary>
		/// Gets or sets if message receiving is enabled.
		/// </summary>
		public abstract bool EnableReceiving { get; set; }
		
		// Constructor
		/// <summary>
		/// Instantiates a message broadcaster associated with the provided messenger.
		/// </summary>
		/// <param name="localMessenger">The messenger this broadcaster is associated with.</param>
		protected Broadcaster(NetworkMessenger localMessenger)
		{
			this.LocalMessenger = localMessenger;
			// Non-unreliable modes are refused by default. Setting this to false lets those modes
			// through, but the message is still broadcast unreliably.
			this.ThrowIfReliable = true;
		}
		
		/// <summary>
		/// Broadcast a message to all connections the server manages.
		/// </summary>
		/// <param name="data">The data to transmit in the message.</param>
		/// <exception cref="ArgumentNullException">data is null.</exception>
		/// <exception cref="ObjectDisposedException">The channel has been closed.</exception>
		public abstract void BroadcastMessage(MessageData data);
		
		/// <summary>
		/// Sends a message directly to an endpoint.
		/// </summary>
		/// <param name="target">The target endpoint.</param>
		/// <param name="data">The data to send in the message.</param>
		/// <exception cref="ArgumentNullException">target and/or data are null.</exception>
		/// <exception cref="ObjectDisposedException">The channel has been closed.</exception>
		public abstract void SendDirectMessage(EndPoint target, MessageData data);
		
		/// <summary>
		/// Returns the next message in the receive queue.
		/// </summary>
		/// <returns>The message that was received.</returns>
		public abstract Message DequeueMessage();
		
		/// <summary>
		/// Gets the ideal length of message content of a given mode.
		/// </summary>
		/// <returns>The length of the messages.</returns>
		public abstract int GetIdealMessageLength();
		
		void IDisposable.Dispose()
		{
			// Dispose and Close both always throw. A broadcaster cannot be shut down through
			// IDisposable or IChannel.
			throw new NotSupportedException("Closing Broadcasters is not supported.");
		}
		
		void IChannel.Close()
		{
			throw new NotSupportedException("Closing Broadcasters is not supported.");
		}
		
		void IChannel.SendMessage(MessageData data, TransmitMode mode, byte streamIndex, Predicate<MessengerID> connectionFilter)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));
			// The checks run in this order: null data, then mode, then stream index. A bad mode is
			// reported before a bad stream.
			if (this.ThrowIfReliable && mode != TransmitMode.UnreliableUnordered) throw new NotSupportedException("Broadcast messages can only be sent using UnreliableUnordered.");
			if (streamIndex != 0) throw new NotSupportedException("Broadcast messages can only be sent on stream index 0.");
			
			// A filter cannot be applied to a broadcast, so any non-null filter means nothing is
			// sent, and this happens silently.
			if (connectionFilter != null) return;
			
			this.BroadcastMessage(data);
		}
		
		/// <summary>
		/// Only validates its arguments. No message is sent to the connection.
		/// </summary>
		void IChannel.SendMessageTo(MessageData data, Connection connection, TransmitMode mode, byte streamIndex)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));
			if (this.ThrowIfReliable && mode != TransmitMode.UnreliableUnordered) throw new NotSupportedException("Broadcast messages can only be sent using UnreliableUnordered.");
			if (streamIndex != 0) throw new NotSupportedException("Broadcast messages can only be sent on stream index 0.");
		}
		
		int IChannel.GetIdealMessageLength(TransmitMode mode)
		{
			// Reports the unreliable length whatever mode is passed, once the mode check has
			// passed or has been turned off.
			if (this.ThrowIfReliable && mode != TransmitMode.UnreliableUnordered) throw new NotSupportedException("Broadcast messages can only be sent using UnreliableUnordered.");
			return this.GetIdealMessageLength();
		}
		
		// Invokes our events
		/// <summary>
		/// Helper method to invoke the MessageReceived event.
		/// </summary>
		/// <param name="message">The message that was received.</param>
		/// <param name="enqueue">Will contain if we should enqueue the message.</param>
		protected void InvokeMessageReceived(Message message, out bool enqueue)
		{
			// With no subscribers, every message is enqueued. Subscribers may clear Enqueue to
			// keep a message out of the queue.
			if (this.MessageReceived != null)
			{
				var eventArgs = new MessageReceivedEventArgs(message, false);
				this.MessageReceived.Invoke(this, eventArgs);
				enqueue = eventArgs.Enqueue;
			}
			else
			{
				enqueue = true;
			}
		}
		
		/// <summary>
		/// Helper method to invoke the MessageEnqueued event.
		/// </summary>
		protected void InvokeMessageEnqueued()
		{
			this.MessageEnqueued?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Helper method to invoke the MessageDequeued event.
		/// </summary>
		protected void InvokeMessageDequeued()
		{
			this.MessageDequeued?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Helper method to invoke the ReceivingEnabled event.
		/// </summary>
		protected void InvokeReceivingEnabled()
		{
			this.ReceivingEnabled?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Helper method to invoke the ReceivingDisabled event.
		/// </summary>
		protected void InvokeReceivingDisabled()
		{
			this.ReceivingDisabled?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Helper method to invoke the Closed event.
		/// </summary>
		protected void InvokeClosed()
		{
			// Raises the event that was registered through the explicit IChannel.Closed accessors.
			this.e_closedEvent?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Returns if the broadcaster is open.
		/// </summary>
		/// <returns>True if it is open, otherwise false.</returns>
		protected abstract bool GetIsOpen();
		
		// Events
		/// <summary>
		/// Occurs when a message is received.
		/// </summary>
		public event EventHandler<MessageReceivedEventArgs> MessageReceived;
		
		/// <summary>
		/// Occurs when a message is queued for Receive.
		/// </summary>
		public event EventHandler<EventArgs> MessageEnqueued;
		
		/// <summary>
		/// Occurs when a message is dequeued from Receive.
		/// </summary>
		public event EventHandler<EventArgs> MessageDequeued;
		
		/// <summary>
		/// Occurs when message receiving has been enabled.
		/// </summary>
		public event EventHandler<EventArgs> ReceivingEnabled;
		
		/// <summary>
		/// Occurs when message receiving has been disabled.
		/// </summary>
		public event EventHandler<EventArgs> ReceivingDisabled;
		
		private EventHandler<EventArgs> e_closedEvent;
	}
}
