/*
 * Holds the messenger-wide counters for bytes sent and received and for unreliable message
 * receipts and drops, plus the send byte budget.
 */
using Ixmeno.Timing;

namespace Ixmeno.Network;

partial class NetworkMessenger
{
    #region Performance Stats

    long _bytesSentThisSecond;
    Time _lastSendTime;
    long _bytesReceivedThisSecond;
    long _sendBytesRemaining;

    long _unreliableMessagesReceivedThisSecond;
    long _unreliableMessagesDroppedThisSecond;
    long _totalUnreliableMessagesReceived;
    long _totalUnreliableMessagesDropped;
    #endregion
}
