using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixmeno.Network
{
    /// <summary>
    /// Combines multiple <see cref="IChannel"/> objects to allow them to collectively be treated as a single channel.
    /// </summary>
    public class ChannelCombiner : Ixmeno.Collections.CollectionBase<IChannel>, IChannel
    {
        #region Fields
        private readonly List<IChannel> _channels = new List<IChannel>();
        private bool _closed;
        #endregion
        #region Events
        /// <summary>
        /// The event is raised whenever the <see cref="ChannelCombiner"/> receives a message. The message will be returned
        /// from the <see cref="ChannelCombiner"/> by the <see cref="ChannelCombiner.DequeueMessage"/> method if the
        /// <see cref="MessageReceivedEventArgs.Enqueue"/> property of the message's <see cref="MessageReceivedEventArgs"/> is
        /// <see langword="true"/> when returning from the event handler.
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        /// <summary>
        /// The event is raised whenever a message has been enqueued to the <see cref="ChannelCombiner"/>.
        /// </summary>
        public event EventHandler<EventArgs> MessageEnqueued;
        /// <summary>
        /// The event is raised whenever a message has been dequeued from the <see cref="ChannelCombiner"/>.
        /// </summary>
        public event EventHandler<EventArgs> MessageDequeued;
        /// <summary>
        /// The event is raised whenever the <see cref="ChannelCombiner"/> is closed.
        /// </summary>
        public event EventHandler<EventArgs> Closed;
        #endregion
        #region Properties
        /// <summary>
        /// Gets the number of messages that are queued to be returned from the <see cref="ChannelCombiner"/> by the
        /// <see cref="DequeueMessage"/> method.
        /// </summary>
        public int QueuedMessageCount
        {
            get;
            private set;
        }

        public override int Count
        {
            get => _channels.Count;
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
            get; set;
        }
        /// <summary>
        /// Gets whether the <see cref="ChannelCombiner"/> is open.
        /// </summary>
        public bool IsOpen
        {
            get => !_closed;
        }
        /// <summary>
        /// Gets all of the connections for all of the <see cref="IChannel"/> objects in the <see cref="ChannelCombiner"/>.
        /// </summary>
        public IEnumerable<Connection> Connections
        {
            get => _channels.SelectMany(channel => channel.Connections);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Creates a new instance of the <see cref="ChannelCombiner"/> class.
        /// </summary>
        public ChannelCombiner()
        {
        }
        /// <summary>
        /// Creates a new instance of the <see cref="ChannelCombiner"/> class.
        /// </summary>
        /// <param name="channels">Sequence of <see cref="IChannel"/> objects to combine into a single virtual channel.</param>
        /// <exception cref="ArgumentNullException"><paramref name="channels"/> is <see langword="null" />.</exception>
        public ChannelCombiner(IEnumerable<IChannel> channels)
        {
            if(channels == null)
                throw new ArgumentNullException(nameof(channels));
            foreach(IChannel channel in channels)
                Add(channel);
        }
        /// <summary>
        /// Creates a new instance of the <see cref="ChannelCombiner"/> class.
        /// </summary>
        /// <param name="channels">Array of <see cref="IChannel"/> objects to combine into a single virtual channel.</param>
        /// <exception cref="ArgumentNullException"><paramref name="channels"/> is <see langword="null" />.</exception>
        public ChannelCombiner(params IChannel[] channels)
        {
            if(channels == null)
                throw new ArgumentNullException(nameof(channels));
            foreach(IChannel channel in channels)
                Add(channel);
        }
        /// <summary>
        /// Closes the <see cref="ChannelCombiner"/> and releases all of its resources.
        /// </summary>
        void IDisposable.Dispose()
        {
            Close();
        }
        /// <summary>
        /// Closes the <see cref="ChannelCombiner"/> and releases all of its resources.
        /// </summary>
        public void Close()
        {
            if(!_closed)
            {
                // Clear runs before the flag is set, because Clear throws once the combiner is
                // closed.
                Clear();
                _closed = true;
                if(Closed != null)
                    Closed(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The same channel can be added twice; it would then be subscribed twice and counted twice
        /// in QueuedMessageCount.
        /// </summary>
        public override void Add(IChannel channel)
        {
            if(channel == null)
                throw new ArgumentNullException(nameof(channel));
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");

            _channels.Add(channel);
            // The combined count starts from whatever the new channel already holds, so messages
            // queued before Add can still be dequeued here.
            QueuedMessageCount += channel.QueuedMessageCount;
            channel.MessageReceived += OnMessageReceived;
            channel.MessageEnqueued += OnMessageEnqueued;
            channel.MessageDequeued += OnMessageDequeued;
        }
        public override bool Remove(IChannel channel)
        {
            if(channel == null)
                throw new ArgumentNullException(nameof(channel));
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");

            if(_channels.Remove(channel))
            {
                // Subtracting the channel's current count keeps the total equal to the sum over
                // the remaining channels.
                QueuedMessageCount -= channel.QueuedMessageCount;
                channel.MessageReceived -= OnMessageReceived;
                channel.MessageEnqueued -= OnMessageEnqueued;
                channel.MessageDequeued -= OnMessageDequeued;
                return true;
            }
            else
                return false;
        }
        public override void Clear()
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");
            // Removing from the end avoids shifting the list; each Remove also unhooks that
            // channel's events.
            while(_channels.Count > 0)
                Remove(_channels[_channels.Count - 1]);
        }
        public void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0,
         Predicate<MessengerID> connectionFilter = null)
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");
            foreach(IChannel channel in _channels)
                channel.SendMessage(data, mode, streamIndex, connectionFilter);
        }
        public void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable,
         byte streamIndex = 0)
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");
            foreach(IChannel channel in _channels)
                channel.SendMessageTo(data, connection, mode, streamIndex);
        }
        /// <summary>
        /// Dequeues a received message.
        /// </summary>
        /// <returns><see cref="Message"/> that was dequeued.</returns>
        /// <exception cref="InvalidOperationException">There are no queued messages to receive.</exception>
        public Message DequeueMessage()
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");
            // Checking the cached total first lets an empty combiner fail fast without polling
            // every channel.
            if(QueuedMessageCount == 0)
                throw new InvalidOperationException("There are no queued messages to receive.");
            // Channels are drained in the order they were added, so a busy early channel is always
            // served before later ones.
            foreach(IChannel channel in _channels)
                if(channel.QueuedMessageCount > 0)
                {
                    Message message = channel.DequeueMessage();
                    // The copy names the inner channel as its source, so callers can tell which
                    // channel delivered it; the original is released once copied.
                    Message result = Message.Alloc(message.Data, message.SenderID, message.SenderEP, channel,
                     message.Mode, message.StreamIndex);
                    message.Release();
                    return result;
                }
            // Reached only when the cached count has drifted from the counts of the channels
            // themselves.
            throw new Exception("Internal error: Should have found a queued message to return.");
        }
        public override IEnumerator<IChannel> GetEnumerator()
        {
            return _channels.GetEnumerator();
        }
        /// <summary>
        /// The smallest ideal length fits every channel; with no channels there is no limit, so
        /// int.MaxValue is returned.
        /// </summary>
        public int GetIdealMessageLength(TransmitMode mode)
        {
            if(_channels.Count > 0)
                return _channels.Min(c => c.GetIdealMessageLength(mode));
            else
                return int.MaxValue;
        }
        /// <summary>
        /// The caller gets a copy that names the inner channel as its source, not the combiner. The
        /// handlers' Enqueue choice goes back to the inner channel, which does the actual queuing.
        /// </summary>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            var sourceChannel = (IChannel) sender;
            Message message = Message.Alloc(e.Message.Data, e.Message.SenderID, e.Message.SenderEP, sourceChannel,
             e.Message.Mode, e.Message.StreamIndex);
            bool enqueue;
            if(MessageReceived != null)
            {
                var messageArgs = new MessageReceivedEventArgs(message, false);
                MessageReceived(this, messageArgs);
                enqueue = messageArgs.Enqueue;
            }
            else
                enqueue = true;
            // The copy is released as soon as the handlers return, so handlers must not keep it.
            message.Release();
            e.Enqueue = enqueue;
            //Forward the message to all channels excluding the channel that it came from.
            if(AutoForward)
                foreach(IChannel channel in this.Where(c => c != sourceChannel))
                    channel.SendMessage(e.Message.Data, e.Message.Mode, 0, null);
        }
        private void OnMessageEnqueued(object sender, EventArgs e)
        {
            // The combined count tracks each inner enqueue and dequeue one for one, so it stays
            // valid only while the inner channels raise both events.
            ++QueuedMessageCount;
            if(MessageEnqueued != null)
                MessageEnqueued(this, EventArgs.Empty);
        }
        private void OnMessageDequeued(object sender, EventArgs e)
        {
            --QueuedMessageCount;
            if(MessageDequeued != null)
                MessageDequeued(this, EventArgs.Empty);
        }
        #endregion
    }
}
