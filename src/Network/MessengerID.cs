using Ixmeno.Random;
using System;

namespace Ixmeno.Network;

/// <summary>
/// Identifies a messenger. Each messenger draws a random non-zero ID; it takes 8 bytes on the wire.
/// </summary>
public readonly struct MessengerID : IEquatable<MessengerID>
{
    private readonly ulong _id;

    internal MessengerID(ulong id)
    {
        _id = id;
    }

    /// <summary>
    /// Creates a random, non-zero ID.
    /// </summary>
    public static MessengerID NewRandom()
    {
        ulong id;
        do
        {
            id = CryptoRand.Instance.UInt64();
        }
        while (id == 0);
        return new MessengerID(id);
    }

    internal ulong Value => _id;

    public bool Equals(MessengerID other) => _id == other._id;

    public override bool Equals(object? obj) => obj is MessengerID id && Equals(id);

    public override int GetHashCode() => _id.GetHashCode();

    public override string ToString() => _id.ToString("X16");

    public static bool operator ==(MessengerID left, MessengerID right) => left._id == right._id;
    public static bool operator !=(MessengerID left, MessengerID right) => left._id != right._id;
}
