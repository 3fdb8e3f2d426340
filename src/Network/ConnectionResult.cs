namespace Ixmeno.Network;

/// <summary>
/// The outcome of <see cref="NetworkMessenger.ConnectTo(System.Net.EndPoint, MessageData?)"/>.
/// </summary>
public class ConnectionResult
{
    public ConnectionResultType Type { get; }

    /// <summary>
    /// Gets the opened connection, if the request was accepted.
    /// </summary>
    public RemoteConnection? Connection { get; }

    /// <summary>
    /// Gets the message the remote side answered with, if it accepted or denied the request. The result keeps a
    /// reference to it.
    /// </summary>
    public Message? Message { get; }

    private ConnectionResult(ConnectionResultType type, RemoteConnection? connection, Message? message)
    {
        Type = type;
        Connection = connection;
        Message = message;
        message?.Retain();
    }

    public static ConnectionResult CreateAccepted(RemoteConnection connection, Message message) =>
        new(ConnectionResultType.Accepted, connection, message);

    public static ConnectionResult CreateDenied(Message message) => new(ConnectionResultType.Denied, null, message);

    public static ConnectionResult CreateTimedOut() => new(ConnectionResultType.TimedOut, null, null);

    public static ConnectionResult CreateCanceled() => new(ConnectionResultType.Canceled, null, null);
}
