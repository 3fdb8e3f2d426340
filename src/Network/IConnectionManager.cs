/*
 * Declares what a holder of open connections offers: lookup by messenger ID, counts, closing and
 * open/close events. Messenger implements it for Connection.
 */
using System;
using System.Collections.Generic;

namespace Ixmeno.Network;

/// <summary>
/// Keeps a set of open connections, enumerated in no particular order.
/// </summary>
public interface IConnectionManager<TConnection> : IEnumerable<TConnection> where TConnection : Connection
{
    event EventHandler<ConnectionEventArgs<TConnection>> ConnectionOpened;

    event EventHandler<ConnectionClosedEventArgs<TConnection>> ConnectionClosed;

    int ConnectionCount { get; }

    /// <summary>
    /// Messenger's base version throws KeyNotFoundException for an ID with no open connection;
    /// check IsConnectedTo first.
    /// </summary>
    TConnection this[MessengerID messengerID] { get; }

    void CloseConnection(MessengerID messengerID, MessageData? message = null);

    void CloseAllConnections(MessageData? message = null);

    bool IsConnectedTo(MessengerID messengerID);
}
