/*
 * Builds and sends outgoing traffic. EnqueueMessage gives each message a per-stream ID and the ID
 * of the last reliable message before it, splits oversized payloads into header and fragment
 * parts, and inserts it into the session's priority-ordered OutgoingQueue. Acks and pings are
 * enqueued the same way. SendPackets packs as many sendable messages as fit into each UDP packet,
 * using compressed per-message headers and a checksum word. Unreliable messages are dropped once
 * sent; reliable ones stay until acked and are held back by a resend delay based on latency and
 * loss.
 */
using Ixmeno.IO;
using Ixmeno.Logging;
using Ixmeno.Pooling;
using Ixmeno.Timing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;

namespace Ixmeno.Network;

//////////////////////////////////////
// OUTGOING
//////////////////////////////////////
partial class NetworkMessenger
{
    /// <summary>
    /// Returns the existing session with its endpoint updated to the latest one, so replies follow
    /// the peer's current address. Otherwise it creates a session whose last-activity time is now,
    /// which means any unknown ID creates a session.
    /// </summary>
    SessionState GetAndUpdateSessionState(SessionID sid, EndPoint endPoint)
    {
        if (_sessions.TryGetValue(sid, out var ss))
        {
            ss.EndPoint = endPoint;
            return ss;
        }
        else
        {
            ss = new SessionState(endPoint, ClockTime);
            _sessions.Add(sid, ss);
            return ss;
        }
    }

    /// <summary>
    /// Takes its own reference on data, or allocates an empty payload for null, and releases it
    /// before returning, so the caller keeps and releases its own reference. Each message records
    /// the stream's LastSentReliableID as its PrevReliableID, and the receiver holds it until that
    /// message has been handed on. A reliable message then becomes the new LastSentReliableID.
    /// </summary>
    private void EnqueueMessage(MessageType type, MessageData? data, SessionState ss, byte streamIndex,
        byte queuePriority, bool isBroadcast = false)
    {
        if (data is null)
        {
            data = MessageData.Alloc(0);
        }
        else
        {
            data.Retain();
        }

        int max = GetMaxMessageLength(isBroadcast);
        // Payloads longer than GetMaxMessageLength are split, and each part re-enters this method
        // to get its own ID.
        if (data.Length > max)
        {
            SplitAndEnqueueMessage(type, data, ss, streamIndex, queuePriority, max);
            data.Release();
            return;
        }

        SessionStreamState sss = ss.GetStreamState(streamIndex);
        // IDs are per stream and start one above default, as set in SessionStreamState.
        var id = sss.NextOutgoingMessageID++;
        QueuedMessage qm = QueuedMessage.Alloc(id, streamIndex, type, data,
            ClockTime, sss.LastSentReliableID, Time.Zero, queuePriority);
        // Insertion keeps OutgoingQueue in descending QueuePriority order and FIFO among equals.
        // With priorities [5, 5, 1], a new 5 lands after the second 5, and a new 9 goes to the
        // front.
        var node = FindSortedPosition(qm.QueuePriority);
        if (node is not null)
        {
            ss.OutgoingQueue.AddAfter(node, qm);
        }
        else
        {
            ss.OutgoingQueue.AddFirst(qm);
        }
        if (IsTypeReliable(type))
        {
            sss.LastSentReliableID = id;
        }
        else if (id - sss.LastSentReliableID > MsgID.WRAP_PREVENTION_DELTA)
        {
            // For unreliable traffic the recorded reliable ID is kept within WRAP_PREVENTION_DELTA
            // of the current ID, mirroring how the receiver advances LastReceivedOrderedID.
            sss.LastSentReliableID = id - MsgID.WRAP_PREVENTION_DELTA;
        }
        data.Release();

        LinkedListNode<QueuedMessage>? FindSortedPosition(byte queuePriority)
        {
            var n = ss.OutgoingQueue.Last;
            while (n is not null)
            {
                if (queuePriority <= n.Value.QueuePriority)
                {
                    return n;
                }
                n = n.Previous;
            }
            return null;
        }
    }

