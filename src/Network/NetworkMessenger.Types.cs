/*
 * Defines the wire-protocol constants, a message ID type that orders values around a wrapping
 * 32-bit counter, the message type codes and header flag bits, and helpers that classify a type's
 * delivery mode and size the per-message payload. MsgID compares IDs on a circle, so ordering
 * still holds after the counter overflows. Type codes fit in the low five bits of a header byte,
 * and three flag bits sit above them. GetTransmitMode builds on the reliable and unordered checks,
 * and GetMaxMessageLength subtracts the header constants from the socket's packet size.
 */
using Ixmeno.Timing;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Ixmeno.Network;

partial class NetworkMessenger
{
    private const int PROTOCOL_ID = 9854165;        //used as part of packet header hash, to ensure that received packets are actually part of this protocol
    private const int IP_UDP_HEADER_LENGTH = 28;    //size of the IP and UDP headers of the packet
    private const int OVERHEAD_PER_PACKET = 14;     //size of our header
    private const int MAX_OVERHEAD_PER_MESSAGE = 12;//number of bytes for headers on each internal message we'll want to know about
    private const int SPLIT_MESSAGE_HEADER_OVERHEAD = 5; //number of bytes to prefix header part of split message.

    /// <summary>
    /// The dead-session timeout is six times the plain session timeout, and pings are spaced 0.25
    /// Time units apart.
    /// </summary>
    private static readonly Time SESSION_TIMEOUT = (Time)10;
    private static readonly Time DEAD_SESSION_TIMEOUT = (Time)60;
    private static readonly Time PING_INTERVAL = (Time)0.25;
    private const int MAX_PING_MEMORY = 20;

    //stream reservations
    private const byte CONNECTION_STREAM_INDEX = 0; //connection management
    /// <summary>
    /// User streams are capped at 0xFD so they never collide with the reserved ping (0xFE) and ack
    /// (0xFF) streams.
    /// </summary>
    private const byte ACK_STREAM_INDEX = 0xFF;    //acks
    private const byte PING_STREAM_INDEX = 0xFE;   //pings
    private const byte MAX_USER_STREAM_INDEX = 0xFD;

    //enqueue priorities
    private const byte QUEUE_PRIORITY_NORMAL = 0; //user messages
    /// <summary>
    /// Connection traffic uses the same priority value as user messages, while pings and acks get
    /// the distinct larger values 1 and 2.
    /// </summary>
    private const byte QUEUE_PRIORITY_CONNECTION = 0;
    private const byte QUEUE_PRIORITY_PING = 1; //pings
    private const byte QUEUE_PRIORITY_ACK = 2; //acks

