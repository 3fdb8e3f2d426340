/*
 * Turns received UDP packets into delivered messages for a NetworkMessenger. Packets from the
 * socket callback are queued by OnReceivedAsync. ProcessReceivedPackets later drains that queue,
 * checks each packet's checksum word and session, and files its messages into per-stream
 * unprocessed queues. ProcessReceivedMessages then releases messages in ID order once the reliable
 * message each depends on has been handed on, rebuilds split messages and dispatches the rest by
 * type to the connection, ack and ping handlers. ProcessUnresponsiveSessions tears down stalled
 * sessions, and ForgetDeadSessions later stops dropping their traffic.
 */
using Ixmeno.IO;
using Ixmeno.Logging;
using Ixmeno.Pooling;
using Ixmeno.Timing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using EventArgs = System.EventArgs;

namespace Ixmeno.Network;

partial class NetworkMessenger
{
    /// <summary>
    /// Only enqueues into the concurrent _receivedPackets queue; all parsing is deferred to
    /// ProcessReceivedPackets. Packets are still accepted while ShuttingDown, so closing sessions
    /// can finish their exchange.
    /// </summary>
    private void OnReceivedAsync(MessageData data, EndPoint sender)
    {
        if (State != NetworkMessengerState.Initialized && State != NetworkMessengerState.ShuttingDown)
        {
            return;
        }

        // we've received a packet, push it to the received packet queue.
        // all packets are processed at the beginning of the next receive iteration.

        data.Retain();
        // The queue keeps the data after this callback returns, so a reference is retained just
        // above; ProcessReceivedPackets drops it once the packet is parsed.
        _receivedPackets.Enqueue((data, sender));
    }

    private void ProcessReceivedPackets()
    {
        while (_receivedPackets.TryDequeue(out (MessageData Data, EndPoint Sender) t))
        {
            // Disposing the data after parsing pairs with the Retain taken in OnReceivedAsync;
            // anything kept for later holds its own reference.
            using var _ = t.Data;
            ProcessReceivedPacket(t.Data, t.Sender);
        }
    }

