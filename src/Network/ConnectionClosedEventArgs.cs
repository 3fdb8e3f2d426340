namespace Ixmeno.Network;

/// <summary>
/// Raised when a connection closes: why, and the message the remote side sent with its close, if any.
/// </summary>
/// <remarks>
/// The message is released when the event returns; retain it to keep it.
/// </remarks>
public class ConnectionClosedEventArgs<TConnection> : ConnectionEventArgs<TConnection> where TConnection : Connection
{
    public DisconnectionCause Cause { get; }

    public NotRespondingCause NotRespondingCause { get; }

    public Message? Message { get; }

    public ConnectionClosedEventArgs(TConnection connection, DisconnectionCause cause,
        NotRespondingCause notRespondingCause, Message? message) : base(connection)
    {
        Cause = cause;
        NotRespondingCause = notRespondingCause;
        Message = message;
    }
}