    /// <summary>
    /// A sequence number stored as a uint whose ordering wraps: an ID counts as greater than
    /// another when it is ahead by at most HALF steps around the 2^32 circle, so comparisons keep
    /// working after the counter passes uint.MaxValue.
    /// </summary>
    readonly struct MsgID : IEquatable<MsgID>, IComparable<MsgID>
    {
        private readonly uint _id;

        /// <summary>
        /// HALF is 2^31, half the ID space and the cut-off between a forward gap and a wrapped one;
        /// WRAP_PREVENTION_DELTA is 2^30, a quarter of the space.
        /// </summary>
        private const uint HALF = 2147483648;
        public const int WRAP_PREVENTION_DELTA = 1073741824;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private MsgID(uint id)
        {
            _id = id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(MsgID other) => _id == other._id;

        /// <summary>
        /// Null and boxed values of any other type are unequal, and a boxed MsgID defers to the
        /// typed Equals.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }
            else if (obj is MsgID id)
            {
                return Equals(id);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        /// <summary>
        /// Takes the sign of the wraparound-aware difference, so ID 1 compares greater than
        /// uint.MaxValue.
        /// </summary>
        public int CompareTo(MsgID other) => Mathx.Sign(this - other);

        public override string ToString() => _id.ToString();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(_id);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MsgID ReadFrom(BinaryReader reader)
        {
            return new(reader.ReadUInt32());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(MsgID left, MsgID right) => left._id == right._id;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(MsgID left, MsgID right) => left._id != right._id;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(MsgID left, MsgID right)
        {
            // True either for a numeric lead of at most HALF, or for a numeric deficit larger than
            // HALF, which means the left ID has wrapped past zero; e.g. 5 > 4294967290, because
            // the numeric gap 4294967285 exceeds HALF.
            return (left._id > right._id && left._id - right._id <= HALF) ||
                (left._id < right._id && right._id - left._id > HALF);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(MsgID left, MsgID right)
        {
            return (left._id < right._id && right._id - left._id <= HALF) ||
                (left._id > right._id && left._id - right._id > HALF);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >=(MsgID left, MsgID right)
        {
            return (left._id >= right._id && left._id - right._id <= HALF) ||
                (left._id <= right._id && right._id - left._id > HALF);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <=(MsgID left, MsgID right)
        {
            return (left._id <= right._id && right._id - left._id <= HALF) ||
                (left._id >= right._id && left._id - right._id > HALF);
        }

        /// <summary>
        /// uint plus int is computed as long, and in an unchecked context the uint cast wraps it
        /// back into range, so uint.MaxValue + 1 gives ID 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MsgID operator +(MsgID left, int right) => new((uint)(left._id + right));
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MsgID operator -(MsgID left, int right) => new((uint)(left._id - right));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MsgID operator ++(MsgID msgID) => new(msgID._id + 1);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MsgID operator --(MsgID msgID) => new(msgID._id - 1);

        /// <summary>
        /// Gives the signed distance from right to left: plain subtraction when the gap is within
        /// HALF, otherwise adding HALF to both sides cancels modulo 2^32 and leaves the wrapped
        /// difference read as an int; e.g. left 1, right 4294967295 gives 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long operator -(MsgID left, MsgID right)
        {
            long result = left._id - (long)right._id;
            if (Mathx.Abs(result) <= HALF)
            {
                return result;
            }

            //wrapped
            return unchecked((int)(left._id + HALF - (right._id + HALF)));
        }
    }

    #region Message Types

    /// <summary>
    /// Values stop at 15, so a type fits in the low five bits that MessageFlags.TypeMask selects.
    /// </summary>
    enum MessageType : byte
    {
        ConnectionRequest = 0,
        ConnectionAccept = 1,
        ConnectionDeny = 2,
        ConnectionClose = 3,

        ReliableUserMessage = 4,
        UnreliableUserMessage = 5,
        UnreliableUnorderedUserMessage = 6,

        ReliableSplitMessageHeader = 7,
        ReliableSplitMessageFragment = 8,
        UnreliableSplitMessageHeader = 9,
        UnreliableSplitMessageFragment = 10,
        UnreliableUnorderedSplitMessageHeader = 11,
        UnreliableUnorderedSplitMessageFragment = 12,

        Ack = 13,

        Ping = 14,
        PingReturn = 15
    }

    /// <summary>
    /// Each upper bit lets a header omit a field that the receiver infers from the preceding
    /// message.
    /// </summary>
    [Flags]
    private enum MessageFlags : byte
    {
        TypeMask = 0b00_011111,
        IsConsecutiveID = 0b1_0_0_00000, //ID and stream index not included (implied to be one more than the prev ID, same stream index)
        IsSamePrevReliableID = 0b0_1_0_00000, //prev reliable ID not included (implied to be equal to the prev message's prev reliable ID)
        IsPreviousMessagePrevReliable = 0b0_0_1_00000 //prev reliable ID not included (implied to be equal to the ID of the last message)
    }

    /// <summary>
    /// Connection management and ping messages count as reliable, alongside the reliable user and
    /// split kinds.
    /// </summary>
    private static bool IsTypeReliable(MessageType type)
    {
        switch (type)
        {
        case MessageType.ConnectionRequest:
        case MessageType.ConnectionAccept:
        case MessageType.ConnectionDeny:
        case MessageType.ConnectionClose:
        case MessageType.ReliableUserMessage:
        case MessageType.ReliableSplitMessageHeader:
        case MessageType.ReliableSplitMessageFragment:
        case MessageType.Ping:
        case MessageType.PingReturn:
            return true;
        default:
            return false;
        }
    }

    private static bool IsTypeUnordered(MessageType type)
    {
        switch (type)
        {
        case MessageType.UnreliableUnorderedUserMessage:
        case MessageType.UnreliableUnorderedSplitMessageHeader:
        case MessageType.UnreliableUnorderedSplitMessageFragment:
        case MessageType.Ack:
            return true;
        default:
            return false;
        }
    }

    /// <summary>
    /// The reliable check wins first, then the unordered one, and anything left is plain
    /// unreliable; e.g. UnreliableUserMessage matches neither and maps to Unreliable, while Ack
    /// maps to UnreliableUnordered.
    /// </summary>
    private static TransmitMode GetTransmitMode(MessageType type)
    {
        if (IsTypeReliable(type))
        {
            return TransmitMode.Reliable;
        }
        if (IsTypeUnordered(type))
        {
            return TransmitMode.UnreliableUnordered;
        }
        return TransmitMode.Unreliable;
    }

    /// <summary>
    /// Gives the largest user payload in one packet: the packet size minus our packet header and
    /// the worst-case per-message header, with 8 more bytes held back for broadcasts; e.g. a packet
    /// size of 1200 gives 1174, or 1166 when broadcasting.
    /// </summary>
    private int GetMaxMessageLength(bool isBroadcast)
    {
        int max = _socket.MaxPacketSize - OVERHEAD_PER_PACKET - MAX_OVERHEAD_PER_MESSAGE;
        if (isBroadcast)
        {
            max -= 8;
        }
        return max;
    }

    #endregion
}
