namespace Ixmeno.IO;

/// <summary>
/// Computes the standard CRC-32 (polynomial 0xEDB88320, as used by zip and PNG).
/// </summary>
/// <remarks>
/// Call <see cref="Initialize"/> before each checksum; calls to <see cref="ComputeCrc"/> in between continue the
/// same checksum.
/// </remarks>
public class Crc32
{
    private static readonly uint[] s_table = CreateTable();

    private uint _crc = 0xFFFFFFFF;

    private static uint[] CreateTable()
    {
        var table = new uint[256];
        for (uint i = 0; i < 256; i++)
        {
            uint c = i;
            for (int k = 0; k < 8; k++)
            {
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            table[i] = c;
        }
        return table;
    }

    /// <summary>
    /// Starts a new checksum.
    /// </summary>
    public void Initialize()
    {
        _crc = 0xFFFFFFFF;
    }

    /// <summary>
    /// Adds <paramref name="count"/> bytes of <paramref name="buffer"/> from <paramref name="offset"/> and returns
    /// the checksum of everything added since <see cref="Initialize"/>.
    /// </summary>
    public uint ComputeCrc(byte[] buffer, int offset, int count)
    {
        uint crc = _crc;
        for (int i = offset; i < offset + count; i++)
        {
            crc = s_table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
        }
        _crc = crc;
        return crc ^ 0xFFFFFFFF;
    }
}
