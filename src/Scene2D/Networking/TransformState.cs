/*
 * Holds one snapshot of a node's location, rotation and scale as a value. Two states are equal
 * only when all three fields are equal, and == and != use that same test.
 */
namespace Ixmeno.Scene2D.Networking;

using Ixmeno.Geometry;

/// <summary>
/// A struct representing the network state of a Location, Rotation, and Scale.
/// </summary>
public struct TransformState : IEquatable<TransformState>
{
    public Vector2 Location;
    public Angle Rotation;
    public Vector2 Scale;

    public TransformState(Vector2 location, Angle rotation, Vector2 scale)
    {
        Location = location;
        Rotation = rotation;
        Scale = scale;
    }

    public TransformState(SceneNode node)
    {
        if (node == null)
            throw new ArgumentNullException("node");

        Location = node.Location;
        // The node's rotation is converted to an Angle for storage.
        Rotation = (Angle)node.Rotation;
        Scale = node.Scale;
    }

    public override readonly bool Equals(object? obj) => obj is TransformState ts && Equals(ts);

    public readonly bool Equals(TransformState ts) => Location.Equals(ts.Location) && Rotation.Equals(ts.Rotation) && Scale.Equals(ts.Scale);

    public override readonly int GetHashCode()
    {
        // Starts at 17 and, for each field in order, multiplies the running hash by 23 and adds
        // the field's hash, so the same values in other fields give different results.
        int hash = 17;
        hash = hash * 23 + Location.GetHashCode();
        hash = hash * 23 + Rotation.GetHashCode();
        hash = hash * 23 + Scale.GetHashCode();
        return hash;
    }

    public override readonly string ToString()
    {
        return $"{{Location={Location},Rotation={Rotation},Scale={Scale}}}";
    }

    public static bool operator ==(TransformState ts1, TransformState ts2) => ts1.Equals(ts2);
    public static bool operator !=(TransformState ts1, TransformState ts2) => !ts1.Equals(ts2);
}
