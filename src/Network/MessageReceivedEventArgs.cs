using System;

namespace Ixmeno.Network;

/// <summary>
/// Raised when a channel receives a message; <see cref="Enqueue"/> decides whether the channel queues it.
/// </summary>
public class MessageReceivedEventArgs : EventArgs
{
    public Message Message { get; }

    public bool Enqueue { get; set; }

    public MessageReceivedEventArgs(Message message, bool enqueue)
    {
        Message = message;
        Enqueue = enqueue;
    }
}