    /// <summary>
    /// Parses one packet. It reads a 4-byte checksum word, an 8-byte session ID, the sender's
    /// MessengerID for connectionless packets, and a message count. Each message then has a
    /// flags/type byte, an optional ID and stream index, an optional previous reliable ID, a
    /// variable-length data length and the data. Each message not already seen is queued in its
    /// stream's IncomingUnprocessedQueue, and reliable ones are recorded for acking.
    /// </summary>
    private void ProcessReceivedPacket(MessageData data, EndPoint sender)
    {
        //increment bytes received counters
        int totalBytes = data.Length + IP_UDP_HEADER_LENGTH;
        // The messenger-wide counters add IP_UDP_HEADER_LENGTH to approximate wire size; the
        // per-session counters below use only the payload length.
        _bytesReceivedThisSecond += totalBytes;
        TotalBytesReceived += totalBytes;

        // The stream and the reader share the packet buffer, so the checksum below starts wherever
        // the reader has advanced the stream to, just after the first word.
        MemoryStream stream = data.GetStream(true);
        var reader = data.GetReader(false);

        //read application ID
        int crcReceived = reader.ReadInt32();

        //compute crc of packet from just after the application ID to the end of the packet
        _crc.Initialize();
        // The sender XORs the CRC of everything after the first word with ApplicationID and
        // PROTOCOL_ID. A mismatch therefore drops both corrupted packets and packets from another
        // application or protocol.
        uint checksum = _crc.ComputeCrc(stream.GetBuffer(), (int)stream.Position, (int)(stream.Length - stream.Position));
        int appProtocolID = unchecked((int)checksum ^ ApplicationID ^ PROTOCOL_ID);

        //drop packet if application ID doesn't match
        if (crcReceived != appProtocolID)
        {
            return;
        }

        //read session ID
        ulong sessionIDData = reader.ReadUInt64();
        // Connectionless traffic has no session ID on the wire, so it is keyed by the sender's
        // endpoint instead, and all such sessions share ID 0.
        SessionID sid;

        //session ID of zero indicates a connectionless message, drop if we're not accepting this kind of message
        if (sessionIDData == 0)
        {
            // Connectionless packets are accepted only while a broadcaster exists and has
            // receiving enabled.
            if (_broadcaster is null || !_broadcaster.EnableReceiving)
            {
                return;
            }

            //read sender's unique ID
            MessengerID peerUniqueID = reader.ReadMessengerID();

            //drop packet if it is from us
            if (peerUniqueID == UniqueID)
            {
                // A broadcast can come back to the socket that sent it, so packets carrying our
                // own UniqueID are discarded.
                return;
            }
        }

        //figure out the session ID, based on the source if this is a connectionless broadcast
        sid = sessionIDData != 0 ? new(sessionIDData) : new(sender);

        //check whether the session is dead, drop packet if so
        if (_deadSessions.ContainsKey(sid))
        {
            // Sessions that timed out or were canceled stay in _deadSessions until
            // ForgetDeadSessions expires them, so late packets for them cannot recreate the
            // session.
            return;
        }

        //look up and update session state
        SessionState ss = GetAndUpdateSessionState(sid, sender);

        //update performance counters
        ss.BytesReceivedThisSecond += (int)stream.Length;
        ss.TotalBytesReceived += (int)stream.Length;

        //update last activity time to now
        ss.LastSentOrReceivedTime = ClockTime;

        //read number of messages
        ushort messageCount = reader.ReadUInt16();

        //read messages
        MsgID prevID = default;
        // Running state for header compression. A message's flags can say that its ID is prevID +
        // 1 on the same stream, or that its previous reliable ID equals either the previous
        // message's previous reliable ID or the previous message's ID.
        byte prevStreamIndex = default;
        MsgID prevPrevReliableID = default;
        for (int i = 0; i < messageCount; i++)
        {
            //read flags and type
            byte firstByte = reader.ReadByte();
            // TypeMask selects the MessageType bits; the remaining bits are the MessageFlags that
            // SendPacket sets when building this byte.
            MessageType type = (MessageType)(firstByte & (byte)MessageFlags.TypeMask);
            bool consecutiveID = (firstByte & (byte)MessageFlags.IsConsecutiveID) != 0;
            bool samePrevReliableID = (firstByte & (byte)MessageFlags.IsSamePrevReliableID) != 0;
            bool prevMessagePrevReliable = (firstByte & (byte)MessageFlags.IsPreviousMessagePrevReliable) != 0;

            //read ID consecutive with last message, read explicitly otherwise
            MsgID id = consecutiveID ? prevID + 1 : MsgID.ReadFrom(reader);

            // A consecutive ID also implies the same stream, so the stream index byte is present
            // only when the ID is written explicitly.
            byte streamIndex = consecutiveID ? prevStreamIndex : reader.ReadByte();

            var sss = ss.GetStreamState(streamIndex);

            // Every reliable message is acked, duplicates included, so a sender whose earlier ack
            // was lost stops retransmitting.
            if (IsTypeReliable(type))
            {
                sss.OutgoingAcks.Add(id);
            }

            //read previous reliable ID on this connection, either match last message,
            //or message before last message, read explicitly otherwise
            MsgID prevReliableID = samePrevReliableID ? prevPrevReliableID :
                prevMessagePrevReliable ? prevID : MsgID.ReadFrom(reader);

            //read data
            int lengthOfData = (int)reader.ReadVariableLengthUInt32();
            MessageData msgData = MessageData.Alloc(stream, lengthOfData);

            // Ordered messages at or below LastReceivedOrderedID were already handed on and are
            // dropped as duplicates. Unordered messages are always accepted, and the ContainsKey
            // check keeps a second copy out while one is still waiting. Example: with
            // LastReceivedOrderedID 20, ordered message 18 is dropped and 21 is queued.
            bool afterLastReceived = id > sss.LastReceivedOrderedID;
            bool isUnordered = IsTypeUnordered(type);
            bool isNewMessage = afterLastReceived || isUnordered;

            if (isNewMessage)
            {
                //queue message for later processing for the session
                if (!sss.IncomingUnprocessedQueue.ContainsKey(id))
                {
                    var qm = QueuedMessage.Alloc(id, streamIndex, type, msgData, ClockTime, prevReliableID,
                        Time.Zero, 0);
                    sss.IncomingUnprocessedQueue.Add(qm.ID, qm);
                }
            }

            // QueuedMessage.Alloc retained msgData, so this drops only the allocation's own
            // reference; data of skipped messages is freed here.
            msgData.Release();

            prevID = id;
            prevStreamIndex = streamIndex;
            prevPrevReliableID = prevReliableID;
        }
    }

