/*
 * Holds the messenger's socket state: main and broadcast-receive sockets, an ownership flag, the
 * broadcaster and the shutdown signal.
 */
using System.Threading.Tasks;

namespace Ixmeno.Network;

partial class NetworkMessenger
{
    #region Private Fields

    private IVirtualSocket? _socket;
    private IVirtualSocket? _broadcastReceiveSocket;
    private bool _ownsSockets;

    private InternalBroadcaster? _broadcaster;
    private TaskCompletionSource? _shutdownCompletionSource;
    #endregion
}
