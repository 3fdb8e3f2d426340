using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixmeno.Network
{
    /// <summary>
    /// Provides an <see cref="IChannel"/> interface to another <see cref="IChannel"/> object and can "reflect" all
    /// messages received on that channel back to other connections in the channel.
    /// </summary>
    /// <remarks>
    /// Each <see cref="ChannelReflector"/> object should be the only <see cref="ChannelReflector"/> that wraps a specific
    /// <see cref="IChannel"/> object. The behavior of a <see cref="ChannelReflector"/> is undefined when more than one
    /// <see cref="ChannelReflector"/> wraps a specific <see cref="IChannel"/> object, and may even cause infinite recursion.
    /// </remarks>
    public class ChannelReflector : ChannelBase
    {
        #region Fields
        private readonly IChannel _baseChannel;
        private bool _closed;
        #endregion
        #region Properties
        public override int QueuedMessageCount
        {
            get => _baseChannel.QueuedMessageCount;
        }
        public override bool IsOpen
        {
            get => !_closed;
        }

        /// <summary>
        /// Gets or sets whether incoming messages are reflected back to other connections. Setting this value to
        /// <see langword="false"/> essentially disables the <see cref="ChannelReflector"/>.
        /// </summary>
        public bool EnableReflecting
        {
            get; set;
        }
        /// <summary>
        /// Gets or sets whether each incoming message generates a <see cref="IChannel.MessageReceived"/> event.
        /// </summary>
        public bool ReceiveLocally
        {
            get; set;
        }
        public override IEnumerable<Connection> Connections
        {
            get => _baseChannel.Connections;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Creates a new instance of the <see cref="ChannelReflector"/> class.
        /// </summary>
        /// <remarks>
        /// Only one <see cref="ChannelReflector"/> object (ever) should be associated with the specified
        /// <paramref name="baseChannel"/> object. The behavior of a <see cref="ChannelReflector"/> is undefined when more
        /// than one <see cref="ChannelReflector"/> wraps a specific <see cref="IChannel"/> object, and may even cause
        /// infinite recursion.
        /// </remarks>
        /// <param name="baseChannel">Channel to reflect.</param>
        /// <param name="receiveLocally">Whether to enable the <see cref="ChannelBase.MessageReceived"/> event.</param>
        /// <param name="enableReflecting">Whether to enable reflecting.</param>
        public ChannelReflector(IChannel baseChannel, bool receiveLocally, bool enableReflecting = true)
        {
            // No null check here, so a null base channel fails on the next line with a
            // NullReferenceException.
            _baseChannel = baseChannel;
            ReceiveLocally = receiveLocally;
            EnableReflecting = enableReflecting;
            _baseChannel.MessageReceived += OnMessageReceived;
        }
        /// <summary>
        /// Closes the <see cref="ChannelReflector"/>.
        /// </summary>
        public override void Close()
        {
            // Closed is never raised here; closing only unhooks the handler and sets the flag.
            _baseChannel.MessageReceived -= OnMessageReceived;
            _closed = true;
        }
        public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0,
         Predicate<MessengerID> connectionFilter = null)
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelReflector is not open.");
            _baseChannel.SendMessage(data, mode, streamIndex, connectionFilter);
        }
        public override void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable,
         byte streamIndex = 0)
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelReflector is not open.");
            _baseChannel.SendMessageTo(data, connection, mode, streamIndex);
        }
        /// <summary>
        /// Dequeues a received message.
        /// </summary>
        /// <returns><see cref="Message"/> that was dequeued.</returns>
        /// <exception cref="InvalidOperationException">There are no queued messages to receive.</exception>
        public override Message DequeueMessage()
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelReflector is not open.");
            // Messages come straight from the base channel's queue, so they are not copied and
            // name the base channel as their source.
            return _baseChannel.DequeueMessage();
        }
        public override int GetIdealMessageLength(TransmitMode mode)
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelReflector is not open.");
            return _baseChannel.GetIdealMessageLength(mode);
        }
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if(EnableReflecting)
            {
                //Forward the message to all other connections.
                _baseChannel.SendMessage(e.Message.Data, e.Message.Mode, e.Message.StreamIndex, mid => mid != e.Message.SenderID);
            }
            // With ReceiveLocally false, Enqueue keeps whatever the base channel set, so the base
            // channel's own rule decides whether the message is queued.
            if(ReceiveLocally)
            {
                bool enqueue;
                InvokeMessageReceived(e.Message, out enqueue);
                e.Enqueue = enqueue;
            }
        }
        #endregion
    }
}