    /// <summary>
    /// Works on snapshots of _sessions and of each session's Streams because handlers run during
    /// processing and may change these collections. Sessions already removed by their turn are
    /// skipped.
    /// </summary>
    private void ProcessReceivedMessages()
    {
        using var sessionData = TempList<KeyValuePair<SessionID, SessionState>>.Alloc();
        using var streamData = TempList<KeyValuePair<byte, SessionStreamState>>.Alloc();

        sessionData.AddRange(_sessions);
        foreach ((SessionID sid, SessionState ss) in sessionData)
        {
            if (!_sessions.ContainsKey(sid))
            {
                continue;
            }

            streamData.AddRange(ss.Streams);
            bool processedAny = false;
            foreach ((byte streamIndex, var sss) in streamData)
            {
                if (sss.IncomingUnprocessedQueue.Count == 0 && sss.IncomingHalfProcessedQueue.Count == 0)
                {
                    continue;
                }

                ProcessReceivedMessages(sid, streamIndex, ss, sss, ref processedAny);
            }
            // Once a session has made progress, its remaining unprocessed messages get
            // TimeEnqueued reset. ProcessUnresponsiveSessions then measures the wait since the
            // last progress rather than since arrival.
            if (processedAny)
            {
                foreach (var (_, sss) in streamData)
                {
                    foreach (var qm in sss.IncomingUnprocessedQueue.Values)
                    {
                        qm.TimeEnqueued = ClockTime;
                    }
                }
            }

            streamData.Clear();
        }
    }

