using System.IO;
using Ixmeno.Graphics;

namespace Ixmeno.Geometry;

/// <summary>
/// Reads and writes the vector types as their packed components, X first, with the
/// <see cref="BinaryReader"/>'s own single and Int32 encodings.
/// </summary>
public static class VectorBinaryExtensions
{
    public static Vector2 ReadVector2(this BinaryReader reader) =>
        new Vector2(reader.ReadSingle(), reader.ReadSingle());

    public static Vector3 ReadVector3(this BinaryReader reader) =>
        new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

    public static Vector4 ReadVector4(this BinaryReader reader) =>
        new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

    public static IntVector2 ReadIntVector2(this BinaryReader reader) =>
        new IntVector2(reader.ReadInt32(), reader.ReadInt32());

    public static IntVector3 ReadIntVector3(this BinaryReader reader) =>
        new IntVector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());

    public static IntVector4 ReadIntVector4(this BinaryReader reader) =>
        new IntVector4(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());

    /// <summary>
    /// Writes X then Y, the order <see cref="ReadVector2"/> reads.
    /// </summary>
    public static void Write(this BinaryWriter writer, Vector2 value)
    {
        writer.Write(value.X);
        writer.Write(value.Y);
    }
}
