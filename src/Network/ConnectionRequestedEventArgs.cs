using System;

namespace Ixmeno.Network;

/// <summary>
/// Raised when a remote messenger asks to connect. Call <see cref="Accept"/> or <see cref="Reject"/> once;
/// a request neither accepted nor rejected by the time the event returns is rejected.
/// </summary>
public class ConnectionRequestedEventArgs : EventArgs
{
    private readonly Action<MessageData?> _accept;
    private readonly Action<MessageData?> _reject;

    /// <summary>
    /// Gets the connection that opens if the request is accepted.
    /// </summary>
    public RemoteConnection Connection { get; }

    /// <summary>
    /// Gets the message sent with the request.
    /// </summary>
    public Message Message { get; }

    public ConnectionRequestedEventArgs(RemoteConnection connection, Message message, Action<MessageData?> accept,
        Action<MessageData?> reject)
    {
        Connection = connection;
        Message = message;
        _accept = accept;
        _reject = reject;
    }

    /// <summary>
    /// Accepts the request, sending <paramref name="message"/> back with the acceptance.
    /// </summary>
    public void Accept(MessageData? message = null)
    {
        _accept(message);
    }

    /// <summary>
    /// Rejects the request, sending <paramref name="message"/> back with the denial.
    /// </summary>
    public void Reject(MessageData? message = null)
    {
        _reject(message);
    }
}
