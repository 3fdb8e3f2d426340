using Ixmeno.Pooling;
using System.Net;

namespace Ixmeno.Network;

/// <summary>
/// A received message: its data and where it came from. Pooled and reference counted.
/// </summary>
public sealed class Message : ReferenceCounted
{
    static Message()
    {
        ObjectPool<Message>.Allocator = () => new();
        ObjectPool<Message>.NewBatchCount = 32;
    }

    private Message() { }

    /// <summary>
    /// Allocates a message; it retains <paramref name="data"/> until it is destroyed.
    /// </summary>
    public static Message Alloc(MessageData data, MessengerID? senderID, EndPoint? senderEP, IChannel? sourceChannel,
        TransmitMode mode, byte streamIndex)
    {
        var msg = ObjectPool<Message>.Alloc();
        msg._refCount = 1;
        data.Retain();
        msg.Data = data;
        msg.SenderID = senderID;
        msg.SenderEP = senderEP;
        msg.SourceChannel = sourceChannel;
        msg.Mode = mode;
        msg.StreamIndex = streamIndex;
        return msg;
    }

    protected override void Destroy()
    {
        Data.Release();
        Data = null!;
        SenderID = null;
        SenderEP = null;
        SourceChannel = null;
        Mode = TransmitMode.Reliable;
        StreamIndex = 0;
        ObjectPool<Message>.Recycle(this);
    }

    public MessageData Data { get; private set; } = null!;

    /// <summary>
    /// Gets the ID of the sending messenger, or null for connectionless messages.
    /// </summary>
    public MessengerID? SenderID { get; private set; }

    public EndPoint? SenderEP { get; private set; }

    /// <summary>
    /// Gets the channel the message came through, when a combining channel delivered it.
    /// </summary>
    public IChannel? SourceChannel { get; private set; }

    public TransmitMode Mode { get; private set; }

    public byte StreamIndex { get; private set; }
}
