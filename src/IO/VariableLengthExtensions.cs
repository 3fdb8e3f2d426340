namespace Ixmeno.IO;

/// <summary>
/// Unsigned integers written in 7-bit groups, low group first, with the high bit of each byte telling that
/// another byte follows.
/// </summary>
public static class VariableLengthExtensions
{
    public static void WriteVariableLength(this BinaryWriter writer, uint value)
    {
        writer.Write7BitEncodedInt(unchecked((int)value));
    }

    public static uint ReadVariableLengthUInt32(this BinaryReader reader)
    {
        return unchecked((uint)reader.Read7BitEncodedInt());
    }

    /// <summary>
    /// Number of bytes <see cref="WriteVariableLength"/> writes for the value.
    /// </summary>
    public static uint GetVariableLengthBytes(this uint value)
    {
        uint count = 1;
        while (value >= 0x80)
        {
            value >>= 7;
            count++;
        }
        return count;
    }
}
