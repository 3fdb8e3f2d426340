using System;

namespace Ixmeno.Network;

/// <summary>
/// Identifies a networked object by the messenger that owns it and an index chosen by that owner.
/// </summary>
public readonly struct NetObjectID : IEquatable<NetObjectID>
{
    public MessengerID OwnerID { get; }

    public int ObjectIndex { get; }

    public NetObjectID(MessengerID ownerID, int objectIndex)
    {
        OwnerID = ownerID;
        ObjectIndex = objectIndex;
    }

    public bool Equals(NetObjectID other) => OwnerID == other.OwnerID && ObjectIndex == other.ObjectIndex;

    public override bool Equals(object? obj) => obj is NetObjectID id && Equals(id);

    public override int GetHashCode() => HashCode.Combine(OwnerID, ObjectIndex);

    public override string ToString() => $"{OwnerID}:{ObjectIndex}";
}
