using Ixmeno.PortableHashing;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics;

/// <summary>
/// One dash of a <see cref="CircleRenderer"/> dash / gap pattern: its share of the pattern, the
/// lengths of its end caps and the texture U range of each part. A new instance (and a field
/// missing when read) is a plain dash of weight 1 with no caps and the full U range.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public struct CircleDashInfo
{
    /// <summary>
    /// A plain dash of weight 1 with no caps that spans the whole U range.
    /// </summary>
    public static CircleDashInfo Default => new CircleDashInfo();

    /// <summary>The share of the pattern's arc this dash takes, relative to the other dashes.</summary>
    [Serialize(Optional = true)] [PortableHash] public float SizeWeight;
    /// <summary>The begin cap's arc length.</summary>
    [Serialize(Optional = true)] [PortableHash] public float BeginCapLength;
    /// <summary>Begin cap arc length added per unit of ring thickness.</summary>
    [Serialize(Optional = true)] [PortableHash] public float BeginCapLengthPerThickness;
    /// <summary>The end cap's arc length.</summary>
    [Serialize(Optional = true)] [PortableHash] public float EndCapLength;
    /// <summary>End cap arc length added per unit of ring thickness.</summary>
    [Serialize(Optional = true)] [PortableHash] public float EndCapLengthPerThickness;
    /// <summary>The 0..1 part of the sprite's U range drawn on the begin cap.</summary>
    [Serialize(Optional = true)] [PortableHash] public Range<float> BeginCapURange;
    /// <summary>The 0..1 part of the sprite's U range drawn on the dash body.</summary>
    [Serialize(Optional = true)] [PortableHash] public Range<float> DashURange;
    /// <summary>The 0..1 part of the sprite's U range drawn on the end cap.</summary>
    [Serialize(Optional = true)] [PortableHash] public Range<float> EndCapURange;

    public CircleDashInfo()
    {
        SizeWeight = 1;
        BeginCapURange = new Range<float>(0, 1);
        DashURange = new Range<float>(0, 1);
        EndCapURange = new Range<float>(0, 1);
    }
}