    /// <summary>
    /// Processes one stream in two phases. First it moves messages from IncomingUnprocessedQueue to
    /// IncomingHalfProcessedQueue in ID order while each one's dependency is met, updating the
    /// ordering and loss bookkeeping. Then it drains the half-processed queue, reassembling split
    /// messages and dispatching the rest. processedAny is set when the first phase moved anything.
    /// </summary>
    private void ProcessReceivedMessages(SessionID sid, byte streamIndex, SessionState ss, SessionStreamState sss,
        ref bool processedAny)
    {
        int iuCount = sss.IncomingUnprocessedQueue.Count;

        //move messages whose previous reliable message has been received on this stream to the half-processed queue
        while (sss.IncomingUnprocessedQueue.Count > 0)
        {
            // First() gives the lowest ID, and the loop stops at the first ordered message whose
            // previous reliable message hasn't been handed on, holding back everything after it.
            // Example: with LastReceivedOrderedID 5, a message with PrevReliableID 6 waits until
            // message 6 arrives and moves.
            var qm = sss.IncomingUnprocessedQueue.First().Value;

            if (!(qm.PrevReliableID <= sss.LastReceivedOrderedID || IsTypeUnordered(qm.Type)))
            {
                break;
            }

            //update UDP Loss statistics
            if (sid.ID != 0 && qm.ID > sss.LastReceivedID)
            {
                // Loss statistics cover only sessions with a nonzero ID, and the received counters
                // count only unreliable messages.
                if (!IsTypeReliable(qm.Type))
                {
                    _unreliableMessagesReceivedThisSecond++;
                    _totalUnreliableMessagesReceived++;
                    ss.UnreliableMessagesReceivedThisSecond++;
                    ss.TotalUnreliableMessagesReceived++;
                }
                // IDs skipped since LastReceivedID count as drops, whatever their type. Example:
                // after 10, message 14 gives a diff of 3.
                long diff = qm.ID - sss.LastReceivedID - 1;
                _unreliableMessagesDroppedThisSecond += diff;
                _totalUnreliableMessagesDropped += diff;
                ss.UnreliableMessagesDroppedThisSecond += diff;
                ss.TotalUnreliableMessagesDropped += diff;
            }

            if (!sss.IncomingUnprocessedQueue.Remove(qm.ID))
            {
                var err = new StringBuilder("Failed to remove message from unprocessed queue.\n");
                err.AppendLine("Message ID: " + qm.ID);
                err.AppendLine("Queued messages: " + sss.IncomingUnprocessedQueue.Count);
                foreach (var k in sss.IncomingUnprocessedQueue.Keys)
                {
                    err.AppendLine("\t" + k);
                }
                throw new Exception(err.ToString());
            }

            //update bookkeeping data
            if (!IsTypeUnordered(qm.Type))
            {
                // An ordered message advances the mark that later messages' PrevReliableID is
                // compared against.
                sss.LastReceivedOrderedID = qm.ID;
            }
            else if (qm.ID - MsgID.WRAP_PREVENTION_DELTA > sss.LastReceivedOrderedID)
            {
                // An unordered message only drags LastReceivedOrderedID up to
                // WRAP_PREVENTION_DELTA below its own ID, so the ordered mark never trails the
                // newest ID by more than that.
                sss.LastReceivedOrderedID = qm.ID - MsgID.WRAP_PREVENTION_DELTA;
            }
            if (qm.ID > sss.LastReceivedID)
            {
                sss.LastReceivedID = qm.ID;
            }

            sss.IncomingHalfProcessedQueue.Add(qm.ID, qm);
        }

        if (sss.IncomingUnprocessedQueue.Count < iuCount)
        {
            processedAny = true;
        }

        // In the second phase the lowest-ID half-processed message decides what happens next. A
        // reliable split header that is still waiting for fragments returns early and so blocks
        // the rest of this stream.
        while (sss.IncomingHalfProcessedQueue.Count > 0)
        {
            var qm = sss.IncomingHalfProcessedQueue.First().Value;

            switch (qm.Type)
            {
            case MessageType.ReliableSplitMessageHeader:
            case MessageType.UnreliableSplitMessageHeader:
            case MessageType.UnreliableUnorderedSplitMessageHeader:
                //read split count and stored message type
                var dataReader = qm.Data!.GetReader();
                // The header layout written by SplitAndEnqueueMessage is the total part count
                // including the header, then the original message type, then the first chunk of
                // data.
                int count = dataReader.ReadInt32();
                var storedMessageType = (MessageType)dataReader.ReadByte();

                //a split message always includes at least its header part
                if (count < 1)
                {
                    // A count below one cannot describe a split message, so the header is
                    // discarded.
                    if (!sss.IncomingHalfProcessedQueue.Remove(qm.ID))
                    {
                        throw new Exception("Internal Error: Failed to remove message from half-processed queue.");
                    }
                    qm.Release();
                    break;
                }

                //once every fragment has arrived, rebuild and process the message
                var fragmentMessageType = (MessageType)((byte)qm.Type + 1);
                // Fragment types follow their header type by one in MessageType, and fragments
                // hold the IDs directly after the header. Example: header 40 with count 3 needs
                // fragments 41 and 42 in the half-processed queue.
                if (HasAllMessages(sss, qm.ID + 1, count - 1, fragmentMessageType))
                {
                    //build new message from the parts
                    var rebuiltMessage = RebuildSplitMessage(sss, qm.Data, qm.ID, qm.StreamIndex, count,
                        storedMessageType);

                    //remove all rebuilt fragments
                    RemoveAllMessages(sss, qm.ID, count);

                    //process the rebuilt message
                    ProcessReceivedMessage(rebuiltMessage, sid, streamIndex, ss);
                    rebuiltMessage.Release();
                }
                else
                {
                    // A reliable split waits, because retransmission will bring the missing
                    // fragments. An unreliable one may never complete, so its header and whatever
                    // fragments are present are dropped.
                    if (qm.Type == MessageType.ReliableSplitMessageHeader)
                    {
                        return;
                    }
                    else
                    {
                        RemoveAllMessages(sss, qm.ID, count);
                    }
                }
                break;
            case MessageType.ReliableSplitMessageFragment:
                //part of a split reliable message whose header is gone
                if (!sss.IncomingHalfProcessedQueue.Remove(qm.ID))
                {
                    throw new Exception("Internal Error: Failed to remove message from half-processed queue.");
                }
                qm.Release();
                break;
            case MessageType.UnreliableSplitMessageFragment:
            case MessageType.UnreliableUnorderedSplitMessageFragment:
                //part of a split unreliable message (header essentially acts as control)
                if (!sss.IncomingHalfProcessedQueue.Remove(qm.ID))
                {
                    throw new Exception("Internal Error: Failed to remove message from half-processed queue.");
                }
                qm.Release();
                break;
            default:
                //process normal message
                if (!sss.IncomingHalfProcessedQueue.Remove(qm.ID))
                {
                    throw new Exception("Internal Error: Failed to remove message from half-processed queue.");
                }
                // Ordinary messages leave the queue before dispatch, and the queue's reference is
                // released only after the handler has returned.
                ProcessReceivedMessage(qm, sid, streamIndex, ss);
                qm.Release();
                break;
            }
        }
    }