    /// <summary>
    /// Splits data into a header part and fragments, enqueued back to back on the same stream so
    /// they take consecutive IDs. The header carries the total part count, header included, and the
    /// original type ahead of its data. Reserving SPLIT_MESSAGE_HEADER_OVERHEAD for these fields
    /// means the header holds that much less payload than a fragment. Reliable, unordered and plain
    /// unreliable types each map to their own header and fragment types.
    /// </summary>
    private void SplitAndEnqueueMessage(MessageType type, MessageData data, SessionState ss, byte streamIndex,
        byte queuePriority, int maxLength)
    {
        var stream = data.GetStream(false);

        int lengthRemaining = (int)stream.Length;

        if (lengthRemaining <= maxLength)
        {
            EnqueueMessage(type, data, ss, streamIndex, queuePriority);
            return;
        }

        //find the number of fragments (including the first header message part)
        int fragmentCount = lengthRemaining;
        // Example with maxLength 1000 and an overhead of 5: 2500 bytes become 995 in the header,
        // then 1000 and 505, so splitCount is 3.
        int splitCount = 0;
        while (fragmentCount > 0)
        {
            if (splitCount == 0)
            {
                fragmentCount -= maxLength - SPLIT_MESSAGE_HEADER_OVERHEAD; //first one is smaller to fit split count and type
            }
            else
            {
                fragmentCount -= maxLength;
            }
            splitCount++;
        }

        //queue fragments with header message first
        int offset = 0;
        for (int i = 0; i < splitCount; i++)
        {
            if (i == 0)
            {
                //header first
                var partData = MessageData.Alloc(0);
                BinaryWriter writer = partData.GetWriter();
                writer.Write(splitCount);
                writer.Write((byte)type);
                int dataLen = Mathx.Min(lengthRemaining, maxLength - SPLIT_MESSAGE_HEADER_OVERHEAD);
                writer.Write(stream.GetBuffer(), offset, dataLen);
                offset += dataLen;
                lengthRemaining -= dataLen;

                MessageType headerType;
                if (IsTypeReliable(type))
                {
                    headerType = MessageType.ReliableSplitMessageHeader;
                }
                else if (IsTypeUnordered(type))
                {
                    headerType = MessageType.UnreliableUnorderedSplitMessageHeader;
                }
                else
                {
                    headerType = MessageType.UnreliableSplitMessageHeader;
                }

                // EnqueueMessage retains partData, so this release leaves the queued message as
                // its owner.
                EnqueueMessage(headerType, partData, ss, streamIndex, queuePriority);
                partData.Release();
            }
            else
            {
                //all fragments, type should match header type (reliable, unreliable, or unreliable-unordered)
                var dataLen = Mathx.Min(lengthRemaining, maxLength);
                var partData = MessageData.Alloc(0);
                partData.GetStream(true).Write(stream.GetBuffer(), offset, dataLen);
                MessageType fragmentType;
                if (IsTypeReliable(type))
                {
                    fragmentType = MessageType.ReliableSplitMessageFragment;
                }
                else if (IsTypeUnordered(type))
                {
                    fragmentType = MessageType.UnreliableUnorderedSplitMessageFragment;
                }
                else
                {
                    fragmentType = MessageType.UnreliableSplitMessageFragment;
                }
                EnqueueMessage(fragmentType, partData, ss, streamIndex, queuePriority);
                partData.Release();

                offset += dataLen;
                lengthRemaining -= dataLen;
            }
        }
    }

    /// <summary>
    /// Creates the ack stream's state before enumerating Streams. Enqueueing an ack would otherwise
    /// add that stream in the middle of the foreach, which would throw.
    /// </summary>
    private void EnqueueOutgoingAcks()
    {
        foreach ((SessionID sid, SessionState ss) in _sessions)
        {
            ss.GetStreamState(ACK_STREAM_INDEX);
            foreach ((byte streamIndex, var sss) in ss.Streams)
            {
                EnqueueOutgoingAcks(ss, sss, streamIndex);
            }
        }
    }

