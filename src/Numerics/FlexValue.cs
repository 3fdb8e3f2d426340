/*
 * Holds one particle-data constant as a tagged set of properties, edited through attributes and
 * saved by the generic serializer. Writing takes the property that Type selects, flattens vectors
 * into component arrays and stores both under fixed path names. Reading restores Type first and
 * then uses it to decide how Value is parsed and which property receives it. Properties that Type
 * does not select keep their values in memory but are dropped by a write and read round trip, and
 * come back as zero.
 */
using System.Reflection;
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Particles;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Generic;

namespace Ixmeno.Numerics;

/// <summary>
/// A constant of one of the particle data types: Type says which of the value properties holds
/// it. Angle uses FloatValue and Color uses Vector4Value. Serialized as Type and Value, with
/// vectors written as arrays of their components.
/// </summary>
[ReflectiveEditing(Explicit = true)]
public struct FlexValue : IGenericSerializable
{
    /// <summary>
    /// Setting Type neither converts nor clears the value properties, so after a change the value
    /// comes from a different, possibly stale, property.
    /// </summary>
    [Editable]
    public ParticleDataType Type { get; set; }

    [Editable]
    public float FloatValue { get; set; }

    [Editable]
    public Vector2 Vector2Value { get; set; }

    [Editable]
    public System.Numerics.Vector3 Vector3Value { get; set; }

    [Editable]
    public System.Numerics.Vector4 Vector4Value { get; set; }

    [Editable]
    public int IntValue { get; set; }

    [Editable]
    public IntVector2 IntVector2Value { get; set; }

    [Editable]
    public IntVector3 IntVector3Value { get; set; }

    [Editable]
    public IntVector4 IntVector4Value { get; set; }

    /// <summary>
    /// A Type outside the handled names, such as an integer cast to ParticleDataType, throws here
    /// before anything is written.
    /// </summary>
    void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // Only the value Type selects is written; the other properties are not part of the value.
        object value = Type switch
        {
            ParticleDataType.Float or ParticleDataType.Angle => FloatValue,
            ParticleDataType.Vector2 => new[] { Vector2Value.X, Vector2Value.Y },
            ParticleDataType.Vector3 => new[] { Vector3Value.X, Vector3Value.Y, Vector3Value.Z },
            ParticleDataType.Vector4 or ParticleDataType.Color => new[] { Vector4Value.X, Vector4Value.Y, Vector4Value.Z, Vector4Value.W },
            ParticleDataType.Int => IntValue,
            ParticleDataType.IntVector2 => new[] { IntVector2Value.X, IntVector2Value.Y },
            ParticleDataType.IntVector3 => new[] { IntVector3Value.X, IntVector3Value.Y, IntVector3Value.Z },
            ParticleDataType.IntVector4 => new[] { IntVector4Value.X, IntVector4Value.Y, IntVector4Value.Z, IntVector4Value.W },
            _ => throw new InvalidOperationException($"Unknown particle data type {Type}."),
        };
        // The path names "Type" and "Value" must match the ones ReadFrom looks up, or reading
        // falls back to the defaults.
        writer.WriteToPath("Type", Type, WriteFlags.None, progressTracker, member);
        writer.WriteToPath("Value", value, WriteFlags.None, progressTracker, member);
    }

    /// <summary>
    /// A missing Type reads as Float and a missing Value as zero, the same as a default FlexValue.
    /// </summary>
    [GenericConstructor]
    private static FlexValue ReadFrom(GenericSerialReader reader, MemberInfo? member)
    {
        // Type has to be known before Value can be read, because it decides whether Value is a
        // float, an int or an array, and into which property it goes.
        var result = new FlexValue { Type = reader.ReadOptionalFromPath("Type", ParticleDataType.Float, ReadFlags.None, null, member) };
        // Without a Value, result keeps the zeros of a new FlexValue, so a Vector3 entry with no
        // Value reads as (0, 0, 0).
        if (!reader.HasValueAt("Value"))
            return result;

        switch (result.Type)
        {
            case ParticleDataType.Float:
            case ParticleDataType.Angle:
                result.FloatValue = reader.ReadFromPath<float>("Value", ReadFlags.None, null, member);
                break;
            case ParticleDataType.Vector2:
            {
                // Array elements are taken by index: an array that is too short throws
                // IndexOutOfRangeException, and extra elements are ignored; the same holds for
                // every vector case below.
                float[] f = reader.ReadFromPath<float[]>("Value", ReadFlags.None, null, member);
                result.Vector2Value = new Vector2(f[0], f[1]);
            } break;
            case ParticleDataType.Vector3:
            {
                float[] f = reader.ReadFromPath<float[]>("Value", ReadFlags.None, null, member);
                result.Vector3Value = new System.Numerics.Vector3(f[0], f[1], f[2]);
            } break;
            case ParticleDataType.Vector4:
            case ParticleDataType.Color:
            {
                float[] f = reader.ReadFromPath<float[]>("Value", ReadFlags.None, null, member);
                result.Vector4Value = new System.Numerics.Vector4(f[0], f[1], f[2], f[3]);
            } break;
            // Int values are read as a plain int, matching how WriteTo writes IntValue without an
            // array.
            case ParticleDataType.Int:
                result.IntValue = reader.ReadFromPath<int>("Value", ReadFlags.None, null, member);
                break;
            case ParticleDataType.IntVector2:
            {
                int[] n = reader.ReadFromPath<int[]>("Value", ReadFlags.None, null, member);
                result.IntVector2Value = new IntVector2(n[0], n[1]);
            } break;
            case ParticleDataType.IntVector3:
            {
                int[] n = reader.ReadFromPath<int[]>("Value", ReadFlags.None, null, member);
                result.IntVector3Value = new IntVector3(n[0], n[1], n[2]);
            } break;
            case ParticleDataType.IntVector4:
            {
                int[] n = reader.ReadFromPath<int[]>("Value", ReadFlags.None, null, member);
                result.IntVector4Value = new IntVector4(n[0], n[1], n[2], n[3]);
            } break;
            default:
                // A Type from the data that no case handles is reported as a DeserializeException,
                // while WriteTo reports the same situation as an InvalidOperationException.
                throw new DeserializeException($"Unknown particle data type {result.Type}.");
        }
        return result;
    }
}