    /// <summary>
    /// Checks that every ID from startID to startID + count - 1 is in the half-processed queue. The
    /// count check first rejects cases where the queue is too small to hold them all.
    /// </summary>
    private static bool HasAllMessages(SessionStreamState sss, MsgID startID, int count, MessageType type)
    {
        if (count > sss.IncomingHalfProcessedQueue.Count)
        {
            return false;
        }

        for (MsgID id = startID; id < startID + count; id++)
        {
            if (!sss.IncomingHalfProcessedQueue.TryGetValue(id, out var qm))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Matching keys are collected first because removing from the SortedDictionary while
    /// enumerating its keys would throw. IDs in the range that are absent are skipped, which lets
    /// unreliable splits be dropped with parts missing.
    /// </summary>
    private static void RemoveAllMessages(SessionStreamState sss, MsgID startID, int count)
    {
        MsgID endID = startID + count;
        using var ids = TempList<MsgID>.Alloc();
        foreach (MsgID key in sss.IncomingHalfProcessedQueue.Keys)
        {
            if (key >= startID && key < endID)
            {
                ids.Add(key);
            }
        }

        foreach (MsgID id in ids)
        {
            if (sss.IncomingHalfProcessedQueue.TryGetValue(id, out var qm))
            {
                if (!sss.IncomingHalfProcessedQueue.Remove(qm.ID))
                {
                    throw new Exception("Internal Error: Failed to remove message from half-processed queue.");
                }
                qm.Release();
            }
        }
    }

    /// <summary>
    /// Concatenates the header's data and each fragment's full data, in ID order, into one new
    /// message of the original type. The header data is copied from its stream's current position
    /// onward, so it relies on the caller having already read the split count and type from it. The
    /// caller must release the returned message.
    /// </summary>
    private QueuedMessage RebuildSplitMessage(SessionStreamState sss, MessageData headerData, MsgID headerID,
        byte streamIndex, int count, MessageType combinedType)
    {
        var headerStream = headerData.GetStream(false);
        MessageData combinedMessage = MessageData.Alloc(0);
        var stream = combinedMessage.GetStream(true);

        stream.Write(headerStream.GetBuffer(), (int)headerStream.Position,
            (int)(headerStream.Length - headerStream.Position));

        // The fragments sit at headerID + 1 through headerID + count - 1, all confirmed present by
        // HasAllMessages.
        for (MsgID id = headerID + 1; id < headerID + count; id++)
        {
            var qm = sss.IncomingHalfProcessedQueue[id];
            var smallMessageStream = qm.Data!.GetStream(true);
            stream.Write(smallMessageStream.GetBuffer(), 0, (int)smallMessageStream.Length);
        }

        var combinedQM = QueuedMessage.Alloc(headerID, streamIndex, combinedType, combinedMessage, ClockTime,
            default, Time.Zero, 0);
        // combinedQM retained the data in Alloc, so after this release it is the data's sole
        // owner.
        combinedMessage.Release();
        return combinedQM;
    }

    /// <summary>
    /// Routes one complete message by type. Split parts never reach here because the caller
    /// reassembles them first, and unknown types throw.
    /// </summary>
    private void ProcessReceivedMessage(QueuedMessage qm, SessionID sid, byte streamIndex, SessionState ss)
    {
        switch (qm.Type)
        {
        case MessageType.ConnectionRequest:
            ProcessConnectionRequestMessage(qm, streamIndex, ss);
            break;
        case MessageType.ConnectionAccept:
            ProcessConnectionAcceptMessage(qm, sid, streamIndex, ss);
            break;
        case MessageType.ConnectionDeny:
            ProcessConnectionDenyMessage(qm, sid, streamIndex, ss);
            break;
        case MessageType.ConnectionClose:
            ProcessConnectionCloseMessage(qm, streamIndex, ss);
            break;
        case MessageType.ReliableUserMessage:
        case MessageType.UnreliableUserMessage:
        case MessageType.UnreliableUnorderedUserMessage:
            ProcessReceivedUserMessage(qm, sid, streamIndex, ss);
            break;
        case MessageType.Ack:
            ProcessAckMessage(qm, ss);
            break;
        case MessageType.Ping:
            ProcessPingMessage(qm, ss);
            break;
        case MessageType.PingReturn:
            ProcessPingReturnMessage(qm, ss);
            break;
        default:
            throw new NotSupportedException($"Message type '{qm.Type}' is not supported.");
        }
    }

    /// <summary>
    /// Session ID 0 marks connectionless traffic, which goes to the broadcaster along with the
    /// sender's endpoint. Other user messages reach the session's connection only if one is open,
    /// and are dropped otherwise.
    /// </summary>
    private void ProcessReceivedUserMessage(QueuedMessage qm, SessionID sid, byte streamIndex, SessionState ss)
    {
        if (sid.ID == 0)
        {
            _broadcaster?.ReceiveMessage(qm.Data!, ss.EndPoint);
        }
        else
        {
            if (ss.Connection is not null)
            {
                TransmitMode mode = GetTransmitMode(qm.Type);
                ss.Connection.ReceiveMessage(qm.Data!, mode, streamIndex);
            }
        }
    }

    /// <summary>
    /// An ack names a range of IDs the peer received on one stream: firstOwnedID and additionalIDs
    /// more. Matching entries leave the shared OutgoingQueue. Other messages on that stream get
    /// TimeEnqueued reset, so the ack-wait timeout restarts whenever the peer shows progress.
    /// Example: first 7 with 2 additional removes 7, 8 and 9.
    /// </summary>
    private void ProcessAckMessage(QueuedMessage qm, SessionState ss)
    {
        var reader = qm.Data!.GetReader(false);
        MsgID firstOwnedID = MsgID.ReadFrom(reader);
        byte additionalIDs = reader.ReadByte();
        byte streamIndex = reader.ReadByte();

        MsgID lastOwnedID = firstOwnedID + additionalIDs;

        var node = ss.OutgoingQueue.First;
        while (node is not null)
        {
            var qmOut = node.Value;
            // The next node is captured before any removal because a removed node no longer links
            // to its successor.
            var nextNode = node.Next;

            if (qmOut.StreamIndex == streamIndex)
            {
                if (qmOut.ID >= firstOwnedID && qmOut.ID <= lastOwnedID)
                {
                    qmOut.Release();
                    ss.OutgoingQueue.Remove(node);
                }
                else
                {
                    qmOut.TimeEnqueued = ClockTime;
                }
            }

            node = nextNode;
        }
    }

    /// <summary>
    /// Echoes the sender's timestamp back unchanged, so the sender can measure the round trip
    /// against its own clock.
    /// </summary>
    private void ProcessPingMessage(QueuedMessage qm, SessionState ss)
    {
        var reader = qm.Data!.GetReader();
        var timeSent = (Time)reader.ReadDouble();
        EnqueuePingReturn(timeSent, ss);
    }

    /// <summary>
    /// The elapsed time is this clock minus the echoed send time. It feeds the connection's latency
    /// average and, when the timestamp matches a standalone Ping, completes that Ping's task, since
    /// the send time is the dictionary key.
    /// </summary>
    private void ProcessPingReturnMessage(QueuedMessage qm, SessionState ss)
    {
        var reader = qm.Data!.GetReader();
        var timeSent = (Time)reader.ReadDouble();
        Time elapsed = ClockTime - timeSent;

        ss.Connection?.ReceivePingReturn(elapsed);

        if (ss.AwaitingStandalonePingReturns.TryGetValue(timeSent, out var tcs))
        {
            tcs.SetResult(elapsed);
            ss.AwaitingStandalonePingReturns.Remove(timeSent);
        }
    }

    /// <summary>
    /// Each check that trips overwrites the cause, so the last one wins: no activity outranks
    /// waiting for an ack, which outranks a ping return, which outranks an earlier message.
    /// Sessions are collected first because ProcessUnresponsiveSession removes them from _sessions.
    /// </summary>
    private void ProcessUnresponsiveSessions()
    {
        using var sessionData = TempList<(SessionID Key, SessionState Value, NotRespondingCause Cause)>.Alloc();
        foreach ((SessionID sid, SessionState ss) in _sessions)
        {
            bool timedOut = false;
            NotRespondingCause notRespondingCause = NotRespondingCause.None;

            //session has incoming unprocessed messages, and we've been waiting for those messages too long
            foreach (var sss in ss.Streams.Values)
            {
                if (sss.IncomingUnprocessedQueue.Count > 0)
                {
                    // Only the lowest-ID unprocessed message of each stream is checked;
                    // ProcessReceivedMessages resets its TimeEnqueued whenever the session makes
                    // progress.
                    if (sss.IncomingUnprocessedQueue.First().Value.TimeEnqueued < ClockTime - SESSION_TIMEOUT)
                    {
                        timedOut = true;
                        notRespondingCause = NotRespondingCause.WaitingForEarlierMessage;
                    }
                }
            }

            //session has outstanding ping returns, and we've been waiting for them too long
            foreach (var time in ss.AwaitingStandalonePingReturns.Keys)
            {
                if (time < ClockTime - SESSION_TIMEOUT)
                {
                    timedOut = true;
                    notRespondingCause = NotRespondingCause.WaitingForPingReturn;
                }
            }

            //session has waiting acks, and we've been waiting for them too long
            var firstOutMessage = ss.OutgoingQueue.First;
            if (firstOutMessage is not null)
            {
                if (firstOutMessage.Value.TimeEnqueued < ClockTime - SESSION_TIMEOUT)
                {
                    timedOut = true;
                    notRespondingCause = NotRespondingCause.WaitingForAck;
                }
            }

            //haven't sent or received a packet at all in too long
            if (ss.LastSentOrReceivedTime < ClockTime - SESSION_TIMEOUT)
            {
                timedOut = true;
                notRespondingCause = NotRespondingCause.NoActivity;
            }

            if (timedOut)
            {
                sessionData.Add((sid, ss, notRespondingCause));
            }
        }

        foreach (var (sid, ss, nrc) in sessionData)
        {
            ProcessUnresponsiveSession(sid, ss, nrc);
        }
    }

    /// <summary>
    /// Tears down a timed-out session. It releases queued messages, removes the session and marks
    /// nonzero IDs dead. It then reports either a NotResponding close on the session's connection
    /// or a timed-out result for a pending connection request, and finally completes any waiting
    /// standalone pings with null.
    /// </summary>
    private void ProcessUnresponsiveSession(SessionID sid, SessionState ss, NotRespondingCause notRespondingCause)
    {
        //release unfinished incoming messages
        foreach (var sss in ss.Streams.Values)
        {
            foreach (var qm in sss.IncomingUnprocessedQueue.Values)
            {
                qm.Release();
            }
            sss.IncomingUnprocessedQueue.Clear();
        }
        ss.Streams.Clear();

        //release unfinished outgoing messages
        foreach (var qm in ss.OutgoingQueue)
        {
            qm.Release();
        }
        ss.OutgoingQueue.Clear();

        //remove session
        _sessions.Remove(sid);

        //mark the session as dead unless it's a broadcast session
        if (sid.ID != 0)
        {
            // Endpoint-keyed sessions all have ID 0 and are not marked dead, so later traffic from
            // that endpoint still creates a fresh session.
            _deadSessions.Add(sid, ClockTime);
        }

        //inform associated connection if set, or pending connection request if one exists
        if (ss.Connection is not null)
        {
            ss.Connection.OnClosed(null, DisconnectionCause.NotResponding, notRespondingCause, ss);
        }
        else if (Collections.Algorithms.TryFind(_pendingConnections, (pc2) => pc2.SessionID == sid,
            out PendingConnection? pc))
        {
            _pendingConnections.Remove(pc);
            ConnectionRequestTimedOut?.Invoke(this, new EndPointEventArgs(pc.EndPoint));
            // ConnectionRequestTimedOut fires before the ConnectTo task is completed.
            pc.CompletionSource.SetResult(ConnectionResult.CreateTimedOut());
        }

        //invoke cancellation for any pings awaiting return
        foreach (var tcs in ss.AwaitingStandalonePingReturns.Values)
        {
            // A null result tells Ping callers that no return arrived.
            tcs.SetResult(null);
        }
        ss.AwaitingStandalonePingReturns.Clear();
    }

    /// <summary>
    /// Dead session IDs block traffic only until DEAD_SESSION_TIMEOUT has passed since they died.
    /// Expired IDs are gathered first because the dictionary cannot change while it is being
    /// enumerated.
    /// </summary>
    private void ForgetDeadSessions()
    {
        using var toRemove = TempList<SessionID>.Alloc();

        foreach ((SessionID sid, Time timeOfDeath) in _deadSessions)
        {
            if (ClockTime > timeOfDeath + DEAD_SESSION_TIMEOUT)
            {
                toRemove.Add(sid);
            }
        }

        foreach (SessionID sid in toRemove)
        {
            _deadSessions.Remove(sid);
        }
    }
}