    /// <summary>
    /// Drains the stream's pending ack IDs, smallest first, into range acks made of a first ID plus
    /// up to 255 consecutive IDs. Example: {3, 4, 5, 9} yields acks (3, 2) and (9, 0).
    /// </summary>
    private void EnqueueOutgoingAcks(SessionState ss, SessionStreamState sss, byte streamIndex)
    {
        //enqueue messages with ranges where we can
        while (sss.OutgoingAcks.Count > 0)
        {
            MsgID firstID = sss.OutgoingAcks.Min;
            if (!sss.OutgoingAcks.Remove(firstID))
            {
                throw new Exception("Internal error: Failed to remove outgoing ack.");
            }

            byte additional = 0;
            while (sss.OutgoingAcks.Count > 0 && additional < byte.MaxValue)
            {
                MsgID id = sss.OutgoingAcks.Min;
                if (id != firstID + additional + 1)
                {
                    break;
                }
                additional++;
                if (!sss.OutgoingAcks.Remove(id))
                {
                    throw new Exception("Internal error: Failed to remove outgoing ack.");
                }
            }

            EnqueueAck(firstID, additional, streamIndex, ss);
        }
    }

    /// <summary>
    /// The payload matches what ProcessAckMessage reads: first ID, extra count, then the stream the
    /// acked messages came from. The ack itself travels on ACK_STREAM_INDEX.
    /// </summary>
    private void EnqueueAck(MsgID firstID, byte additionalIDs, byte streamIndex, SessionState ss)
    {
        var data = MessageData.Alloc(0);
        BinaryWriter writer = data.GetWriter();
        firstID.WriteTo(writer);
        writer.Write(additionalIDs);
        writer.Write(streamIndex);
        EnqueueMessage(MessageType.Ack, data, ss, ACK_STREAM_INDEX, QUEUE_PRIORITY_ACK);
        data.Release();
    }

    /// <summary>
    /// Each open connection gets at most one ping per PING_INTERVAL. LastPingSentTime starts at
    /// Time.MinValue, so a new connection pings at once.
    /// </summary>
    private void EnqueuePings()
    {
        //enqueue ping for each open connection.
        foreach (var ic in _connections.Values)
        {
            if (ClockTime >= ic.LastPingSentTime + PING_INTERVAL)
            {
                EnqueuePing(ic.SessionState);
                ic.LastPingSentTime = ClockTime;
            }
        }
    }

    //enqueues a ping for the specified session, returning a token we can use to find the corresponding return ping
    private Time EnqueuePing(SessionState ss)
    {
        var data = MessageData.Alloc(0);

        BinaryWriter writer = data.GetWriter();
        writer.Write((double)ClockTime);
        EnqueueMessage(MessageType.Ping, data, ss, PING_STREAM_INDEX, QUEUE_PRIORITY_PING);
        data.Release();
        return ClockTime;
    }

    private void EnqueuePingReturn(Time time, SessionState ss)
    {
        var data = MessageData.Alloc(0);

        BinaryWriter writer = data.GetWriter();
        writer.Write((double)time);
        EnqueueMessage(MessageType.PingReturn, data, ss, PING_STREAM_INDEX, QUEUE_PRIORITY_PING);
        data.Release();
    }

    /// <summary>
    /// Each session is drained in turn. SendPacket returns the next sendable node after each
    /// packet, and null when nothing is left or the send failed, which ends that session's loop.
    /// </summary>
    private void SendPackets()
    {
        //send packets to each session, in random order, until no more can be sent this frame to each one.
        //This ensures the send order is not always the same for a given group of sessions.

        using var sessionData = TempList<KeyValuePair<SessionID, SessionState>>.Alloc(_sessions);
        _rand.RandomizeOrder(sessionData);

        foreach ((SessionID sid, SessionState ss) in sessionData)
        {
            //pick first N messages to send.
            var qmNode = GetSendableMessage(ss.OutgoingQueue.First);
            while (qmNode is not null)
            {
                qmNode = SendPacket(sid, ss, qmNode);
            }
        }
    }

