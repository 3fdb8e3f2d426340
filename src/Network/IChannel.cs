using System;
using System.Collections.Generic;

namespace Ixmeno.Network;

/// <summary>
/// A channel that messages are sent through and received from. Disposing it closes it.
/// </summary>
public interface IChannel : IDisposable
{
    /// <summary>
    /// Occurs when a message is received; handlers decide whether it is queued.
    /// </summary>
    event EventHandler<MessageReceivedEventArgs> MessageReceived;

    event EventHandler<EventArgs> MessageEnqueued;

    event EventHandler<EventArgs> MessageDequeued;

    event EventHandler<EventArgs> Closed;

    /// <summary>
    /// Gets the number of messages waiting for <see cref="DequeueMessage"/>.
    /// </summary>
    int QueuedMessageCount { get; }

    bool IsOpen { get; }

    /// <summary>
    /// Gets the open connections the channel sends to.
    /// </summary>
    IEnumerable<Connection> Connections { get; }

    void Close();

    /// <summary>
    /// Sends a message to every connection, or to those whose ID passes <paramref name="connectionFilter"/>.
    /// </summary>
    void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0,
        Predicate<MessengerID>? connectionFilter = null);

    /// <summary>
    /// Sends a message to one connection of the channel.
    /// </summary>
    void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable,
        byte streamIndex = 0);

    /// <summary>
    /// Removes and returns the next queued message; the caller releases it.
    /// </summary>
    Message DequeueMessage();

    /// <summary>
    /// Gets the longest message content that is sent without being split.
    /// </summary>
    int GetIdealMessageLength(TransmitMode mode);
}
