using System;
using System.Collections.Generic;

namespace Ixmeno.Network
{
    /// <summary>
    /// Provides a special type of <see cref="IChannel"/> that implements the behavior of a <see cref="ChannelCombiner"/>,
    /// except that it cannot be closed and automatically manages the connections of a <see cref="IConnectionManager{TConnection}"/>.
    /// </summary>
    /// <remarks>
    /// When a <see cref="ChannelMulticaster{TConnection}"/> is disposed or closed, it throws a
    /// <see cref="NotSupportedException"/> since it cannot be closed.
    /// </remarks>
    public class ChannelMulticaster<TConnection> : IChannel where TConnection : Connection
    {
        #region Fields
        private readonly ChannelCombiner _combiner;
        #endregion
        #region Events
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<EventArgs> MessageEnqueued;
        public event EventHandler<EventArgs> MessageDequeued;

        /// <summary>
        /// Subscribing to Closed does nothing, since this channel never closes.
        /// </summary>
        event EventHandler<EventArgs> IChannel.Closed { add { } remove { } }
        #endregion
        #region Properties
        public int QueuedMessageCount
        {
            get => _combiner.QueuedMessageCount;
        }
        bool IChannel.IsOpen
        {
            // Always reported as open, because Close and Dispose throw instead of closing.
            get => true;
        }

        /// <summary>
        /// Gets or sets whether the <see cref="ChannelCombiner"/> should automatically forward messages received from any
        /// of its <see cref="IChannel"/> objects to each of its other <see cref="IChannel"/> objects.
        /// </summary>
        /// <remarks>
        /// Be careful using this option if there are two or more physical network channels in the <see cref="ChannelCombiner"/>.
        /// If this option is set to <see langword="true"/>, messages received from one channel that are sent on another
        /// channel might cause an infinite recursion (if those other channels are sent back and forth continuously).
        /// </remarks>
        public bool AutoForward
        {
            get => _combiner.AutoForward;
            set => _combiner.AutoForward = value;
        }
        /// <summary>
        /// Gets all of the connections for all of the <see cref="IChannel"/> objects in the <see cref="ChannelCombiner"/>.
        /// </summary>
        public IEnumerable<Connection> Connections
        {
            get => _combiner.Connections;
        }
        #endregion
        #region Methods
        /// <summary>
        /// The combiner subscribes to the manager's events and is never unsubscribed, so it lives
        /// as long as the manager.
        /// </summary>
        internal ChannelMulticaster(IConnectionManager<TConnection> connectionManager)
        {
            if(connectionManager == null)
                throw new ArgumentNullException(nameof(connectionManager));
            _combiner = new ChannelCombiner();
            _combiner.MessageReceived += OnMessageReceived;
            _combiner.MessageEnqueued += OnMessageEnqueued;
            _combiner.MessageDequeued += OnMessageDequeued;
            // Subscribing before the catch-up loop below means no connection opened in between is
            // missed; one opened exactly then could be added twice.
            connectionManager.ConnectionOpened += OnConnectionOpened;
            connectionManager.ConnectionClosed += OnConnectionClosed;
            //Connections might be opened before the ChannelMulticaster is created, so make sure we get all of them.
            foreach(TConnection connection in connectionManager)
                _combiner.Add(connection);
        }
        void IDisposable.Dispose()
        {
            throw new NotSupportedException("ChannelMulticasters cannot be closed.");
        }
        void IChannel.Close()
        {
            throw new NotSupportedException("ChannelMulticasters cannot be closed.");
        }
        public void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0,
         Predicate<MessengerID> connectionFilter = null)
        {
            _combiner.SendMessage(data, mode, streamIndex, connectionFilter);
        }
        public void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable,
         byte streamIndex = 0)
        {
            _combiner.SendMessageTo(data, connection, mode, streamIndex);
        }
        /// <summary>
        /// Dequeues a received message.
        /// </summary>
        /// <returns><see cref="Message"/> that was dequeued.</returns>
        /// <exception cref="InvalidOperationException">There are no queued messages to receive.</exception>
        public Message DequeueMessage()
        {
            return _combiner.DequeueMessage();
        }
        public int GetIdealMessageLength(TransmitMode mode)
        {
            return _combiner.GetIdealMessageLength(mode);
        }
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if(MessageReceived != null)
                MessageReceived(this, e);
            else
                e.Enqueue = true;
        }
        private void OnMessageEnqueued(object sender, EventArgs e)
        {
            if(MessageEnqueued != null)
                MessageEnqueued(this, e);
        }
        private void OnMessageDequeued(object sender, EventArgs e)
        {
            if(MessageDequeued != null)
                MessageDequeued(this, e);
        }
        private void OnConnectionOpened(object sender, ConnectionEventArgs<TConnection> e)
        {
            _combiner.Add(e.Connection);
        }
        private void OnConnectionClosed(object sender, ConnectionClosedEventArgs<TConnection> e)
        {
            // A connection the combiner does not hold is ignored, since Remove just returns false.
            _combiner.Remove(e.Connection);
        }
        #endregion
    }
}