    /// <summary>
    /// Works in two passes. The first counts how many sendable messages fit in the budget, using
    /// GetOverheadForMessage's upper-bound header sizes; the second writes exactly that many.
    /// Unreliable messages leave OutgoingQueue as they are written, while reliable ones stay and
    /// have DontSendUntil pushed out if the packet went out. A null firstMessage produces a
    /// header-only packet.
    /// </summary>
    private LinkedListNode<QueuedMessage>? SendPacket(SessionID sid, SessionState ss, LinkedListNode<QueuedMessage>? firstMessage)
    {
        var data = MessageData.Alloc(0);
        MemoryStream stream = data.GetStream(true);
        var writer = data.GetWriter(false);

        int bytesRemaining = _socket.MaxPacketSize - OVERHEAD_PER_PACKET;
        if (sid.ID == 0)
        {
            // Connectionless packets also carry UniqueID after the session ID, so the budget
            // shrinks by 8.
            bytesRemaining -= 8;
        }

        //pick which messages we'll send this packet
        ushort messagesToSend = 0;
        var llnext = firstMessage;
        LinkedListNode<QueuedMessage>? prev = null;
        while (llnext is not null)
        {
            int overhead = llnext.Value.Data!.Length + GetOverheadForMessage(llnext.Value, prev?.Value);

            //break if not enough space
            if (overhead > bytesRemaining)
            {
                break;
            }

            messagesToSend++;
            bytesRemaining -= overhead;
            prev = llnext;
            llnext = llnext.Next;
            llnext = GetSendableMessage(llnext);
        }

        //Header (14 bytes total)
        writer.Write(0);                                //4 bytes app protocol ID 
        // The checksum covers everything after the placeholder word, which is overwritten once the
        // packet is complete.
        long lengthPos = stream.Position;               //crc buffer start
        writer.Write(sid.ID);
        if (sid.ID == 0)
        {
            writer.Write(UniqueID);
        }
        writer.Write(messagesToSend);

        //messages
        MsgID prevID = default;
        byte prevStreamIndex = default;
        MsgID prevPrevReliableID = default;
        using var rMessagesData = TempList<QueuedMessage>.Alloc();
        int qmIndex = 0;
        llnext = firstMessage;
        while (qmIndex < messagesToSend && llnext is not null)
        {
            QueuedMessage qm = llnext.Value;
            MemoryStream msgStream = qm.Data!.GetStream(true);

            // These tests mirror GetOverheadForMessage and the reader in ProcessReceivedPacket.
            // Each requires the same stream as the previous message and never applies to the first
            // message in the packet.
            bool isConsecutiveID = qmIndex > 0 && qm.ID == prevID + 1 &&
                qm.StreamIndex == prevStreamIndex;
            bool isPrevReliableID = qmIndex > 0 && qm.PrevReliableID == prevPrevReliableID &&
                qm.StreamIndex == prevStreamIndex;
            bool isPrevIDPrevReliableID = qmIndex > 0 && qm.PrevReliableID == prevID &&
                qm.StreamIndex == prevStreamIndex;

            byte firstByte = (byte)qm.Type;
            if (isConsecutiveID)        firstByte |= (byte)MessageFlags.IsConsecutiveID;
            if (isPrevReliableID)       firstByte |= (byte)MessageFlags.IsSamePrevReliableID;
            if (isPrevIDPrevReliableID) firstByte |= (byte)MessageFlags.IsPreviousMessagePrevReliable;

            writer.Write(firstByte);

            //id
            if (!isConsecutiveID)
            {
                qm.ID.WriteTo(writer);
                writer.Write(qm.StreamIndex);
            }

            //previous message on a reliable channel
            if (!isPrevReliableID && !isPrevIDPrevReliableID)
            {
                qm.PrevReliableID.WriteTo(writer);
            }

            //data
            writer.WriteVariableLength((uint)msgStream.Length);
            writer.Write(msgStream.GetBuffer(), 0, (int)msgStream.Length);

            //previous bookkeeping
            prevID = qm.ID;
            prevStreamIndex = qm.StreamIndex;
            prevPrevReliableID = qm.PrevReliableID;

            //remove the message if unreliable (reliable messages are removed on ack)
            if (!IsTypeReliable(qm.Type))
            {
                // The next node is found before removal because a removed node loses its links.
                var llnext2 = llnext;
                llnext = GetSendableMessage(llnext.Next);
                ss.OutgoingQueue.Remove(llnext2);
                llnext2.Value.Release();
            }
            else //reliable messages
            {
                rMessagesData.Add(llnext.Value);
                llnext = GetSendableMessage(llnext.Next);
            }

            qmIndex++;
        }

        //write CRC
        _crc.Initialize();
        var checksum = _crc.ComputeCrc(stream.GetBuffer(), (int)lengthPos, (int)(stream.Length - lengthPos));
        var appProtocolID = unchecked((int)checksum ^ ApplicationID ^ PROTOCOL_ID);

        // Rewinds and overwrites the placeholder with the CRC combined with ApplicationID and
        // PROTOCOL_ID, which is what the receiver checks.
        stream.Position = 0;
        writer.Write(appProtocolID);

        ss.BytesSentThisSecond += (int)stream.Length; //update bytes sent
        ss.TotalBytesSent += (int)stream.Length; //update bytes sent
        ss.LastSentOrReceivedTime = ClockTime; //update last activity time

        //send packet
        bool sent = SendRawPacket(data, ss.EndPoint);
        data.Release();

        //update retransmit times for unacked outgoing reliable messages
        if (sent)
        {
            // The resend delay is latency × ResendDelayLatencyFraction × (1 − loss rate), clamped
            // to [ResendDelayMin, ResendDelayMax], or ResendDelayMax while latency is unknown.
            // With the defaults, 0.2 s latency and 10% loss give 0.2 × 0.5 × 0.9 = 0.09 s.
            var rtt = ss.Connection?.Latency ?? Time.NaN;
            var lossMult = 1f - (ss.Connection?.CurrentUnreliableMessageLossRate ?? 0f);
            var delay = Time.IsNaN(rtt) ? ResendDelayMax :
                (Time)Mathx.Clamp((float)rtt * (float)ResendDelayLatencyFraction * lossMult,
                (float)ResendDelayMin, (float)ResendDelayMax);
            var dontSendUntil = ClockTime + delay;
            for (int i = 0; i < rMessagesData.Count; i++)
            {
                rMessagesData[i].DontSendUntil = dontSendUntil;
            }
            return llnext;
        }
        // A failed send leaves reliable messages' DontSendUntil untouched, so they are tried again
        // on the next pass.
        return null;
    }

