using System;
using System.Collections.Generic;

namespace Ixmeno.Network
{
    /// <summary>
    /// Provides a base implementation of the <see cref="IChannel"/> interface that makes it easier to create new types
    /// that conform to the <see cref="IChannel"/> interface.
    /// </summary>
    /// <remarks>
    /// <see cref="ChannelBase"/> implements the <see cref="IDisposable"/> interface as simple syntactic sugar for the
    /// <see cref="Close"/> method.
    /// </remarks>
    public abstract class ChannelBase : IChannel, IDisposable
    {
        #region IChannel Implementation
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<EventArgs> MessageEnqueued;
        public event EventHandler<EventArgs> MessageDequeued;
        public event EventHandler<EventArgs> Closed;

        public abstract int QueuedMessageCount {get;}

        public abstract bool IsOpen {get;}

        public abstract IEnumerable<Connection> Connections {get;}
        #endregion

        #region IDisposable Implementation
        /// <summary>
        /// Disposing is the same as calling Close, so a using block closes the channel when it
        /// ends.
        /// </summary>
        void IDisposable.Dispose()
        {
            Close();
        }
        #endregion
        #region Events
        /// <summary>
        /// Invoke the <see cref="MessageReceived"/> event.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="enqueue"></param>
        protected void InvokeMessageReceived(Message message, out bool enqueue)
        {
            if(MessageReceived != null)
            {
                // Handlers receive Enqueue already set to false, so the message is queued only
                // when some handler sets it to true.
                var messageArgs = new MessageReceivedEventArgs(message, false);
                MessageReceived.Invoke(this, messageArgs);
                enqueue = messageArgs.Enqueue;
            }
            else
                enqueue = true;
        }
        /// <summary>
        /// Invoke the <see cref="MessageEnqueued"/> event.
        /// </summary>
        protected void InvokeMessageEnqueued()
        {
            // The null check skips the call when nothing is subscribed; the event is read twice,
            // so a handler removed from another thread in between can make the second read null.
            if(MessageEnqueued != null)
                MessageEnqueued.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Invoke the <see cref="MessageDequeued"/> event.
        /// </summary>
        protected void InvokeMessageDequeued()
        {
            if(MessageDequeued != null)
                MessageDequeued.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Invoke the <see cref="Closed"/> event.
        /// </summary>
        protected void InvokeClosed()
        {
            if(Closed != null)
                Closed.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #region IChannel Implementation
        /// <summary>
        /// Derived channels decide how closing works, including whether Closed is raised at all.
        /// </summary>
        public abstract void Close();
        public abstract void SendMessage(MessageData data, Network.TransmitMode mode = TransmitMode.Reliable,
          byte streamIndex = 0, Predicate<MessengerID> connectionFilter = null);
        public abstract void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable,
          byte streamIndex = 0);
        public abstract Message DequeueMessage();
        public abstract int GetIdealMessageLength(TransmitMode mode);
        #endregion
    }
}
