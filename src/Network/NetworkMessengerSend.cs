/*
 * Runs the messenger's per-tick receive and send pipelines and keeps the per-second traffic
 * statistics. Both pipelines do work only while the state is Initialized or ShuttingDown. The
 * receive side reads packets, queues acks, handles messages and ages out sessions. The send side
 * refills a rate-limited byte budget, queues pings and sends packets. During shutdown, the
 * completion source is signalled once no sessions remain.
 */
using Ixmeno.Timing;

namespace Ixmeno.Network;

partial class NetworkMessenger
{
    #region Private Functions

    protected override void SubclassReceiveMessages()
    {
        // Packets are read first, so the later steps see this tick's input.
        if (State == NetworkMessengerState.Initialized || State == NetworkMessengerState.ShuttingDown)
        {
            ProcessReceivedPackets();
            EnqueueOutgoingAcks();
            ProcessReceivedMessages();
            ProcessUnresponsiveSessions();
            ForgetDeadSessions();
        }
        // Statistics roll over even when the messenger is not running.
        UpdateReceivedPerSecond();
    }

    protected override void SubclassSendMessages()
    {
        if (State == NetworkMessengerState.Initialized || State == NetworkMessengerState.ShuttingDown)
        {
            //refill the send allowance for the elapsed time, capped at one second's worth
            Time elapsed = (Time)Mathx.Min((double)(ClockTime - _lastSendTime), 1d);
            long allowance = (long)(MaxSendRate * (float)elapsed);
            // Unused budget is dropped, but an overspend carries over as debt; e.g. a rate of
            // 10000 over 0.1 gives 1000, which becomes 700 after a -300 balance and stays 1000
            // after a +500 balance.
            _sendBytesRemaining = allowance + Mathx.Min(_sendBytesRemaining, 0L);

            EnqueuePings();
            SendPackets();
            UpdateSentPerSecond();

            // Shutdown is reported complete only after every session has been removed.
            if (_shutdownCompletionSource is not null && _sessions.Count == 0)
            {
                _shutdownCompletionSource.SetResult();
            }
        }
        // Recorded on every call, so the next refill measures a single tick's gap.
        _lastSendTime = ClockTime;
    }

    void UpdateReceivedPerSecond()
    {
        //only update once every second
        if (ClockTime >= _lastReceivedResetTime + (Time)1f)
        {
            // Rates divide by the real elapsed time, which is at least 1, so 3000 bytes over 1.5
            // gives 2000.
            Time elapsed = ClockTime - _lastReceivedResetTime;

            //update stats for client
            CurrentBytesReceivedPerSecond = (int)((Time)(float)_bytesReceivedThisSecond / elapsed);
            _bytesReceivedThisSecond = 0;

            // With zero drops the rate is set straight to 0 and no 0/0 occurs; otherwise e.g. 3
            // dropped and 9 received gives 0.25.
            CurrentUnreliableMessageLossRate = _unreliableMessagesDroppedThisSecond == 0 ? 0 :
                (float)_unreliableMessagesDroppedThisSecond /
                (_unreliableMessagesReceivedThisSecond + _unreliableMessagesDroppedThisSecond);
            if (float.IsNaN(CurrentUnreliableMessageLossRate))
            {
                CurrentUnreliableMessageLossRate = 0;
            }

            _unreliableMessagesReceivedThisSecond = 0;
            _unreliableMessagesDroppedThisSecond = 0;

            //update stats for sessions
            foreach (var ss in _sessions.Values)
            {
                ss.BytesReceivedLastSecond = (int)((Time)(float)ss.BytesReceivedThisSecond / elapsed);
                ss.BytesReceivedThisSecond = 0;

                // Nothing guards this division, so a session with no unreliable traffic yields
                // NaN, which is reset to 0 below.
                ss.CurrentUnreliableMessageLossRate = (float)ss.UnreliableMessagesDroppedThisSecond /
                    (ss.UnreliableMessagesReceivedThisSecond + ss.UnreliableMessagesDroppedThisSecond);
                if (float.IsNaN(ss.CurrentUnreliableMessageLossRate))
                {
                    ss.CurrentUnreliableMessageLossRate = 0;
                }

                ss.UnreliableMessagesReceivedThisSecond = 0;
                ss.UnreliableMessagesDroppedThisSecond = 0;
            }

            //update timestamp
            _lastReceivedResetTime = ClockTime;
        }
    }

    /// <summary>
    /// Uses the same once-per-second roll-over as the received stats, for outgoing bytes only.
    /// </summary>
    void UpdateSentPerSecond()
    {
        //only update once every second
        if (ClockTime >= _lastSentResetTime + (Time)1f)
        {
            //calculate elapsed
            Time elapsed = ClockTime - _lastSentResetTime;

            //update stats for client
            CurrentBytesSentPerSecond = (int)((Time)(float)_bytesSentThisSecond / elapsed);
            _bytesSentThisSecond = 0;

            //update stats for sessions
            foreach (var ss in _sessions.Values)
            {
                ss.BytesSentLastSecond = (int)((Time)(float)ss.BytesSentThisSecond / elapsed);
                ss.BytesSentThisSecond = 0;
            }

            //update timestamp
            _lastSentResetTime = ClockTime;
        }
    }
    #endregion
}
