using Ixmeno.Timing;
using System;
using System.Collections.Generic;

namespace Ixmeno.Network;

/// <summary>
/// A connection from a local <see cref="Messenger"/> to another messenger, usable as a channel of its own.
/// </summary>
/// <remarks>
/// A connection is open while its messenger holds it: from the moment it is accepted until it closes.
/// </remarks>
public abstract class Connection : IChannel
{
    public event EventHandler<MessageReceivedEventArgs>? MessageReceived;
    public event EventHandler<EventArgs>? MessageEnqueued;
    public event EventHandler<EventArgs>? MessageDequeued;

    /// <summary>
    /// Occurs when the connection closes; the arguments are a <see cref="ConnectionClosedEventArgs{Connection}"/>.
    /// </summary>
    public event EventHandler<EventArgs>? Closed;

    /// <summary>
    /// Gets the ID of the messenger at the other end.
    /// </summary>
    public MessengerID TargetID { get; }

    public Messenger LocalMessenger { get; }

    protected Connection(MessengerID targetID, Messenger localMessenger)
    {
        TargetID = targetID;
        LocalMessenger = localMessenger;
    }

    public bool IsOpen => LocalMessenger.IsConnectedTo(TargetID) && LocalMessenger[TargetID] == this;

    public abstract int QueuedMessageCount { get; }

    /// <summary>
    /// Gets the average round-trip time, or NaN before it is known.
    /// </summary>
    public abstract Time Latency { get; }

    /// <summary>
    /// Yields the connection itself while it is open.
    /// </summary>
    public IEnumerable<Connection> Connections
    {
        get
        {
            if (IsOpen)
            {
                yield return this;
            }
        }
    }

    /// <summary>
    /// Closes the connection, sending <paramref name="message"/> to the other end with the close.
    /// </summary>
    public abstract void Close(MessageData? message = null);

    public abstract void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0);

    public abstract Message DequeueMessage();

    public abstract int GetIdealMessageLength(TransmitMode mode);

    void IChannel.Close()
    {
        Close();
    }

    void IDisposable.Dispose()
    {
        Close();
    }

    void IChannel.SendMessage(MessageData data, TransmitMode mode, byte streamIndex,
        Predicate<MessengerID>? connectionFilter)
    {
        if (connectionFilter is null || connectionFilter(TargetID))
        {
            SendMessage(data, mode, streamIndex);
        }
    }

    /// <summary>
    /// Sends only when <paramref name="connection"/> is this connection.
    /// </summary>
    void IChannel.SendMessageTo(MessageData data, Connection connection, TransmitMode mode, byte streamIndex)
    {
        if (connection == this)
        {
            SendMessage(data, mode, streamIndex);
        }
    }

    /// <summary>
    /// Raises <see cref="MessageReceived"/>. Handlers get Enqueue set to false; with no handlers the message is
    /// enqueued.
    /// </summary>
    protected void InvokeMessageReceived(Message message, out bool enqueue)
    {
        var handler = MessageReceived;
        if (handler is not null)
        {
            var args = new MessageReceivedEventArgs(message, false);
            handler(this, args);
            enqueue = args.Enqueue;
        }
        else
        {
            enqueue = true;
        }
    }

    protected void InvokeMessageEnqueued()
    {
        MessageEnqueued?.Invoke(this, EventArgs.Empty);
    }

    protected void InvokeMessageDequeued()
    {
        MessageDequeued?.Invoke(this, EventArgs.Empty);
    }

    protected void InvokeClosed(DisconnectionCause cause, NotRespondingCause notRespondingCause, Message? message)
    {
        Closed?.Invoke(this, new ConnectionClosedEventArgs<Connection>(this, cause, notRespondingCause, message));
    }
}