    /// <summary>
    /// Skips nodes whose resend delay hasn't passed. Newly queued messages have DontSendUntil zero
    /// and are sendable at once.
    /// </summary>
    private LinkedListNode<QueuedMessage>? GetSendableMessage(LinkedListNode<QueuedMessage>? lln)
    {
        while (lln is not null && lln.Value.DontSendUntil > ClockTime)
        {
            lln = lln.Next;
        }
        return lln;
    }

    //used to compute whether packet has overflowed and needs to be sent

    private static int GetOverheadForMessage(QueuedMessage qm, QueuedMessage? prevQM)
    {
        //1 byte for type and flags, plus 4 bytes for id and one byte for stream index
        int overhead = 1;
        // This is an upper bound matching SendPacket. The ID and stream index are omitted only
        // when the ID follows the previous message's ID on the same stream. The previous reliable
        // ID is omitted only when it equals the previous message's previous reliable ID or its ID,
        // on the same stream.
        if (prevQM is null  || qm.ID != prevQM.ID + 1 || qm.StreamIndex != prevQM.StreamIndex)
        {
            overhead += 5;
        }

        //variable length, 0-4 bytes at most: 4 bytes for prev reliable ID
        if (prevQM is null ||
            ((qm.PrevReliableID != prevQM.PrevReliableID && qm.PrevReliableID != prevQM.ID) || 
             (qm.StreamIndex != prevQM.StreamIndex)))
        {
            overhead += 4;
        }

        // Adds the size of the variable-length prefix that encodes the data length.
        overhead += (int)((uint)qm.Data!.Length).GetVariableLengthBytes();
        return overhead;
    }

    /// <summary>
    /// The rate check refuses only once _sendBytesRemaining is already negative, so a single packet
    /// can overdraw it. Counters are charged before the socket call, and any exception from the
    /// socket is reported as a failed send.
    /// </summary>
    private bool SendRawPacket(MessageData data, EndPoint dest)
    {
        //don't send if we're over the rate limit
        if (_sendBytesRemaining < 0)
        {
            return false;
        }

        //size of packet (with udp overhead)
        MemoryStream stream = data.GetStream(true);
        int length = (int)stream.Length;
        int totalBytes = length + IP_UDP_HEADER_LENGTH;

        //update performance counters
        _bytesSentThisSecond += totalBytes;
        _sendBytesRemaining -= totalBytes;
        TotalBytesSent += totalBytes;

        //send
        try
        {
            return _socket.SendPacket(data, dest);
        }
        catch
        {
            return false;
        }
    }
}
