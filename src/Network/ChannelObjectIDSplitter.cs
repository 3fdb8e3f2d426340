/*
 * Routes one base channel's traffic into child channels, one per NetObjectID. Each incoming base
 * message starts with an object ID header read through the alias manager. The rest of the message
 * is repackaged and queued on the matching child. If no child is open for that ID, a
 * RoutingException is thrown when ThrowIfChannelNotOpen is set. Outgoing child messages get the
 * child's ID written in front through the same alias manager and are sent on the base channel one
 * connection at a time. The _channels dictionary is the shared registry and the lock object;
 * children check their openness and remove themselves through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixmeno.Network
{
    /// <summary>
    /// Splits the messages of an <see cref="IChannel"/> out into child <see cref="SplitChannel{TID}"/>
    /// objects, each of which is identified by a <see cref="NetObjectID"/>. The child channels use the
    /// <see cref="ChannelObjectIDSplitter"/> to send and receive messages.
    /// </summary>
    public class ChannelObjectIDSplitter : IEnumerable<SplitChannel<NetObjectID>>, IDisposable
    {
        #region Types
        /// <summary>
        /// A child has no closed flag of its own; it counts as open only while the splitter's
        /// dictionary maps its UniqueID to this instance.
        /// </summary>
        private class InternalSplitObjectChannel : SplitChannel<NetObjectID>
        {
            private readonly ChannelObjectIDSplitter _splitter;
            private readonly Queue<Message> _receivedMessages = new Queue<Message>();

            public override int QueuedMessageCount
            {
                get => _receivedMessages.Count;
            }
            public override bool IsOpen
            {
                get
                {
                    // Checking identity as well as the key means an old, closed instance stays
                    // closed even after a new channel is opened under the same ID.
                    lock(_splitter._channels)
                        return _splitter.IsChannelOpen(UniqueID) && _splitter[UniqueID] == this;
                }
            }
            public override IEnumerable<Connection> Connections
            {
                get => _splitter._baseChannel.Connections;
            }
            
            public InternalSplitObjectChannel(ChannelObjectIDSplitter splitter, NetObjectID objectID): base(objectID)
            {
                _splitter = splitter;
            }
            public override void Close()
            {
                lock(_splitter._channels)
                {
                    // Re-checking IsOpen inside the lock makes a second Close a no-op and keeps
                    // this instance from removing a newer channel that reuses its ID.
                    if(IsOpen)
                    {
                        _splitter._channels.Remove(UniqueID);
                        InvokeClosed();
                    }
                }
            }
            /// <summary>
            /// Sends are split into one SendMessageTo per base connection because the header is
            /// written for a specific target messenger and may change the mode.
            /// </summary>
            public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable,
             byte streamIndex = 0, Predicate<MessengerID> connectionFilter = null)
            {
                if(!IsOpen)
                    throw new ObjectDisposedException(GetType().Name, "The SplitObjectChannel is closed.");
                if(data == null)
                    throw new ArgumentNullException(nameof(data));
                if(connectionFilter != null)
                {
                    foreach(Connection connection in _splitter._baseChannel.Connections.Where(c => connectionFilter(c.TargetID)))
                        SendMessageTo(data, connection, mode, streamIndex);
                }
                else
                {
                    foreach(Connection connection in _splitter._baseChannel.Connections)
                        SendMessageTo(data, connection, mode, streamIndex);
                }
            }
            public override void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable,
             byte streamIndex = 0)
            {
                if(!IsOpen)
                    throw new ObjectDisposedException(GetType().Name, "The SplitObjectChannel is closed.");
                if(data == null)
                    throw new ArgumentNullException(nameof(data));
                if(connection == null)
                    throw new ArgumentNullException(nameof(connection));
                // The mode goes by ref so any change made while writing the header is what the
                // base channel sends with; the prefixed buffer is disposed after the send.
                using(MessageData baseData = GetBaseChannelData(data, connection.TargetID, ref mode))
                    _splitter._baseChannel.SendMessageTo(baseData, connection, mode, streamIndex);
            }
            public override Message DequeueMessage()
            {
                if(!IsOpen)
                    throw new ObjectDisposedException(GetType().Name, "The SplitObjectChannel is closed.");
                if(_receivedMessages.Count == 0)
                    throw new InvalidOperationException("There are no queued messages to receive.");

                Message message = _receivedMessages.Dequeue();
                InvokeMessageDequeued();
                return message;
            }
            /// <summary>
            /// Handlers decide queuing through Enqueue, which ChannelBase sets to true when there
            /// are no handlers. Retain keeps a queued message alive after the splitter releases its
            /// own reference.
            /// </summary>
            public void ReceiveMessage(Message message)
            {
                InvokeMessageReceived(message, out bool enqueue);
                if(enqueue)
                {
                    message.Retain();
                    _receivedMessages.Enqueue(message);
                    InvokeMessageEnqueued();
                }
            }
            public override int GetIdealMessageLength(TransmitMode mode)
            {
                // For example, a base ideal length of 1400 gives 1392 here with no aliases, or
                // 1398 when AliasByteLength is 2.
                if(_splitter._aliases.AliasByteLength == 0)
                {
                    //We don't know the actual message data, so make an assumption that the alias will indentify an interface
                    //type. Three for the alias, plus five to identify the object ID.
                    return _splitter._baseChannel.GetIdealMessageLength(mode) - 8;
                }
                else
                    return _splitter._baseChannel.GetIdealMessageLength(mode) - _splitter._aliases.AliasByteLength;
            }
            /// <summary>
            /// The base payload is the alias header followed by the user bytes. GetBuffer is
            /// bounded by Length so only written bytes are copied, not the buffer's spare capacity.
            /// </summary>
            private MessageData GetBaseChannelData(MessageData userData, MessengerID messengerID, ref TransmitMode mode)
            {
                MemoryStream userStream = userData.GetStream(true);
                var baseData = MessageData.Alloc(0);
                BinaryWriter writer = baseData.GetWriter(true);
                lock(_splitter._aliases)
                    _splitter._aliases.Write(writer, UniqueID, messengerID, ref mode);
                writer.Write(userStream.GetBuffer(), 0, (int) userStream.Length);
                return baseData;
            }
        }
        #endregion
        #region Fields
        private readonly IChannel _baseChannel;
        private readonly AliasManager<NetObjectID> _aliases;
        /// <summary>
        /// Registry of open children keyed by object ID; it is also the lock taken by the splitter
        /// and its children.
        /// </summary>
        private readonly Dictionary<NetObjectID, InternalSplitObjectChannel> _channels = new Dictionary<NetObjectID, InternalSplitObjectChannel>();
        /// <summary>
        /// For each owner, the first index GetAvailableObjectIndex will try next time.
        /// </summary>
        private readonly Dictionary<MessengerID, int> _nextObjectIndices = new Dictionary<MessengerID, int>();
        private bool _closed;
        #endregion
        #region Events
        public event EventHandler<EventArgs> Closed;
        #endregion
        #region Properties
        public int ChannelCount
        {
            get => _channels.Count;
        }
        /// <summary>
        /// When true, a message for an ID with no open child makes the base channel's
        /// MessageReceived handler throw.
        /// </summary>
        public bool ThrowIfChannelNotOpen
        {
            get; set;
        } = true;
        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException for an ID that is not open.
        /// </summary>
        public SplitChannel<NetObjectID> this[NetObjectID objectID]
        {
            get
            {
                lock(_channels)
                    return _channels[objectID];
            }
        }
        public bool IsOpen
        {
            get => !_closed;
        }
        #endregion
        #region Methods
        public ChannelObjectIDSplitter(IChannel baseChannel, AliasSize aliasSize = AliasSize.None)
        {
            if(baseChannel == null)
                throw new ArgumentNullException(nameof(baseChannel));
            _baseChannel = baseChannel;
            _baseChannel.MessageReceived += OnMessageReceived;
            _aliases = AliasManager<NetObjectID>.Create(aliasSize, WriteObjectID, ReadObjectID);
        }
        void IDisposable.Dispose()
        {
            Close();
        }
        /// <summary>
        /// Unsubscribing first stops routing during shutdown. CloseAllChannels must run before
        /// _closed is set because it throws once the splitter is closed.
        /// </summary>
        public void Close()
        {
            if(_closed)
                return;
            _baseChannel.MessageReceived -= OnMessageReceived;
            CloseAllChannels();
            _closed = true;
            if(Closed != null)
                Closed(this, EventArgs.Empty);
        }
        /// <summary>
        /// The lock is held across choosing the index and opening the channel so no other thread
        /// can take that index in between. Monitor locks are reentrant, so the nested locks do not
        /// block.
        /// </summary>
        public SplitChannel<NetObjectID> OpenChannel(MessengerID ownerID)
        {
            lock(_channels)
                return OpenChannel(ownerID, GetAvailableObjectIndex(ownerID));
        }
        public SplitChannel<NetObjectID> OpenChannel(NetObjectID objectID)
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelObjectIDSplitter is not open.");
            // Opening an ID that is already open throws instead of replacing the existing child.
            if(IsChannelOpen(objectID))
                throw new InvalidOperationException($"The SplitObjectChannel {objectID} is already open.");
            var channel = new InternalSplitObjectChannel(this, objectID);
            lock(_channels)
                _channels.Add(objectID, channel);
            return channel;
        }
        public SplitChannel<NetObjectID> OpenChannel(MessengerID ownerID, int objectIndex)
        {
            return OpenChannel(new NetObjectID(ownerID, objectIndex));
        }
        public void CloseChannel(NetObjectID objectID)
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelObjectIDSplitter is not open.");
            if(!IsChannelOpen(objectID))
                throw new InvalidOperationException($"The SplitObjectChannel {objectID} is not open.");
            lock(_channels)
                _channels[objectID].Close();
        }
        public void CloseAllChannels()
        {
            if(_closed)
                throw new ObjectDisposedException(GetType().Name, "The ChannelObjectIDSplitter is not open.");
            lock(_channels)
            {
                // The loop takes the first entry each time because each Close removes itself from
                // the dictionary, which would invalidate a foreach enumerator.
                while(_channels.Count > 0)
                    _channels.Values.First().Close();
            }
        }
        public bool IsChannelOpen(NetObjectID objectID)
        {
            lock(_channels)
                return _channels.ContainsKey(objectID);
        }
        public bool IsChannelOpen(MessengerID ownerID, int objectIndex)
        {
            return IsChannelOpen(new NetObjectID(ownerID, objectIndex));
        }
        public IEnumerator<SplitChannel<NetObjectID>> GetEnumerator()
        {
            return _channels.Values.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        /// <summary>
        /// A new owner starts at int.MinValue. The method skips indices that are open, returns the
        /// first free one and stores the index after it. Example: with MinValue open, it returns
        /// MinValue+1 and stores MinValue+2. Repeated calls without opening still advance, and
        /// indices below the stored value are never offered again.
        /// </summary>
        public int GetAvailableObjectIndex(MessengerID ownerID)
        {
            lock(_channels)
            {
                if(!_nextObjectIndices.TryGetValue(ownerID, out int id))
                    id = int.MinValue;
                while(IsChannelOpen(ownerID, id))
                    ++id;
                int result = id++;
                _nextObjectIndices[ownerID] = id;
                return result;
            }
        }
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // After the alias header is read, the stream position marks the start of the user
            // payload. For example, a 20-byte message with a 9-byte header leaves 11 bytes for the
            // child.
            MemoryStream stream = e.Message.Data.GetStream(true);
            BinaryReader reader = e.Message.Data.GetReader(false);
            // The sender's ID is passed so aliases are resolved against that sender.
            NetObjectID objectID = _aliases.Read(reader, e.Message.SenderID.Value);
            // This lookup takes the lock on the channel dictionary.
            InternalSplitObjectChannel channel;
            bool found;
            lock(_channels)
                found = _channels.TryGetValue(objectID, out channel);
            if(found)
            {
                MessageData messageData = MessageData.Alloc(stream, (int) (stream.Length - stream.Position));
                Message message = Message.Alloc(messageData, e.Message.SenderID, e.Message.SenderEP,
                 e.Message.SourceChannel, e.Message.Mode, e.Message.StreamIndex);
                // The splitter's own references are released once they are handed on;
                // ReceiveMessage retains the message if it is queued.
                messageData.Release();
                channel.ReceiveMessage(message);
                message.Release();
            }
            else if(ThrowIfChannelNotOpen)
            {
                throw new RoutingException<NetObjectID>(objectID);
            }
        }
        /// <summary>
        /// It must read fields in the same order WriteObjectID writes them: owner ID, then the
        /// 32-bit index.
        /// </summary>
        private static NetObjectID ReadObjectID(BinaryReader reader)
        {
            MessengerID ownerID = reader.ReadMessengerID();
            int index = reader.ReadInt32();
            return new NetObjectID(ownerID, index);
        }
        private static void WriteObjectID(BinaryWriter writer, NetObjectID objectID)
        {
            writer.Write(objectID.OwnerID);
            writer.Write(objectID.ObjectIndex);
        }
        #endregion
    }
}
